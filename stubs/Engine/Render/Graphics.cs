// Stand-in for Unity's Shader, Material, Texture, Texture2D, RenderTexture, Sprite, TextAsset, GL and Graphics (UnityEngine): held values, Texture2D keeps pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Graphics objects hold their values with no GPU behind them: materials keep property tables
    /// by name, and Texture2D keeps a CPU pixel array. Blit, ReleaseTemporary and Apply do nothing,
    /// unlike Unity.
    /// </summary>
    public class Shader : Object { }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        int ownedBy;

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; colors["_Color"] = Color.white; ownedBy = id; }

        // Instantiate copies a Material member by member: the copy takes its own tables on first write.
        void own()
        {
            if (ownedBy == id) return;
            colors = new Dictionary<string, Color>(colors);
            floats = new Dictionary<string, float>(floats);
            textures = new Dictionary<string, Texture>(textures);
            vectors = new Dictionary<string, Vector4>(vectors);
            ownedBy = id;
        }

        internal Material copy()
        {
            Material m = new Material(shader);
            m.name = name + " (Instance)";
            foreach (var kv in colors) m.colors[kv.Key] = kv.Value;
            foreach (var kv in floats) m.floats[kv.Key] = kv.Value;
            foreach (var kv in textures) m.textures[kv.Key] = kv.Value;
            foreach (var kv in vectors) m.vectors[kv.Key] = kv.Value;
            return m;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Color GetColor(string name)
        {
            Color c;
            if (colors.TryGetValue(name, out c)) return c;
            Vector4 v;
            return vectors.TryGetValue(name, out v) ? new Color(v.x, v.y, v.z, v.w) : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string name, Color value) { own(); colors[name] = value; vectors.Remove(name); }
        public void SetFloat(string name, float value) { own(); floats[name] = value; }
        public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
        public void SetTexture(string name, Texture value) { own(); textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
        public void SetVector(string name, Vector4 value) { own(); vectors[name] = value; colors.Remove(name); }
        public Vector4 GetVector(string name) { Color c = GetColor(name); return new Vector4(c.r, c.g, c.b, c.a); }
    }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color[w * h];
        }

        int index(int x, int y)
        {
            // Out-of-range coordinates always wrap, so with width 4 an x of -1 reads column 3;
            // Unity instead clamps or repeats them according to the texture's wrap mode.
            x %= w; if (x < 0) x += w;
            y %= h; if (y < 0) y += h;
            return y * w + x;
        }

        public Color GetPixel(int x, int y) { return pixels[index(x, y)]; }
        public void SetPixel(int x, int y, Color color) { pixels[index(x, y)] = color; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void Apply() { }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = width; h = height; this.depth = depth; this.format = format;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Unity hands out pooled textures here; this always creates a new one.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, pivot = pivot }; }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text ?? ""; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public sealed class GL
    {
        internal static bool revertBackfacing;
        public static void SetRevertBackfacing(bool revertBackFaces) { revertBackfacing = revertBackFaces; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
