#!/usr/bin/env python3
"""Writes the game's effects as MonoGame 3.8.3 DesktopGL compiled effects (MGFX version 10, profile 0 = OpenGL GLSL)
wrapped in .xnb files read by MonoGame's EffectReader. MonoGame's effect compiler needs Wine, so these placeholder
effects are written by hand: each declares every parameter its wrapper looks up and draws in the plainest form.
Usage: python3 content/effects.py <OutDir>/Content"""
import os
import struct
import sys
import zlib

# Vertex shader: position through the matrix in registers 0..3, vertex colour and texture coordinate passed on.
VS_WVP = """uniform vec4 vs_uniforms_vec4[4];
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
void main()
{
	gl_Position = vec4(dot(vs_v0, vs_uniforms_vec4[0]), dot(vs_v0, vs_uniforms_vec4[1]), dot(vs_v0, vs_uniforms_vec4[2]), dot(vs_v0, vs_uniforms_vec4[3]));
	vFrontColor = vs_v1;
	vTexCoord0 = vs_v2;
"""
# Vertex shader for the backdrop: pixel positions 0..1280 x 0..720 mapped to the screen, texture coordinate 0..1.
VS_PIXELS = """attribute vec4 vs_v0;
attribute vec4 vs_v1;
void main()
{
	vec2 uv = vs_v0.xy / vec2(1280.0, 720.0);
	gl_Position = vec4(uv.x * 2.0 - 1.0, 1.0 - uv.y * 2.0, 0.0, 1.0);
	vTexCoord0 = vec4(uv, 0.0, 0.0);
	vFrontColor = vs_v1;
"""
VS_ATTRIBUTES = {VS_WVP: [("vs_v0", 0), ("vs_v1", 1), ("vs_v2", 2)], VS_PIXELS: [("vs_v0", 0), ("vs_v1", 1)]}
# MonoGame's GL shaders end with this fix-up (y flip for render targets, half pixel, depth range).
POS_FIXUP = """	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
"""
VARYINGS = "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n"

# Parameter kinds: (class, type, rows, columns, elements).
KINDS = {
    "mat": (2, 3, 4, 4, 0), "f": (0, 3, 1, 1, 0), "f2": (1, 3, 1, 2, 0), "f3": (1, 3, 1, 3, 0), "f4": (1, 3, 1, 4, 0),
    "bool": (0, 1, 1, 1, 0), "tex": (3, 7, 0, 0, 0), "f[15]": (0, 3, 1, 1, 15), "f2[15]": (1, 3, 1, 2, 15),
}
SCENE = "texture2D(ps_s0, vTexCoord0.xy) * vFrontColor"
FXCOMPOSER = [("gWvpXf", "mat"), ("gWorldXf", "mat"), ("gViewIXf", "mat"), ("gWorldITXf", "mat")]

