// Stand-in for the Unity engine (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, MeshFilter, Mesh, CombineInstance,
// Material, Shader, Texture, Texture2D, RenderTexture, RenderTextureFormat, SystemInfo, Sprite): plain data. Materials keep their
// properties, meshes their vertices and uvs, textures their pixels (Texture2D packs, resizes and encodes PNG for real).
// No GPU: nothing is drawn, so a camera render only clears its target (see Camera).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material shared;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared;
            set => shared = value;
        }

        // The renderer's own copy of its material, made on first use (a renderer without one gets the default material).
        public Material material
        {
            get
            {
                if (shared == null || !ReferenceEquals(shared.owner, this))
                {
                    shared = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
                    shared.owner = this;
                }
                return shared;
            }
        }

        internal virtual Mesh RenderedMesh => null;

        // World bounds of the rendered mesh; a renderer with no mesh is a point at its position.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = RenderedMesh;
                Transform t = transform;
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                Bounds local = mesh.bounds;
                var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(t.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh RenderedMesh => GetComponent<MeshFilter>()?.sharedMeshValue;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        internal override Mesh RenderedMesh => sharedMesh;
    }

    /// <summary>
    /// Unlike Unity's SpriteRenderer, this one has no sprite to set, so its bounds are always a
    /// point at the object's position.
    /// </summary>
    public class SpriteRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        internal Mesh sharedMeshValue;

        // The filter's own copy of its mesh, made on first use.
        public Mesh mesh
        {
            get
            {
                if (sharedMeshValue == null || !ReferenceEquals(sharedMeshValue.owner, this))
                {
                    sharedMeshValue = sharedMeshValue != null ? sharedMeshValue.Copy() : new Mesh();
                    sharedMeshValue.owner = this;
                }
                return sharedMeshValue;
            }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        internal MeshFilter owner; // the filter this mesh is the own copy of

        public Mesh() { name = ""; }

        internal Mesh Copy()
        {
            return new Mesh { name = name + " Instance", vertexArray = (Vector3[])vertexArray.Clone(), uvArray = (Vector2[])uvArray.Clone(), subMeshCount = subMeshCount, bounds = bounds };
        }

        /// <summary>
        /// Vertices are read-only here, while Unity's Mesh.vertices can also be assigned. This mesh
        /// has no triangles, normals or other vertex data at all.
        /// </summary>
        public Vector3[] vertices => (Vector3[])vertexArray.Clone();
        public Vector2[] uv { get => (Vector2[])uvArray.Clone(); set => uvArray = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public int subMeshCount { get; private set; } = 1;
        /// <summary>
        /// Bounds are internal here, unlike Unity's public Mesh.bounds, and change only through
        /// RecalculateBounds or CombineMeshes.
        /// </summary>
        internal Bounds bounds { get; private set; }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (Vector3 v in vertexArray) b.Encapsulate(v);
            bounds = b;
        }

        // Appends the meshes' vertices and uvs (through each instance's matrix when useMatrices).
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            int subMeshes = 0;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                // Only vertices and uvs are appended, while Unity also merges triangles, normals,
                // colours and the other vertex data.
                foreach (Vector3 v in ci.mesh.vertexArray) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                uvs.AddRange(ci.mesh.uvArray);
                subMeshes += ci.mesh.subMeshCount;
            }
            vertexArray = verts.ToArray();
            uvArray = uvs.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : Math.Max(1, subMeshes);
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Material : Object
    {
        const string MainTex = "_MainTex";
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        internal Renderer owner; // the renderer this material is the own copy of

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
            foreach (var p in source.offsets) offsets[p.Key] = p.Value;
        }

        public Shader shader { get; set; }

        // A property exists once it has been given a value.
        public bool HasProperty(string name) => colors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name);

        /// <summary>
        /// HasProperty looks only at names set through these setters, ignoring both the shader and
        /// texture offsets. Unity answers from the properties the shader declares.
        /// </summary>
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture(MainTex); set => SetTexture(MainTex, value); }
        public Vector2 mainTextureOffset
        {
            get => offsets.TryGetValue(MainTex, out Vector2 o) ? o : Vector2.zero;
            set => SetTextureOffset(MainTex, value);
        }
    }

    // Shaders are known by name only; nothing is compiled.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }

        /// <summary>
        /// Any non-empty name yields a shader, cached per name, whereas Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (byName)
            {
                if (!byName.TryGetValue(name, out Shader s)) byName[name] = s = new Shader(name);
                return s;
            }
        }
    }

    public class Texture : Object
    {
        internal int w, h;

        public int width => w;
        public int height => h;
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color[w * h];
            name = "";
        }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Uploading to the GPU: there is none, the pixels are already where they are read from.
        public void Apply() { }

        public bool Resize(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color[w * h];
            return true;
        }

        // Copies pixels from the active render target (its last clear colour) into this texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    Color c = target != null ? target.GetPixel((int)source.x + x, (int)source.y + y) : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
        }

        // Packs the textures into this one, row by row at full size, halving them all until the atlas fits 2048x2048.
        // Returns each texture's rect in uv space (0..1), in the order given.
        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            const int maxSize = 2048;
            Texture2D[] list = textures ?? new Texture2D[0];
            for (float scale = 1f; ; scale *= 0.5f)
            {
                int atlasW = 1;
                int widest = list.Length == 0 ? 1 : list.Max(t => t == null ? 1 : Math.Max(1, (int)(t.width * scale)));
                while (atlasW < widest) atlasW *= 2;
                atlasW = Math.Max(atlasW, NextPow2((int)Math.Ceiling(Math.Sqrt(list.Sum(t => t == null ? 1.0 : (double)Math.Max(1, (int)(t.width * scale) + padding) * Math.Max(1, (int)(t.height * scale) + padding))))));
                var places = new (int x, int y, int w, int h)[list.Length];
                int cx = 0, cy = 0, rowH = 0;
                for (int i = 0; i < list.Length; i++)
                {
                    int tw = list[i] == null ? 1 : Math.Max(1, (int)(list[i].width * scale));
                    int th = list[i] == null ? 1 : Math.Max(1, (int)(list[i].height * scale));
                    if (cx + tw > atlasW) { cx = 0; cy += rowH + padding; rowH = 0; }
                    places[i] = (cx, cy, tw, th);
                    cx += tw + padding;
                    rowH = Math.Max(rowH, th);
                }
                int atlasH = NextPow2(Math.Max(1, cy + rowH));
                if ((atlasW > maxSize || atlasH > maxSize) && scale > 1f / 1024f) continue;

                Resize(atlasW, atlasH);
                var rects = new Rect[list.Length];
                for (int i = 0; i < list.Length; i++)
                {
                    var p = places[i];
                    if (list[i] != null)
                        for (int y = 0; y < p.h; y++)
                            for (int x = 0; x < p.w; x++)
                                SetPixel(p.x + x, p.y + y, list[i].GetPixel(x * list[i].width / p.w, y * list[i].height / p.h));
                    rects[i] = new Rect((float)p.x / atlasW, (float)p.y / atlasH, (float)p.w / atlasW, (float)p.h / atlasH);
                }
                return rects;
            }
        }

        static int NextPow2(int v)
        {
            int p = 1;
            while (p < v) p *= 2;
            return p;
        }

        // A real PNG (8-bit RGBA, rows top to bottom as PNG wants them).
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0); // no filter
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b)); raw.WriteByte(ToByte(c.a));
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)w);
            WriteBigEndian(header, (uint)h);
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);

        static void WriteBigEndian(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            WriteBigEndian(s, (uint)data.Length);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes);
            s.Write(data);
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in typeBytes.Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            WriteBigEndian(s, ~crc);
        }
    }

    // A render target: holds the colour it was last cleared to by a camera render.
    public class RenderTexture : Texture
    {
        Color clear = new Color(0f, 0f, 0f, 0f);

        public RenderTexture(int width, int height, int depth)
        {
            w = width;
            h = height;
            this.depth = depth;
            name = "";
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }

        internal void Clear(Color color) => clear = color;
        internal Color GetPixel(int x, int y) => clear;
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1 }

    public static class SystemInfo
    {
        // Render targets live in memory here; every format is supported.
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    // Plain data: the image itself is never loaded.
    public sealed class Sprite : Object { }
}
