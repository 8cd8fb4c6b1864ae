#!/usr/bin/env python3
# Stand-in for Twitter's REST API 1.1, its user stream (userstream.twitter.com) and its OAuth 1.0a
# endpoints (request_token, authorize with a PIN, access_token), for TweetMarker's lastread API
# (OAuth Echo), for the is.gd URL shortener, for the avatar and media image host (pbs.twimg.com)
# and for the program's version-check page (dorvira.example). It is an HTTP proxy on 127.0.0.1:
# plain HTTP arrives with absolute URLs, HTTPS arrives as CONNECT and is answered with TLS using a
# certificate for the host, signed by a local CA made with openssl in ca/. Every answer is computed
# from the state in memory, optionally loaded from a JSON seed file.
# Usage: twitter_standin.py [--port N] [seed.json]   |   twitter_standin.py --make-ca
import base64, hashlib, hmac, json, mimetypes, os, queue, random, re, secrets, ssl, string, struct, subprocess
import sys, tempfile, threading, time, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, unquote, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
CA_DIR = os.path.join(HERE, "ca")
CONSUMER_KEY, CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET"
HOSTS = ("api.twitter.com", "userstream.twitter.com", "api.tweetmarker.net", "is.gd", "dorvira.example", "pbs.twimg.com")
ECHO_PROVIDERS = ("https://api.twitter.com/1.1/account/verify_credentials.json",
                  "https://api.twitter.com/1/account/verify_credentials.json")
WINDOW, KEEPALIVE = 900, 5


# ---------------------------------------------------------------- OAuth 1.0a (RFC 5849, HMAC-SHA1)
def enc(s):
    return quote(str(s), safe="~")


def sign(method, url, params, consumer_secret, token_secret):
    norm = "&".join("%s=%s" % kv for kv in sorted((enc(k), enc(v)) for k, v in params))
    base = "&".join((method.upper(), enc(url), enc(norm)))
    key = (enc(consumer_secret) + "&" + enc(token_secret)).encode()
    return base64.b64encode(hmac.new(key, base.encode(), hashlib.sha1).digest()).decode()


def auth_header(method, url, params, token="", token_secret=""):
    """A signed Authorization header (used by act.py)."""
    o = {"oauth_consumer_key": CONSUMER_KEY, "oauth_nonce": secrets.token_hex(16), "oauth_signature_method": "HMAC-SHA1",
         "oauth_timestamp": str(int(time.time())), "oauth_version": "1.0"}
    if token:
        o["oauth_token"] = token
    o["oauth_signature"] = sign(method, url, list(o.items()) + list(params), CONSUMER_SECRET, token_secret)
    return "OAuth " + ", ".join('%s="%s"' % (k, enc(v)) for k, v in sorted(o.items()))


def parse_auth(header):
    if not header or not header.startswith("OAuth "):
        return {}
    return {k: unquote(v) for k, v in re.findall(r'(\w+)="([^"]*)"', header)}


def check(method, url, pairs, header, table):
    """The header's oauth params if the signature is good and the token (if any) is in table, else None."""
    o = parse_auth(header)
    if o.get("oauth_consumer_key") != CONSUMER_KEY or o.get("oauth_signature_method") != "HMAC-SHA1":
        return None
    token = o.get("oauth_token")
    if token and token not in table:
        return None
    secret = table[token]["secret"] if token else ""
    params = [(k, v) for k, v in o.items() if k not in ("oauth_signature", "realm")] + list(pairs)
    return o if hmac.compare_digest(sign(method, url, params, CONSUMER_SECRET, secret), o.get("oauth_signature", "")) else None


# ---------------------------------------------------------------- helpers
def tfmt(t):
    return time.strftime("%a %b %d %H:%M:%S +0000 %Y", time.gmtime(t))


def iso(t):
    return time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(t))


def dumps(obj):
    return json.dumps(obj, separators=(",", ":"), ensure_ascii=False)


def err(message, code):
    return {"errors": [{"message": message, "code": code}]}


def png(size, rgb):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    raw = (b"\x00" + bytes(rgb) * size) * size
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


def multipart(body, ctype):
    """(fields, files) of a multipart/form-data body; files are (name, filename, content type, bytes)."""
    boundary = re.search(r'boundary="?([^";]+)"?', ctype).group(1).encode()
    fields, files = [], []
    for part in body.split(b"--" + boundary)[1:-1]:
        head, _, data = part[2:].partition(b"\r\n\r\n")
        head, data = head.decode("utf-8", "replace"), data[:-2]
        name = re.search(r'(?<!file)name="([^"]*)"', head)
        filename = re.search(r'filename="([^"]*)"', head)
        ct = re.search(r"(?im)^content-type:\s*(\S+)", head)
        if filename:
            files.append((name.group(1), filename.group(1), ct.group(1) if ct else "application/octet-stream", data))
        elif name:
            fields.append((name.group(1), data.decode("utf-8", "replace")))
    return fields, files


