#!/usr/bin/env python3
"""Stand-in for the SmsTools provider's API, which can't be reached here.

Usage: smsgatewayapi.py COMMAND... -- runs COMMAND with HTTPS_PROXY pointing at this stand-in, which
answers CONNECT HOST:443 with TLS under a self-signed certificate (SSL_CERT_FILE) and
appends each message it is sent to the file in SMS_OUTBOX as one JSON line; exits with COMMAND's status."""
import http.server, json, os, ssl, subprocess, sys, tempfile, threading

HOST = "api.smsgatewayapi.com"


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_CONNECT(self):
        if self.path != HOST + ":443":
            self.send_error(403)
            return
        self.send_response(200)
        self.end_headers()
        Handler(TLS.wrap_socket(self.connection, server_side=True), self.client_address, self.server)
        self.close_connection = True

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path != "/v1/message/send":
            return self.reply(404, {"error": "not found"})
        client_id, secret = self.headers.get("X-Client-Id"), self.headers.get("X-Client-Secret")
        if not client_id or not secret:
            return self.reply(401, {"error": "missing client credentials"})
        sms = json.loads(body)
        line = json.dumps({"clientId": client_id, "to": sms["to"], "sender": sms["sender"],
                           "message": sms["message"]}, ensure_ascii=False)
        with open(os.environ["SMS_OUTBOX"], "a", encoding="utf-8") as outbox:
            outbox.write(line + "\n")
        print("smsgatewayapi:", line, flush=True)
        self.reply(200, {"status": "sent"})

    def reply(self, code, obj):
        data = json.dumps(obj).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


tmp = tempfile.mkdtemp()
cert, key = os.path.join(tmp, "cert.pem"), os.path.join(tmp, "key.pem")
subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-keyout", key,
                "-out", cert, "-subj", "/CN=" + HOST, "-addext", "subjectAltName=DNS:" + HOST],
               check=True, capture_output=True)
TLS = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
TLS.load_cert_chain(cert, key)
os.environ.setdefault("SMS_OUTBOX", os.path.join(tmp, "outbox.jsonl"))
server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Handler)
threading.Thread(target=server.serve_forever, daemon=True).start()
env = dict(os.environ, HTTPS_PROXY="http://127.0.0.1:%d" % server.server_address[1], SSL_CERT_FILE=cert)
sys.exit(subprocess.run(sys.argv[1:], env=env).returncode)
