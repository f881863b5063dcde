#!/usr/bin/env python3
"""Stand-in for the syncpoint REST server that RestApi (SYNCNELClientCore) talks to.

The real server can't be had here. This one does its work for the calls RestApi makes and nothing
more: sessions, a user's syncpoints, folder contents, design templates and the login screen. It
listens over HTTPS on 127.0.0.1 with a self-signed certificate that it makes at start (openssl),
and keeps what is uploaded in memory while it runs.

    python3 stubs/syncnel_server.py DATA.json [--port N]
        [--software-key KEY --software-secret SECRET]

It prints "listening on 127.0.0.1:PORT" when ready (port 0, the default, takes a free one).
Point the program at it with its Server setting "127.0.0.1:PORT".

DATA.json holds the users, and the syncpoints with their folder trees; a design_template names a
zip file, relative to DATA.json:
    {"users": {"alice": "secret"},
     "syncpoints": [{"id": 1, "name": "Sales", "users": ["alice"],
                     "root": {"id": 10, "title": "", "children": [
                         {"id": 11, "title": "Shop", "design_template": "shop.zip"},
                         {"id": 12, "title": "price.pdf", "content_type": "file"}]}}]}
"""
import argparse
import base64
import hashlib
import hmac
import json
import os
import re
import secrets
import ssl
import subprocess
import tempfile
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def token_parts(header):
    """Splits a Base64 "timestamp&key&hmac" token; None when it is not one."""
    try:
        parts = base64.b64decode(header or "", validate=True).decode("ascii").split("&")
    except ValueError:
        return None
    return parts if len(parts) == 3 else None


def signed(parts, secret):
    expected = hmac.new(secret.encode("utf-8"), parts[0].encode("utf-8"), hashlib.sha1).hexdigest()
    return hmac.compare_digest(parts[2], expected)


class Store:
    def __init__(self, path, software_key, software_secret):
        with open(path, encoding="utf-8") as f:
            data = json.load(f)
        self.folder = os.path.dirname(os.path.abspath(path))
        self.software = (software_key, software_secret)
        self.users = data["users"]
        self.syncpoints = {sp["id"]: sp for sp in data["syncpoints"]}
        self.nodes = {}  # (syncpoint id, content id) -> node
        self.templates = {}  # (syncpoint id, content id) -> (zip bytes, updated)
        self.login_screens = {}  # user -> zip bytes
        self.sessions = {}  # access token -> (user, secret token)
        self.lock = threading.Lock()
        for sp in self.syncpoints.values():
            self.add(sp["id"], sp["root"], None, "/")

    def add(self, sp, node, parent, path):
        node.setdefault("content_type", "folder")
        node.update(parent_id=parent, content_path=path)
        self.nodes[(sp, node["id"])] = node
        template = node.pop("design_template", None)
        if template:
            with open(os.path.join(self.folder, template), "rb") as f:
                self.templates[(sp, node["id"])] = (f.read(), int(time.time()))
        for child in node.get("children", []):
            self.add(sp, child, node["id"], path.rstrip("/") + "/" + child["title"])

    def content(self, sp, node, children=True):
        result = {key: node[key] for key in ("id", "title", "content_type", "parent_id", "content_path")}
        result["syncpoint_id"] = sp
        template = self.templates.get((sp, node["id"]))
        result["design_template"] = template and {
            "hash": hashlib.sha1(template[0]).hexdigest(), "size": len(template[0]), "updated": template[1]}
        if children:
            result["children"] = [self.content(sp, child, False) for child in node.get("children", [])]
        return result

    def syncpoint(self, sp):
        types = [node["content_type"] for (s, _), node in self.nodes.items() if s == sp["id"]]
        return {"id": sp["id"], "name": sp["name"], "contents_root_id": sp["root"]["id"],
                "content_folder_count": types.count("folder"), "content_file_count": types.count("file"),
                "content_url_count": types.count("url")}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def do_DELETE(self):
        self.route("DELETE")

    def send(self, status, body, content_type="application/json"):
        if not isinstance(body, bytes):
            body = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        # one request a connection, so a restarted server leaves the client no stale connection
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)

    def fail(self, status, message):
        self.send(status, {"success": False, "code": status, "message": message})

    def ok(self, body=None):
        self.send(200, {"success": True, "code": 200, "message": "OK", "body": body or {}})

    def read_body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def uploaded_file(self):
        """The one part of the multipart/form-data body that RestApi sends."""
        boundary = re.search(r"boundary=(\S+)", self.headers.get("Content-Type", "")).group(1).encode()
        part = self.read_body().split(b"--" + boundary)[1]
        return part.split(b"\r\n\r\n", 1)[1][:-2]

    def route(self, method):
        store = self.server.store
        path = self.path.split("?")[0].strip("/")
        software = token_parts(self.headers.get("X-SYNCNEL-SOFTWARE-TOKEN"))
        if not software or software[1] != store.software[0] or not signed(software, store.software[1]):
            return self.fail(401, "invalid software token")

        match = re.fullmatch(r"api/users/([^/]+)/session", path)
        if match and method == "POST":
            password = json.loads(self.read_body() or b"{}").get("password")
            if store.users.get(match.group(1)) != password:
                return self.fail(401, "wrong user or password")
            access, secret = secrets.token_hex(16), secrets.token_hex(16)
            with store.lock:
                store.sessions[access] = (match.group(1), secret)
            return self.ok({"tokens": {"access_token": access, "secret_token": secret}})

        auth = token_parts(self.headers.get("X-Syncboard-Auth-Token"))
        session = auth and store.sessions.get(auth[1])
        if not session or not signed(auth, session[1]):
            return self.fail(401, "invalid session")
        user = session[0]

        match = re.fullmatch(r"api/users/([^/]+)/(session|syncpoints|login_screen)", path)
        if match:
            if match.group(1) != user:
                return self.fail(401, "another user's session")
            if match.group(2) == "session":
                return self.ok()
            if match.group(2) == "syncpoints":
                return self.ok({"syncpoints": [store.syncpoint(sp) for sp in store.syncpoints.values()
                                               if user in sp["users"]]})
            if method == "POST":
                store.login_screens[user] = self.uploaded_file()
                return self.ok()
            if user not in store.login_screens:
                return self.fail(404, "no login screen")
            return self.send(200, store.login_screens[user], "application/zip")

        match = re.fullmatch(r"api/syncpoints/(\d+)/contents/(\d+)(/design_template)?", path)
        key = match and (int(match.group(1)), int(match.group(2)))
        if not match or key not in store.nodes or user not in store.syncpoints[key[0]]["users"]:
            return self.fail(404, "no such content")
        if not match.group(3):
            return self.ok({"content": store.content(key[0], store.nodes[key])})
        if method == "POST":
            with store.lock:
                store.templates[key] = (self.uploaded_file(), int(time.time()))
            return self.ok()
        if key not in store.templates:
            return self.fail(404, "no design template")
        if method == "DELETE":
            with store.lock:
                del store.templates[key]
            return self.ok()
        return self.send(200, store.templates[key][0], "application/zip")


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the syncpoint REST server.")
    parser.add_argument("data")
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--software-key", default="YOUR_API_KEY")
    parser.add_argument("--software-secret", default="YOUR_API_SECRET")
    args = parser.parse_args()

    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.store = Store(args.data, args.software_key, args.software_secret)
    with tempfile.TemporaryDirectory() as folder:
        cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2", "-subj",
                        "/CN=127.0.0.1", "-keyout", key, "-out", cert], check=True, capture_output=True)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
