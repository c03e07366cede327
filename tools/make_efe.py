#!/usr/bin/env python3
"""Writes the effect objects that the game requests (Assets/Resources/efe/pefeNNN.prefab, blank
placeholders in the stand-in's prefab format) and their frame counts (Assets/Resources/set1_9999.bytes,
read by readb_efe_data: a u16 count, then a u16 per effect number, low byte first).
Run from the project folder: python3 tools/make_efe.py"""
import os
import struct

FPS = 30
# Effect numbers by the code that requests them.
ATTACK = [0, 1, 2, 4, 5, 6, 8]               # get_btl_atk_efe_no, btl_nor_atk_efe_set
WEAPON = [38, 47]                            # weapon extra hits (gameSystem_stats_gold_quick_save.cs)
CAST = [122, 123, 124, 125]                  # get_eishou_efe
DRAIN_HEAL = [0, 22, 41, 45, 106]            # drain_heal_efe_get
SKILL = [27, 37, 59, 75, 76, 78, 85, 88, 110, 112, 120, 135, 140, 141, 145, 148, 159, 161, 169,
         171, 173, 208, 224, 238, 252, 253]  # skl_ran_efe_req's table
DEATH_BOSS = [165, 167, 168, 179]            # enemy death (gameSystem_btl_death_queue.cs), boss attack
LINKED = [0, 1, 3, 6, 10, 11, 12, 14, 15, 17, 31, 45, 60, 61, 62, 65, 67, 68, 69, 74, 77, 96, 97,
          100, 101, 103, 104, 107, 114, 115, 124, 133, 137, 143, 149, 152, 153, 155, 156, 157, 160,
          162, 178, 181, 194, 195, 196, 230, 231, 235]  # ani_link_req's rows
# 177, the target marker, stays a bare ParticleSystem: the battle keeps and reuses it.
LIGHT_WAIT = [20, 60, 20, 100, 100, 70, 60, 40, 100, 60, 140, 110, 80]  # light, light1..light12

small = set(ATTACK + WEAPON + DRAIN_HEAL)
large = sorted(set(SKILL + DEATH_BOSS + LINKED) - small - set(CAST))
life = [0] * 300


def write(no, lines, frames):
    with open("Assets/Resources/efe/pefe%03d.prefab" % no, "w") as f:
        f.write("".join(line % no + "\n" for line in lines))
    life[no] = frames + FPS


for no in sorted(small):
    write(no, ["pefe%03d: ParticleSystem star3"], FPS)
def write_large(no, n):
    """A large effect with light script n: it lasts until its light has waited and shrunk; a shake
    or flash child plays over the first half."""
    frames = LIGHT_WAIT[n] + 20
    lines = ["pefe%%03d: ParticleSystem duration=%g star2" % round(frames / FPS, 2)]
    if no in SKILL or no in DEATH_BOSS:
        lines.append("pefe%%03d/shake: ParticleSystem duration=%g" % round(frames / FPS / 2, 2))
    if no in LINKED or no in CAST or no == 179:
        lines.append("pefe%%03d/flush: ParticleSystem duration=%g" % round(frames / FPS / 2, 2))
    lines.append("pefe%%03d/light: Light light%s" % (n or ""))
    write(no, lines, frames)


# Each large effect carries one light script in turn; the casting light (a skill's first effect)
# flashes and carries the plain light.
for k, no in enumerate(large):
    write_large(no, k % len(LIGHT_WAIT))
for no in CAST:
    write_large(no, 0)

with open("Assets/Resources/set1_9999.bytes", "wb") as f:
    f.write(struct.pack("<%dH" % (len(life) + 1), len(life), *life))
