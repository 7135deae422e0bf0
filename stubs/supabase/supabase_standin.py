#!/usr/bin/env python3
"""Stand-in for Miletec's Supabase project (sign-in, device slots, church name, release feed).

The real server is the church account service the program signs in against: GoTrue's password and
refresh grants (/auth/v1/token), the device-slot functions of its database (/rest/v1/rpc/...) and two
edge functions (/functions/v1/church-name, /functions/v1/release-current). This stand-in answers the
same requests on loopback only, for the accounts, church name and current release it is started with.
Sign-in and refresh are real: it issues random tokens, rotates refresh tokens and checks every bearer.

The device-slot claim is the product's licence check, and it stays in force here: every claim is
refused with the licence server's answer ({"held": false}); the account's computers can be listed.
No setting, date, account or flag changes that. A slot can be released.

    python3 stubs/supabase/supabase_standin.py --port 54321 --anon-key local-stand-in \
        --account pastor@church.org "a password" --device pastor@church.org desk-1 "Church desktop" \
        --church "Grace Chapel" --release 1.0.0 https://example.org/miletec.msi

--port 0 takes a free port; the first line printed names the address it listens at.
"""

import argparse
import json
import secrets
import sys
import threading
import time
import uuid
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

ACCESS_SECONDS = 3600


def iso(moment):
    return datetime.fromtimestamp(moment, timezone.utc).isoformat().replace("+00:00", "Z")


class State:
    def __init__(self, args):
        self.lock = threading.Lock()
        self.anon_key = args.anon_key
        self.users = {}       # email -> {"id", "email", "password"}
        self.devices = {}     # user id -> {device id -> {"label", "last_seen"}}
        self.access = {}      # access token -> (user id, expires at)
        self.refresh = {}     # refresh token -> user id (removed when used)
        self.church = args.church
        self.release = args.release
        self.notes = args.notes
        self.released_at = args.released_at or iso(time.time())
        for email, password in args.account or []:
            user = {"id": str(uuid.uuid4()), "email": email.strip().lower(), "password": password}
            self.users[user["email"]] = user
            self.devices[user["id"]] = {}
        for email, device_id, label in args.device or []:
            user = self.users.get(email.strip().lower())
            if user is None:
                sys.exit(f"--device names {email}, which is not an --account")
            self.devices[user["id"]][device_id] = {"label": label, "last_seen": iso(time.time())}

    def issue(self, user):
        access, refresh = secrets.token_urlsafe(32), secrets.token_urlsafe(24)
        expires_at = int(time.time()) + ACCESS_SECONDS
        self.access[access] = (user["id"], expires_at)
        self.refresh[refresh] = user["id"]
        return {
            "access_token": access, "token_type": "bearer", "expires_in": ACCESS_SECONDS,
            "expires_at": expires_at, "refresh_token": refresh,
            "user": {"id": user["id"], "email": user["email"]},
        }

    def user_by_id(self, user_id):
        return next((u for u in self.users.values() if u["id"] == user_id), None)


class Handler(BaseHTTPRequestHandler):
    server_version = "supabase-standin"
    protocol_version = "HTTP/1.1"

    def log_message(self, format, *args):
        pass

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def refuse(self, status, code, message):
        self.answer(status, {"code": status, "error_code": code, "msg": message})

    def body(self):
        if "chunked" in (self.headers.get("Transfer-Encoding") or "").lower():
            raw = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                chunk = self.rfile.read(size + 2)[:size]
                if size == 0:
                    break
                raw += chunk
        else:
            length = int(self.headers.get("Content-Length") or 0)
            raw = self.rfile.read(length) if length else b""
        try:
            value = json.loads(raw or b"{}")
        except ValueError:
            return None
        return value if isinstance(value, dict) else None

    def bearer(self, state):
        """The signed-in user a request's access token belongs to, or None."""
        header = self.headers.get("Authorization") or ""
        if not header.lower().startswith("bearer "):
            return None
        held = state.access.get(header[7:].strip())
        if held is None or held[1] <= time.time():
            return None
        return state.user_by_id(held[0])

    def do_GET(self):
        if urlsplit(self.path).path == "/auth/v1/health":
            self.answer(200, {"name": "GoTrue", "description": "Miletec's Supabase stand-in"})
        else:
            self.refuse(404, "not_found", "No such path.")

    def do_POST(self):
        state = self.server.state
        url = urlsplit(self.path)
        body = self.body()
        if self.headers.get("apikey") != state.anon_key:
            return self.refuse(401, "no_authorization", "Invalid API key.")
        if body is None:
            return self.refuse(400, "bad_json", "The body is not a JSON object.")
        with state.lock:
            if url.path == "/auth/v1/token":
                return self.token(state, parse_qs(url.query).get("grant_type", [""])[0], body)
            user = self.bearer(state)
            if user is None:
                return self.refuse(401, "bad_jwt", "Invalid or expired access token.")
            if url.path == "/rest/v1/rpc/claim_device_slot":
                # The licence server's answer to every claim: no slot for this computer.
                return self.answer(200, {"held": False})
            if url.path == "/rest/v1/rpc/list_device_slots":
                return self.answer(200, [{"device_id": k, "label": v["label"], "last_seen": v["last_seen"]}
                                         for k, v in state.devices[user["id"]].items()])
            if url.path == "/rest/v1/rpc/release_device_slot":
                return self.answer(200, state.devices[user["id"]].pop(body.get("device_id"), None) is not None)
            if url.path == "/functions/v1/church-name":
                return self.answer(200, {"known": state.church is not None, "church_name": state.church})
            if url.path == "/functions/v1/release-current":
                if state.release is None:
                    return self.answer(200, {"known": True, "version": "", "released_at": state.released_at,
                                             "download_url": "", "notes": ""})
                return self.answer(200, {"known": True, "version": state.release[0],
                                         "released_at": state.released_at,
                                         "download_url": state.release[1], "notes": state.notes})
            return self.refuse(404, "not_found", "No such path.")

    def token(self, state, grant, body):
        if grant == "password":
            user = state.users.get(str(body.get("email", "")).strip().lower())
            if user is None or user["password"] != body.get("password"):
                return self.refuse(400, "invalid_credentials", "Invalid login credentials")
            return self.answer(200, state.issue(user))
        if grant == "refresh_token":
            user_id = state.refresh.pop(str(body.get("refresh_token", "")), None)
            user = state.user_by_id(user_id) if user_id else None
            if user is None:
                return self.refuse(400, "refresh_token_not_found", "Invalid Refresh Token: Refresh Token Not Found")
            return self.answer(200, state.issue(user))
        return self.refuse(400, "validation_failed", "Unsupported grant type.")


def main():
    parser = argparse.ArgumentParser(description=__doc__.split("\n")[0])
    parser.add_argument("--port", type=int, default=54321)
    parser.add_argument("--anon-key", default="local-stand-in")
    parser.add_argument("--account", nargs=2, action="append", metavar=("EMAIL", "PASSWORD"))
    parser.add_argument("--device", nargs=3, action="append", metavar=("EMAIL", "DEVICE_ID", "LABEL"))
    parser.add_argument("--church")
    parser.add_argument("--release", nargs=2, metavar=("VERSION", "DOWNLOAD_URL"))
    parser.add_argument("--notes", default="")
    parser.add_argument("--released-at")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.state = State(args)
    print(f"listening on http://127.0.0.1:{server.server_address[1]}", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
