#!/usr/bin/env python3
"""Builds a MonoGame effect (MGFX version 10, OpenGL profile) from GLSL source and wraps it in an
XNB whose reader is the game's Renderer.InstancedModelEffectReader. No effect compiler is needed.

Usage: make_effect.py SOURCE.glsl OUTPUT.xnb

The source declares its interface in "//!" lines (see Content/InstancedModel.glsl):
  //! param NAME TYPE[=v,v,...]            TYPE: matrix, float4, float3, float or texture
  //! struct NAME MEMBER:TYPE[=v,...] ...    members are not uploaded by MonoGame
  //! technique NAME DEFINE                 one pass: SOURCE with VERTEX and DEFINE, SOURCE with FRAGMENT
Vertex attributes come from "attribute vec4 NAME; // Usage Index" lines, pixel-shader samplers
from "uniform sampler2D NAME; // TextureParameter" lines.
"""
import hashlib
import os
import re
import struct
import sys

READER = 'Renderer.InstancedModelEffectReader, PixelAnimator3d'
SIGNATURE = 0x5846474D
# TYPE: (parameter class, parameter type, rows, columns, registers, GLSL expression)
TYPES = {
    'matrix': (2, 3, 4, 4, 4, 'mat4({u}[{r}], {u}[{r}+1], {u}[{r}+2], {u}[{r}+3])'),
    'float4': (1, 3, 1, 4, 1, '{u}[{r}]'),
    'float3': (1, 3, 1, 3, 1, '{u}[{r}].xyz'),
    'float': (0, 3, 1, 1, 1, '{u}[{r}].x'),
    'texture': (3, 7, 0, 0, 0, None),
    None: (4, 0, 0, 0, 0, None),
}
USAGES = {'Position': 0, 'Color': 1, 'TextureCoordinate': 2, 'Normal': 3, 'Binormal': 4, 'Tangent': 5,
          'BlendWeight': 7}


def seven_bit(n):
    out = b''
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80])
        n >>= 7
    return out + bytes([n])


def string(s):
    data = s.encode('utf-8')
    return seven_bit(len(data)) + data


def typed(text):
    """'float4=1,2,3,4' -> ('float4', [1.0, 2.0, 3.0, 4.0])"""
    kind, _, values = text.partition('=')
    return kind, [float(v) for v in values.split(',')] if values else []


def parameters(params):
    """The recursive parameter block; params are (name, type, defaults, members)."""
    out = struct.pack('<i', len(params))
    for name, kind, defaults, members in params:
        cls, typ, rows, cols = TYPES[kind][:4]
        out += struct.pack('<BB', cls, typ) + string(name) + string('') + struct.pack('<iBBi', 0, rows, cols, 0)
        out += parameters(members)
        if typ == 3:
            values = defaults + [0.0] * (rows * cols - len(defaults))
            out += struct.pack('<%df' % len(values), *values)
    return out


def main(source, output):
    src = open(source).read()
    params, techniques = [], []
    for line in re.findall(r'^//!\s*(.+)$', src, re.M):
        word, name, *rest = line.split()
        if word == 'param':
            params.append((name, *typed(rest[0]), []))
        elif word == 'struct':
            params.append((name, None, [], [(m.split(':')[0], *typed(m.split(':')[1]), []) for m in rest]))
        else:
            techniques.append((name, rest[0]))
    index = {p[0]: i for i, p in enumerate(params)}
    # Every plain numeric parameter gets whole 16-byte registers in both stages' uniform arrays.
    layout, registers = [], 0
    for i, (name, kind, _, _) in enumerate(params):
        if TYPES[kind][5]:
            layout.append((i, name, kind, registers))
            registers += TYPES[kind][4]
    attributes = re.findall(r'attribute\s+vec4\s+(\w+);\s*//\s*(\w+)\s+(\d+)', src)
    samplers = re.findall(r'uniform\s+sampler2D\s+(\w+);\s*//\s*(\w+)', src)

    def shader(defines, uniforms, vertex):
        head = ''.join('#define %s\n' % d for d in defines) + 'uniform vec4 %s[%d];\n' % (uniforms, registers)
        head += ''.join('#define %s %s\n' % (n, TYPES[k][5].format(u=uniforms, r=r)) for _, n, k, r in layout)
        code = (head + src).encode()
        out = struct.pack('<?i', vertex, len(code)) + code
        used = [] if vertex else samplers
        out += bytes([len(used)])
        for slot, (name, texture) in enumerate(used):
            out += struct.pack('<BBB?', 0, slot, slot, False) + string(name) + bytes([index[texture]])
        out += bytes([1, 0 if vertex else 1])
        used = attributes if vertex else []
        out += bytes([len(used)])
        for name, usage, n in used:
            out += string(name) + struct.pack('<BBh', USAGES[usage], int(n), 0)
        return out

    shaders = [shader(['FRAGMENT'], 'ps_uniforms_vec4', False)]
    shaders += [shader(['VERTEX', define], 'vs_uniforms_vec4', True) for _, define in techniques]
    body = struct.pack('<i', 2)
    for name in ('vs_uniforms_vec4', 'ps_uniforms_vec4'):
        body += string(name) + struct.pack('<hi', registers * 16, len(layout))
        body += b''.join(struct.pack('<iH', i, r * 16) for i, _, _, r in layout)
    body += struct.pack('<i', len(shaders)) + b''.join(shaders) + parameters(params)
    body += struct.pack('<i', len(techniques))
    for t, (name, _) in enumerate(techniques):
        body += string(name) + struct.pack('<ii', 0, 1) + string('P0') + struct.pack('<iii???', 0, t + 1, 0, 0, 0, 0)
    # MonoGame caches effects by this key alone, so it is taken from the body.
    key = int.from_bytes(hashlib.sha1(body).digest()[:4], 'little', signed=True)
    mgfx = struct.pack('<iBBi', SIGNATURE, 10, 0, key) + body + struct.pack('<i', SIGNATURE)
    payload = seven_bit(1) + string(READER) + struct.pack('<i', 0) + seven_bit(0) + seven_bit(1)
    payload += struct.pack('<i', len(mgfx)) + mgfx
    os.makedirs(os.path.dirname(os.path.abspath(output)), exist_ok=True)
    with open(output, 'wb') as f:
        f.write(b'XNBd' + bytes([5, 0]) + struct.pack('<i', 10 + len(payload)) + payload)


if __name__ == '__main__':
    main(*sys.argv[1:3])