# name: (vertex shader or None for a SpriteBatch (pixel shader only) effect, matrix parameter of the vertex shader,
#        pixel shader colour expression, samplers [(texture parameter, texture slot)], pixel shader uniforms,
#        parameters [(name, kind[, default])], technique name)
EFFECTS = {
    "Ripple": (VS_WVP, "WorldViewProjection", "texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * Color", [("Texture", 0)],
               ["Color"], [("WorldViewProjection", "mat"), ("Texture", "tex"), ("Color", "f4", 1), ("Center", "f2"),
                           ("Timer", "f"), ("Speed", "f"), ("Frequency", "f"), ("Amplitude", "f"), ("Offset", "f"),
                           ("Outward", "bool"), ("UseX", "bool"), ("UseY", "bool")], "Ripple"),
    "Spin": (VS_WVP, "WorldViewProjection", "texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * Color",
             [("BackgroundTexture", 0)], ["Color"],
             [("WorldViewProjection", "mat"), ("BackgroundTexture", "tex"), ("SpinningTexture", "tex"),
              ("Color", "f4", 1), ("Center", "f2"), ("Timer", "f")], "Spin"),
    "EdgeFuzz": (VS_WVP, "gWvpXf", "vec4(gSurfaceColor.xyz, gAlpha.x)", [], ["gSurfaceColor", "gAlpha"],
                 FXCOMPOSER + [("gAmbiColor", "f3"), ("gSurfaceColor", "f3", 1), ("gEdgeColor", "f3"), ("gKs", "f"),
                               ("gSpecExpon", "f"), ("gEdgeExpon", "f"), ("gEdgeFade", "f"), ("gEdgeFadeL", "f"),
                               ("gAlpha", "f", 1)], "EdgeFuzz"),
    "backdrop": (VS_PIXELS, None, "texture2D(ps_s0, vTexCoord0.xy + layer1Offset.xy) * vFrontColor", [("layer1", 0)],
                 ["layer1Offset"], [("layer1", "tex"), ("layer2", "tex"), ("layer3", "tex"), ("layerFactor", "f"),
                                    ("layer1Offset", "f4"), ("layer2Offset", "f4")], "Backdrop"),
    "velvety": (VS_WVP, "gWvpXf", "vec4(gSurfaceColor.xyz, 1.0)", [], ["gSurfaceColor"],
                FXCOMPOSER + [("gFuzzySpecColor", "f3"), ("gSurfaceColor", "f3", 1), ("gSubColor", "f3"),
                              ("gRollOff", "f")], "VertexSimple"),
    "Noise": (VS_WVP, "WorldViewProjection", "texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * vec4(Color.xyz, 1.0)",
              [("Texture", 0)], ["Color"],
              [("WorldViewProjection", "mat"), ("Texture", "tex"), ("Color", "f3", 1), ("NoiseTexture", "tex"),
               ("ClampLow", "f"), ("ClampHigh", "f"), ("EffectThreshold", "f")], "Noise"),
    "Flicker": (VS_WVP, "WorldViewProjection", "texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * vec4(1.0, 1.0, 1.0, Alpha.x)",
                [("FlickerTexture", 0)], ["Alpha"],
                [("WorldViewProjection", "mat"), ("FlickerTexture", "tex"), ("Alpha", "f", 1)], "Flicker"),
    "TileTextureRadial": (VS_WVP, "WorldViewProjection", "texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * Color",
                          [("Texture", 0)], ["Color"],
                          [("WorldViewProjection", "mat"), ("Texture", "tex"), ("Color", "f4", 1)], "TileTextureRadial"),
    "ParticleEffect": (VS_WVP, "WorldViewProjection", "texture2D(ps_s0, vTexCoord0.xy) * vFrontColor", [("Texture", 0)],
                       [], [("WorldViewProjection", "mat"), ("Texture", "tex")], "Particles"),
    # Full-scene effects: SpriteBatch draws the scene (texture unit 0) with them; they pass it through.
    "Pixelate": (None, None, SCENE, [], [], [("HorizontalPixelCounts", "f"), ("VerticalPixelCounts", "f")], "Pixelate"),
    "GrowablePoissonDisc": (None, None, SCENE, [], [], [("DiscRadius", "f"), ("Width", "f"), ("Height", "f")],
                            "GrowablePoissonDisc"),
    "DirectionalBlur": (None, None, SCENE, [], [], [("Angle", "f"), ("BlurAmount", "f")], "DirectionalBlur"),
    "LightStreak": (None, None, SCENE, [], [], [("BrightThreshold", "f"), ("Scale", "f"), ("Attenuation", "f")],
                    "LightStreak"),
    "ZoomBlur": (None, None, SCENE, [], [], [("Center", "f2"), ("BlurAmount", "f")], "ZoomBlur"),
    "BloomExtract": (None, None, SCENE, [], [], [("BloomThreshold", "f")], "BloomExtract"),
    "GaussianBlur": (None, None, SCENE, [], [], [("SampleWeights", "f[15]"), ("SampleOffsets", "f2[15]")],
                     "GaussianBlur"),
    "BloomCombine": (None, None, "texture2D(ps_s1, vTexCoord0.xy) * vFrontColor", [("BaseTexture", 1)], [],
                     [("BloomIntensity", "f", 1), ("BaseIntensity", "f", 1), ("BloomSaturation", "f", 1),
                      ("BaseSaturation", "f", 1), ("BaseTexture", "tex")], "BloomCombine"),
}


def string(s):
    data = s.encode()
    n, out = len(data), b""
    while n >= 0x80:
        out += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return out + bytes([n]) + data