# ---------------------------------------------------------------- state
class Stream:
    def __init__(self, user, all_replies):
        self.user, self.all_replies, self.q = user, all_replies, queue.Queue()


class State:
    def __init__(self, seed):
        self.lock = threading.RLock()
        self.users, self.tokens, self.request_tokens = {}, {}, {}
        self.follows, self.blocks, self.spam, self.favorites = {}, set(), set(), set()
        self.statuses, self.dms, self.lists, self.searches = {}, {}, {}, {}
        self.markers, self.short, self.media, self.streams, self.rates = {}, {}, {}, [], {}
        self.last_id = 0
        self.version = seed.get("version", "1.0.0")
        self.rate_limit = seed.get("rate_limit", 350)
        self.config = dict({"short_url_length": 22, "short_url_length_https": 23, "characters_reserved_per_media": 23,
                            "max_media_per_upload": 4, "photo_size_limit": 3145728}, **seed.get("configuration", {}))
        now = time.time()
        for u in seed.get("users", []):
            uid = self.add_user(u["screen_name"], u.get("name"), u.get("id"))["id"]
            if u.get("token"):
                self.tokens[u["token"]] = {"secret": u["token_secret"], "user": uid}
        for a, b in seed.get("follows", []):
            self.follows[(self.by_name(a)["id"], self.by_name(b)["id"])] = now
        for l in seed.get("lists", []):
            i = l.get("id") or self.new_id()
            self.lists[i] = {"id": i, "owner": self.by_name(l["owner"])["id"], "name": l["name"],
                             "description": l.get("description", ""),
                             "members": [self.by_name(n)["id"] for n in l.get("members", [])],
                             "subscribers": [self.by_name(n)["id"] for n in l.get("subscribers", [])]}
        for s in seed.get("saved_searches", []):
            i = self.new_id()
            self.searches[i] = {"id": i, "user": self.by_name(s["user"])["id"], "query": s["query"], "t": now}
        for s in seed.get("statuses", []):
            self.add_status(self.by_name(s["user"])["id"], s["text"])

    def new_id(self):
        self.last_id = max(self.last_id + 1, int(time.time() * 1000))
        return self.last_id

    def add_user(self, screen_name, name=None, uid=None):
        uid = uid or max(self.users, default=100) + 1
        self.users[uid] = {"id": uid, "screen_name": screen_name, "name": name or screen_name.capitalize(), "t": time.time()}
        return self.users[uid]

    def by_name(self, name):
        return next((u for u in self.users.values() if u["screen_name"].lower() == name.lstrip("@").lower()), None)

    def target(self, p):
        if "user_id" in p:
            return self.users.get(int(p["user_id"]))
        return self.by_name(p.get("screen_name", ""))

    def rate(self, token):
        now = int(time.time())
        with self.lock:
            w = self.rates.get(token)
            if not w or now >= w[0] + WINDOW:
                w = self.rates[token] = [now, 0]
            w[1] += 1
            return {"x-rate-limit-limit": self.rate_limit, "x-rate-limit-remaining": max(0, self.rate_limit - w[1]),
                    "x-rate-limit-reset": w[0] + WINDOW}, w[1] > self.rate_limit

    # ---- JSON shapes
    def user_json(self, u):
        uid = u["id"]
        return {"id": uid, "id_str": str(uid), "name": u["name"], "screen_name": u["screen_name"],
                "profile_image_url": "http://pbs.twimg.com/profile_images/%d/%s_normal.png" % (uid, u["screen_name"]),
                "followers_count": sum(1 for a, b in self.follows if b == uid),
                "friends_count": sum(1 for a, b in self.follows if a == uid),
                "statuses_count": sum(1 for s in self.statuses.values() if s["user"] == uid),
                "created_at": tfmt(u["t"]), "protected": False}

    def mentioned(self, text):
        users = (self.by_name(n) for n in re.findall(r"(?<!\w)@(\w+)", text))
        return list({u["id"]: u for u in users if u}.values())

    def entities(self, s):
        text = s["text"]
        e = {"hashtags": [{"text": m.group(1), "indices": [m.start(), m.end()]} for m in re.finditer(r"(?<!\w)#(\w+)", text)],
             "urls": [], "user_mentions": []}
        for m in re.finditer(r"https?://\S+", text):
            code = re.match(r"https?://is\.gd/(\w+)$", m.group(0))
            expanded = self.short.get(code.group(1), m.group(0)) if code else m.group(0)
            e["urls"].append({"url": m.group(0), "expanded_url": expanded, "display_url": re.sub(r"^https?://", "", expanded),
                              "indices": [m.start(), m.end()]})
        for m in re.finditer(r"(?<!\w)@(\w+)", text):
            u = self.by_name(m.group(1))
            if u:
                e["user_mentions"].append({"screen_name": u["screen_name"], "name": u["name"], "id": u["id"],
                                           "id_str": str(u["id"]), "indices": [m.start(), m.end()]})
        if s["media"]:
            e["media"] = [{"id": m["id"], "id_str": str(m["id"]), "type": "photo", "url": m["url"], "media_url": m["url"],
                           "expanded_url": m["url"], "display_url": re.sub(r"^https?://", "", m["url"])} for m in s["media"]]
        return e

    def status_json(self, s, me=None):
        sid, reply_user = s["id"], self.users.get(s["reply_uid"])
        o = {"created_at": tfmt(s["t"]), "text": s["text"], "id": sid, "id_str": str(sid), "source": "web",
             "truncated": False, "in_reply_to_status_id": s["reply_id"], "in_reply_to_user_id": s["reply_uid"],
             "in_reply_to_screen_name": reply_user["screen_name"] if reply_user else None,
             "user": self.user_json(self.users[s["user"]]), "geo": None, "coordinates": None, "place": None,
             "contributors": None, "retweet_count": sum(1 for r in self.statuses.values() if r["rt"] == sid),
             "favorite_count": sum(1 for f in self.favorites if f[1] == sid), "favorited": (me, sid) in self.favorites,
             "retweeted": any(r["rt"] == sid and r["user"] == me for r in self.statuses.values()),
             "entities": self.entities(s)}
        if s["lat"] is not None:
            name = "%.2f, %.2f" % (s["lat"], s["long"])
            o["geo"] = {"type": "Point", "coordinates": [s["lat"], s["long"]]}
            o["coordinates"] = {"type": "Point", "coordinates": [s["long"], s["lat"]]}
            o["place"] = {"id": hashlib.md5(name.encode()).hexdigest()[:16], "name": name, "full_name": name,
                          "place_type": "poi", "country": ""}
        if s["rt"] in self.statuses:
            o["retweeted_status"] = self.status_json(self.statuses[s["rt"]], me)
        return o

    def dm_json(self, d):
        a, b = self.users[d["sender"]], self.users[d["recipient"]]
        return {"created_at": tfmt(d["t"]), "text": d["text"], "id": d["id"], "id_str": str(d["id"]),
                "sender": self.user_json(a), "recipient": self.user_json(b), "sender_id": a["id"], "recipient_id": b["id"],
                "sender_screen_name": a["screen_name"], "recipient_screen_name": b["screen_name"]}

    def list_json(self, l):
        owner = self.users[l["owner"]]
        slug = re.sub(r"\W+", "-", l["name"].lower())
        return {"id": l["id"], "id_str": str(l["id"]), "name": l["name"], "uri": "/%s/%s" % (owner["screen_name"], slug),
                "description": l["description"], "slug": slug, "full_name": "@%s/%s" % (owner["screen_name"], slug),
                "mode": "public", "member_count": len(l["members"]), "subscriber_count": len(l["subscribers"]),
                "user": self.user_json(owner)}

    # ---- visibility and the user streams
    def sees(self, uid, s, all_replies=True):
        a = s["user"]
        if (uid, a) in self.blocks:
            return False
        orig = self.statuses.get(s["rt"])
        if uid == a or any(u["id"] == uid for u in self.mentioned(s["text"])) or (orig and orig["user"] == uid):
            return True
        if (uid, a) not in self.follows:
            return False
        r = s["reply_uid"]
        return all_replies or not r or r == uid or (uid, r) in self.follows

    def push(self, wants, line_for):
        for st in self.streams:
            if wants(st):
                st.q.put(dumps(line_for(st.user)))

    def event(self, name, source, target, obj=None):
        e = {"event": name, "created_at": tfmt(time.time()), "source": self.user_json(self.users[source]),
             "target": self.user_json(self.users[target])}
        if obj:
            e["target_object"] = self.status_json(obj)
        self.push(lambda st: st.user in (source, target), lambda uid: e)

    # ---- changes
    def add_status(self, me, text, reply_id=None, lat=None, lon=None, media=(), rt=None):
        reply_uid = None
        if reply_id in self.statuses:
            reply_uid = self.statuses[reply_id]["user"]
        else:
            reply_id = None
            first = re.match(r"@(\w+)", text)
            reply_uid = self.by_name(first.group(1))["id"] if first and self.by_name(first.group(1)) else None
        s = {"id": self.new_id(), "user": me, "text": text, "t": time.time(), "reply_id": reply_id, "reply_uid": reply_uid,
             "lat": lat, "long": lon, "media": list(media), "rt": rt}
        self.statuses[s["id"]] = s
        self.push(lambda st: self.sees(st.user, s, st.all_replies), lambda uid: self.status_json(s, uid))
        return s

    def add_dm(self, sender, recipient, text):
        d = {"id": self.new_id(), "sender": sender, "recipient": recipient, "text": text, "t": time.time()}
        self.dms[d["id"]] = d
        self.push(lambda st: st.user in (sender, recipient), lambda uid: {"direct_message": self.dm_json(d)})
        return d

    def delete_status(self, s):
        for r in [r for r in self.statuses.values() if r["rt"] == s["id"]]:
            self.delete_status(r)
        note = {"delete": {"status": {"id": s["id"], "id_str": str(s["id"]), "user_id": s["user"], "user_id_str": str(s["user"])}}}
        self.push(lambda st: self.sees(st.user, s, st.all_replies), lambda uid: note)
        del self.statuses[s["id"]]

    def page(self, items, p):
        items = sorted(items, key=lambda x: -x["id"])
        since, top = int(p.get("since_id") or 0), int(p.get("max_id") or 0)
        items = [x for x in items if x["id"] > since and (not top or x["id"] <= top)]
        return items[:min(int(p.get("count") or 20), 200)]


