#!/usr/bin/env python3
"""Stand-in for the SMTP relays that the code sends through (port 25) and for smtp.office365.com
(port 587, STARTTLS, any login). Each message taken is kept as a JSON file in the folder given:
the port, whether it came over TLS, the login, the envelope sender and recipients, the subject, the
To and Cc headers and the decoded text body.

usage: smtpd.py FOLDER CERT KEY
"""
import json
import os
import ssl
import sys
import threading
import time
from email import message_from_bytes, policy

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class Keeper:
    def __init__(self, folder, port):
        self.folder = folder
        self.port = port
        self.lock = threading.Lock()
        self.count = 0

    async def handle_DATA(self, server, session, envelope):
        msg = message_from_bytes(envelope.content, policy=policy.default)
        body = msg.get_body(("plain", "html"))
        record = {
            "port": self.port,
            "tls": session.ssl is not None,
            "login": session.auth_data.decode() if isinstance(session.auth_data, bytes) else session.auth_data,
            "from": envelope.mail_from,
            "rcpt": envelope.rcpt_tos,
            "subject": str(msg["subject"] or ""),
            "to": str(msg["to"] or ""),
            "cc": str(msg["cc"] or ""),
            "body": body.get_content() if body is not None else "",
        }
        with self.lock:
            self.count += 1
            name = "%d-%d-%d" % (time.time_ns(), self.port, self.count)
        path = os.path.join(self.folder, name)
        with open(path + ".tmp", "w") as f:
            json.dump(record, f)
        os.rename(path + ".tmp", path + ".json")
        return "250 Message accepted for delivery"


def any_login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True, auth_data=auth_data.login)


def main():
    folder, cert, key = sys.argv[1:4]
    os.makedirs(folder, exist_ok=True)
    tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    tls.load_cert_chain(cert, key)
    # Mono's SmtpClient asks for TLS 1.0, whose handshake signs with SHA-1.
    tls.minimum_version = ssl.TLSVersion.TLSv1
    tls.set_ciphers("DEFAULT:@SECLEVEL=0")
    relay = Controller(Keeper(folder, 25), hostname="127.0.0.1", port=25)
    office = Controller(Keeper(folder, 587), hostname="127.0.0.1", port=587, server_hostname="smtp.office365.com",
                        tls_context=tls, require_starttls=True, authenticator=any_login, auth_require_tls=True)
    relay.start()
    office.start()
    threading.Event().wait()


if __name__ == "__main__":
    main()
