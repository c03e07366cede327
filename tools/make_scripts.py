#!/usr/bin/env python3
# Writes the event scripts that coroutine_map_res_read reads: Assets/Resources/mstr_NNN.bytes
# (Japanese, Shift-JIS text) and emstr_NNN.bytes (English). 000 is the common script, read first;
# 001 is field 0 (the world map), 002 field 1 (the town). Both files of a field share one address
# and label space; the format is the game's own interpreter's (../shared/script-format.md).
# Run from the repository root: python3 tools/make_scripts.py
import os
import struct

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'Assets', 'Resources')


def w(v):
    return struct.pack('<H', v & 0xFFFF)


def ref(n):
    """A label reference: the label's address as a target, the word stored there as a value."""
    return bytes([0xFC | (n >> 8), n & 0xFF])


class Script:
    def __init__(self, base, lang):
        self.b = bytearray()
        self.base = base  # where this file starts in scr_data (after the common file)
        self.lang = lang
        self.addr = {}

    def label(self, n):
        self.b += bytes([0xFF, 0xFC, n])
        self.addr[n] = self.base + len(self.b)

    def op(self, code, *args):
        self.b.append(code)
        for a in args:
            self.b += a if isinstance(a, bytes) else w(a)

    def text(self, n, ja, en):
        """Message label n: lines (3 a page) end in 00, pages in \\K; \\E ends the message."""
        t = ja if self.lang == 'ja' else en
        self.label(n)
        for i, line in enumerate(t.split('\n')):
            self.b += line.encode('cp932') + (b'' if line.endswith('\\K') or line.endswith('\\E') else b'\0')

    def chars(self, n, rows, warps=0):
        """Table 0 at label n: one 13-byte header a character, lead FF, ended by FE.
        A row: (image, dir, char_type, move_type, x, y, [codes]).
        Then one E6 block of char_type 13 for each of the map's warps, which turns it on."""
        self.label(n)
        for img, d, ct, mt, x, y, *codes in rows:
            self.b += bytes([0xFF, img, d, ct << 4 | mt, x, y, 1, 1, 1, 0, 0, 0, 0])
            for c in codes:
                self.b += bytes(c)
        for _ in range(warps):
            self.b += bytes([0xE6, 0, 0, 13 << 4, 0, 0, 1, 1, 1, 0, 0, 0, 0])
        self.b.append(0xFE)

    def blocks(self, n, rows, head, lead=0xFF):
        """Tables 1 and 2 at label n: a block is a marker, its header, its conditions; FE ends.
        Table 2's marker is E6, so that it and the label reference after it don't read FF FC."""
        self.label(n)
        for r in rows:
            self.b.append(lead)
            self.b += head(r)
            for c in r[1:]:
                self.b += bytes(c)
        self.b.append(0xFE)

    def done(self):
        return bytes(self.b) + b'\0\0\0\0'


# Common labels: 0 start, 1 the loop, 2 an event, 3 a player event, 4 an NPC request.
# Each field file holds 100 its map-load code, 101 its event table, 102 its message table,
# 103 its characters.
MAP_LOADED, EVENT, PLAYER_EVENT, NPC_REQUEST = 3, 2, 1, 4
EQ = 0xF7
WARP = 20  # the act of a warp stand-in's event


def common(lang):
    s = Script(0, lang)
    s.label(0)
    s.label(1)
    s.op(0x1A, EQ, 0, MAP_LOADED, ref(100))
    s.op(0x1A, EQ, 0, EVENT, ref(2))
    s.op(0x1A, EQ, 0, PLAYER_EVENT, ref(3))
    s.op(0x1A, EQ, 0, NPC_REQUEST, ref(4))
    s.op(0x00)
    s.op(0x01, ref(1))
    # An NPC request: find the event block for the NPC from the start of the event table.
    s.label(4)
    s.op(0x1C, ref(5), 15)
    s.op(0x18, 2, ref(5))
    s.op(0x07, ref(101))
    # An event: the message the field's table 2 holds for it, then the event is over.
    s.label(2)
    s.op(0x1A, EQ, 3, WARP, ref(30))
    s.op(0x08, ref(102))
    s.label(3)
    s.op(0x18, 3, 0)
    s.op(0x17, 36, 0)
    s.op(0x18, 0, 0)
    s.op(0x01, ref(1))
    s.label(30)  # a warp: to where the warp stand-in's parameters say
    s.op(0x21, 0)
    s.op(0x01, ref(3))
    s.label(5)  # a cell
    s.b += w(0)
    return s.done()


def field(base, lang, people, opening, seen_flag, warps=0):
    """A field's file: its characters (slot 0 the player), the people's words, and the map-load
    code that makes the characters, fades the map in and shows the opening message once.
    A person: (image, dir, char_type, move_type, x, y, words_ja, words_en); words None: no talk.
    With warps (the count of the map's warp records), the last person is the warp stand-in."""
    s = Script(base, lang)
    s.chars(103, [p[:6] for p in people], warps)
    talk = [(slot, p[6:]) for slot, p in enumerate(people) if len(p) > 6]
    # Table 1: the event of each person talked to (scr_hensu[10]): act 1, talk; the warp stand-in's.
    s.blocks(101, [(1, [0xED, slot]) for slot, _ in talk] + [(WARP, [0xED, len(people) - 1])] * (warps > 0),
             lambda r: bytes([r[0]]))
    # Table 2: the words of each person talked to.
    s.blocks(102, [(110 + i, [0xED, slot]) for i, (slot, _) in enumerate(talk)], lambda r: ref(r[0]), 0xE6)
    for i, (_, words) in enumerate(talk):
        s.text(110 + i, *words)
    s.label(100)
    s.op(0x18, 1, s.addr[103])
    s.op(0x18, 15, s.addr[101])
    s.op(0x06, ref(103))
    s.op(0x18, 0, 0)
    s.op(0x2A, 2, 15, 0, 0, 0)
    s.op(0x19, seen_flag, 1, ref(1))
    s.op(0x17, seen_flag, 1)
    s.op(0x02, ref(104))
    s.op(0x01, ref(1))
    s.text(104, *opening)
    return s.done()


def world(base, lang):
    return field(base, lang, [
        (1, 3, 0, 0, 20, 20),
        (2, 3, 8, 0, 33, 20),  # slot 1 the ship, at the sea's edge
        (2, 3, 8, 0, 16, 22),  # slot 2 the airship
        (2, 3, 8, 0, 22, 18, '旅人「町は　北にある。\\E', 'Traveller: The town is to the north.\\E'),
        (0, 3, 13, 0, 0, 0),
    ], ('広い　世界に　旅立つ　時が　来た。\\E', 'The time has come to set out into the wide world.\\E'), 400, 1)


def town(base, lang):
    return field(base, lang, [
        (1, 3, 0, 0, 5, 6),
        (2, 3, 8, 0, 5, 3, '町の人「ようこそ。\\E', 'Townsman: Welcome.\\E'),
        (0, 3, 13, 0, 0, 0),
    ], ('町に　着いた。\\E', 'You reached the town.\\E'), 401, 1)


def main():
    for lang, prefix in (('ja', 'mstr'), ('en', 'emstr')):
        c = common(lang)
        files = {0: c}
        files[1] = world(len(c), lang)
        files[2] = town(len(c), lang)
        for n, data in files.items():
            with open(os.path.join(OUT, '%s_%03d.bytes' % (prefix, n)), 'wb') as f:
                f.write(data)


if __name__ == '__main__':
    main()
