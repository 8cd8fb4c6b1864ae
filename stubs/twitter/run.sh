#!/bin/sh
# Starts the Twitter stand-in (twitter_standin.py): makes its CA if needed, lets Mono trust the CA
# for this user (cert-sync --user; nothing system-wide changes), then runs the proxy in the
# foreground on 127.0.0.1:$PORT (default 8899).
# Usage: PORT=8899 stubs/twitter/run.sh [seed.json]   (default seed: stubs/twitter/seed.json)
set -e
dir=$(cd "$(dirname "$0")" && pwd)
python3 "$dir/twitter_standin.py" --make-ca
if command -v cert-sync >/dev/null; then cert-sync --quiet --user "$dir/ca/ca.crt" >/dev/null; fi
exec python3 -u "$dir/twitter_standin.py" --port "${PORT:-8899}" "${1:-$dir/seed.json}"