def parameter(name, kind, default=0):
    cls, typ, rows, cols, count = KINDS[kind]
    out = bytes([cls, typ]) + string(name) + string("") + struct.pack("<i", 0) + bytes([rows, cols])
    if count:
        element = bytes([cls, typ]) + string("") + string("") + struct.pack("<iBBii", 0, rows, cols, 0, 0)
        return out + struct.pack("<i", count) + (element + struct.pack("<%df" % cols, *[0] * cols)) * count + struct.pack("<i", 0)
    out += struct.pack("<ii", 0, 0)
    if kind == "mat":
        return out + struct.pack("<16f", *[1.0 if i % 5 == 0 else 0.0 for i in range(16)])
    return out + struct.pack("<%df" % (rows * cols), *[default] * (rows * cols))


def shader(is_vertex, code, samplers, cbuffer, attributes):
    out = struct.pack("<?i", is_vertex, len(code)) + code.encode() + bytes([len(samplers)])
    for parameter_index, slot in samplers:
        out += bytes([0, slot, slot, 0]) + string("ps_s%d" % slot) + bytes([parameter_index])
    out += bytes([1, cbuffer]) if cbuffer is not None else bytes([0])
    out += bytes([len(attributes)])
    for name, usage in attributes:
        out += string(name) + bytes([usage, 0]) + struct.pack("<h", 0)
    return out


def effect(vs, matrix, expression, samplers, uniforms, parameters, technique):
    names = [p[0] for p in parameters]
    cbuffers, shaders = [], []
    ps = "#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n\n"
    if uniforms:
        ps += "uniform vec4 ps_uniforms_vec4[%d];\n" % len(uniforms)
        ps += "".join("#define %s ps_uniforms_vec4[%d]\n" % (u, i) for i, u in enumerate(uniforms))
        cbuffers.append(("ps_uniforms_vec4", [(names.index(u), 16 * i) for i, u in enumerate(uniforms)]))
    # The scene's sampler ps_s0 has no parameter: GL's default unit 0 is where SpriteBatch puts the scene.
    ps += "".join("uniform sampler2D ps_s%d;\n" % slot for slot in (0, 1) if "ps_s%d" % slot in expression) + VARYINGS
    ps += "\nvoid main()\n{\n\tgl_FragColor = %s;\n}\n" % expression
    shaders.append(shader(False, ps, [(names.index(t), slot) for t, slot in samplers], 0 if uniforms else None, []))
    if vs:
        code = "#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n\nuniform vec4 posFixup;\n"
        code += VARYINGS + vs + POS_FIXUP
        if matrix:
            cbuffers.append(("vs_uniforms_vec4", [(names.index(matrix), 0)]))
        shaders.append(shader(True, code, [], len(cbuffers) - 1 if matrix else None, VS_ATTRIBUTES[vs]))
    out = struct.pack("<i", len(cbuffers))
    for name, members in cbuffers:
        size = 64 if name.startswith("vs") else 16 * len(members)
        out += string(name) + struct.pack("<hi", size, len(members))
        out += b"".join(struct.pack("<iH", index, offset) for index, offset in members)
    out += struct.pack("<i", len(shaders)) + b"".join(shaders)
    out += struct.pack("<i", len(parameters)) + b"".join(parameter(*p) for p in parameters)
    out += struct.pack("<i", 1) + string(technique) + struct.pack("<ii", 0, 1) + string("P0")
    out += struct.pack("<iii???", 0, 1 if vs else -1, 0, False, False, False)
    out += b"MGFX"
    return b"MGFX" + bytes([10, 0]) + struct.pack("<i", zlib.crc32(out) - (1 << 31)) + out


def xnb(payload):
    reader = "Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553"
    body = bytes([1]) + string(reader) + struct.pack("<i", 0) + bytes([0, 1]) + struct.pack("<i", len(payload)) + payload
    return b"XNBd" + bytes([5, 0]) + struct.pack("<i", 10 + len(body)) + body


def main(out_dir):
    folder = os.path.join(out_dir, "Shaders")
    os.makedirs(folder, exist_ok=True)
    for name, spec in EFFECTS.items():
        with open(os.path.join(folder, name + ".xnb"), "wb") as f:
            f.write(xnb(effect(*spec)))


if __name__ == "__main__":
    main(sys.argv[1])
