#!/usr/bin/env python3
"""Stand-in for SQL Server: a TDS 7.4 front over SQLite, on 127.0.0.1.

It serves what Mono's System.Data.SqlClient sends for the spooler and its SqlCommandBuilder, and
no more: PRELOGIN (no encryption), LOGIN7, SQL batches of one statement, the builder's schema
query, sp_executesql with int, nvarchar and datetime parameters, and transactions. The data is
kept in DATA/sqlserver.db; a new file gets the tables of MyDataSpooler/sql/MyData.sql, with
IDENTITY, NVARCHAR(MAX) and DATETIME mapped for SQLite.

Usage: sqlserver.py [PORT [DATA]]   (else SQLSERVER_PORT, default 1433; STUBS_DATA, default stubs/data)
"""
import os
import re
import socketserver
import sqlite3
import struct
import sys
from datetime import datetime, timedelta

HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("SQLSERVER_PORT", "1433"))
DATA = sys.argv[2] if len(sys.argv) > 2 else os.environ.get("STUBS_DATA", os.path.join(HERE, "data"))
DB = os.path.join(DATA, "sqlserver.db")
SCHEMA = os.path.join(HERE, "..", "MyDataSpooler", "sql", "MyData.sql")

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
EPOCH = datetime(1900, 1, 1)
TXN = b"\x08" + b"\x01" * 8  # the transaction descriptor, as B_VARBYTE
INTN, DATETIMN, NVARCHAR, NTEXT, BITN = 0x26, 0x6F, 0xE7, 0x63, 0x68


def ucs2(s):
    return s.encode("utf-16-le")


