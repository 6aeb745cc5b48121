#!/usr/bin/env python3
"""Stand-in for the web sites that the two programs read (YourFileHost and its cdn, YouTube, the
patrol blog, the update page), which can't be reached here.

An HTTP proxy bound to 127.0.0.1: a GET for http://HOST/PATH?QUERY answers with the bytes of the file
FOLDER/HOST/PATH?QUERY (a path ending in '/' takes index.html), with its Content-Length, or 404 when
there is no such file. No pages are built in: they are what a user or a test puts in FOLDER.

Usage: python3 stubs/site_proxy.py PORT FOLDER   (PORT 0 takes a free port; the first line printed
names the port), then start a program with http_proxy=http://127.0.0.1:PORT
"""
import http.server
import os
import sys
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        path = url.path + ('index.html' if url.path.endswith('/') else '')
        if url.query:
            path += '?' + url.query
        try:
            with open(os.path.join(FOLDER, url.hostname or '', path.lstrip('/')), 'rb') as f:
                data = f.read()
        except OSError:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    FOLDER = sys.argv[2]
    server = http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    print('listening on', server.server_address[1], flush=True)
    server.serve_forever()
