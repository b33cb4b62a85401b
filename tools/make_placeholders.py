#!/usr/bin/env python3
"""Writes the placeholder art the game loads by name (Content/images/*.png) and the silent WAV that
Content.mgcb builds into sounds/bing and every music track. Python 3 standard library only.
Run from anywhere: python3 tools/make_placeholders.py"""
import colorsys, os, struct, wave, zlib

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "Content")


def png(name, w, h, pixel):
    """Writes images/<name>.png, w x h RGBA, pixel(x, y) -> (r, g, b, a)."""
    rows = b"".join(b"\0" + b"".join(bytes(pixel(x, y)) for x in range(w)) for y in range(h))
    chunk = lambda kind, data: struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    with open(os.path.join(ROOT, "images", name + ".png"), "wb") as f:
        f.write(b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
                + chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b""))


def solid(name, rgba, size=8):
    png(name, size, size, lambda x, y: rgba)


def framed(name, middle, size=16):
    """White 2 px border around a coloured middle (the Black and Dark cube styles)."""
    png(name, size, size, lambda x, y: middle if 2 <= x < size - 2 and 2 <= y < size - 2 else (255, 255, 255, 255))


def radial(name, edge, size=16):
    """White centre darkening toward the edge, from edge (0..1) of the half-size on."""
    def px(x, y):
        d = max(abs(x - (size - 1) / 2), abs(y - (size - 1) / 2)) / (size / 2)
        v = 255 if d < edge else int(255 - 155 * (d - edge) / (1 - edge))
        return (v, v, v, 255)
    png(name, size, size, px)


def strip(name, cell, count=15):
    """Controller-button icon strip: count discs of cell px on a cell+1 px pitch, 1 px gutters."""
    colours = [(60, 180, 60), (200, 50, 50), (50, 90, 210), (220, 190, 40)]
    def px(x, y):
        i, cx, cy = x // (cell + 1), x % (cell + 1) - 1 - (cell - 1) / 2, y - 1 - (cell - 1) / 2
        if cx * cx + cy * cy > (cell / 2) ** 2 or i >= count:
            return (0, 0, 0, 0)
        return colours[i] + (255,) if i < 4 else (90, 90, 90, 255)
    png(name, count * (cell + 1) + 1, cell + 2, px)


def palette(w=128, h=64):
    """images/colorSelector: hues across; white at the top, full colour midway, near black at the bottom."""
    def px(x, y):
        r, g, b = colorsys.hsv_to_rgb(x / w, 1, 1)
        t = y / (h - 1) * 2
        c = [1 - (1 - v) * t for v in (r, g, b)] if t <= 1 else [v * (2 - t) for v in (r, g, b)]
        return tuple(int(v * 255 + 0.5) for v in c) + (255,)
    png("colorSelector", w, h, px)


os.makedirs(os.path.join(ROOT, "images"), exist_ok=True)
os.makedirs(os.path.join(ROOT, "sounds"), exist_ok=True)
solid("whitesquare", (255, 255, 255, 255))
solid("menuBg", (235, 235, 235, 255))
for i in range(8):
    solid("aaa%d" % i, (128, 128, 255, 255))
png("checkered", 16, 16, lambda x, y: (255,) * 4 if (x // 8 + y // 8) % 2 == 0 else (200, 200, 200, 255))
framed("blackMiddle", (0, 0, 0, 255))
framed("darkMiddle", (70, 70, 70, 255))
radial("radialborder", 0.5)
radial("radialborder2", 0.8)
png("cursor", 16, 16, lambda x, y: (255, 255, 255, 255) if x in (7, 8) or y in (7, 8) else (0, 0, 0, 0))
solid("foldericon", (230, 190, 80, 255), 128)
solid("propicon", (90, 160, 230, 255), 128)
solid("sceneicon", (120, 200, 120, 255), 128)
strip("BP3_SSTRIP_32", 30)
strip("BP3_SSTRIP_48", 46)
palette()

with wave.open(os.path.join(ROOT, "sounds", "silence.wav"), "wb") as w:
    w.setnchannels(2)
    w.setsampwidth(2)
    w.setframerate(44100)
    w.writeframes(b"\0" * 4 * 4410)
