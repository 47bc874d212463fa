// Stand-in for the Unity engine (not Unity's code): UI graphics (Graphic, Image, Text), mesh effects, CanvasScaler, GraphicRaycaster, AspectRatioFitter, RectMask2D.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        [SerializeField] private Material m_Material;
        public virtual Material material { get => m_Material; set => m_Material = value; }
        [SerializeField] private bool m_RaycastTarget = true;
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        // The nearest active and enabled Canvas, this object included.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.gameObject.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }

        // The parent chain's filters: a RectMask2D must contain the point, a CanvasGroup must block raycasts.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Only RectMask2D and CanvasGroup filter the point here; Unity asks every
            // ICanvasRaycastFilter on the chain, such as an Image with an alpha hit-test
            // threshold.
            if (!isActiveAndEnabled) return false;
            bool ignoreGroups = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                RectMask2D mask = go.GetComponent<RectMask2D>();
                if (mask != null && mask.isActiveAndEnabled && !mask.IsRaycastLocationValid(sp, eventCamera)) return false;
                CanvasGroup group = go.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !ignoreGroups)
                {
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) ignoreGroups = true;
                }
            }
            return true;
        }

        // Colour alpha times the CanvasGroup alphas above it.
        internal float EffectiveAlpha()
        {
            float a = color.a;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                a *= group.alpha;
                if (group.ignoreParentGroups) break;
            }
            return a;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginVertical { Bottom, Top }

        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        [SerializeField] private Type m_Type = Type.Simple;
        public Type type { get => m_Type; set => m_Type = value; }
        [SerializeField] private bool m_PreserveAspect;
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        [SerializeField] private float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        [SerializeField] private int m_FillOrigin;
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value; }
        [SerializeField] private Font m_Font;
        public Font font { get => m_Font; set => m_Font = value; }
        [SerializeField] private int m_FontSize = 14;
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
        [SerializeField] private bool m_RichText = true;
        public bool supportRichText { get => m_RichText; set => m_RichText = value; }
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        [SerializeField] private bool m_BestFit;
        public bool resizeTextForBestFit { get => m_BestFit; set => m_BestFit = value; }
        [SerializeField] private int m_MinSize = 10;
        public int resizeTextMinSize { get => m_MinSize; set => m_MinSize = value; }
        [SerializeField] private int m_MaxSize = 40;
        public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set => m_VerticalOverflow = value; }

        // Approximate glyph width: 0.55 of the font size per character, on the longest line.
        public virtual float preferredWidth
        {
            get
            {
                // Unity measures this with the font's own glyph advances, so the font, its style
                // and each character's width change the result there but not in this stub.
                string s = text ?? "";
                if (supportRichText) s = System.Text.RegularExpressions.Regex.Replace(s, "<[^<>]*>", "");
                int longest = s.Split('\n').Max(l => l.Length);
                return longest * fontSize * 0.55f;
            }
        }
    }

    // Mesh effects keep their values; there is no mesh to change.
    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    public class Outline : Shadow
    {
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        [SerializeField] private float m_MatchWidthOrHeight;
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }

        // Match: a blend of the width and height ratios in log2 space.
        internal float ComputeScaleFactor()
        {
            // Constant Pixel Size and Constant Physical Size both give 1 in this stub; in Unity
            // the first uses the scaler's own scale factor setting and the second derives one from
            // the screen DPI.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return 1f;
            Vector2 r = referenceResolution;
            if (r.x <= 0f || r.y <= 0f) return 1f;
            double lw = Math.Log(Screen.width / (double)r.x, 2), lh = Math.Log(Screen.height / (double)r.y, 2);
            double m = Mathf.Clamp01(matchWidthOrHeight);
            return (float)Math.Pow(2, lw + (lh - lw) * m);
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Always null in this stub, whatever the render mode; Unity returns null only for an
        /// overlay canvas and gives the canvas's camera for Screen Space - Camera.
        /// </summary>
        public override Camera eventCamera => null;

        // Graphics of this canvas under the point, topmost first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas own = GetComponent<Canvas>();
            if (own == null || !own.isActiveAndEnabled) return;
            Vector2 p = eventData.position;
            var hits = new List<RaycastResult>();
            foreach (UIDraw.Item item in UIDraw.Graphics())
            {
                Graphic g = item.graphic;
                if (item.canvas != own || !g.raycastTarget) continue;
                if (!g.rectTransform.ContainsScreenPoint(p) || !g.Raycast(p, eventCamera)) continue;
                hits.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, depth = item.index,
                    sortingOrder = item.root.sortingOrder, screenPosition = p,
                });
            }
            foreach (RaycastResult r in hits.OrderByDescending(h => h.depth)) resultAppendList.Add(r);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        public AspectMode aspectMode { get => m_AspectMode; set => m_AspectMode = value; }
        [SerializeField] private float m_AspectRatio = 1f;
        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = Math.Max(value, 0.001f); }
    }

    // Clips the listing and raycasts of everything below it to its rect.
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || rectTransform.ContainsScreenPoint(sp);
    }
}
