// Stands in for the Unity 4 engine's assets: Resources.Load from a folder of text files, TextAsset, textures
// (Texture2D encodes a real blank PNG), Material/Shader, AudioClip and AnimationClip
// (with its AnimationEvents).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        // The game's art and sound are not in the tree; only its text assets are (Resources/<path>.txt).
        // Load(path) cannot know the type the caller casts to, and every caller in src/ casts with `as`:
        //  - a .txt file exists  -> a TextAsset with its text;
        //  - no file             -> a blank Texture2D placeholder named after the path, for the many
        //                           `Resources.Load(x) as Texture2D` callers (livery, icons, logos...);
        //                           `as TextAsset` and `as AudioClip` callers then get null, which they check.
        public static Object Load(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            TextAsset text = LoadText(path);
            if (text != null) return text;
            Texture2D placeholder = new Texture2D(2, 2);
            placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        // With a type asked for: a TextAsset from its file, else a blank placeholder of that type, else null.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return LoadText(path);
            Object placeholder = null;
            if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D))) placeholder = new Texture2D(2, 2);
            else if (systemTypeInstance == typeof(AudioClip)) placeholder = new AudioClip();
            else if (systemTypeInstance == typeof(Material)) placeholder = new Material((Shader)null);
            else if (systemTypeInstance == typeof(AnimationClip)) placeholder = new AnimationClip();
            if (placeholder != null) placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        static TextAsset LoadText(string path)
        {
            string file = Path.Combine(EngineHost.ResourcesFolder, path.Replace('\\', '/') + ".txt");
            if (!File.Exists(file)) return null;
            TextAsset asset = new TextAsset(File.ReadAllText(file, Encoding.UTF8));
            asset.name = Path.GetFileName(path);
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.m_isDone = true; return op; }
    }

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset() { m_text = ""; }
        internal TextAsset(string text) { m_text = text ?? ""; }
        public string text { get { return m_text; } }
        public override string ToString() { return m_text; }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_width = Math.Max(1, width);
            m_height = Math.Max(1, height);
            this.format = format;
            m_pixels = new Color[m_width * m_height];
        }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = c; }
        // Nothing is rendered here: the screen reads back black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }
        public void Apply() { }

        // A real PNG of this size (8-bit RGB or RGBA), rows top-down as PNG wants.
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
            int bpp = alpha ? 4 : 3;
            MemoryStream raw = new MemoryStream();
            for (int y = m_height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = m_pixels[y * m_width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
                    if (alpha) raw.WriteByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)m_width); BigEndian(ihdr, 4, (uint)m_height);
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            byte[] tail = new byte[4];
            BigEndian(tail, 0, crc ^ 0xFFFFFFFFu);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }

    public sealed class Cubemap : Texture { }

    public sealed class Shader : Object
    {
        static readonly System.Collections.Generic.Dictionary<string, float> s_globalFloats = new System.Collections.Generic.Dictionary<string, float>();
        public static void SetGlobalFloat(string propertyName, float value) { s_globalFloats[propertyName] = value; }
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> m_props = new System.Collections.Generic.Dictionary<string, object>();
        public Shader shader;
        public int renderQueue;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source != null)
            {
                shader = source.shader;
                name = source.name;
                foreach (System.Collections.Generic.KeyValuePair<string, object> kv in source.m_props) m_props[kv.Key] = kv.Value;
            }
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetTexture(string propertyName, Texture texture) { m_props[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { object v; return m_props.TryGetValue(propertyName, out v) ? v as Texture : null; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get { return (int)(length * frequency); } }
        public int frequency { get { return 44100; } }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public sealed class AnimationClip : Object
    {
        public float length = 1f;
        public float frameRate = 30f;
        public WrapMode wrapMode;

        // The clip's animation events, in time order: the functions the clip calls on its object as it plays.
        readonly System.Collections.Generic.List<AnimationEvent> m_events = new System.Collections.Generic.List<AnimationEvent>();
        public AnimationEvent[] events
        {
            get { return m_events.ToArray(); }
            set { m_events.Clear(); if (value != null) foreach (AnimationEvent e in value) AddEvent(e); }
        }
        public void AddEvent(AnimationEvent evt)
        {
            int i = 0;
            while (i < m_events.Count && m_events[i].time <= evt.time) i++;
            m_events.Insert(i, evt);
        }
    }

    // A function an animation clip calls, at a time of the clip, on every script of the animated object;
    // the parameter given is the one the function takes (float, int, string, object or the event itself).
    public sealed class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public float floatParameter;
        public int intParameter;
        public string stringParameter = "";
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
    }
}
