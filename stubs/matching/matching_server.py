#!/usr/bin/env python3
"""STAND-IN for the game's matching web server (matching.example and netmatching.example).

The real server can't be had. This one is an HTTP proxy that the clients reach through the
standard http_proxy setting, so the URLs in the code stay as they are. It cannot read the request
bodies (they are encrypted for the real server's key), so it answers from what it can see:

  submit_match      the next match id; records the caller's address
  fetch_submitted   the recorded addresses, one a line
  remove_match      forgets the caller's records
  notify_start      the caller's match id
  report_match      the number of '|'-separated player uids in the report
  regist_account    registers the caller: account type 1, starting rate 1500 ("type\\nrate\\n")
  get_account_info  the caller's "type\\nrate\\n" (type 0, rate 1000 before registering)
  issue_serial      a new serial XXXX-XXXX-XXXX-XXXX (0-9, A-Z), RSA PKCS#1 v1.5 encrypted for
                    the public key whose modulus the client's private-key XML names (or the one
                    given with --modulus/--exponent), base64 encoded

Run: python3 matching_server.py [--port N] [--modulus B64 --exponent B64]
It prints "listening on PORT" when ready, then one line for each request it answers.
"""
import argparse
import base64
import http.server
import secrets
import string
import sys
import threading
import urllib.parse

CLIENT_MODULUS = ("xcKnQaMwhT+7Fc3uF5zGSqygYv31LE/e9KCCQAe2tSfVZS/APqIKRhqD9vlqcprV+NtBzs50IYwDmDg7Fv9NpWgA1O9cOO+B"
                  "gFPeYCyMwcFK2YcnRbB5BEVuO/saVyttvK0vHi+Ax4eINnFJ7ZA56/mS6URZXOdy8wNe58IsZ/wOuFvtCPdOEbulmIPE6aP+"
                  "SXzwybZml7vB7kMwQdbMa91KzMlYz773UyGzTWzYxz/2nsXsM0DNZa2eTKuhHrIEqQ0nRKLCGYhF0fBGW30iUfya/mcwMcHT"
                  "FieBG5YbFtKRdR9BFKBOPSqJvwd8dTC72DSIEM/80i2mz/hIrfzICw==")
CLIENT_EXPONENT = "AQAB"


def rsa_encrypt(message, modulus, exponent):
    """RSA PKCS#1 v1.5 encryption (block type 2) of message for the key (modulus, exponent)."""
    n = int.from_bytes(base64.b64decode(modulus), "big")
    e = int.from_bytes(base64.b64decode(exponent), "big")
    k = (n.bit_length() + 7) // 8
    padding = bytes(secrets.randbelow(255) + 1 for _ in range(k - 3 - len(message)))
    block = b"\x00\x02" + padding + b"\x00" + message
    return pow(int.from_bytes(block, "big"), e, n).to_bytes(k, "big")


class State:
    def __init__(self, modulus, exponent):
        self.lock = threading.Lock()
        self.next_match = 1
        self.submitted = []      # (address, match id), in order
        self.accounts = {}       # address -> (type, rate)
        self.modulus = modulus
        self.exponent = exponent

    def answer(self, name, address, body):
        with self.lock:
            if name == "submit_match":
                match = self.next_match
                self.next_match += 1
                self.submitted.append((address, match))
                return str(match)
            if name == "fetch_submitted":
                return "".join(a + "\n" for a, _ in self.submitted)
            if name == "remove_match":
                self.submitted = [(a, m) for a, m in self.submitted if a != address]
                return "removed"
            if name == "notify_start_match":
                return str(max((m for a, m in self.submitted if a == address), default=0))
            if name == "report_match":
                return str(len(body.split("|")) - 2)
            if name == "regist_account":
                self.accounts[address] = (1, 1500.0)
            if name in ("regist_account", "get_account_info"):
                account_type, rate = self.accounts.get(address, (0, 1000.0))
                return "%d\n%g\n" % (account_type, rate)
            if name == "issue_serial":
                alphabet = string.digits + string.ascii_uppercase
                serial = "-".join("".join(secrets.choice(alphabet) for _ in range(4)) for _ in range(4))
                return base64.b64encode(rsa_encrypt(serial.encode(), self.modulus, self.exponent)).decode()
        return None


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        body = self.rfile.read(length).decode("utf-8", "replace")
        path = urllib.parse.urlparse(self.path).path
        name = path.rsplit("/", 1)[-1].replace("_interface.php", "")
        answer = self.server.state.answer(name, self.client_address[0], body)
        # Logged before answering, so the log keeps the order in which the clients got answers.
        print("%s %s -> %r" % (name, self.client_address[0], "404" if answer is None else answer[:40]), flush=True)
        # A 404 keeps the connection open like any answer: send_error would close it, and a client
        # that reuses its pooled connection then fails on its next request.
        data = (answer or "").encode()
        self.send_response(200 if answer is not None else 404)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8080)
    parser.add_argument("--modulus", default=CLIENT_MODULUS)
    parser.add_argument("--exponent", default=CLIENT_EXPONENT)
    args = parser.parse_args()
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.state = State(args.modulus, args.exponent)
    print("listening on %d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    sys.exit(main())
