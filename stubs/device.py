#!/usr/bin/env python3
"""Stand-in for a client device of the P2-Service.

Connects to 127.0.0.1 at AMBINET_PORT (4150 when unset), sends the commands named on the command
line in one connection, prints the name and fields of each command it receives, and disconnects
after the given number of seconds.

    device.py [-t SECONDS] COMMAND... where COMMAND is one of
      service NAME DESCRIPTION PROVIDER LINK ICONFILE   SEND_SERVICE_URI
      listen PROFILE_ID                                 SEND_REG_PROFILE_LISTENER
      profile PROFILE_ID XMLFILE                        SEND_PROFILE
      raw NUMBER                                        a bare command byte
"""
import os
import socket
import struct
import sys
import time

COMMANDS = ["INVALID", "SEND_INITSESSION", "SEND_ITEM", "SEND_LIST", "SEND_INFO", "SYNC_MEM",
            "SEND_PROFILE_INFO", "SEND_PROFILE", "SEND_CLEAN_PROFILE", "REQ_PROFILE",
            "REQ_CLEAN_PROFILE", "SEND_REG_PROFILE_LISTENER", "REQ_PROFILE_INFO", "SEND_URI",
            "SEND_SERVICE_URI", "SEND_MSG", "REQ_CLIENT_INFO", "SEND_CLIENT_INFO", "SEND_RELAY",
            "SYNC_PROFILE", "SendServices"]


def string(text):
    """A string as .NET's BinaryWriter writes it: a 7-bit encoded length, then UTF-8."""
    data = text.encode("utf-8")
    size, prefix = len(data), b""
    while True:
        byte = size & 0x7F
        size >>= 7
        prefix += bytes([byte | 0x80 if size else byte])
        if not size:
            return prefix + data


def read_string(payload, pos):
    size = shift = 0
    while True:
        byte = payload[pos]
        pos += 1
        size |= (byte & 0x7F) << shift
        shift += 7
        if byte < 0x80:
            end = pos + size
            if end > len(payload):
                raise ValueError("string past the end")
            return payload[pos:end].decode("utf-8"), end


def message(argv):
    """Takes one command off the argument list; gives its message and the rest."""
    name, args = argv[0], argv[1:]
    if name == "service":
        title, description, provider, link, icon = args[:5]
        with open(icon, "rb") as f:
            data = f.read()
        payload = b"".join(string(s) for s in (title, description, provider, link,
                                                os.path.basename(icon)))
        return bytes([COMMANDS.index("SEND_SERVICE_URI")]) + payload + struct.pack("<i", len(data)) + data, args[5:]
    if name == "listen":
        return bytes([COMMANDS.index("SEND_REG_PROFILE_LISTENER")]) + string(args[0]), args[1:]
    if name == "profile":
        with open(args[1], encoding="utf-8") as f:
            xml = f.read()
        return bytes([COMMANDS.index("SEND_PROFILE")]) + string(args[0]) + string(xml), args[2:]
    if name == "raw":
        return bytes([int(args[0])]), args[1:]
    sys.exit("unknown command: " + name)


def describe(data):
    name = COMMANDS[data[0]] if data[0] < len(COMMANDS) else str(data[0])
    fields, pos = [], 1
    try:
        while pos < len(data):
            field, pos = read_string(data, pos)
            fields.append(field)
    except (ValueError, IndexError, UnicodeDecodeError):
        fields.append(data[pos:].hex())
    return "\t".join([name] + fields)


def receive_exactly(sock, size):
    data = b""
    while len(data) < size:
        chunk = sock.recv(size - len(data))
        if not chunk:
            raise ConnectionError("closed")
        data += chunk
    return data


def main(argv):
    seconds = 5.0
    if argv[:1] == ["-t"]:
        seconds, argv = float(argv[1]), argv[2:]
    messages = []
    while argv:
        data, argv = message(argv)
        messages.append(data)

    sock = socket.create_connection(("127.0.0.1", int(os.environ.get("AMBINET_PORT", "4150"))))
    for data in messages:
        sock.sendall(struct.pack("<i", len(data)) + data)
    deadline = time.monotonic() + seconds
    try:
        while time.monotonic() < deadline:
            sock.settimeout(deadline - time.monotonic())
            size = struct.unpack("<i", receive_exactly(sock, 4))[0]
            print(describe(receive_exactly(sock, size)), flush=True)
    except (socket.timeout, ConnectionError, ValueError):
        pass
    sock.close()


if __name__ == "__main__":
    main(sys.argv[1:])
