#!/usr/bin/env python3
"""Stand-in for the game server: a plain TCP listener on 127.0.0.1, only so the launcher's status
check has something to reach. It accepts each connection and closes it.

Usage: game_server.py PORT
"""
import socket
import sys

with socket.create_server(("127.0.0.1", int(sys.argv[1]))) as server:
    while True:
        server.accept()[0].close()
