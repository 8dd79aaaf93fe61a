#!/usr/bin/env python3
"""Stand-in for the ixbeno.example client server, which can't be had here.

Serves over HTTPS on 127.0.0.1:443, as ixbeno.example:
  /client/manifest.json          made at each request from the files under --client
  /client/<path>                 each of those files
  /client/launcher-latest.json   with --launcher: {build, file, sha256, size}
  /client/Vibe90Setup-<digits>.exe  with --launcher: that file
Anything else is 404. At its first start it makes a self-signed certificate for ixbeno.example with
openssl (kept in /var/lib/ixbeno-stub); at each start it has Mono trust it (cert-sync, system store) and
maps ixbeno.example to 127.0.0.1 in /etc/hosts. Needs root.

  python3 stubs/ixbeno_server.py --client DIR --version V --server HOST:PORT --password P [--launcher FILE --build B]
"""
import argparse, hashlib, http.server, json, os, ssl, subprocess, sys

HOST = "ixbeno.example"


def sha256(path):
    with open(path, "rb") as f:
        return hashlib.sha256(f.read()).hexdigest()


def client_files(root):
    files = {}
    for top, _, names in os.walk(root):
        for name in names:
            full = os.path.join(top, name)
            files[os.path.relpath(full, root).replace(os.sep, "/")] = full
    return files


def trust_and_map():
    # One certificate for good: Mono's store keeps every one it was given, and an older one
    # of the same name fails the check of a newer.
    folder = "/var/lib/ixbeno-stub"
    os.makedirs(folder, exist_ok=True)
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    if not os.path.exists(key):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30",
                        "-subj", "/CN=" + HOST, "-addext", "subjectAltName=DNS:" + HOST,
                        "-keyout", key, "-out", cert], check=True, capture_output=True)
    subprocess.run(["cert-sync", cert], check=True, capture_output=True)
    line = "127.0.0.1 " + HOST
    with open("/etc/hosts") as f:
        mapped = line in [l.strip() for l in f]
    if not mapped:
        with open("/etc/hosts", "a") as f:
            f.write("\n" + line + "\n")
    return cert, key


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--client", required=True)
    p.add_argument("--version", required=True)
    p.add_argument("--server", required=True)
    p.add_argument("--password", required=True)
    p.add_argument("--launcher")
    p.add_argument("--build")
    a = p.parse_args()
    host, port = a.server.rsplit(":", 1)
    setup = None
    if a.launcher:
        setup = "Vibe90Setup-" + "".join(c for c in (a.build or "") if c.isdigit()) + ".exe"

    class Handler(http.server.BaseHTTPRequestHandler):
        def send(self, body, kind="application/octet-stream"):
            self.send_response(200)
            self.send_header("Content-Type", kind)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def do_GET(self):
            path = self.path.split("?", 1)[0]
            files = client_files(a.client)
            if path == "/client/manifest.json":
                manifest = {"version": a.version,
                            "server": {"host": host, "port": int(port), "password": a.password, "name": HOST},
                            "files": [{"path": rel, "size": os.path.getsize(full), "sha256": sha256(full),
                                       "critical": True} for rel, full in sorted(files.items())]}
                return self.send(json.dumps(manifest).encode(), "application/json")
            if setup and path == "/client/launcher-latest.json":
                release = {"build": a.build, "file": setup, "sha256": sha256(a.launcher),
                           "size": os.path.getsize(a.launcher)}
                return self.send(json.dumps(release).encode(), "application/json")
            if setup and path == "/client/" + setup:
                with open(a.launcher, "rb") as f:
                    return self.send(f.read())
            rel = path[len("/client/"):] if path.startswith("/client/") else None
            if rel in files:
                with open(files[rel], "rb") as f:
                    return self.send(f.read())
            self.send_error(404)

        def log_message(self, fmt, *args):
            print("%s %s" % (self.address_string(), fmt % args), flush=True)

    cert, key = trust_and_map()
    httpd = http.server.ThreadingHTTPServer(("127.0.0.1", 443), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    httpd.socket = context.wrap_socket(httpd.socket, server_side=True)
    print("serving https://%s/client/ from %s" % (HOST, a.client), flush=True)
    httpd.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
