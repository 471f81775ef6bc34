"""Stand-in for the ad feed server (search.ilikeclick.com/search_xml.php) and the shops' image hosts.

Run as `python3 adfeed.py PORT` and used as the HTTP proxy (http_proxy=http://127.0.0.1:PORT), so
requests arrive with the whole URL. search_xml.php answers one <shopping> record for each product
in products.tsv whose name holds the query keyword, at most `max` of them, in the request's
charset; a .png path answers a blank placeholder image; anything else is 404.
"""
import os
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

# The children of a record, in the order the toolbar reads them.
TAGS = ("mall", "product", "price", "cupon", "delivery", "point", "card",
        "img_60", "img_100", "img_150", "img_200", "target_url")
PRODUCTS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "products.tsv")


def blank_png(size=60):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\0" + b"\xff" * 3 * size for _ in range(size))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


def feed(query):
    keyword = query.get("query", [""])[0]
    limit = int(query.get("max", ["50"])[0])
    charset = query.get("charset", ["utf-8"])[0]
    with open(PRODUCTS, encoding="utf-8") as f:
        products = [line.rstrip("\n").split("\t") for line in f if line.strip()]
    records = []
    for n, fields in enumerate(products, 1):
        if keyword and keyword in fields[1] and len(records) < limit:
            values = fields + ["http://img.shop.example/%d/%d.png" % (size, n) for size in (60, 100, 150, 200)]
            values.append("http://shop.example/item.php?id=%d&cat=%d" % (n, n % 10))
            records.append("<shopping>%s</shopping>" % "".join(
                "<%s>%s</%s>" % (tag, escape(value), tag) for tag, value in zip(TAGS, values)))
    xml = '<?xml version="1.0" encoding="%s"?>\n<result>%s</result>\n' % (charset, "".join(records))
    return xml.encode(charset), "text/xml; charset=" + charset


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path.endswith("/search_xml.php"):
            body, kind = feed(parse_qs(url.query))
        elif url.path.endswith(".png"):
            body, kind = blank_png(), "image/png"
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
