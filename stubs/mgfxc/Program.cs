// Stand-in for MonoGame's effect compiler (mgfxc), which on Linux demands Wine. It does not
// translate HLSL: it packs an effect already written as GLSL (see src/Content/PrimitiveEffect.glfx
// for the layout of the source) into an MGFX effect for the OpenGL profile, wrapped in an .xnb
// file that ContentManager.Load<Effect> reads.
//
// Usage: mgfxc <source.glfx> <output.xnb>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace FantasyLand.Stubs.Mgfxc
{
    public static class Program
    {
        private const string ConstantBufferName = "vs_uniforms_vec4";

        // MonoGame's VertexElementUsage, EffectParameterClass and EffectParameterType values.
        private static readonly string[] Usages = { "Position", "Color", "TextureCoordinate", "Normal", "Binormal", "Tangent", "BlendIndices", "BlendWeight", "Depth", "Fog", "PointSize", "Sample", "TessellateFactor" };

        private static readonly Dictionary<string, (byte Class, byte Type, byte Rows, byte Columns)> ParameterTypes = new Dictionary<string, (byte, byte, byte, byte)>
        {
            ["bool"] = (0, 1, 1, 1),
            ["float2"] = (1, 3, 1, 2),
            ["float4"] = (1, 3, 1, 4),
            ["float4x4"] = (2, 3, 4, 4),
            ["texture2d"] = (3, 7, 0, 0),
        };

        private class Shader
        {
            public bool IsVertex;
            public string Name;
            public string Glsl;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: mgfxc <source.glfx> <output.xnb>");
                return 1;
            }

            var mgfx = Pack(File.ReadAllText(args[0]));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(args[1])));
            File.WriteAllBytes(args[1], WrapInXnb(mgfx));
            return 0;
        }

        public static byte[] Pack(string source)
        {
            var parameters = new List<(string Name, string Type)>();
            var techniques = new List<string[]>();
            var sources = new Dictionary<string, StringBuilder>();
            StringBuilder current = null;
            foreach (var line in source.Replace("\r", "").Split('\n'))
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && words[0] == "@parameter")
                {
                    parameters.Add((words[1], words[2]));
                }
                else if (words.Length > 0 && words[0] == "@technique")
                {
                    techniques.Add(new[] { words[1], "vertex " + words[2], "pixel " + words[3] });
                }
                else if (words.Length > 0 && (words[0] == "@vertex" || words[0] == "@pixel"))
                {
                    sources[words[0].Substring(1) + " " + words[1]] = current = new StringBuilder();
                }
                else if (current != null)
                {
                    current.Append(line).Append('\n');
                }
            }

            // Each numeric parameter takes whole vec4 registers of the one constant buffer.
            var offsets = new List<(int Parameter, int Offset)>();
            var size = 0;
            for (int i = 0; i < parameters.Count; i++)
            {
                var type = ParameterTypes[parameters[i].Type];
                if (type.Class != 3)
                {
                    offsets.Add((i, size));
                    size += 16 * (type.Class == 2 ? type.Columns : type.Rows);
                }
            }

            // A shader is its source with the defines of its name ("Shape:FILL_CIRCLE").
            var shaders = new List<Shader>();
            int ShaderIndex(string reference)
            {
                var existing = shaders.FindIndex(s => (s.IsVertex ? "vertex " : "pixel ") + s.Name == reference);
                if (existing >= 0)
                {
                    return existing;
                }

                var parts = reference.Split(':');
                var text = sources[parts[0]].ToString();
                var defines = string.Concat(parts.Skip(1).Select(d => "#define " + d + "\n"));
                var afterVersion = text.IndexOf('\n') + 1;
                shaders.Add(new Shader { IsVertex = reference.StartsWith("vertex "), Name = reference.Substring(reference.IndexOf(' ') + 1), Glsl = text.Insert(afterVersion, defines) });
                return shaders.Count - 1;
            }

            var passes = techniques.Select(t => (Name: t[0], Vertex: ShaderIndex(t[1]), Pixel: ShaderIndex(t[2]))).ToList();

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            writer.Write((byte)10);
            writer.Write((byte)0);
            writer.Write(BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(source))));

            // This always writes exactly one constant buffer, named after the GLSL uniform array,
            // while MonoGame's compiler writes one entry for each constant buffer the shaders use.
            writer.Write(1);
            writer.Write(ConstantBufferName);
            writer.Write((short)size);
            writer.Write(offsets.Count);
            foreach (var offset in offsets)
            {
                writer.Write(offset.Parameter);
                writer.Write((ushort)offset.Offset);
            }

            writer.Write(shaders.Count);
            foreach (var shader in shaders)
            {
                WriteShader(writer, shader, parameters);
            }

            writer.Write(parameters.Count);
            foreach (var parameter in parameters)
            {
                var type = ParameterTypes[parameter.Type];
                writer.Write(type.Class);
                writer.Write(type.Type);
                writer.Write(parameter.Name);
                writer.Write("");
                // Every parameter gets no annotations and all-zero initial values, whatever the
                // source declares. MonoGame's compiler stores a parameter's annotations and its
                // initial values from the effect.
                writer.Write(0);
                writer.Write(type.Rows);
                writer.Write(type.Columns);
                writer.Write(0);
                writer.Write(0);
                for (int i = 0; i < type.Rows * type.Columns; i++)
                {
                    writer.Write(0f);
                }
            }

            writer.Write(passes.Count);
            foreach (var pass in passes)
            {
                writer.Write(pass.Name);
                writer.Write(0);
                writer.Write(1);
                writer.Write("P0");
                writer.Write(0);
                writer.Write(pass.Vertex);
                writer.Write(pass.Pixel);
                // No pass carries blend, depth-stencil or rasterizer state here, while MonoGame's
                // compiler writes any of these states that a pass sets.
                writer.Write(false);
                writer.Write(false);
                writer.Write(false);
            }

            writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            return stream.ToArray();
        }

        private static void WriteShader(BinaryWriter writer, Shader shader, List<(string Name, string Type)> parameters)
        {
            writer.Write(shader.IsVertex);
            var code = Encoding.ASCII.GetBytes(shader.Glsl);
            writer.Write(code.Length);
            writer.Write(code);

            // Each sampler2D uniform reads the texture parameter of its name, one slot apiece.
            var samplers = Regex.Matches(shader.Glsl, @"uniform\s+sampler2D\s+(\w+)\s*;").Select(m => m.Groups[1].Value).ToList();
            writer.Write((byte)samplers.Count);
            for (int i = 0; i < samplers.Count; i++)
            {
                writer.Write((byte)0);
                writer.Write((byte)i);
                writer.Write((byte)i);
                writer.Write(false);
                writer.Write(samplers[i]);
                writer.Write((byte)parameters.FindIndex(p => p.Name == samplers[i]));
            }

            var usesConstants = shader.Glsl.Contains(ConstantBufferName);
            writer.Write((byte)(usesConstants ? 1 : 0));
            if (usesConstants)
            {
                writer.Write((byte)0);
            }

            // Attributes are named after their usage and index, e.g. TextureCoordinate0.
            var attributes = shader.IsVertex ? Regex.Matches(shader.Glsl, @"attribute\s+\w+\s+([A-Za-z]+)(\d+)\s*;").ToList() : new List<Match>();
            writer.Write((byte)attributes.Count);
            foreach (var attribute in attributes)
            {
                writer.Write(attribute.Groups[1].Value + attribute.Groups[2].Value);
                writer.Write((byte)Array.IndexOf(Usages, attribute.Groups[1].Value));
                writer.Write(byte.Parse(attribute.Groups[2].Value));
                writer.Write((short)0);
            }
        }

        private static byte[] WrapInXnb(byte[] mgfx)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            writer.Write((byte)1);
            writer.Write("Microsoft.Xna.Framework.Content.EffectReader");
            writer.Write(0);
            writer.Write((byte)0);
            writer.Write((byte)1);
            writer.Write(mgfx.Length);
            writer.Write(mgfx);

            var file = new MemoryStream();
            var header = new BinaryWriter(file);
            header.Write(Encoding.ASCII.GetBytes("XNBd"));
            header.Write((byte)5);
            header.Write((byte)0);
            header.Write(10 + (int)body.Length);
            header.Write(body.ToArray());
            return file.ToArray();
        }
    }
}
