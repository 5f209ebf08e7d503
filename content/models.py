#!/usr/bin/env python3
# Writes a placeholder Model .xnb for every TD.ModelType (Models/<ModelType>), in the layout MonoGame's
# ModelReader reads (MGCB's model importers need a native Assimp that does not load on this arm64 Debian).
# Z is up (towers turn their "pivot" bone about Z); one unit is about one grid tile (guess).
# Usage: python3 content/models.py <OutDir>/Content
import math
import os
import struct
import sys

READER_SUFFIX = ', MonoGame.Framework, Version=3.8.3.0, Culture=neutral, PublicKeyToken=null'
READERS = ['Model', 'String', 'VertexDeclaration', 'VertexBuffer', 'IndexBuffer', 'BasicEffect']
MODEL, STRING, DECLARATION, VERTICES, INDICES, BASIC_EFFECT = range(1, 7)  # 1-based reader ids


def uleb(n):
    out = bytearray()
    while True:
        b = n & 0x7F
        n >>= 7
        out.append(b | (0x80 if n else 0))
        if not n:
            return bytes(out)


def text(s):
    data = s.encode('utf-8')
    return uleb(len(data)) + data


def floats(*values):
    return struct.pack('<%df' % len(values), *values)


# A mesh is (vertices, indices): vertex = (position, normal, uv). Front faces wind clockwise seen from outside.
def add_face(mesh, corners, normal, uvs):
    vertices, indices = mesh
    base = len(vertices)
    vertices.extend((c, normal, uv) for c, uv in zip(corners, uvs))
    for i in range(1, len(corners) - 1):
        a, b, c = corners[0], corners[i], corners[i + 1]
        u = [b[k] - a[k] for k in range(3)]
        v = [c[k] - a[k] for k in range(3)]
        cross = (u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0])
        if sum(cross[k] * normal[k] for k in range(3)) > 0:
            indices.extend((base, base + i + 1, base + i))
        else:
            indices.extend((base, base + i, base + i + 1))


def polygon_uvs(corners, radius):
    return [(0.5 + c[0] / (2 * radius), 0.5 - c[1] / (2 * radius)) for c in corners]


def prism(sides, radius, z0, z1, angle=0.0):
    mesh = ([], [])
    ring = [(radius * math.cos(angle + 2 * math.pi * i / sides), radius * math.sin(angle + 2 * math.pi * i / sides))
            for i in range(sides)]
    add_face(mesh, [(x, y, z1) for x, y in ring], (0.0, 0.0, 1.0), polygon_uvs(ring, radius))
    add_face(mesh, [(x, y, z0) for x, y in reversed(ring)], (0.0, 0.0, -1.0), polygon_uvs(ring[::-1], radius))
    for i in range(sides):
        (x0, y0), (x1, y1) = ring[i], ring[(i + 1) % sides]
        nx, ny = (x0 + x1) / 2, (y0 + y1) / 2
        length = math.hypot(nx, ny)
        add_face(mesh, [(x0, y0, z0), (x1, y1, z0), (x1, y1, z1), (x0, y0, z1)], (nx / length, ny / length, 0.0),
                 [(0, 1), (1, 1), (1, 0), (0, 0)])
    return mesh


def box(x0, x1, y0, y1, z0, z1):
    mesh = ([], [])
    uv = [(0, 0), (1, 0), (1, 1), (0, 1)]
    add_face(mesh, [(x0, y0, z1), (x1, y0, z1), (x1, y1, z1), (x0, y1, z1)], (0.0, 0.0, 1.0), uv)
    add_face(mesh, [(x0, y0, z0), (x1, y0, z0), (x1, y1, z0), (x0, y1, z0)], (0.0, 0.0, -1.0), uv)
    add_face(mesh, [(x1, y0, z0), (x1, y1, z0), (x1, y1, z1), (x1, y0, z1)], (1.0, 0.0, 0.0), uv)
    add_face(mesh, [(x0, y0, z0), (x0, y1, z0), (x0, y1, z1), (x0, y0, z1)], (-1.0, 0.0, 0.0), uv)
    add_face(mesh, [(x0, y1, z0), (x1, y1, z0), (x1, y1, z1), (x0, y1, z1)], (0.0, 1.0, 0.0), uv)
    add_face(mesh, [(x0, y0, z0), (x1, y0, z0), (x1, y0, z1), (x0, y0, z1)], (0.0, -1.0, 0.0), uv)
    return mesh


