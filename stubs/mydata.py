#!/usr/bin/env python3
"""Stand-in for the myDATA REST API of AADE, reached through the company's proxy script.

It serves http://127.0.0.1:PORT/myproxy.php with the call's name in fx (DEV=1 for the test site
is accepted), the call's own query parameters, and for a POST the XML body. Every answer is
computed from what was sent before; what was sent is kept in DATA/mydata.json.

Usage: mydata.py [PORT [DATA]]   (else MYDATA_PORT, default 8000; STUBS_DATA, default stubs/data)
"""
import hashlib
import json
import os
import sys
import threading
import xml.etree.ElementTree as ET
from datetime import datetime
from decimal import Decimal, InvalidOperation
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse
from xml.sax.saxutils import escape

INV = "http://www.aade.gr/myDATA/invoice/v1.0"
IC = "https://www.aade.gr/myDATA/incomeClassificaton/v1.0"
ET.register_namespace("N1", IC)

PORT = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("MYDATA_PORT", "8000"))
DATA = sys.argv[2] if len(sys.argv) > 2 else os.environ.get(
    "STUBS_DATA", os.path.join(os.path.dirname(os.path.abspath(__file__)), "data"))
STORE = os.path.join(DATA, "mydata.json")
LOCK = threading.Lock()


def load():
    if os.path.exists(STORE):
        with open(STORE, encoding="utf-8") as f:
            return json.load(f)
    return {"counter": 400001000000000, "invoices": []}


def save(db):
    os.makedirs(DATA, exist_ok=True)
    with open(STORE, "w", encoding="utf-8") as f:
        json.dump(db, f, indent=1)


def local(tag):
    return tag.rsplit("}", 1)[-1]


def kids(e, name):
    return [c for c in (e if e is not None else []) if local(c.tag) == name]


def kid(e, *path):
    for name in path:
        found = kids(e, name)
        e = found[0] if found else None
    return e


def text(e, *path):
    e = kid(e, *path)
    return (e.text or "").strip() if e is not None else ""


def num(s):
    try:
        return Decimal(s or "0")
    except InvalidOperation:
        return Decimal("NaN")


def new_mark(db):
    db["counter"] += 1
    return str(db["counter"])


def classifications(e, name):
    return [{"type": text(c, "classificationType"), "category": text(c, "classificationCategory"),
             "amount": text(c, "amount")} for c in kids(e, name)]


def error(message, code):
    return ("<statusCode>ValidationError</statusCode><errors><error><message>%s</message>"
            "<code>%s</code></error></errors>" % (escape(message), code))


def invoice_errors(inv):
    if not text(inv, "invoiceHeader", "series") or not text(inv, "invoiceHeader", "aa"):
        return "Series and aa of the invoice header are mandatory", 101
    if not text(inv, "issuer", "vatNumber"):
        return "Issuer vatNumber is mandatory", 102
    rows = kids(inv, "invoiceDetails")
    net, vat = sum(num(text(r, "netValue")) for r in rows), sum(num(text(r, "vatAmount")) for r in rows)
    summary = kid(inv, "invoiceSummary")
    tnet, tvat, tgross = (num(text(summary, n)) for n in ("totalNetValue", "totalVatAmount", "totalGrossValue"))
    if net != tnet or vat != tvat or tgross != tnet + tvat:
        return "Invoice totals do not match its rows", 103
    return None


def send_invoices(db, user, body):
    out = []
    for inv in kids(body, "invoice"):
        problem = invoice_errors(inv)
        if problem:
            out.append(error(*problem))
            continue
        header, issuer = kid(inv, "invoiceHeader"), text(inv, "issuer", "vatNumber")
        uid = hashlib.sha1("-".join([issuer, text(header, "issueDate"), text(inv, "issuer", "branch"),
                                     text(header, "invoiceType"), text(header, "series"),
                                     text(header, "aa")]).encode()).hexdigest().upper()
        mark = new_mark(db)
        summary = kid(inv, "invoiceSummary")
        db["invoices"].append({
            "mark": mark, "uid": uid, "user": user, "issuer": issuer,
            "counterpart": text(inv, "counterpart", "vatNumber"), "issueDate": text(header, "issueDate"),
            "net": text(summary, "totalNetValue"), "vat": text(summary, "totalVatAmount"),
            "income": classifications(summary, "incomeClassification"), "cancelled": False,
            "xml": ET.tostring(inv, encoding="unicode", default_namespace=INV)})
        out.append("<invoiceUid>%s</invoiceUid><invoiceMark>%s</invoiceMark><qrUrl>http://127.0.0.1:%d/qr/%s"
                   "</qrUrl><statusCode>Success</statusCode>" % (uid, mark, PORT, mark))
    return out


