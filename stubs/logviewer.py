#!/usr/bin/env python3
"""Stand-in for zalmeTro's log viewer: receives the UDP lines that quavaRen.Log sends
(UTF-16 little endian) on 127.0.0.1 and prints each one. Usage: logviewer.py [PORT] (8080)."""
import socket
import sys

port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
sock.bind(("127.0.0.1", port))
while True:
    data, _ = sock.recvfrom(65535)
    print(data.decode("utf-16-le", "replace"), flush=True)