def b_varchar(s):
    return bytes([len(ucs2(s)) // 2]) + ucs2(s)


def us_varchar(s):
    return struct.pack("<H", len(ucs2(s)) // 2) + ucs2(s)


def token(kind, payload):
    return bytes([kind]) + struct.pack("<H", len(payload)) + payload


def envchange(kind, new, old):
    return token(0xE3, bytes([kind]) + new + old)


def done(status=0, count=0, cmd=0, kind=0xFD):
    return struct.pack("<BHHQ", kind, status, cmd, count)


def error(message, kind=0xFD):
    return token(0xAA, struct.pack("<iBB", 50000, 1, 16) + us_varchar(message) + b_varchar("stand-in")
                 + b_varchar("") + struct.pack("<i", 1)) + done(0x02, kind=kind)


def prelogin():
    options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
    head, body, start = b"", b"", 5 * len(options) + 1
    for kind, value in options:
        head += struct.pack(">BHH", kind, start + len(body), len(value))
        body += value
    return head + b"\xff" + body


LOGIN = (envchange(1, b_varchar("MyData"), b_varchar("master"))
         + envchange(7, b"\x05" + COLLATION, b"\x00")
         + token(0xAD, b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("stand-in") + bytes([16, 0, 0, 0]))
         + done())


def canonical(moment):
    return moment.strftime("%Y-%m-%d %H:%M:%S.") + "%03d" % (moment.microsecond // 1000)


def create_schema(db):
    with open(SCHEMA, encoding="utf-8") as f:
        sql = f.read()
    sql = re.sub(r"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", sql, flags=re.I)
    db.executescript(re.sub(r"NVARCHAR\s*\(\s*MAX\s*\)", "NTEXT", sql, flags=re.I))
    # DATETIME values are kept as 'yyyy-MM-dd HH:mm:ss.fff' text, however they were written, so
    # that a literal and the same value sent back as a parameter compare equal.
    for (table,) in db.execute("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'").fetchall():
        cols = [c[1] for c in db.execute("PRAGMA table_info([%s])" % table) if c[2].upper() == "DATETIME"]
        sets = ", ".join("[%s] = strftime('%%Y-%%m-%%d %%H:%%M:%%f', [%s])" % (c, c) for c in cols)
        for name, event in (("INS", "INSERT"), ("UPD", "UPDATE OF " + ", ".join(cols))):
            if cols:
                db.execute("CREATE TRIGGER [%s_%s] AFTER %s ON [%s] BEGIN UPDATE [%s] SET %s WHERE rowid = NEW.rowid; END"
                           % (table, name, event, table, table, sets))


def type_info(decl):
    if decl in ("INT", "INTEGER", "BIGINT"):
        size = 8 if decl == "BIGINT" else 4
        return bytes([INTN, size]), size
    if decl == "DATETIME":
        return bytes([DATETIMN, 8]), "datetime"
    sized = re.match(r"NVARCHAR\((\d+)\)", decl)
    if sized:
        return bytes([NVARCHAR]) + struct.pack("<H", 2 * int(sized.group(1))) + COLLATION, "nvarchar"
    return bytes([NVARCHAR, 0xFF, 0xFF]) + COLLATION, "plp"


def encode(kind, value):
    if value is None:
        return {"nvarchar": b"\xff\xff", "plp": b"\xff" * 8}.get(kind, b"\x00")
    if kind in (4, 8):
        return bytes([kind]) + int(value).to_bytes(kind, "little", signed=True)
    if kind == "datetime":
        moment = datetime.fromisoformat(str(value))
        micro = (moment.hour * 3600 + moment.minute * 60 + moment.second) * 10 ** 6 + moment.microsecond
        return b"\x08" + struct.pack("<iI", (moment.date() - EPOCH.date()).days, (micro * 3 + 5000) // 10000)
    data = ucs2(str(value))
    if kind == "nvarchar":
        return struct.pack("<H", len(data)) + data
    return struct.pack("<Q", len(data)) + (struct.pack("<I", len(data)) + data if data else b"") + b"\x00" * 4


def read_value(p, i):
    kind = p[i]
    if kind in (INTN, BITN, DATETIMN):
        size = p[i + 2]
        raw, i = p[i + 3:i + 3 + size], i + 3 + size
        if not size:
            return None, i
        if kind == DATETIMN:
            days, ticks = struct.unpack("<iI", raw)
            return canonical(EPOCH + timedelta(days=days, milliseconds=(ticks * 10 + 1) // 3)), i
        return int.from_bytes(raw, "little", signed=kind == INTN), i
    if kind == NTEXT:
        size, i = struct.unpack_from("<i", p, i + 10)[0], i + 14
        return (None, i) if size < 0 else (p[i:i + size].decode("utf-16-le"), i + size)
    if kind != NVARCHAR:
        raise ValueError("parameter type 0x%02X is not served" % kind)
    maxlen, i = struct.unpack_from("<H", p, i + 1)[0], i + 8
    if maxlen != 0xFFFF:
        size, i = struct.unpack_from("<H", p, i)[0], i + 2
        return (None, i) if size == 0xFFFF else (p[i:i + size].decode("utf-16-le"), i + size)
    total, i = struct.unpack_from("<Q", p, i)[0], i + 8
    if total == 0xFFFFFFFFFFFFFFFF:
        return None, i
    data = b""
    while True:
        size, i = struct.unpack_from("<I", p, i)[0], i + 4
        if not size:
            return data.decode("utf-16-le"), i
        data, i = data + p[i:i + size], i + size


class Connection(socketserver.BaseRequestHandler):
    def handle(self):
        self.db = sqlite3.connect(DB, timeout=30, isolation_level=None)
        self.packet = 0
        try:
            while True:
                kind, payload = self.receive()
                if kind is None:
                    return
                try:
                    if kind == 0x12:
                        self.send(prelogin())
                    elif kind == 0x10:
                        self.send(LOGIN)
                    elif kind == 0x01:
                        self.batch(payload[struct.unpack_from("<I", payload)[0]:].decode("utf-16-le"))
                    elif kind == 0x03:
                        self.rpc(payload)
                    elif kind == 0x0E:
                        self.transaction(struct.unpack_from("<H", payload, struct.unpack_from("<I", payload)[0])[0])
                    elif kind == 0x06:
                        self.send(done(0x20))
                    else:
                        self.send(error("message type 0x%02X is not served" % kind))
                except (sqlite3.Error, ValueError, struct.error) as ex:
                    self.send(error(str(ex), 0xFE if kind == 0x03 else 0xFD))
        finally:
            self.db.close()

    def receive_exactly(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def receive(self):
        kind, payload = None, b""
        while True:
            header = self.receive_exactly(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.receive_exactly(length - 8) or b""
            if status & 0x01:
                return kind, payload

    def send(self, data):
        for start in range(0, max(len(data), 1), 4088):
            chunk = data[start:start + 4088]
            self.packet = (self.packet + 1) % 256
            last = 1 if start + 4088 >= len(data) else 0
            self.request.sendall(struct.pack(">BBHHBB", 0x04, last, len(chunk) + 8, 0, self.packet, 0) + chunk)

    def batch(self, sql):
        schema = re.search(r"SET FMTONLY ON;(.*?)\s*SET FMTONLY OFF", sql, re.S | re.I)
        self.query(schema.group(1) if schema else sql, {}, schema is not None, 0xFD)

    def rpc(self, p):
        i = struct.unpack_from("<I", p)[0]
        size = struct.unpack_from("<H", p, i)[0]
        i += 6 if size == 0xFFFF else 4 + 2 * size
        values = []
        while i < len(p):
            name, i = p[i + 1:i + 1 + 2 * p[i]].decode("utf-16-le"), i + 2 + 2 * p[i]
            value, i = read_value(p, i)
            values.append((name.lstrip("@"), value))
        self.query(values[0][1], dict(values[2:]), False, 0xFE)

    def transaction(self, request):
        if request == 5:
            self.db.execute("BEGIN")
            return self.send(envchange(8, TXN, b"\x00") + done())
        if self.db.in_transaction:
            self.db.execute("COMMIT" if request == 7 else "ROLLBACK")
        self.send(envchange(9 if request == 7 else 10, b"\x00", TXN) + done())

    def query(self, sql, params, schema, kind):
        cur = self.db.execute(sql.strip().rstrip(";"), params)
        if cur.description is None:
            return self.send(done(0x10, max(cur.rowcount, 0), 0, kind))
        rows, description = [] if schema else cur.fetchall(), cur.description
        cur.close()
        table = re.search(r"\bFROM\s+\[?(\w+)\]?", sql, re.I)
        declared = {c[1].upper(): (c[2].upper(), c[5]) for c in self.db.execute(
            "PRAGMA table_info([%s])" % table.group(1))} if table else {}
        cols = []
        for n, d in enumerate(description):
            found = [r[n] for r in rows if r[n] is not None]
            decl, key = declared.get(d[0].upper(), ("BIGINT" if found and isinstance(found[0], int) else "NTEXT", 0))
            cols.append((d[0], decl, key) + type_info(decl))
        out = b"\x81" + struct.pack("<H", len(cols)) + b"".join(
            struct.pack("<IH", 0, 0x11 if key and decl == "INTEGER" else 0x09) + info + b_varchar(name)
            for name, decl, key, info, _ in cols)
        if schema:
            out += token(0xA4, b"\x01" + us_varchar(table.group(1)))
            out += token(0xA5, b"".join(bytes([n + 1, 1, 0x08 if c[2] else 0]) for n, c in enumerate(cols)))
        for row in rows:
            out += b"\xd1" + b"".join(encode(c[4], v) for c, v in zip(cols, row))
        self.send(out + done(0x10, len(rows), 0xC1, kind))


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    os.makedirs(DATA, exist_ok=True)
    if not os.path.exists(DB):
        with sqlite3.connect(DB) as db:
            create_schema(db)
    print("SQL Server stand-in on 127.0.0.1,%d, data in %s" % (PORT, DB), flush=True)
    Server(("127.0.0.1", PORT), Connection).serve_forever()
