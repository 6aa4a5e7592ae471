#!/usr/bin/env python3
"""Stand-in for the Entra ID directory's sign-in (token) and Microsoft Graph users services, for
runs and tests on this machine; it is not the real service.

Usage: python3 entra_directory.py PORT CLIENT_ID CLIENT_SECRET USERS_JSON
Issues a client-credentials token at POST /{tenant}/oauth2/v2.0/token only for the given client id
and secret, and serves the users of USERS_JSON (a JSON list) at GET /v1.0/users only to that token,
PAGE_SIZE to a page with an @odata.nextLink to the next page.
"""
import json, secrets, sys
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

PAGE_SIZE = 2
port, client_id, client_secret, users_file = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
with open(users_file, encoding="utf-8") as f:
    users = json.load(f)
token = secrets.token_urlsafe(24)


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())
        if not self.path.endswith("/oauth2/v2.0/token"):
            return self.reply(404, {"error": "not_found"})
        if form.get("grant_type") != ["client_credentials"] or form.get("client_id") != [client_id] or form.get("client_secret") != [client_secret]:
            return self.reply(401, {"error": "invalid_client"})
        self.reply(200, {"token_type": "Bearer", "expires_in": 3600, "access_token": token})

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/v1.0/users":
            return self.reply(404, {"error": {"code": "NotFound"}})
        if self.headers.get("Authorization") != f"Bearer {token}":
            return self.reply(401, {"error": {"code": "InvalidAuthenticationToken"}})
        skip = int(parse_qs(url.query).get("$skiptoken", ["0"])[0])
        page = {"value": users[skip:skip + PAGE_SIZE]}
        if skip + PAGE_SIZE < len(users):
            page["@odata.nextLink"] = f"http://{self.headers['Host']}/v1.0/users?$skiptoken={skip + PAGE_SIZE}"
        self.reply(200, page)


server = HTTPServer(("127.0.0.1", port), Handler)
print(f"Entra ID stand-in listening on http://127.0.0.1:{port}", flush=True)
server.serve_forever()