def cursor_page(items, p, size, key):
    start = max(0, int(p.get("cursor") or -1))
    nxt = start + size if start + size < len(items) else 0
    prev = max(0, start - size) if start else 0
    return {key: items[start:start + size], "next_cursor": nxt, "next_cursor_str": str(nxt),
            "previous_cursor": prev, "previous_cursor_str": str(prev)}


# ---------------------------------------------------------------- REST API 1.1 endpoints
S = None
API = {}


def api(*keys):
    def add(fn):
        for k in keys:
            API[k] = fn
        return fn
    return add


NOT_FOUND = (404, err("Sorry, that page does not exist", 34))


@api("GET statuses/home_timeline")
def home_timeline(me, p, pid, files):
    mine = [s for s in S.statuses.values() if s["user"] == me or (me, s["user"]) in S.follows]
    return 200, [S.status_json(s, me) for s in S.page(mine, p)]


@api("GET statuses/mentions_timeline")
def mentions_timeline(me, p, pid, files):
    found = [s for s in S.statuses.values() if not s["rt"] and (me, s["user"]) not in S.blocks
             and any(u["id"] == me for u in S.mentioned(s["text"]))]
    return 200, [S.status_json(s, me) for s in S.page(found, p)]


@api("GET direct_messages")
def direct_messages(me, p, pid, files):
    return 200, [S.dm_json(d) for d in S.page([d for d in S.dms.values() if d["recipient"] == me], p)]


