#!/usr/bin/env python3
# Writes Assets/Resources/set1_022.bytes, the monster file that monster_set (gameSystem_icade_events_levels_monsters.cs) reads:
# a u16 record count, a u16 value count per record, then per monster its values as little-endian
# int16 (monster_dat_tbl columns 3 on): HP, EP, attack, defence, spirit, spirit defence, agility,
# element, experience, gold, drop item, its chance, think number, skill set (1-based), flags.
# Ids below 30 are special monsters (HP and EP x100), so the ordinary ones stand at 30-37; 138-143
# and 144-149 are the treasure-box monsters (copies of 30-35). Other ids are unused slime copies.
import os, struct

MONSTERS = [
	(20, 0, 8, 4, 2, 2, 5, 0, 3, 5, -1, 0, 0, 0, 0),  # 30 slime
	(16, 0, 7, 3, 2, 2, 12, 0, 3, 4, -1, -1, 0, 1, 0),  # 31 bat
	(30, 0, 11, 5, 2, 3, 10, 0, 6, 8, -1, 0, 0, 1, 0),  # 32 wolf
	(36, 5, 12, 6, 4, 4, 8, 0, 8, 12, 0, 1, 0, 3, 0),  # 33 goblin
	(40, 5, 10, 8, 6, 6, 5, 0, 10, 10, -1, 21, 0, 2, 0),  # 34 poison toad
	(50, 0, 14, 10, 2, 8, 6, 0, 14, 15, -1, 5, 0, 1, 0),  # 35 skeleton
	(80, 0, 18, 12, 4, 6, 6, 0, 25, 30, 1, 1, 0, 3, 0),  # 36 orc
	(400, 20, 25, 20, 10, 15, 4, 0, 150, 200, -1, 302, 0, 4, 0),  # 37 golem (boss)
]
rows = [MONSTERS[0]] * 160
rows[30:38] = MONSTERS
rows[138:144] = rows[144:150] = MONSTERS[:6]
out = struct.pack("<HH", len(rows), len(rows[0])) + b"".join(struct.pack("<15h", *r) for r in rows)
here = os.path.dirname(os.path.abspath(__file__))
open(os.path.join(here, "..", "Assets", "Resources", "set1_022.bytes"), "wb").write(out)
