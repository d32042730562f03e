#!/usr/bin/env python3
"""Stand-in for the launcher's update server.

Serves a site folder over HTTP on 127.0.0.1. Every file under SITE/files is served as is, and
manifest.json is computed at each request from those files (path, size, SHA-256) plus what
SITE/site.json says: Version, Server, Port, the OnlyIfMissing names and the News items.

Usage: update_server.py SITE PORT
"""
import functools
import hashlib
import http.server
import json
import os
import sys


def manifest(site):
    with open(os.path.join(site, "site.json"), encoding="utf-8") as f:
        data = json.load(f)
    root = os.path.join(site, "files")
    files = []
    for folder, _, names in os.walk(root):
        for name in sorted(names):
            full = os.path.join(folder, name)
            path = os.path.relpath(full, root).replace(os.sep, "/")
            with open(full, "rb") as f:
                content = f.read()
            files.append({"Path": path, "Size": len(content), "Sha256": hashlib.sha256(content).hexdigest(),
                          "OnlyIfMissing": path in data.get("OnlyIfMissing", [])})
    return {"Version": data["Version"], "Server": data["Server"], "Port": data["Port"],
            "Files": files, "News": data.get("News", [])}


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        if self.path.split("?")[0] != "/manifest.json":
            return super().do_GET()
        body = json.dumps(manifest(self.directory)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    site, port = sys.argv[1], int(sys.argv[2])
    handler = functools.partial(Handler, directory=os.path.abspath(site))
    http.server.ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()
