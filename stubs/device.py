#!/usr/bin/env python3
"""Stand-in for the stepper-motor driver board, a serial device these machines lack.

It opens a pseudo-terminal, links its slave end as /dev/ttyUSB0 (--link to change it) and speaks
the board's protocol (see shared/DESIGN.md, Serial protocol) from its own store of the 19 register
words and the parameter items of its type, which the host's writes change. Every frame in and out
is printed. Mono's SerialPort needs stubs/ptyserial.so preloaded to open the pseudo-terminal.
"""
import argparse
import os
import pty
import select
import signal
import sys
import tty

REGISTERS = [0x00, 0x01, 0x02, 0x03, 0x05, 0x06, 0x07, 0x10, 0x11, 0x12,
             0x13, 0x22, 0x6A, 0x6B, 0x6C, 0x6F, 0x70, 0x71, 0x72]
# Power-on words of the registers that are not zero.
WORDS = {0x00: 0x000001C0, 0x06: 0x21000040, 0x07: 0x0000000F, 0x10: 0x00061F07,
         0x11: 0x00000014, 0x13: 0x000022F4, 0x6C: 0x04000053, 0x70: 0xC10D0024}
# Parameter items: current 450/375 = 1.20 A, subdivision index 4 (16), standby index 7 (8/32),
# speeds as VACTUAL words for subdivision 16 (4474 = 60 rpm).
COMMON = {0xF0: 450, 0xF1: 4, 0xF2: 7, 0xF5: 8948}
ITEMS = {
    1: {},
    2: {0xF3: 4474, 0xF4: 22370, 0xF6: 100, 0xF7: 100, 0xF8: 1, 0x20: 3277, 0x21: 29491},
    3: {0xF3: 4474, 0x30: 1000, 0x31: 10000, 0x32: 14913, 0x33: 22370, 0xF6: 100, 0xF7: 100},
    4: {0xF3: 4474, 0xF4: 22370, 0x40: 4, 0x41: 20, 0xF6: 100, 0xF7: 100},
    5: {0xF3: 4474, 0xF4: 22370, 0x50: 100, 0x51: 5000, 0xF6: 100, 0xF7: 100},
}


def crc8(frame):
    """CRC-8, polynomial 0x31, over bytes 0..6."""
    crc = 0
    for byte in frame[:7]:
        crc ^= byte
        for _ in range(8):
            crc = ((crc << 1) ^ 0x31) & 0xFF if crc & 0x80 else (crc << 1) & 0xFF
    return crc


def frame(cmd, kind, item, value=0, length=10):
    body = bytes([cmd, kind, item]) + (value & 0xFFFFFFFF).to_bytes(4, 'big')
    return body + bytes([crc8(body)]) + bytes(length - 8)


class Board:
    def __init__(self, kind, brush, factory):
        self.kind, self.brush, self.factory = kind, brush, factory
        self.words = {addr: WORDS.get(addr, 0) for addr in REGISTERS}
        self.items = {**COMMON, **ITEMS[kind]}
        self.pending_words, self.pending_items = {}, {}

    def answer(self, msg):
        cmd, kind, item = msg[0], msg[1], msg[2]
        value = int.from_bytes(msg[3:7], 'big')
        if cmd == 0xF6:
            if self.factory:
                return [frame(0x00, 0xF6, self.kind, self.brush, length=11)]
            return [frame(0xF6, self.kind, self.brush)]
        if cmd == 0xED and kind == 0:
            return ([frame(0xED, self.kind, addr, self.words[addr]) for addr in REGISTERS]
                    + [frame(0xEC, self.kind, key, val) for key, val in self.items.items()]
                    + [frame(0xFB, self.kind, self.brush)])
        if cmd == 0xED and item in self.words:
            self.pending_words[item] = value
        elif cmd == 0xEC:
            self.pending_items[item] = value
        elif cmd == 0xEE:
            if kind != self.kind:
                self.pending_words, self.pending_items = {}, {}
                return [frame(0xEF, self.kind, 0xF4)]
            self.words.update(self.pending_words)
            self.items.update(self.pending_items)
            self.pending_words, self.pending_items = {}, {}
            self.brush = 2 if self.brush == 255 else self.brush | 2
            return [frame(0xEE, self.kind, 0), frame(0xFB, self.kind, self.brush)]
        return []


def show(direction, data):
    print(direction, data.hex(' ').upper(), flush=True)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--type', type=int, default=1, choices=range(1, 6),
                        help='device type: 1 pulse, 2 PWM, 3 voltage, 4 current, 5 resistive')
    parser.add_argument('--brush', type=int, default=1, choices=(1, 2, 3, 255),
                        help='brush state: 1 factory, 2 user, 3 both configured, 255 none')
    parser.add_argument('--factory', action='store_true', help="answer the factory program's probe")
    parser.add_argument('--link', default='/dev/ttyUSB0', help='path linked to the pseudo-terminal')
    args = parser.parse_args()

    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    board = Board(args.type, args.brush, args.factory)
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    print('ready', args.link, '->', os.ttyname(slave), flush=True)
    buffer = b''
    try:
        while True:
            select.select([master], [], [])
            buffer += os.read(master, 1024)
            while len(buffer) >= 8:
                msg, buffer = buffer[:8], buffer[8:]
                show('<-', msg)
                if crc8(msg) != msg[7]:
                    print('   crc error, ignored', flush=True)
                    continue
                frames = board.answer(msg)
                os.write(master, b''.join(frames))
                for out in frames:
                    show('->', out)
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.link)


if __name__ == '__main__':
    sys.exit(main())