@api("POST direct_messages/destroy")
def dm_destroy(me, p, pid, files):
    d = S.dms.get(int(p["id"]))
    if not d or me not in (d["sender"], d["recipient"]):
        return NOT_FOUND
    del S.dms[d["id"]]
    return 200, S.dm_json(d)


@api("GET lists/statuses")
def list_statuses(me, p, pid, files):
    l = S.lists.get(int(p["list_id"]))
    if not l:
        return NOT_FOUND
    return 200, [S.status_json(s, me) for s in S.page([s for s in S.statuses.values() if s["user"] in l["members"]], p)]


@api("GET lists/ownerships")
def list_ownerships(me, p, pid, files):
    return 200, cursor_page([S.list_json(l) for l in S.lists.values() if l["owner"] == me], p, 20, "lists")


@api("GET lists/subscriptions")
def list_subscriptions(me, p, pid, files):
    return 200, cursor_page([S.list_json(l) for l in S.lists.values() if me in l["subscribers"]], p, 20, "lists")


@api("GET lists/members")
def list_members(me, p, pid, files):
    l = S.lists.get(int(p["list_id"]))
    if not l:
        return NOT_FOUND
    return 200, cursor_page([S.user_json(S.users[u]) for u in l["members"]], p, 20, "users")


@api("GET users/lookup", "POST users/lookup")
def users_lookup(me, p, pid, files):
    found = [S.users.get(int(i)) for i in p.get("user_id", "").split(",") if i.strip()]
    found += [S.by_name(n) for n in p.get("screen_name", "").split(",") if n.strip()]
    found = [S.user_json(u) for u in found if u]
    return (200, found) if found else (404, err("No user matches for specified terms.", 17))


@api("GET account/verify_credentials")
def verify_credentials(me, p, pid, files):
    return 200, S.user_json(S.users[me])


@api("GET friends/list")
def friends_list(me, p, pid, files):
    ids = [b for (a, b), t in sorted(S.follows.items(), key=lambda x: -x[1]) if a == me]
    return 200, cursor_page([S.user_json(S.users[i]) for i in ids], p, 20, "users")