def flat_ring(radius, z):
    mesh = ([], [])
    ring = [(radius * math.cos(math.pi * i / 3), radius * math.sin(math.pi * i / 3)) for i in range(6)]
    add_face(mesh, [(x, y, z) for x, y in ring], (0.0, 0.0, 1.0), polygon_uvs(ring, radius))
    return mesh


def translation(x, y, z):
    return (1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1)


def model(bones, meshes):
    """bones: [(name, parent index or None, matrix)], bone 0 is the root; meshes: {bone name: mesh}."""
    names = [b[0] for b in bones]
    shared = []
    out = bytearray(uleb(MODEL))
    out += struct.pack('<I', len(bones))
    for name, parent, matrix in bones:
        out += uleb(STRING) + text(name) + floats(*matrix)
    for i, (name, parent, matrix) in enumerate(bones):
        out += bytes([0 if parent is None else parent + 1])
        children = [j for j, b in enumerate(bones) if b[1] == i]
        out += struct.pack('<I', len(children)) + bytes(j + 1 for j in children)
    out += struct.pack('<i', len(meshes))
    for name, (vertices, indices) in meshes.items():
        radius = max(math.sqrt(sum(p * p for p in v[0])) for v in vertices)
        out += uleb(STRING) + text(name) + bytes([names.index(name) + 1]) + floats(0, 0, 0, radius) + uleb(0)
        out += struct.pack('<i', 1) + struct.pack('<4i', 0, len(vertices), 0, len(indices) // 3) + uleb(0)
        out += uleb(len(shared) + 1) + uleb(len(shared) + 2) + uleb(len(shared) + 3)
        declaration = struct.pack('<2i', 32, 3) + struct.pack('<4i', 0, 2, 0, 0) + struct.pack('<4i', 12, 2, 3, 0) \
            + struct.pack('<4i', 24, 1, 2, 0)
        shared.append(uleb(VERTICES) + declaration + struct.pack('<I', len(vertices))
                      + b''.join(floats(*p, *n, *uv) for p, n, uv in vertices))
        shared.append(uleb(INDICES) + b'\x01' + struct.pack('<i', 2 * len(indices))
                      + struct.pack('<%dH' % len(indices), *indices))
        shared.append(uleb(BASIC_EFFECT) + text('') + floats(0.6, 0.6, 0.6) + floats(0, 0, 0) + floats(0, 0, 0)
                      + floats(16, 1) + b'\x00')
    out += bytes([1]) + uleb(0)  # root bone, no tag
    body = uleb(len(READERS)) + b''.join(text('Microsoft.Xna.Framework.Content.%sReader%s' % (r, READER_SUFFIX))
                                        + struct.pack('<i', 0) for r in READERS)
    body += uleb(len(shared)) + bytes(out) + b''.join(shared)
    return b'XNBd' + bytes([5, 0]) + struct.pack('<I', 10 + len(body)) + body


def turret(weapon_length):
    bones = [('root', None, translation(0, 0, 0)), ('pivot', 0, translation(0, 0, 0.3)),
             ('weapon', 1, translation(0, 0, 0.15))]
    return model(bones, {'pivot': box(-0.2, 0.2, -0.2, 0.2, 0, 0.3),
                         'weapon': box(0, weapon_length, -0.05, 0.05, -0.05, 0.05)})


def base(legs):
    bones = [('root', None, translation(0, 0, 0)), ('base', 0, translation(0, 0, 0)), ('ring', 0, translation(0, 0, 0))]
    return model(bones, {'base': prism(legs, 0.4, 0, 0.3), 'ring': flat_ring(0.5, 0.01)})


MODELS = {
    'Base3Leg': lambda: base(3), 'Base4Leg': lambda: base(4), 'Base5Leg': lambda: base(5), 'Base6Leg': lambda: base(6),
    'Gun': lambda: turret(0.5), 'Freeze': lambda: turret(0.3), 'Laser': lambda: turret(0.6), 'Burn': lambda: turret(0.4),
    'Teleport': lambda: turret(0.35), 'Boost': lambda: turret(0.45),
    'Coin': lambda: model([('root', None, translation(0, 0, 0)), ('coin', 0, translation(0, 0, 0))],
                          {'coin': prism(12, 0.25, -0.03, 0.03)}),
}


def main(root):
    os.makedirs(os.path.join(root, 'Models'), exist_ok=True)
    for name, make in MODELS.items():
        with open(os.path.join(root, 'Models', name + '.xnb'), 'wb') as f:
            f.write(make())


if __name__ == '__main__':
    main(sys.argv[1])
