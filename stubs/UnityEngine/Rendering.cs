// Stand-in for the Unity engine (not Unity's code): renderers, sprites, textures, materials, shaders, GL, Gizmos and their enums; values are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum TextAlignment { Left, Center, Right }
    // TextAnchor, FontStyle, HorizontalWrapMode and VerticalWrapMode are in UI/RectTransform.cs (shared with UI Text).

    // World-space axis-aligned box around a local box of the transform (scale, rotation and parents applied).
    internal static class WorldBox
    {
        internal static Bounds Of(Transform t, Vector3 localCenter, Vector3 localExtents)
        {
            Vector3 c = t.TransformPoint(localCenter);
            Vector3 s = t.lossyScale;
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(Math.Abs(s.x) * localExtents.x, 0, 0);
            Vector3 ay = r * new Vector3(0, Math.Abs(s.y) * localExtents.y, 0);
            Vector3 az = r * new Vector3(0, 0, Math.Abs(s.z) * localExtents.z);
            Vector3 e = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(c, e * 2f);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private Material m_Material;
        [SerializeField] private ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Unity's isVisible is true only while some camera sees the renderer. This stub has no
        /// cameras, so it only asks whether the renderer is enabled and its object is active in the
        /// hierarchy.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value ?? "Default"; }
        public ShadowCastingMode shadowCastingMode { get => m_ShadowCastingMode; set => m_ShadowCastingMode = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }
        public Material material
        {
            // Unity's getter first clones the shared material so that this renderer owns a copy.
            // Here the stored material is returned as it is, shared with whoever set it. A
            // material is made from the default shader only when none is set, and its shader is
            // null when that name is not in the placeholder list.
            get
            {
                if (m_Material == null) m_Material = new Material(Shader.Find(DefaultShader));
                return m_Material;
            }
            set => m_Material = value;
        }
        internal virtual string DefaultShader => "Standard";

        // A renderer with no shape of its own: an empty box at the object's position.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;
        [SerializeField] private bool m_FlipY;
        [SerializeField] private SpriteMaskInteraction m_MaskInteraction;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }
        public SpriteMaskInteraction maskInteraction { get => m_MaskInteraction; set => m_MaskInteraction = value; }
        internal override string DefaultShader => "Sprites/Default";

        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = m_Sprite.bounds;
                Vector3 c = b.center;
                if (m_FlipX) c.x = -c.x;
                if (m_FlipY) c.y = -c.y;
                return WorldBox.Of(transform, c, b.extents);
            }
        }
    }

    public class SpriteMask : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public override Bounds bounds => m_Sprite == null
            ? new Bounds(transform.position, Vector3.zero)
            : WorldBox.Of(transform, m_Sprite.bounds.center, m_Sprite.bounds.extents);
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private bool m_Loop;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        internal override string DefaultShader => "Sprites/Default";
    }

    // Text drawn in the world; Unity gives it a MeshRenderer.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize;
        [SerializeField] private float m_CharacterSize = 1f;
        [SerializeField] private TextAnchor m_Anchor = TextAnchor.UpperLeft;
        [SerializeField] private TextAlignment m_Alignment = TextAlignment.Left;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;

        public string text { get => m_Text; set => m_Text = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public float characterSize { get => m_CharacterSize; set => m_CharacterSize = value; }
        public TextAnchor anchor { get => m_Anchor; set => m_Anchor = value; }
        public TextAlignment alignment { get => m_Alignment; set => m_Alignment = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
    }

    public class Sprite : Object
    {
        private Texture2D tex;
        private Rect spriteRect;
        private Vector2 pivotNormalized;
        private float ppu = 100f;

        public Texture2D texture => tex;
        public Rect rect => spriteRect;
        // In pixels, from the rect's bottom-left corner, as Unity reports it.
        public Vector2 pivot => new Vector2(pivotNormalized.x * spriteRect.width, pivotNormalized.y * spriteRect.height);

        // Local box in world units: rect size / pixelsPerUnit, centre moved away from the pivot.
        public Bounds bounds
        {
            get
            {
                float w = spriteRect.width / ppu, h = spriteRect.height / ppu;
                Vector3 center = new Vector3((0.5f - pivotNormalized.x) * w, (0.5f - pivotNormalized.y) * h, 0f);
                return new Bounds(center, new Vector3(w, h, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite
            {
                tex = texture,
                spriteRect = rect,
                pivotNormalized = pivot,
                ppu = pixelsPerUnit > 0 ? pixelsPerUnit : 100f,
            };
        }
    }

    public class Texture : Object
    {
        internal int texWidth, texHeight;
        public int width => texWidth;
        public int height => texHeight;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    // Real pixel storage, rows from the bottom (index = y * width + x); allocated on first use, blank (clear).
    public class Texture2D : Texture
    {
        private Color[] pixels;
        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            texWidth = Math.Max(0, width);
            texHeight = Math.Max(0, height);
            format = textureFormat;
        }

        private Color[] Pixels => pixels ??= new Color[texWidth * texHeight];

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return;
            Pixels[y * texWidth + x] = color;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < texWidth * texHeight)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, Pixels, texWidth * texHeight);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color[] GetPixels() => pixels == null ? new Color[texWidth * texHeight] : (Color[])pixels.Clone();
        /// <summary>
        /// Unity's Apply uploads pixel changes to the GPU, and with makeNoLongerReadable it stops
        /// later pixel reads. These do nothing, so the pixels stay readable and every Set call
        /// shows in GetPixels at once.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        // Nothing is ever drawn, so there is nothing to read back.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            texWidth = width;
            texHeight = height;
            this.format = format;
        }

        /// <summary>
        /// Unity hands out pooled temporaries, and ReleaseTemporary returns them to the pool. Here
        /// every call makes a new texture, ReleaseTemporary ignores it, and Create reports success
        /// without allocating anything.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) =>
            new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
        public bool Create() => true;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        /// <summary>
        /// Unity reports whether the shader can run on the current graphics hardware. Here every
        /// shader that Find returns claims support.
        /// </summary>
        public bool isSupported => true;

        // Only the shaders listed in placeholders.txt exist.
        public static Shader Find(string name)
        {
            if (name == null || !Resources.IsListedShader(name)) return null;
            if (!byName.TryGetValue(name, out Shader s)) byName[name] = s = new Shader { name = name };
            return s;
        }
    }

    // Stores every property set on it; HasProperty answers for the ones set so far.
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, float[]> floatArrays = new Dictionary<string, float[]>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in source.floatArrays) floatArrays[kv.Key] = (float[])kv.Value.Clone();
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetInt(string name, int value) => floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(0, 0, 0, 0);
        public void SetVector(string name, Vector4 value) => colors[name] = new Color(value.x, value.y, value.z, value.w);
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetFloatArray(string name, float[] values) => floatArrays[name] = (float[])values.Clone();
        public void SetFloatArray(string name, List<float> values) => floatArrays[name] = values.ToArray();
        public bool HasProperty(string name) =>
            floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name) || floatArrays.ContainsKey(name);
        /// <summary>
        /// Unity sets up the pass for later GL drawing and can return false. Here nothing is set up
        /// and the answer is always true.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    // Immediate-mode drawing: accepted and ignored.
    public static class GL
    {
        public const int LINES = 1;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Unity renders source into dest, through mat when one is given. Both overloads here do
        /// nothing, so dest keeps whatever it held.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }
}