@api("GET friends/ids")
def friends_ids(me, p, pid, files):
    return 200, cursor_page([b for (a, b), t in sorted(S.follows.items(), key=lambda x: -x[1]) if a == me], p, 5000, "ids")


@api("POST friendships/create")
def follow(me, p, pid, files):
    u = S.target(p)
    if not u:
        return NOT_FOUND
    if u["id"] == me:
        return 403, err("You can't follow yourself.", 161)
    if (me, u["id"]) not in S.follows:
        S.follows[(me, u["id"])] = time.time()
        S.event("follow", me, u["id"])
    return 200, S.user_json(u)


@api("POST blocks/create", "POST users/report_spam")
def block(me, p, pid, files):
    u = S.target(p)
    if not u:
        return NOT_FOUND
    if p.get("_name") == "users/report_spam":
        S.spam.add((me, u["id"]))
    S.blocks.add((me, u["id"]))
    S.follows.pop((me, u["id"]), None)
    S.follows.pop((u["id"], me), None)
    return 200, S.user_json(u)


@api("GET saved_searches/list")
def saved_searches(me, p, pid, files):
    return 200, [{"id": s["id"], "id_str": str(s["id"]), "name": s["query"], "query": s["query"], "position": None,
                  "created_at": tfmt(s["t"])} for s in S.searches.values() if s["user"] == me]


@api("GET search/tweets")
def search(me, p, pid, files):
    terms = p["q"].lower().split()

    def match(s):
        sn = S.users[s["user"]]["screen_name"].lower()
        return all(sn == t[5:].lstrip("@") if t.startswith("from:") else t in s["text"].lower() for t in terms)
    found = S.page([s for s in S.statuses.values() if match(s)], p)
    return 200, {"statuses": [S.status_json(s, me) for s in found], "search_metadata": {"query": p["q"], "count": len(found)}}


@api("GET trends/place")
def trends(me, p, pid, files):
    now, counts, names = time.time(), {}, {}
    for s in S.statuses.values():
        if s["t"] > now - 86400:
            for tag in re.findall(r"(?<!\w)#(\w+)", s["text"]):
                counts[tag.lower()] = counts.get(tag.lower(), 0) + 1
                names.setdefault(tag.lower(), "#" + tag)
    top = sorted(counts, key=lambda k: (-counts[k], k))[:10]
    return 200, [{"as_of": iso(now), "created_at": iso(now), "locations": [{"name": "Worldwide", "woeid": int(p.get("id", 1))}],
                  "trends": [{"name": names[k], "query": quote(names[k], safe=""),
                              "url": "http://twitter.com/search?q=" + quote(names[k], safe="")} for k in top]}]


@api("POST statuses/update")
def update(me, p, pid, files, media=()):
    text = p.get("status", "")
    d = re.match(r"(?is)^d\s+@?(\w+)\s+(.+)$", text)
    if d:
        to = S.by_name(d.group(1))
        if not to:
            return 403, err("There was an error sending your message: no such user.", 150)
        return 200, S.dm_json(S.add_dm(me, to["id"], d.group(2)))
    if not text.strip() and not media:
        return 403, err("Missing required parameter: status.", 170)
    if len(text) > 140:
        return 403, err("Status is over 140 characters.", 186)
    lat = lon = None
    try:
        lat, lon = float(p["lat"]), float(p["long"])
    except (KeyError, ValueError):
        pass
    s = S.add_status(me, text, int(p.get("in_reply_to_status_id") or 0) or None, lat, lon, media)
    return 200, S.status_json(s, me)


@api("POST statuses/update_with_media")
def update_with_media(me, p, pid, files):
    media = []
    for name, filename, ctype, data in files:
        if name.startswith("media"):
            if ctype == "application/octet-stream":
                ctype = mimetypes.guess_type(filename)[0] or ctype
            ext = re.sub(r"\W", "", os.path.splitext(filename)[1]).lower() or ctype.split("/")[-1]
            key = "%d.%s" % (S.new_id(), ext)
            S.media[key] = (ctype, data)
            media.append({"id": int(key.split(".")[0]), "url": "http://pbs.twimg.com/media/" + key})
    if not media:
        return 403, err("Missing or invalid url parameter.", 195)
    return update(me, p, pid, files, media)


@api("POST statuses/retweet")
def retweet(me, p, pid, files):
    s = S.statuses.get(int(pid or 0))
    if not s:
        return NOT_FOUND
    s = S.statuses.get(s["rt"], s)
    rt = S.add_status(me, "RT @%s: %s" % (S.users[s["user"]]["screen_name"], s["text"]), rt=s["id"])
    return 200, S.status_json(rt, me)


@api("POST statuses/destroy")
def destroy(me, p, pid, files):
    s = S.statuses.get(int(pid or 0))
    if not s:
        return NOT_FOUND
    if s["user"] != me:
        return 403, err("You may not delete another user's status.", 183)
    answer = S.status_json(s, me)
    S.delete_status(s)
    return 200, answer


