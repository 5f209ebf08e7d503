#!/usr/bin/env python3
"""Writes the XACT banks the game plays (audio/TD.xgs, TD.xwb, TD.xsb) into the Content directory given
as the only argument. Every cue the code names plays one short silent 16-bit PCM wave. The layouts are
those MonoGame 3.8.3's AudioEngine, WaveBank and SoundBank read."""
import os
import struct
import sys

BANK = b"TD"
CATEGORIES = ["Default", "Music"]  # Sound.Initialize: GetCategory("Music"), GetCategory("Default")
MUSIC = ["Menu Music", "Build Music", "Defense Music"]
LOOPED = MUSIC + ["Laser Tower Fire"]  # cues the code stops itself
EFFECTS = [
    "Select Build Type", "Build Failed", "Build Tower", "Upgrade Tower", "Select Tower", "Sell Tower",
    "HUD Popup In", "HUD Popup Out", "Menu Select 1", "Level Summary", "Wave Spawn", "Creep Spawn",
    "Boss Spawn", "Creep Destroyed", "Boss Destroyed", "Creep Exit", "Teleport_1", "Teleport_2",
    "Teleport_3", "Teleport Discharge 2", "Gun Tower Fire", "Laser Tower Fire", "Freeze Tower Fire",
    "Ice Wave", "Fire Burst",
]
CUES = MUSIC + EFFECTS

RATE = 22050
SAMPLES = RATE // 10  # 0.1 s of silence
ZERO_DB = 180  # XACT's volume byte for 0 dB


def xgs():
    # Header (77 bytes; tool and format version 42, XNA 3.1's XGS), then per category 10 bytes, then the category names.
    cats_offset = 77
    names_offset = cats_offset + 10 * len(CATEGORIES)
    header = struct.pack("<4sHHHIIB7H11I", b"XGSF", 42, 42, 0, 0, 0, 1,
                         len(CATEGORIES), 0, 0, 0, 0, 0, 0,
                         cats_offset, 0, 0, 0, 0, 0, names_offset, 0, 0, 0, 0)
    # Category: max instances (255: no limit), fade in, fade out, crossfade, parent (none), volume,
    # flags (2 public, 1 background music).
    cats = b"".join(struct.pack("<BHHBHBB", 255, 0, 0, 0, 0xFFFF, ZERO_DB,
                                2 | (1 if name == "Music" else 0))
                    for name in CATEGORIES)
    names = b"".join(name.encode("ascii") + b"\0" for name in CATEGORIES)
    return header + cats + names


def xwb():
    # Header: magic, version, header version, 5 segments (bank data, entry metadata, seek tables,
    # entry names, wave data).
    data = b"\0" * (SAMPLES * 2)
    bank_offset = 52
    meta_offset = bank_offset + 96
    wave_offset = meta_offset + 24
    header = struct.pack("<4sII10I", b"WBND", 43, 43,
                         bank_offset, 96, meta_offset, 24, 0, 0, 0, 0, wave_offset, len(data))
    bank = struct.pack("<II64sIIIIQ", 0, 1, BANK, 24, 64, 4, 0, 0)
    # Format: PCM (0), mono, rate, block align 2, 16-bit.
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    meta = struct.pack("<IIIIII", SAMPLES << 4, fmt, 0, len(data), 0, 0)
    return header + bank + meta + data


def xsb():
    # Header (74 bytes), cue entries (5 bytes each), cue names, wave bank name, sounds, clip events.
    names = b"".join(name.encode("ascii") + b"\0" for name in CUES)
    cues_offset = 74
    names_offset = cues_offset + 5 * len(CUES)
    banks_offset = names_offset + len(names)
    sounds_offset = banks_offset + 64
    kinds = sorted({(cue in MUSIC, cue in LOOPED) for cue in CUES})
    sound_size = 19
    events_offset = sounds_offset + sound_size * len(kinds)
    sounds = b""
    events = b""
    for music, looped in kinds:
        # Complex sound: flags, category, volume, pitch, priority, entry size, one clip.
        sounds += struct.pack("<BHBhBHB", 1, CATEGORIES.index("Music" if music else "Default"),
                              ZERO_DB, 0, 0, sound_size, 1)
        sounds += struct.pack("<BIHH", ZERO_DB, events_offset + len(events), 0, 0)
        # One PlayWave event (type 1, time 0): track 0 of wave bank 0, loop count 255 = forever.
        events += struct.pack("<BIHBBHBBHH", 1, 1, 0, 0, 0, 0, 0, 255 if looped else 0, 0, 0)
    header = struct.pack("<4sHHHIIB4HBHHH10I", b"SDBK", 43, 43, 0, 0, 0, 1,
                         len(CUES), 0, 0, len(CUES), 1, len(kinds), len(names), 0,
                         cues_offset, 0, names_offset, 0, 0, 0, banks_offset, 0, 0, sounds_offset)
    cues = b"".join(struct.pack("<BI", 0, sounds_offset + sound_size * kinds.index((cue in MUSIC, cue in LOOPED)))
                    for cue in CUES)
    return header + cues + names + struct.pack("<64s", BANK) + sounds + events


def main():
    out = os.path.join(sys.argv[1], "audio")
    os.makedirs(out, exist_ok=True)
    for ext, build in (("xgs", xgs), ("xwb", xwb), ("xsb", xsb)):
        with open(os.path.join(out, "TD." + ext), "wb") as f:
            f.write(build())


if __name__ == "__main__":
    main()
