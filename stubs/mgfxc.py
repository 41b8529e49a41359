#!/usr/bin/env python3
"""Stand-in for MonoGame's effect compiler (mgfxc), which needs Windows' d3dcompiler under Wine.

Usage (as the wine64 stand-in calls it): mgfxc.py IN.fx OUT /Profile:OpenGL [/Debug] [/Defines:..]

Translates each pixel shader of the .fx that a technique pass names, written DX10 style
(Texture2D + SamplerState, inputs COLOR0 / TEXCOORD0), into GLSL 1.20 with Debian's glslang
(glslangValidator) and spirv-cross, and writes MonoGame's OpenGL effect file (MGFX version 10).
Passes keep SpriteBatch's own vertex shader. A texture parameter is named "<Sampler>+<Texture>";
textures take slots in the order they are declared.
"""
import json
import os
import re
import struct
import subprocess
import sys
import tempfile
import zlib


def fail(message):
    sys.stderr.write(f"{sys.argv[1] if len(sys.argv) > 1 else 'mgfxc'}: error: {message}\n")
    sys.exit(1)


def string(text):
    """A .NET BinaryWriter string: 7-bit encoded length, then UTF-8 bytes."""
    data = text.encode("utf-8")
    length, out = len(data), b""
    while length >= 0x80:
        out += bytes([(length & 0x7F) | 0x80])
        length >>= 7
    return out + bytes([length]) + data


def run(*args):
    result = subprocess.run(args, capture_output=True, text=True)
    if result.returncode != 0:
        fail(f"{args[0]} failed:\n{result.stdout}{result.stderr}")
    return result.stdout


def parse_techniques(source):
    """[(technique, [(pass, entry point)])] and the HLSL without the technique blocks."""
    start = re.search(r"\btechnique\d*\s+\w+", source)
    if not start:
        fail("no technique")
    techniques = []
    for technique in re.finditer(r"\btechnique\d*\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}", source):
        passes = []
        for p in re.finditer(r"\bpass\s+(\w+)\s*\{([^}]*)\}", technique.group(2)):
            shader = re.search(r"PixelShader\s*=\s*compile\s+\w+\s+(\w+)\s*\(\s*\)", p.group(2))
            if not shader:
                fail(f"pass {p.group(1)} has no pixel shader")
            passes.append((p.group(1), shader.group(1)))
        techniques.append((technique.group(1), passes))
    return techniques, source[:start.start()]


def compile_pixel_shader(hlsl, entry, folder):
    source = os.path.join(folder, "in.hlsl")
    spirv = os.path.join(folder, entry + ".spv")
    with open(source, "w") as f:
        f.write(hlsl)
    run("glslangValidator", "-D", "-V", "-S", "frag", "-e", entry, source, "-o", spirv)
    glsl = run("spirv-cross", spirv, "--version", "120", "--flatten-ubo")
    reflection = json.loads(run("spirv-cross", spirv, "--reflect"))
    return glsl, reflection


VECTOR_SIZES = {"float": 1, "vec2": 2, "vec3": 3, "vec4": 4}


def main(args):
    if len(args) < 2:
        fail("usage: mgfxc.py IN OUT /Profile:OpenGL")
    source_file, output_file = args[0], args[1]
    profile = next((a.split(":", 1)[1] for a in args[2:] if a.startswith("/Profile:")), "OpenGL")
    if profile != "OpenGL":
        fail(f"only the OpenGL profile can be built here, not {profile}")

    with open(source_file) as f:
        techniques, hlsl = parse_techniques(f.read())

    parameters = []  # (name, class, type, rows, columns)
    shaders = []      # (glsl, samplers, constant buffer index)
    buffers = []      # (name, size, [(parameter index, offset)])
    shader_index = {}

    def parameter(name, *shape):
        for i, p in enumerate(parameters):
            if p[0] == name:
                return i
        parameters.append((name,) + shape)
        return len(parameters) - 1

    with tempfile.TemporaryDirectory() as folder:
        for _, passes in techniques:
            for _, entry in passes:
                if entry in shader_index:
                    continue
                glsl, reflection = compile_pixel_shader(hlsl, entry, folder)

                cbuffers = []
                for ubo in reflection.get("ubos", []):
                    members = []
                    for member in reflection["types"][ubo["type"]]["members"]:
                        if member["type"] not in VECTOR_SIZES:
                            fail(f"constant {member['name']} has an unsupported type {member['type']}")
                        columns = VECTOR_SIZES[member["type"]]
                        index = parameter(member["name"], 0 if columns == 1 else 1, 3, 1, columns)
                        members.append((index, member["offset"]))
                    uniform = re.search(r"uniform vec4 (\w+)\[(\d+)\];", glsl)
                    buffers.append((uniform.group(1), int(uniform.group(2)) * 16, members))
                    cbuffers.append(len(buffers) - 1)

                textures = [image["name"] for image in reflection.get("separate_images", [])]
                samplers = []
                for combined in re.findall(r"uniform sampler2D (SPIRV_Cross_Combined\w+);", glsl):
                    pair = combined[len("SPIRV_Cross_Combined"):]
                    texture = next((t for t in textures if pair.startswith(t)), None)
                    if texture is None:
                        fail(f"can't tell the texture of {combined}")
                    slot = textures.index(texture)
                    index = parameter(pair[len(texture):] + "+" + texture, 3, 7, 0, 0)
                    samplers.append((slot, combined, index))

                shader_index[entry] = len(shaders)
                shaders.append((glsl, samplers, cbuffers))

    out = b"MGFX" + bytes([10, 0])
    out += struct.pack("<i", zlib.crc32("".join(s[0] for s in shaders).encode()) - (1 << 31))

    out += struct.pack("<i", len(buffers))
    for name, size, members in buffers:
        out += string(name) + struct.pack("<hi", size, len(members))
        for index, offset in members:
            out += struct.pack("<iH", index, offset)

    out += struct.pack("<i", len(shaders))
    for glsl, samplers, cbuffers in shaders:
        code = glsl.encode("ascii")
        out += struct.pack("<?i", False, len(code)) + code
        out += bytes([len(samplers)])
        for slot, name, index in samplers:
            out += bytes([0, slot, slot, 0]) + string(name) + bytes([index])
        out += bytes([len(cbuffers)] + cbuffers)
        out += bytes([0])  # No vertex attributes: a pixel shader.

    out += struct.pack("<i", len(parameters))
    for name, class_, type_, rows, columns in parameters:
        out += bytes([class_, type_]) + string(name) + string("")
        out += struct.pack("<i", 0) + bytes([rows, columns]) + struct.pack("<ii", 0, 0)
        if class_ != 3:
            out += struct.pack(f"<{rows * columns}f", *([0.0] * (rows * columns)))

    out += struct.pack("<i", len(techniques))
    for technique, passes in techniques:
        out += string(technique) + struct.pack("<ii", 0, len(passes))
        for name, entry in passes:
            out += string(name) + struct.pack("<iii", 0, -1, shader_index[entry])
            out += bytes([0, 0, 0])  # No blend, depth or rasterizer state.

    out += b"MGFX"
    with open(output_file, "wb") as f:
        f.write(out)


if __name__ == "__main__":
    main(sys.argv[1:])