@api("POST favorites/create")
def favorite(me, p, pid, files):
    s = S.statuses.get(int(p["id"]))
    if not s:
        return NOT_FOUND
    if (me, s["id"]) in S.favorites:
        return 403, err("You have already favorited this status.", 139)
    S.favorites.add((me, s["id"]))
    S.event("favorite", me, s["user"], s)
    return 200, S.status_json(s, me)


@api("GET help/configuration")
def configuration(me, p, pid, files):
    return 200, S.config


@api("GET application/rate_limit_status")
def rate_limit_status(me, p, pid, files):
    rl = p["_rl"]
    return 200, {"resources": {"statuses": {"/statuses/home_timeline": {
        "limit": rl["x-rate-limit-limit"], "remaining": rl["x-rate-limit-remaining"], "reset": rl["x-rate-limit-reset"]}}}}


# ---------------------------------------------------------------- TLS certificates
_contexts, _cert_lock = {}, threading.Lock()


def openssl(*args):
    subprocess.run(("openssl",) + args, check=True, capture_output=True)


def make_ca():
    os.makedirs(CA_DIR, exist_ok=True)
    ca_crt, ca_key, host_key = (os.path.join(CA_DIR, n) for n in ("ca.crt", "ca.key", "host.key"))
    if not os.path.exists(ca_crt):
        # Each CA gets a name of its own: cert-sync files a CA under a hash of its name, and would
        # drop a new CA named like the one it replaces.
        openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-sha256", "-days", "3650", "-subj", "/CN=Twitter stand-in CA " + secrets.token_hex(4),
                "-keyout", ca_key, "-out", ca_crt, "-addext", "keyUsage=critical,keyCertSign,cRLSign")
    if not os.path.exists(host_key):
        openssl("genrsa", "-out", host_key, "2048")


def tls_context(host):
    with _cert_lock:
        if host not in _contexts:
            crt, key = os.path.join(CA_DIR, host + ".crt"), os.path.join(CA_DIR, "host.key")
            if not os.path.exists(crt):
                with tempfile.TemporaryDirectory() as tmp:
                    csr, ext = os.path.join(tmp, "host.csr"), os.path.join(tmp, "ext")
                    with open(ext, "w") as f:
                        f.write("subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\n"
                                "extendedKeyUsage=serverAuth\n" % host)
                    openssl("req", "-new", "-key", key, "-subj", "/CN=" + host, "-out", csr)
                    openssl("x509", "-req", "-in", csr, "-CA", os.path.join(CA_DIR, "ca.crt"), "-CAkey", os.path.join(CA_DIR, "ca.key"),
                            "-set_serial", str(random.getrandbits(63)), "-days", "825", "-sha256", "-extfile", ext, "-out", crt)
            c = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            c.load_cert_chain(crt, key)
            _contexts[host] = c
        return _contexts[host]


