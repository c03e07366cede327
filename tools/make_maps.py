#!/usr/bin/env python3
# Writes the map files that gctrl_map_png_set and the map-load code read (Assets/Resources/map):
# atr01, the part attributes (from byte 123, one byte a part: 0 floor, 21 wall, 3 sea; with no
# attribute-1 part the wall blocks and the sea blocks on foot, gameSystem_gctrl_map_write.cs), and for each
# place NN (00 the world map, 01 the town, 08 field 8) mapNN_0 parts (u16 width, u16 height, u16 a
# cell),
# _1 overlay (u16 width, height, a byte a cell; 255 none), _2 scroll stops (count 0), _3 warps
# (count, then 11 bytes: x y w h in cells, direction, height, parameter count, 4 parameters),
# _4 monster areas (u16 width, height, a byte a cell: map_monster_group_tbl row, -1 none),
# _5 heights (byte width, height, a nibble a cell; all 1, so the ship and the airship go where the
# parts let them). Rows run top to bottom, x fastest.
# Run from the repository root: python3 tools/make_maps.py
import os
import struct

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'Assets', 'Resources', 'map')
FLOOR, WALL, SEA = 0, 1, 2  # part numbers; the ship passes the parts from the wall to the sea
LOOP, P = 10, 40  # the world map loops: a 600 px (10 cell) band at each edge repeats the other side
TOWN_GATE = (18, 14)  # world cell of the town entrance
WORLD, TOWN = 0, 4  # packed maps (field * 4 + place)
CLEAR = (228, 226)  # field 8's cell where the clear data puts the player (clear_save_make: 13680, 13560)


def world_cell(x, y):
    bx, by = (x - LOOP) % P, (y - LOOP) % P
    if 24 <= bx < 34:
        return SEA
    if bx == 14 and 6 <= by < 15:
        return WALL
    return FLOOR


def town_cell(x, y):
    if (x, y) == (5, 15):
        return FLOOR  # the way out
    return WALL if x in (0, 15) or y in (0, 15) else FLOOR


def walled(w, h):
    return lambda x, y: WALL if x in (0, w - 1) or y in (0, h - 1) else FLOOR


def place(name, w, h, cell, warps, area):
    cells = [[cell(x, y) for x in range(w)] for y in range(h)]
    files = {
        0: struct.pack('<HH', w, h) + b''.join(struct.pack('<H', c) for r in cells for c in r),
        1: struct.pack('<HH', w, h) + bytes([255]) * (w * h),
        2: b'\0',
        3: bytes([len(warps)]) + b''.join(bytes(r) for r in warps),
        5: bytes([w, h]) + bytes([0x11]) * ((w * h + 1) // 2),
    }
    if area is not None:
        files[4] = struct.pack('<HH', w, h) + bytes((area if c != WALL else 255) for r in cells for c in r)
    for n, data in files.items():
        with open(os.path.join(OUT, '%s_%d.bytes' % (name, n)), 'wb') as f:
            f.write(data)


def main():
    with open(os.path.join(OUT, 'atr01.bytes'), 'wb') as f:
        f.write(bytes(123) + bytes([0, 21, 3]))
    gx, gy = TOWN_GATE
    # The town entrance takes the player to the town's gate facing up; the gate back to the world
    # map, just below the entrance, facing down.
    place('map00', P + 2 * LOOP, P + 2 * LOOP, world_cell, [(gx, gy, 1, 1, 1, 1, 4, 5, 14, 1, TOWN)], 0)
    place('map01', 16, 16, town_cell, [(5, 15, 1, 1, 3, 1, 4, gx, gy + 1, 3, WORLD)], None)
    # Field 8, where play goes on after the story: a walled field that holds the clear data's cell.
    w, h = CLEAR[0] + 2, CLEAR[1] + 2
    place('map08', w, h, walled(w, h), [], None)


if __name__ == '__main__':
    main()
