// Stand-in for the Unity engine (UnityEngine): textures (PNG/JPEG sizes, blank PNG), meshes and renderers, materials,
// camera, animation, curves, audio, asset bundles. No renderer or sound device: the state is kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipmap arguments are dropped in this stub, while Unity keeps the format
        /// on the texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        // Takes the size from a PNG or JPEG header.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize(data, out w, out h))
                return false;
            width = w;
            height = h;
            return true;
        }
        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24)
                return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d[0] != 0xFF || d[1] != 0xD8)
                return false;
            for (int i = 2; i + 8 < d.Length;)
            {
                if (d[i] != 0xFF)
                    return false;
                byte m = d[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return true;
                }
                i += 2 + (d[i + 2] << 8 | d[i + 3]);
            }
            return false;
        }
        /// <summary>
        /// Empty in this stub, unlike Unity, which copies pixels from the active render target into
        /// the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Empty in this stub, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // A valid PNG of the texture's size, every pixel transparent black (nothing is rendered here).
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++)
                    z.Write(row, 0, row.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            Chunk(png, "IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte[] Be(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(Be(data.Length), 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(Be((int)~crc), 0, 4);
        }

        // A valid baseline JPEG, grey, of the given size: one DC and one AC Huffman code, every block "no change, end".
        internal static byte[] BlankJpeg(int w, int h)
        {
            List<byte> j = new List<byte> { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 };
            j.AddRange(new byte[] { 0xFF, 0xDB, 0, 67, 0 });
            j.AddRange(Enumerable.Repeat((byte)1, 64));
            j.AddRange(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 1, 1, 0x11, 0 });
            foreach (byte cls in new byte[] { 0x00, 0x10 })
            {
                j.AddRange(new byte[] { 0xFF, 0xC4, 0, 20, cls, 1 });
                j.AddRange(new byte[15]);
                j.Add(0);
            }
            j.AddRange(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0x00, 0, 63, 0 });
            int bits = 2 * ((w + 7) / 8) * ((h + 7) / 8);
            j.AddRange(new byte[bits / 8]);
            if (bits % 8 != 0)
                j.Add((byte)(0xFF >> (bits % 8)));
            j.AddRange(new byte[] { 0xFF, 0xD9 });
            return j.ToArray();
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Every name gives a new Shader here. Unity's Shader.Find returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        public Vector2[] uv;
        public int[] triangles;
        public Bounds bounds;
        /// <summary>
        /// The getter hands back the stored array itself, so editing it edits the mesh here.
        /// Unity's vertices getter returns a copy.
        /// </summary>
        public Vector3[] vertices { get { return m_vertices; } set { m_vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
        public void RecalculateBounds()
        {
            bounds = new Bounds(m_vertices.Length > 0 ? m_vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in m_vertices)
                bounds.Encapsulate(v);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material[] materials = { new Material((Shader)null) { name = "Default-Material" } };
        public Material material { get { return materials.Length > 0 ? materials[0] : null; } set { if (materials.Length == 0) materials = new Material[1]; materials[0] = value; } }
    }

    public class MeshRenderer : Renderer { }

    // An orthographic camera: its transform's x/y, orthographicSize half the screen height in world units.
    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public float orthographicSize = 5f;
        float Aspect { get { return (float)Screen.width / Screen.height; } }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            return new Vector3((l.x / (orthographicSize * Aspect) + 1f) * 0.5f * Screen.width, (l.y / orthographicSize + 1f) * 0.5f * Screen.height, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return transform.TransformPoint(new Vector3((s.x / Screen.width * 2f - 1f) * orthographicSize * Aspect, (s.y / Screen.height * 2f - 1f) * orthographicSize, s.z));
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length;
        /// <summary>
        /// Empty in this stub, so no function named by an event is ever called, unlike Unity.
        /// </summary>
        public void AddEvent(AnimationEvent e) { }
    }

    // Plays nothing (no skeleton here); knows its clips and which one was asked for.
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();
        public bool isPlaying { get; private set; }
        public void AddClip(AnimationClip clip, string newName) { m_clips[newName] = clip; }
        public AnimationClip GetClip(string name) { return m_clips.TryGetValue(name, out AnimationClip c) ? c : null; }
        /// <summary>
        /// Once a known clip is asked for, isPlaying stays true until Play is called with an
        /// unknown name. In Unity it turns false when the clip ends.
        /// </summary>
        public bool Play(string animation) { return isPlaying = m_clips.ContainsKey(animation); }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        // Cubic Hermite between neighbouring keys with their out/in tangents; clamped outside the keys.
        public float Evaluate(float t)
        {
            if (keys.Length == 0)
                return 0f;
            if (t <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
                    return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
                }
            return keys[keys.Length - 1].value;
        }
    }

    // No sound device here: a clip is its name.
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, whatever loop is. In Unity a clip that is not looping
        /// stops by itself at its end.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public class AssetBundle : Object
    {
        public Object mainAsset { get { return null; } }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
