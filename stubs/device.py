#!/usr/bin/env python3
"""Stand-in for the network device's web page, not the device itself.

Serves GET /!mod clr on 127.0.0.1 by HTTP Basic authentication, its body the module table read
afresh from TABLE on each request, so that it can be changed between polls:
    python3 stubs/device.py TABLE [PORT [USER PASSWORD]]    (defaults: 80, admin, admin)
"""
import base64
import http.server
import sys
import urllib.parse

table = sys.argv[1]
port = int(sys.argv[2]) if len(sys.argv) > 2 else 80
user, password = sys.argv[3:5] if len(sys.argv) > 4 else ("admin", "admin")
expected = "Basic " + base64.b64encode(f"{user}:{password}".encode()).decode()


class Page(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if urllib.parse.unquote(self.path) != "/!mod clr":
            self.send_error(404)
        elif self.headers.get("Authorization") != expected:
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="device"')
            self.end_headers()
        else:
            with open(table, "rb") as f:
                body = f.read()
            self.send_response(200)
            self.send_header("Content-Type", "text/plain")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)


http.server.HTTPServer(("127.0.0.1", port), Page).serve_forever()
