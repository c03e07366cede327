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
EQ, NE = 0xF7, 0xF6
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
    # An event: its act (scr_hensu[3]) runs, then the message the field's table 2 holds for it,
    # then the event is over.
    s.label(2)
    for act, lab in ((BOX, 20), (SHOP, 21), (ARENA, 22), (ENDING, 23), (WARP, 40)):
        s.op(0x1A, EQ, 3, act, ref(lab))
    s.label(24)
    s.op(0x08, ref(102))
    # A player event (gameSystem_warp_run_scr.cs, gameSystem_gctrl_player_main.cs; scr_flg[37] 0 on foot, 1 the ship, 2 the airship):
    # 27 leave the ship, 28 board the airship, 29 the airship landed. Talking to the world map's
    # slot 1 or 2 boards the ship or the airship. Move codes 85 / 86 walk to or off the ship / airship (gameSystem_event_go_chk.cs).
    # 25: a shop that a script opened is left (gameSystem_menu_proc_shop.cs), and closes.
    s.label(3)
    for ev, lab in ((27, 41), (28, 42), (29, 43), (TALK, 44), (25, 47)):
        s.op(0x1A, EQ, 3, ev, ref(lab))
    s.label(6)
    s.op(0x18, 3, 0)
    s.op(0x17, 36, 0)
    s.op(0x18, 0, 0)
    s.op(0x01, ref(1))
    s.label(44)
    s.op(0x1A, NE, 299, 0, ref(6))
    s.op(0x1A, EQ, 10, 2, ref(42))
    s.op(0x1A, NE, 10, 1, ref(6))
    s.op(0x22, ref(45))
    s.op(0x17, 37, 1)
    s.op(0x01, ref(6))
    s.label(41)
    s.op(0x17, 37, 0)
    s.op(0x22, ref(45))
    s.op(0x01, ref(6))
    s.label(42)
    s.op(0x22, ref(46))
    s.op(0x17, 37, 2)
    s.op(0x01, ref(6))
    s.label(43)
    s.op(0x17, 37, 0)
    s.op(0x22, ref(46))
    s.op(0x01, ref(6))
    s.label(45)
    s.b += bytes([0x85, 0x80])
    s.label(46)
    s.b += bytes([0x86, 0x80])
    s.label(47)
    s.op(0x18, 301, 0)
    s.op(0x01, ref(6))
    s.label(40)  # a warp: to where the warp stand-in's parameters say
    s.op(0x21, 0)
    s.op(0x01, ref(3))
    s.label(5)  # a cell
    s.b += w(0)
    events(s)
    return s.done()


# Event acts (table 1), handled in the common file's label 2: 1 talk (the message only), 2 a box,
# 3 the arena, 4 the shop of the event's first parameter, 5 the story text.
TALK, BOX, ARENA, SHOP, ENDING = 1, 2, 3, 4, 5


def events(s):
    # A box: open the box hit (its EC kind id amount; the cell gets the item, -1 for gold), add the
    # item, then its message.
    s.label(20)
    s.op(0x27, ref(5))
    s.op(0x1C, ref(26), 318)
    s.op(0x24, ref(5), 1, ref(26))
    s.op(0x01, ref(24))
    # A shop opened by the script, after the keeper's words: buy shop (1), goods list of the event's
    # first parameter.
    s.label(21)
    s.op(0x08, ref(102))
    s.op(0x18, 301, 1)
    s.op(0x01, ref(3))
    # The arena: its entry, then while a cup is entered, a round a battle; the cup's prize and the
    # next level at the end.
    s.label(22)
    s.op(0x02, ref(30))
    s.op(0x1A, EQ, 18, 99, ref(29))
    s.label(25)
    s.op(0x1C, ref(5), 18)          # the round's team, as the arena names it: group 65 + cup + level + round
                                    # (rows 65-73: two of monster 30 + cup + level + round, 72 and 73 golems)
    s.op(0x0F, ref(5), 65)
    s.op(0x1C, ref(26), 19)
    s.op(0x0F, ref(5), ref(26))
    s.op(0x1C, ref(26), 28)
    s.op(0x0F, ref(5), ref(26))
    s.op(0x18, 317, ref(5))
    s.op(0x02, ref(31))
    s.op(0x1C, ref(5), 28)
    s.op(0x0F, ref(5), 1)
    s.op(0x18, 28, ref(5))
    s.op(0x1A, 0xFA, 28, 3, ref(25))  # rounds 0..3
    s.op(0x1C, ref(5), 18)          # the next level: scr_flg[120 + cup * 3 + level]
    s.op(0x11, ref(5), 3)
    s.op(0x0F, ref(5), 120)
    s.op(0x1C, ref(26), 19)
    s.op(0x0F, ref(5), ref(26))
    s.op(0x17, ref(5), 1)
    s.op(0x24, 1, 1, 1)             # the prize: a potion
    s.op(0x02, ref(32))
    s.label(29)
    s.op(0x17, 137, 0)
    s.op(0x01, ref(3))
    s.label(26)
    s.b += w(0)
    # The story text: its words snapshot the clear data (CLRSAV) as on field 8, where the story
    # goes on; then the ending (scr_hensu[6] = 10).
    s.label(23)
    s.op(0x18, 299, 8)
    s.op(0x18, 300, 0)
    s.op(0x08, ref(102))
    s.op(0x18, 6, 10)
    s.op(0x01, ref(3))
    s.text(30, '\\G(G=5)\\E', '\\G(G=5)\\E')
    s.text(31, '第%n89%戦！\\G(G=0)\\E', 'Next: %n89%!\\G(G=0)\\E')
    s.text(32, '優勝！　賞品を　どうぞ。\\E', 'You won the cup! Here is your prize.\\E')


