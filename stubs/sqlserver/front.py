#!/usr/bin/env python3
"""Stand-in for SQL Server: a front between psqlODBC and PostgreSQL.

It listens on 127.0.0.1:5432, answers "no" to SSL and GSS encryption requests, passes the login on
with its database name in lower case (so that Brims.dbo.X names the database it is in), and turns
the T-SQL that the code sends into PostgreSQL, outside quoted literals only:
  [Name]                                  -> "name"
  IF EXISTS (q) UPDATE ... ELSE INSERT ...  -> DO block with IF EXISTS (q) THEN ... ELSE ... END IF
  @@IDENTITY, SCOPE_IDENTITY()            -> lastval()
Parameters of prepared statements lose their declared types, so that PostgreSQL converts a
string parameter to the column's type as SQL Server does.
"""
import asyncio
import re
import struct
import sys

LISTEN_PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 5432
BACKEND_PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 5433

SSL_REQUEST = 80877103
GSSENC_REQUEST = 80877104
CANCEL_REQUEST = 80877102

LITERAL = re.compile(r"'(?:[^']|'')*'")
PLACEHOLDER = re.compile(r"\x00(\d+)\x00")
BRACKETED = re.compile(r"\[([^\]]+)\]")
IDENTITY = re.compile(r"@@IDENTITY|SCOPE_IDENTITY\(\s*\)", re.I)
IF_EXISTS = re.compile(r"^\s*IF\s+EXISTS\s*\(", re.I)
ELSE = re.compile(r"\bELSE\b", re.I)


def translate(sql):
    literals = []

    def hide(m):
        literals.append(m.group(0))
        return "\x00%d\x00" % (len(literals) - 1)

    code = LITERAL.sub(hide, sql)
    code = BRACKETED.sub(lambda m: '"%s"' % m.group(1).lower(), code)
    code = IDENTITY.sub("lastval()", code)
    code = translate_upsert(code)
    return PLACEHOLDER.sub(lambda m: literals[int(m.group(1))], code)


def translate_upsert(code):
    m = IF_EXISTS.match(code)
    if not m:
        return code
    depth, end = 1, m.end()
    while depth and end < len(code):
        depth += {"(": 1, ")": -1}.get(code[end], 0)
        end += 1
    rest = code[end:]
    parts = ELSE.split(rest, 1)
    if depth or len(parts) != 2:
        return code
    return "DO $frims$BEGIN IF EXISTS (%s THEN %s; ELSE %s; END IF; END$frims$" % (
        code[m.end():end], parts[0].strip(), parts[1].strip().rstrip(";"))


def cstrings(data):
    return data.split(b"\x00")


def rewrite(kind, body):
    if kind == b"Q":
        return translate(body[:-1].decode()).encode() + b"\x00"
    if kind == b"P":
        name, rest = body.split(b"\x00", 1)
        query, rest = rest.split(b"\x00", 1)
        count = struct.unpack("!h", rest[:2])[0]
        return (name + b"\x00" + translate(query.decode()).encode() + b"\x00" +
                struct.pack("!h", count) + b"\x00\x00\x00\x00" * count)
    return body


def startup(body):
    words = cstrings(body[4:])
    for i in range(0, len(words) - 1, 2):
        if words[i] == b"database":
            words[i + 1] = words[i + 1].lower()
    return body[:4] + b"\x00".join(words)


async def pump(reader, writer):
    try:
        while True:
            data = await reader.read(65536)
            if not data:
                break
            writer.write(data)
            await writer.drain()
    finally:
        writer.close()


async def client_to_server(reader, writer):
    try:
        while True:
            kind = await reader.readexactly(1)
            length = struct.unpack("!I", await reader.readexactly(4))[0]
            body = rewrite(kind, await reader.readexactly(length - 4))
            writer.write(kind + struct.pack("!I", len(body) + 4) + body)
            await writer.drain()
    except (asyncio.IncompleteReadError, ConnectionError):
        pass
    finally:
        writer.close()


async def handle(reader, writer):
    try:
        while True:
            length = struct.unpack("!I", await reader.readexactly(4))[0]
            body = await reader.readexactly(length - 4)
            code = struct.unpack("!I", body[:4])[0]
            if code in (SSL_REQUEST, GSSENC_REQUEST):
                writer.write(b"N")
                await writer.drain()
                continue
            break
        if code != CANCEL_REQUEST:
            body = startup(body)
        back_reader, back_writer = await asyncio.open_connection("127.0.0.1", BACKEND_PORT)
        back_writer.write(struct.pack("!I", len(body) + 4) + body)
        await back_writer.drain()
    except (asyncio.IncompleteReadError, ConnectionError):
        writer.close()
        return
    await asyncio.gather(client_to_server(reader, back_writer), pump(back_reader, writer))


async def main():
    server = await asyncio.start_server(handle, "127.0.0.1", LISTEN_PORT)
    async with server:
        await server.serve_forever()


if __name__ == "__main__":
    asyncio.run(main())
