#!/usr/bin/env python3
# Client for the Twitter stand-in (twitter_standin.py): acts as a seeded user through the proxy,
# signing each request with OAuth 1.0a, so that other users can produce input for the program.
# Usage: act.py [--proxy 127.0.0.1:8899] [--seed seed.json] --as bob COMMAND ...
#   post TEXT [REPLY_TO_ID] | dm USER TEXT | follow USER | favorite ID | delete ID | retweet ID
#   get PATH [key=value ...]   (e.g. get statuses/home_timeline count=5)   | stream
import argparse, http.client, json, os, ssl, sys
from urllib.parse import urlencode
from twitter_standin import HERE, auth_header

a = argparse.ArgumentParser()
a.add_argument("--proxy", default="127.0.0.1:" + os.environ.get("PORT", "8899"))
a.add_argument("--seed", default=os.path.join(HERE, "seed.json"))
a.add_argument("--as", dest="user", required=True)
a.add_argument("command")
a.add_argument("args", nargs="*")
args = a.parse_args()
with open(args.seed, encoding="utf-8") as f:
    me = next(u for u in json.load(f)["users"] if u["screen_name"] == args.user)


def call(method, host, path, params=()):
    proxy_host, proxy_port = args.proxy.rsplit(":", 1)
    conn = http.client.HTTPSConnection(proxy_host, int(proxy_port), context=ssl.create_default_context(cafile=os.path.join(HERE, "ca", "ca.crt")))
    conn.set_tunnel(host, 443)
    headers = {"Authorization": auth_header(method, "https://%s%s" % (host, path), params, me["token"], me["token_secret"])}
    if method == "POST":
        headers["Content-Type"] = "application/x-www-form-urlencoded"
        conn.request(method, path, urlencode(params), headers)
    else:
        conn.request(method, path + ("?" + urlencode(params) if params else ""), None, headers)
    return conn.getresponse()


c, rest = args.command, args.args
if c == "stream":
    r = call("GET", "userstream.twitter.com", "/1.1/user.json")
    print(r.status, flush=True)
    for line in iter(r.readline, b""):
        if line.strip():
            print(line.decode().strip(), flush=True)
    sys.exit()
if c == "get":
    r = call("GET", "api.twitter.com", "/1.1/%s.json" % rest[0], [tuple(kv.split("=", 1)) for kv in rest[1:]])
else:
    path, params = {
        "post": lambda: ("statuses/update", [("status", rest[0])] + [("in_reply_to_status_id", i) for i in rest[1:2]]),
        "dm": lambda: ("statuses/update", [("status", "d %s %s" % (rest[0], rest[1]))]),
        "follow": lambda: ("friendships/create", [("screen_name", rest[0])]),
        "favorite": lambda: ("favorites/create", [("id", rest[0])]),
        "delete": lambda: ("statuses/destroy/" + rest[0], []),
        "retweet": lambda: ("statuses/retweet/" + rest[0], []),
    }[c]()
    r = call("POST", "api.twitter.com", "/1.1/%s.json" % path, params)
body = r.read().decode()
try:
    body = json.dumps(json.loads(body), indent=1, ensure_ascii=False)
except ValueError:
    pass
print(r.status, body)
