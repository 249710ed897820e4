// Stand-in for the engine's asset import, as Resources.Load reads it: a rigged model is a JSON file
// of bones (name, parent, local position, optional euler rotation and a box of the body part,
// weighted to that bone) built into a prefab; an audio clip is a PCM WAV file; a texture is a PNG,
// loaded blank at the size its header gives.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Assets
    {
        internal static Dictionary<string, Func<string, Type, Object>> Loaders() => new Dictionary<string, Func<string, Type, Object>>
        {
            [".json"] = (file, type) => type.IsAssignableFrom(typeof(GameObject)) ? Model(file) : null,
            [".wav"] = (file, type) => type.IsAssignableFrom(typeof(AudioClip)) ? Wave(file) : null,
            [".png"] = (file, type) => type.IsAssignableFrom(typeof(Texture2D)) ? Image(file) : null,
        };

        static Vector3 V(JsonElement e, int at = 0) => new Vector3(e[at].GetSingle(), e[at + 1].GetSingle(), e[at + 2].GetSingle());

        /// <summary>Root → bones as given, plus one child with a SkinnedMeshRenderer over them.</summary>
        static GameObject Model(string file)
        {
            using var json = JsonDocument.Parse(File.ReadAllText(file));
            string name = Path.GetFileNameWithoutExtension(file);
            var root = new GameObject(name);
            var bones = new List<Transform>(); var boxes = new List<JsonElement?>();
            foreach (var b in json.RootElement.GetProperty("bones").EnumerateArray())
            {
                var bone = new GameObject(b.GetProperty("name").GetString()).transform;
                string parent = b.GetProperty("parent").GetString();
                bone.SetParent(bones.FirstOrDefault(t => t.name == parent) ?? root.transform, false);
                bone.localPosition = V(b.GetProperty("position"));
                if (b.TryGetProperty("rotation", out var r)) bone.localRotation = Quaternion.Euler(V(r));
                bones.Add(bone); boxes.Add(b.TryGetProperty("box", out var box) ? box : (JsonElement?)null);
            }
            var body = new GameObject(name + " body"); body.transform.SetParent(root.transform, false);
            var skin = body.AddComponent<SkinnedMeshRenderer>();
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>(); var weights = new List<BoneWeight>();
            for (int i = 0; i < bones.Count; i++)
            {
                if (boxes[i] is not JsonElement box) continue;
                Vector3 center = V(box), size = V(box, 3);
                var toMesh = body.transform.worldToLocalMatrix * bones[i].localToWorldMatrix;
                var cube = Mesh.Primitive(PrimitiveType.Cube);
                int offset = verts.Count;
                verts.AddRange(cube.vertices.Select(v => toMesh.MultiplyPoint3x4(center + Vector3.Scale(v, size))));
                norms.AddRange(cube.normals.Select(n => toMesh.MultiplyVector(n).normalized));
                tris.AddRange(cube.triangles.Select(t => t + offset));
                weights.AddRange(cube.vertices.Select(_ => new BoneWeight { boneIndex0 = i, weight0 = 1 }));
            }
            var mesh = new Mesh { name = name, vertices = verts.ToArray(), normals = norms.ToArray(), triangles = tris.ToArray() };
            mesh.boneWeights = weights.ToArray();
            mesh.bindposes = bones.Select(b => b.worldToLocalMatrix * body.transform.localToWorldMatrix).ToArray();
            mesh.RecalculateBounds();
            var coat = json.RootElement.GetProperty("coat");
            var color = new Color(coat[0].GetSingle(), coat[1].GetSingle(), coat[2].GetSingle());
            var material = new Material(Shader.Find("Standard")) { name = name + " coat", color = color };
            material.SetColor("_CoatReference", color);
            skin.sharedMesh = mesh; skin.sharedMaterial = material; skin.bones = bones.ToArray(); skin.rootBone = bones[0];
            return root;
        }

        /// <summary>A PNG as a blank texture of the width and height in its header.</summary>
        static Texture2D Image(string file)
        {
            var bytes = File.ReadAllBytes(file);
            if (bytes.Length < 24 || Encoding.ASCII.GetString(bytes, 12, 4) != "IHDR") return null;
            // The texture is always RGBA32 with no mipmaps, whatever the file's color type.
            // Unity's importer instead takes the format and mipmaps from the texture's import
            // settings, which generate mipmaps by default.
            return new Texture2D(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)), TextureFormat.RGBA32, false);
        }

        /// <summary>A PCM WAV (8 or 16 bits) as a clip of its samples.</summary>
        static AudioClip Wave(string file)
        {
            var bytes = File.ReadAllBytes(file);
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE") return null;
            int channels = 1, rate = 0, bits = 8;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string id = Encoding.ASCII.GetString(bytes, at, 4); int size = BitConverter.ToInt32(bytes, at + 4); at += 8;
                if (id == "fmt ") { channels = BitConverter.ToInt16(bytes, at + 2); rate = BitConverter.ToInt32(bytes, at + 4); bits = BitConverter.ToInt16(bytes, at + 14); }
                else if (id == "data" && rate > 0)
                {
                    int width = bits / 8, count = Math.Min(size, bytes.Length - at) / width;
                    var data = new float[count];
                    for (int i = 0; i < count; i++) data[i] = width == 1 ? (bytes[at + i] - 128) / 128f : BitConverter.ToInt16(bytes, at + i * 2) / 32768f;
                    var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), count / channels, channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                at += size + (size & 1);
            }
            return null;
        }
    }
}