def find(db, mark):
    found = [i for i in db["invoices"] if i["mark"] == str(mark).strip()]
    if not found:
        return None, error("Invoice with mark %s not found" % mark, 201)
    if found[0]["cancelled"]:
        return None, error("Invoice with mark %s is cancelled" % mark, 202)
    return found[0], None


def send_marked(entry_name, mark_name, store):
    def handler(db, user, body):
        out = []
        for entry in kids(body, entry_name):
            inv, problem = find(db, text(entry, "invoiceMark"))
            if problem:
                out.append(problem)
                continue
            store(inv, entry)
            out.append("<%s>%s</%s><statusCode>Success</statusCode>" % (mark_name, new_mark(db), mark_name))
        return out
    return handler


def store_income(inv, entry):
    inv["income"] = [c for d in kids(entry, "invoicesIncomeClassificationDetails")
                     for c in classifications(d, "incomeClassificationDetailData")]


def store_expenses(inv, entry):
    inv["expenses"] = [c for d in kids(entry, "invoicesExpensesClassificationDetails")
                       for c in classifications(d, "expensesClassificationDetailData")]


def store_payments(inv, entry):
    inv["payments"] = [{"type": text(p, "type"), "amount": text(p, "amount")}
                       for p in kids(entry, "paymentMethodDetails")]


def cancel(db, user, query):
    inv, problem = find(db, query.get("mark", ""))
    if problem:
        return [problem]
    inv["cancelled"] = True
    return ["<cancellationMark>%s</cancellationMark><statusCode>Success</statusCode>" % new_mark(db)]


def response_doc(parts):
    return "<ResponseDoc>%s</ResponseDoc>" % "".join(
        "<response><index>%d</index>%s</response>" % (i, p) for i, p in enumerate(parts, 1))


def above(db, query):
    mark = int(query.get("mark", "0") or "0")
    return [i for i in db["invoices"] if int(i["mark"]) > mark]


def requested_doc(invoices):
    docs = []
    for i in invoices:
        e = ET.fromstring(i["xml"])
        for n, name in enumerate(("uid", "mark")):
            e.insert(n, ET.Element("{%s}%s" % (INV, name)))
            e[n].text = i[name]
        docs.append(ET.tostring(e, encoding="unicode", default_namespace=INV))
    return "<RequestedDoc xmlns=\"%s\"><invoicesDoc>%s</invoicesDoc></RequestedDoc>" % (INV, "".join(docs))


def transmitted(db, user, query):
    if "issuervat" in query:
        return "<RequestedProviderDoc xmlns=\"%s\">%s</RequestedProviderDoc>" % (INV, "".join(
            "<InvoiceProviderType><issuerVAT>%s</issuerVAT><invoiceProviderMark>%s</invoiceProviderMark>"
            "<invoiceUid>%s</invoiceUid></InvoiceProviderType>" % (i["issuer"], i["mark"], i["uid"])
            for i in above(db, query) if i["issuer"] == query["issuervat"]))
    return requested_doc(i for i in above(db, query) if i["user"] == user)


def docs(db, user, query):
    return requested_doc(i for i in above(db, query) if i["user"] != user)


def receiver_info(db, user, query):
    vat = query.get("vatNumber", "")
    return "<ReceiverInfoDoc xmlns=\"%s\"><vatNumber>%s</vatNumber>%s</ReceiverInfoDoc>" % (
        INV, escape(vat), "".join("<invoiceMark>%s</invoiceMark>" % i["mark"]
                                  for i in db["invoices"] if i["counterpart"] == vat))