def field(base, lang, people, opening, seen_flag, bgm, acts=(), warps=0, first=()):
    """A field's file: its characters (slot 0 the player), the people's words, and the map-load
    code that makes the characters, fades the map in and shows the opening message once.
    A person: (image, dir, char_type, move_type, x, y[, table 0 codes][, words_ja, words_en]).
    An act (after the people): (image, dir, char_type, move_type, x, y, act, [table 1 codes],
    [(conditions, words_ja, words_en), ...]): the first message whose conditions hold is shown.
    With warps (the count of the map's warp records), the last person is the warp stand-in.
    first: operations run on the first load only, before the characters are made; an operand whose
    low byte is FC to FE would read as a label reference, so it stands in a cell (label 106 on)."""
    s = Script(base, lang)
    s.chars(103, [p[:6] + tuple(c for c in p[6:] if isinstance(c, list)) for p in people] + [a[:6] for a in acts], warps)
    talk = [(slot, [c for c in p[6:] if isinstance(c, str)]) for slot, p in enumerate(people) if isinstance(p[-1], str)]
    slots = [(len(people) + i, a) for i, a in enumerate(acts)]
    # Table 1: the event of each person talked to (scr_hensu[10]): act 1, talk; the warp stand-in's.
    s.blocks(101, [(1, [0xED, slot]) for slot, _ in talk] + [(WARP, [0xED, len(people) - 1])] * (warps > 0) +
             [(a[6], [0xED, slot], *a[7]) for slot, a in slots], lambda r: bytes([r[0]]))
    # Table 2: the words of each person talked to.
    said = [(slot, m) for slot, a in slots for m in a[8]]
    s.blocks(102, [(110 + i, [0xED, slot]) for i, (slot, _) in enumerate(talk)] +
             [(150 + i, m[0], [0xED, slot]) for i, (slot, m) in enumerate(said)], lambda r: ref(r[0]), 0xE6)
    for i, (_, words) in enumerate(talk):
        s.text(110 + i, *words)
    for i, (_, m) in enumerate(said):
        s.text(150 + i, *m[1:])
    s.label(100)
    if first:
        s.op(0x19, seen_flag, 1, ref(105))
        big = [v for o in first for v in o[1:] if v & 0xFF >= 0xFC]
        for o in first:
            s.op(o[0], *[ref(106 + big.index(v)) if v in big else v for v in o[1:]])
        s.label(105)
    s.op(0x18, 1, s.addr[103])
    s.op(0x18, 15, s.addr[101])
    s.op(0x06, ref(103))
    s.op(0x18, 0, 0)
    s.op(0x2A, 2, 15, 0, 0, 0)
    s.op(0x19, seen_flag, 1, ref(1))
    s.op(0x17, seen_flag, 1)
    s.op(0x2B, bgm)  # a new game starts the first map silent (scr_hensu[88] 99)
    s.op(0x02, ref(104))
    s.op(0x01, ref(1))
    s.text(104, *opening)
    for i, v in enumerate(big if first else []):
        s.label(106 + i)
        s.b += w(v)
    return s.done()


