#!/usr/bin/env python3
"""Stand-in for the DAM-5802D module (the device itself is not rebuilt): answers Modbus RTU
as the module on a pty whose slave end is linked to LINK.

    python3 stubs/dam5802d.py LINK RAW1 .. RAW8

RAW1..RAW8 are the raw ADC codes (0-4095) of the 8 inputs; a line of 8 codes on standard
input replaces them. Each value is k x raw x full scale / 4095 + b (full scale 5, 10, 20).
It prints one line for each write it takes.
"""
import os
import select
import struct
import sys
import tty


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return struct.pack('<H', crc)


def float_words(values):
    words = []
    for value in values:
        high, low = struct.unpack('>HH', struct.pack('>f', value))
        words += [low, high]
    return words


def word_floats(words):
    return [struct.unpack('>f', struct.pack('>HH', words[i + 1], words[i]))[0] for i in range(0, 16, 2)]


FACTORY = {0x10: 3, 0x11: 1, 0x12: 0, 0x13: 0, 0x14: 1}
FACTORY.update(enumerate(float_words([1.0] * 8), 0x30))
FACTORY.update(enumerate(float_words([0.0] * 8), 0x40))


class Device:
    def __init__(self, raw):
        self.raw = raw
        self.held = dict(FACTORY)
        self.address = 1
        self.relay = 0

    def registers(self):
        regs = {0: 5802, 1: 1, 2: 100}
        regs.update(self.held)
        regs.update(enumerate(self.raw, 0x50))
        k = word_floats([self.held[0x30 + i] for i in range(16)])
        b = word_floats([self.held[0x40 + i] for i in range(16)])
        for i, scale in enumerate((5, 10, 20)):
            values = [k[c] * self.raw[c] * scale / 4095 + b[c] for c in range(8)]
            regs.update(enumerate(float_words(values), 0x60 + 16 * i))
        return regs

    def write(self, start, words):
        self.held.update(enumerate(words, start))
        if start == 0x20 and words[0] == 1:
            self.address = self.held[0x14]
            print('restart: address %02X, line settings %s' % (self.address, [self.held[r] for r in range(0x10, 0x14)]))
        elif start == 0x20 and words[0] == 2:
            self.held = dict(FACTORY)
            self.address = 1
            print('factory settings')
        elif start in (0x30, 0x40):
            print('%s = %s' % ('k' if start == 0x30 else 'b', ' '.join('%g' % v for v in word_floats(words))))
        else:
            print('write %04X: %s' % (start, ' '.join(str(w) for w in words)))

    def answer(self, frame):
        """The reply to one whole frame with a good CRC, or None."""
        func = frame[1]
        start, count = struct.unpack('>HH', frame[2:6])
        if func == 0x01:
            return frame[:2] + bytes([1, self.relay])
        if func == 0x03:
            regs = self.registers()
            return frame[:2] + bytes([count * 2]) + b''.join(struct.pack('>H', regs.get(r, 0)) for r in range(start, start + count))
        if func == 0x05:
            self.relay = 1 if count == 0xFF00 else 0
            print('relay on' if self.relay else 'relay off')
        elif func == 0x06:
            self.write(start, [count])
        elif func == 0x10:
            self.write(start, list(struct.unpack('>%dH' % count, frame[7:7 + count * 2])))
        return frame[:6]


def frame_length(buffer):
    if len(buffer) < 2:
        return None
    if buffer[1] == 0x10:
        return 9 + buffer[6] if len(buffer) >= 7 else None
    return 8


def main():
    link, raw = sys.argv[1], [int(v) for v in sys.argv[2:10]]
    device = Device(raw)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print('DAM-5802D on %s (%s), address 01' % (link, os.ttyname(slave)), flush=True)
    buffer = b''
    inputs = [master, sys.stdin]
    while True:
        ready = select.select(inputs, [], [], 0.05 if buffer else None)[0]
        if not ready:
            buffer = b''  # a silence ends an incomplete frame
        if sys.stdin in ready:
            line = sys.stdin.readline()
            if not line:
                inputs.remove(sys.stdin)
            elif len(line.split()) == 8:
                device.raw = [int(v) for v in line.split()]
                print('raw codes %s' % device.raw)
        if master in ready:
            buffer += os.read(master, 1024)
        while frame_length(buffer) and len(buffer) >= frame_length(buffer):
            frame, buffer = buffer[:frame_length(buffer)], buffer[frame_length(buffer):]
            if frame[0] == device.address and crc16(frame[:-2]) == frame[-2:]:
                reply = device.answer(frame)
                if reply:
                    os.write(master, reply + crc16(reply))
        sys.stdout.flush()


if __name__ == '__main__':
    main()