def info(root, entry, own, e3=False):
    def handler(db, user, query):
        start, end = (datetime.strptime(query[k], "%d/%m/%Y").date() for k in ("dateFrom", "dateTo"))
        per_day = query.get("GroupedPerDay", "").lower() == "true"
        rows, days = [], {}
        for i in db["invoices"]:
            if (i["user"] == user) != own or not start <= datetime.strptime(i["issueDate"], "%Y-%m-%d").date() <= end:
                continue
            if per_day:  # one row a day, with the day's sums and no marks
                day = days.setdefault(i["issueDate"], [Decimal(0), Decimal(0)])
                day[0] += num(i["net"])
                day[1] += num(i["vat"])
                continue
            extra = "".join("<incomeClassification><classificationType>%s</classificationType><classificationCategory>"
                            "%s</classificationCategory><amount>%s</amount></incomeClassification>"
                            % tuple(escape(c[k]) for k in ("type", "category", "amount")) for c in i["income"]) if e3 else ""
            rows.append("<%s><mark>%s</mark><issueDate>%s</issueDate><netValue>%s</netValue><vatAmount>%s</vatAmount>"
                        "%s</%s>" % (entry, i["mark"], i["issueDate"], i["net"], i["vat"], extra, entry))
        rows += ["<%s><issueDate>%s</issueDate><netValue>%s</netValue><vatAmount>%s</vatAmount></%s>"
                 % (entry, d, net, vat, entry) for d, (net, vat) in sorted(days.items())]
        return "<%s xmlns=\"%s\">%s</%s>" % (root, INV, "".join(rows), root)
    return handler


POSTS = {
    "SendInvoices": send_invoices,
    "SendUnsignedInvoices": send_invoices,
    "SendIncomeClassification": send_marked("incomeInvoiceClassification", "classificationMark", store_income),
    "SendExpensesClassification": send_marked("expensesInvoiceClassification", "classificationMark", store_expenses),
    "SendPaymentsMethod": send_marked("paymentMethods", "paymentMethodMark", store_payments),
}
CANCELS = {"CancelInvoice", "CancelDeliveryNote"}
GETS = {
    "RequestTransmittedDocs": transmitted,
    "RequestDocs": docs,
    "RequestReceiverInfo": receiver_info,
    "RequestMyIncome": info("RequestedBookInfo", "bookInfo", True),
    "RequestMyExpenses": info("RequestedBookInfo", "bookInfo", False),
    "RequestVatInfo": info("RequestedVatInfo", "VatInfo", True),
    "RequestE3Info": info("RequestedE3Info", "E3Info", True, e3=True),
}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, mime="application/xml"):
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", mime + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Connection", "close")  # HTTP/1.0: no reuse of a connection this server closes
        self.end_headers()
        self.wfile.write(data)

    def handle_call(self, post):
        url = urlparse(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)) if post else b""
        user = self.headers.get("aade-user-id")
        if url.path != "/myproxy.php":
            return self.answer(404, "Not found", "text/plain")
        if not user or not self.headers.get("Ocp-Apim-Subscription-Key"):
            return self.answer(401, "Access denied due to missing user id or subscription key", "text/plain")
        fx = query.get("fx", "")
        if not ((post and (fx in POSTS or fx in CANCELS)) or (not post and fx in GETS)):
            return self.answer(404, "Unknown call '%s'" % fx, "text/plain")
        with LOCK:
            db = load()
            try:
                if fx in CANCELS:
                    result = response_doc(cancel(db, user, query))
                elif post:
                    result = response_doc(POSTS[fx](db, user, ET.fromstring(body)))
                else:
                    result = GETS[fx](db, user, query)
            except (ET.ParseError, KeyError, ValueError) as ex:
                return self.answer(400, "Bad request: %s" % ex, "text/plain")
            save(db)
        self.answer(200, '<?xml version="1.0" encoding="utf-8"?>' + result)

    def do_GET(self):
        self.handle_call(False)

    def do_POST(self):
        self.handle_call(True)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("myDATA stand-in on http://127.0.0.1:%d/myproxy.php, data in %s" % (PORT, DATA), flush=True)
    server.serve_forever()