def world(base, lang):
    return field(base, lang, [
        (1, 3, 0, 0, 20, 20),
        # Slot 1 the ship and slot 2 the airship, placed where scr_hensu[253], [254] and [93], [94]
        # say (gchr_Chara), while not aboard; talking to them boards them. Image 94 is the airship's landing pad.
        (95, 3, 8, 0, 0, 0, [0xF0, 37, 1], '船に　乗った。\\E', 'You board the ship.\\E'),
        (96, 3, 8, 0, 0, 0, [0xF0, 37, 2], '飛行船に　乗った。\\E', 'You board the airship.\\E'),
        (2, 3, 8, 0, 22, 18, '旅人「町は　北にある。\\E', 'Traveller: The town is to the north.\\E'),
        (94, 3, 11, 0, 16, 22),
        (0, 3, 13, 0, 0, 0),
    ], ('広い　世界に　旅立つ　時が　来た。\\E', 'The time has come to set out into the wide world.\\E'), 400, 0, warps=1,
        # The ship at the sea's edge, the airship on its pad.
        first=[(0x18, 253, 34 * 60), (0x18, 254, 26 * 60), (0x18, 93, 16 * 60), (0x18, 94, 22 * 60)])


def town(base, lang):
    return field(base, lang, [
        (1, 3, 0, 0, 5, 6),
        (2, 3, 8, 0, 5, 3, '町の人「ようこそ。\\E', 'Townsman: Welcome.\\E'),
        (0, 3, 13, 0, 0, 0),
    ], ('町に　着いた。\\E', 'You reached the town.\\E'), 401, 2, TOWN_ACTS, warps=1)


# The town's events: a question, a flag that changes words, two shops and a seller, the arena, a
# battle, the story text, and two boxes (image 56; EC kind id amount, kind 5 gold).
MAYOR = 200
TOWN_ACTS = [
    (2, 3, 8, 0, 2, 6, TALK, [], [([], '娘「この町は　好き？\\K\\Pはい\\P\n\\Pいいえ\\P\\U\\4000\n娘「うれしい！\\E\\4001\n娘「残念……。\\E',
                                   'Girl: Do you like this town?\\K\\PYes\\P\n\\PNo\\P\\U\\4000\nGirl: I am glad!\\E\\4001\nGirl: What a pity.\\E')]),
    (2, 3, 8, 0, 8, 6, TALK, [[0xEB, MAYOR, 1]], [([], '町長「東の門を　通って　よい。\\E', 'Mayor: You may pass the east gate.\\E')]),
    (2, 3, 8, 0, 8, 3, TALK, [], [([0xFD, MAYOR], '門番「町長の　許しが　出たか。通れ。\\E', 'Guard: The mayor allows it. Pass.\\E'),
                                  ([], '門番「ここは　通せない。\\E', 'Guard: You may not pass.\\E')]),
    (2, 3, 8, 0, 2, 9, TALK, [], [([], '道具屋「いらっしゃい。\\G(G=1,P=1)\\E', 'Item shop: Welcome.\\G(G=1,P=1)\\E')]),
    (2, 3, 8, 0, 4, 9, SHOP, [[0xEC, 1]], [([], '武器屋「いらっしゃい。\\E', 'Weapon shop: Welcome.\\E')]),
    (2, 3, 8, 0, 6, 9, TALK, [], [([], '買取屋「何を　売る？\\G(G=1,P=2)\\E', 'Buyer: What will you sell?\\G(G=1,P=2)\\E')]),
    (2, 3, 8, 0, 8, 9, ARENA, [], []),
    (2, 3, 8, 0, 10, 9, TALK, [], [([], '兵士「勝負だ！\\G(G=0,P=60)\\E', 'Soldier: Fight me!\\G(G=0,P=60)\\E')]),
    (2, 3, 8, 0, 12, 9, ENDING, [], [([], '語り部「こうして　旅は　終わった。%c(CLRSAV1)%\\E', 'Storyteller: And so the journey ended.%c(CLRSAV1)%\\E')]),
    (56, 3, 8, 0, 10, 3, BOX, [[0xEC, 0, 1, 1]], [([], '宝箱を　開けた。\\E', 'You opened the box.\\E')]),
    (56, 3, 8, 0, 12, 3, BOX, [[0xEC, 5, 1, 100]], [([], '宝箱を　開けた。\\E', 'You opened the box.\\E')]),
]


def after_ending(base, lang):
    """Field 8, where play goes on after the story text; the player starts at the clear data's cell
    (tools/make_maps.py CLEAR)."""
    return field(base, lang, [
        (1, 3, 0, 0, 228, 226),
        (2, 3, 8, 0, 228, 223, '老人「よくぞ　戻った。\\E', 'Old man: Welcome back, hero.\\E'),
    ], ('物語の　その後……。\\E', 'After the story...\\E'), 402, 2)


def main():
    for lang, prefix in (('ja', 'mstr'), ('en', 'emstr')):
        c = common(lang)
        files = {0: c}
        files[1] = world(len(c), lang)
        files[2] = town(len(c), lang)
        files[9] = after_ending(len(c), lang)
        for n, data in files.items():
            with open(os.path.join(OUT, '%s_%03d.bytes' % (prefix, n)), 'wb') as f:
                f.write(data)


if __name__ == '__main__':
    main()