# ---------------------------------------------------------------- the proxy
class Proxy(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tunnel = None

    def log_message(self, *args):
        pass

    def reply(self, code, body=b"", ctype="application/json; charset=utf-8", headers=()):
        if not isinstance(body, (bytes, str)):
            body = dumps(body)
        body = body.encode() if isinstance(body, str) else body
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in dict(headers).items():
            self.send_header(k, str(v))
        self.end_headers()
        self.wfile.write(body)
        print("%s %s %d" % (self.command, self.where, code), flush=True)

    def do_CONNECT(self):
        host = self.path.rsplit(":", 1)[0].lower()
        self.where = self.path
        if host not in HOSTS or self.tunnel:
            self.close_connection = True
            return self.reply(404, "unknown host\n", "text/plain")
        self.send_response(200, "Connection established")
        self.end_headers()
        print("CONNECT %s 200" % self.path, flush=True)
        try:
            self.connection = tls_context(host).wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError) as e:
            print("TLS %s failed: %s" % (host, e), flush=True)
            self.close_connection = True
            return
        self.rfile, self.wfile = self.connection.makefile("rb"), self.connection.makefile("wb")
        self.tunnel, self.close_connection = host, False

    def handle(self):
        try:
            super().handle()
        except OSError:
            pass

    def finish(self):
        try:
            super().finish()
        except OSError:
            pass
        if self.tunnel:
            self.connection.close()

    def do_GET(self):
        if self.tunnel:
            scheme, host, target = "https", self.tunnel, self.path
        else:
            u = urlsplit(self.path)
            scheme, host, target = u.scheme, (u.hostname or "").lower(), u.path + ("?" + u.query if u.query else "")
        path, _, query = target.partition("?")
        self.where = host + path
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if scheme not in ("http", "https") or host not in HOSTS:
            return self.reply(404, "unknown host\n", "text/plain")
        ctype = self.headers.get("Content-Type", "")
        q = parse_qsl(query, keep_blank_values=True)
        form = parse_qsl(body.decode("utf-8", "replace"), keep_blank_values=True) if ctype.startswith("application/x-www-form-urlencoded") else []
        fields, files = multipart(body, ctype) if ctype.startswith("multipart/form-data") else ([], [])
        url = "%s://%s%s" % (scheme, host, path)
        if host == "api.twitter.com" and path.startswith("/oauth/"):
            return self.oauth(path, url, q + form, dict(q + form + fields))
        if host == "api.twitter.com":
            return self.api(path, url, q + form, dict(q + form + fields), files)
        if host == "userstream.twitter.com":
            return self.user_stream(path, url, q + form)
        if host == "api.tweetmarker.net":
            return self.tweetmarker(path, q, body)
        with S.lock:
            if host == "is.gd" and path == "/api.php" and dict(q).get("longurl", "").startswith(("http://", "https://")):
                longurl = dict(q)["longurl"]
                code = next((c for c, l in S.short.items() if l == longurl), None)
                while not code or (code in S.short and S.short[code] != longurl):
                    code = "".join(random.choice(string.ascii_letters + string.digits) for _ in range(6))
                S.short[code] = longurl
                return self.reply(200, "http://is.gd/" + code, "text/plain; charset=utf-8")
            if host == "is.gd" and path == "/api.php":
                return self.reply(400, "Error: Please enter a valid URL to shorten", "text/plain; charset=utf-8")
            if host == "is.gd" and path[1:] in S.short:
                return self.reply(301, "", "text/plain", {"Location": S.short[path[1:]]})
            if host == "dorvira.example" and path == "/trowl/versioncheck.txt":
                return self.reply(200, S.version, "text/plain; charset=utf-8")
            avatar = re.match(r"^/profile_images/(\d+)/\w+?(_normal|_bigger)?\.png$", path)
            if host == "pbs.twimg.com" and avatar and int(avatar.group(1)) in S.users:
                u = S.users[int(avatar.group(1))]
                size = {"_normal": 48, "_bigger": 73}.get(avatar.group(2), 128)
                return self.reply(200, png(size, hashlib.md5(u["screen_name"].encode()).digest()[:3]), "image/png")
            media = re.match(r"^/media/(\w+\.\w+)$", path)
            if host == "pbs.twimg.com" and media and media.group(1) in S.media:
                ctype, data = S.media[media.group(1)]
                return self.reply(200, data, ctype)
        return self.reply(404, "not found\n", "text/plain")

    do_POST = do_GET

    def oauth(self, path, url, pairs, p):
        if path == "/oauth/authorize":
            return self.authorize(p)
        if self.command != "POST" or path not in ("/oauth/request_token", "/oauth/access_token"):
            return self.reply(404, err("Sorry, that page does not exist", 34))
        with S.lock:
            table = {} if path == "/oauth/request_token" else S.request_tokens
            o = check("POST", url, pairs, self.headers.get("Authorization"), table)
            if o is None or (path == "/oauth/access_token" and "oauth_token" not in o):
                return self.reply(401, err("Could not authenticate you", 32))
            token, secret = secrets.token_hex(16), secrets.token_hex(20)
            if path == "/oauth/request_token":
                S.request_tokens[token] = {"secret": secret, "user": None, "pin": None}
                print("authorize at https://api.twitter.com/oauth/authorize?oauth_token=%s" % token, flush=True)
                return self.reply(200, "oauth_token=%s&oauth_token_secret=%s&oauth_callback_confirmed=true" % (token, secret), "text/html; charset=utf-8")
            rt = S.request_tokens[o["oauth_token"]]
            if not rt["pin"] or (o.get("oauth_verifier") or p.get("oauth_verifier")) != rt["pin"]:
                return self.reply(401, err("Invalid or expired verifier", 32))
            del S.request_tokens[o["oauth_token"]]
            u = S.users[rt["user"]]
            token = "%d-%s" % (u["id"], token)
            S.tokens[token] = {"secret": secret, "user": u["id"]}
            return self.reply(200, "oauth_token=%s&oauth_token_secret=%s&user_id=%d&screen_name=%s" % (token, secret, u["id"], u["screen_name"]), "text/html; charset=utf-8")

    def authorize(self, p):
        token = p.get("oauth_token", "")
        page = "<html><body><h1>Authorize application</h1>%s</body></html>"
        with S.lock:
            rt = S.request_tokens.get(token)
            if not rt:
                return self.reply(404, page % "<p>Unknown or expired request token.</p>", "text/html; charset=utf-8")
            name = p.get("screen_name", "").strip().lstrip("@")
            if self.command == "POST" and re.match(r"^\w{1,15}$", name):
                u = S.by_name(name) or S.add_user(name)
                rt["user"], rt["pin"] = u["id"], "%07d" % random.randrange(10 ** 7)
                return self.reply(200, page % ("<p>Authorized as @%s. Enter this PIN in the application:</p><p><b id=\"pin\">%s</b></p>"
                                               % (u["screen_name"], rt["pin"])), "text/html; charset=utf-8")
        form = ('<form method="post" action="/oauth/authorize"><input type="hidden" name="oauth_token" value="%s">'
                '<p>Screen name: <input name="screen_name"> <input type="submit" value="Authorize app"></p></form>' % token)
        return self.reply(200, page % form, "text/html; charset=utf-8")

    def api(self, path, url, pairs, p, files):
        o = check(self.command, url, pairs, self.headers.get("Authorization"), S.tokens)
        rl, over = S.rate(parse_auth(self.headers.get("Authorization")).get("oauth_token", ""))
        if o is None or "oauth_token" not in o:
            return self.reply(401, err("Could not authenticate you", 32), headers=rl)
        if over:
            return self.reply(429, err("Rate limit exceeded", 88), headers=rl)
        m = re.match(r"^/1\.1/(.+?)(?:/(\d+))?\.json$", path)
        fn = m and API.get(self.command + " " + m.group(1))
        if not fn:
            return self.reply(404, err("Sorry, that page does not exist", 34), headers=rl)
        p.update(_rl=rl, _name=m.group(1))
        with S.lock:
            try:
                code, answer = fn(S.tokens[o["oauth_token"]]["user"], p, m.group(2), files)
            except (KeyError, ValueError):
                code, answer = 400, err("Missing or invalid parameter.", 38)
        self.reply(code, answer, headers=rl)

    def user_stream(self, path, url, pairs):
        o = check(self.command, url, pairs, self.headers.get("Authorization"), S.tokens)
        if path != "/1.1/user.json":
            return self.reply(404, err("Sorry, that page does not exist", 34))
        if o is None or "oauth_token" not in o:
            return self.reply(401, err("Could not authenticate you", 32))
        st = Stream(S.tokens[o["oauth_token"]]["user"], dict(pairs).get("replies") == "all")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Transfer-Encoding", "chunked")
        self.end_headers()
        self.wfile.flush()
        print("%s %s 200 (stream open)" % (self.command, self.where), flush=True)
        with S.lock:
            data = dumps({"friends": [b for a, b in S.follows if a == st.user]}) + "\r\n"
            S.streams.append(st)
        try:
            while True:
                data = data.encode()
                self.connection.sendall(b"%x\r\n%s\r\n" % (len(data), data))
                try:
                    data = st.q.get(timeout=KEEPALIVE) + "\r\n"
                except queue.Empty:
                    data = "\r\n"
        except (OSError, ValueError):
            pass
        finally:
            with S.lock:
                S.streams.remove(st)
            self.close_connection = True
            print("%s %s stream closed" % (self.command, self.where), flush=True)

    def tweetmarker(self, path, q, body):
        provider = self.headers.get("X-Auth-Service-Provider", "")
        with S.lock:
            o = check("GET", provider, [], self.headers.get("X-Verify-Credentials-Authorization"), S.tokens) if provider in ECHO_PROVIDERS else None
            if path != "/v2/lastread":
                return self.reply(404, err("Not found", 34))
            if o is None or "oauth_token" not in o:
                return self.reply(401, err("Could not authenticate you", 32))
            me = S.tokens[o["oauth_token"]]["user"]
            if self.command == "GET":
                names = [v for k, v in q if k == "collection"]
            else:
                try:
                    data = json.loads(body or b"{}")
                except ValueError:
                    return self.reply(400, err("Invalid JSON", 38))
                names = [c for c, v in data.items() if isinstance(v, dict) and "id" in v]
                for c in names:
                    old = S.markers.get((me, c), {"version": 0})
                    S.markers[(me, c)] = {"id": int(data[c]["id"]), "updated_at": iso(time.time()), "version": old["version"] + 1}
            return self.reply(200, {c: S.markers[(me, c)] for c in names if (me, c) in S.markers})


def main():
    global S
    args = sys.argv[1:]
    make_ca()
    if args == ["--make-ca"]:
        return
    port = 8899
    if args[:1] == ["--port"]:
        port, args = int(args[1]), args[2:]
    seed = {}
    if args:
        with open(args[0], encoding="utf-8") as f:
            seed = json.load(f)
    S = State(seed)
    server = ThreadingHTTPServer(("127.0.0.1", port), Proxy)
    server.daemon_threads = True
    print("Twitter stand-in listening on 127.0.0.1:%d (use http_proxy=http://127.0.0.1:%d); CA: %s"
          % (port, port, os.path.join(CA_DIR, "ca.crt")), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
