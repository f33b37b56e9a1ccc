#!/usr/bin/env python3
"""Stand-in for the route API at https://api.samsara.com, a dispatch server: a small HTTPS server.

POST /v1/fleet/dispatch/routes takes a Route_Apply JSON and answers the route as Route_Prove JSON,
with a route id and job ids that it assigns and the dispatch jobs of the request; GET
/v1/fleet/dispatch/routes/{id} answers a route that it made; other paths get 404.

usage: server.py CERT KEY [PORT]
"""
import itertools
import json
import ssl
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

ROUTES_PATH = "/v1/fleet/dispatch/routes"
routes = {}
ids = itertools.count(1000)
lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, value=None):
        data = json.dumps(value if value is not None else {"message": "not found"}).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        if urlparse(self.path).path != ROUTES_PATH:
            self.rfile.read(length)
            return self.answer(404)
        try:
            route = json.loads(self.rfile.read(length) or b"{}")
        except ValueError:
            return self.answer(400, {"message": "the body is not JSON"})
        with lock:
            route_id = str(next(ids))
            route["id"] = route_id
            for job in route.get("dispatch_jobs") or []:
                job.update(id=str(next(ids)), dispatch_route_id=route_id, job_state="JobState_Scheduled")
            routes[route_id] = route
        self.answer(200, route)

    def do_GET(self):
        path = urlparse(self.path).path
        route = routes.get(path[len(ROUTES_PATH) + 1:]) if path.startswith(ROUTES_PATH + "/") else None
        self.answer(200, route) if route is not None else self.answer(404)

    def log_message(self, *args):
        pass


def main():
    cert, key = sys.argv[1:3]
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 443
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    tls.load_cert_chain(cert, key)
    server.socket = tls.wrap_socket(server.socket, server_side=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
