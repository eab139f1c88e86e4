#!/usr/bin/env python3
"""Stand-in for the OBD1 monitor device, which is not here.

Makes a pseudo-terminal, links its far end to a path (default /tmp/obd1) that
the program opens as its serial port, and answers the program's requests the
way the device does: its version, a live value for each request of the poll
cycle, its emissions records and its config parameters. Prints each byte it
receives, in hex. Stopping it removes the link.
"""
import os
import random
import signal
import sys
import tty

POLL = bytes.fromhex('01 02 03 04 05 06 07 14 15 16 17 1B 21 25 26 27 28 2A 2B 2F 30 31 32 33 39'
                     ' A5 A9 AC B6 B7 BB BC BD BE BF E0 E1')
FIRMWARE_VERSION = 12
RECORDS = [bytes(random.randrange(256) for _ in range(6)) for _ in range(4)]
PARAMETERS = [bytes([number, value >> 8, value & 0xFF])
              for number, value in enumerate(random.randrange(65536) for _ in range(8))]


def answer(request, pending, live):
    """The answer to one byte received, and the request it leaves pending."""
    if pending == b'N':
        return (RECORDS[request] if request < len(RECORDS) else b''), None
    if pending == b'M':
        return (b''.join(PARAMETERS) if request == 2 else b''), None
    if request in b'NM':
        return b'', bytes([request])
    if request == 0xAF:
        return bytes([FIRMWARE_VERSION, 1, len(RECORDS), len(PARAMETERS)]), None
    if request in POLL:
        live[request] = (live.get(request, request) + random.randrange(1, 8)) & 0xFF
        return bytes([live[request]]), None
    return b'', None


def main():
    path = sys.argv[1] if len(sys.argv) > 1 else '/tmp/obd1'
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.islink(path):
        os.unlink(path)
    os.symlink(os.ttyname(slave), path)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(path, flush=True)
    pending, live = None, {}
    try:
        while True:
            received = os.read(master, 64)
            print(received.hex(' ').upper(), flush=True)
            for request in received:
                reply, pending = answer(request, pending, live)
                os.write(master, reply)
    except KeyboardInterrupt:
        pass
    finally:
        os.unlink(path)


if __name__ == '__main__':
    main()
