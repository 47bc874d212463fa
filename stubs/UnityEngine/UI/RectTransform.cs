// Stand-in for the Unity engine (not Unity's code): RectTransform layout, RectTransformUtility, Canvas, CanvasGroup, Font and the text enums.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    // The layout is computed on demand from the anchors, pivot, anchoredPosition and sizeDelta
    // against the parent's rect. The Transform's localPosition is kept in step with it (the pivot's
    // place in the parent's space, as in Unity), so that a localPosition written from outside (for
    // example by SetParent with worldPositionStays) is taken back into anchoredPosition.
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        // The localPosition this RectTransform last wrote; NaN until the first layout.
        [SerializeField] private Vector3 m_Synced = new Vector3(float.NaN, float.NaN, float.NaN);

        public RectTransform() { }

        internal override void CopyFrom(Transform old)
        {
            base.CopyFrom(old);
            if (old is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_AnchoredPosition = r.m_AnchoredPosition;
                m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot; m_Synced = r.m_Synced;
            }
        }

        public Vector2 anchorMin { get { Layout(); return m_AnchorMin; } set { Layout(); m_AnchorMin = value; Layout(); } }
        public Vector2 anchorMax { get { Layout(); return m_AnchorMax; } set { Layout(); m_AnchorMax = value; Layout(); } }
        public Vector2 anchoredPosition { get { Layout(); return m_AnchoredPosition; } set { Layout(); m_AnchoredPosition = value; Layout(); } }
        public Vector2 sizeDelta { get { Layout(); return m_SizeDelta; } set { Layout(); m_SizeDelta = value; Layout(); } }
        public Vector2 pivot { get { Layout(); return m_Pivot; } set { Layout(); m_Pivot = value; Layout(); } }

        public Vector2 offsetMin
        {
            get { Layout(); return m_AnchoredPosition - Mul(m_SizeDelta, m_Pivot); }
            set
            {
                Layout();
                Vector2 d = value - (m_AnchoredPosition - Mul(m_SizeDelta, m_Pivot));
                m_SizeDelta -= d;
                m_AnchoredPosition += Mul(d, Vector2.one - m_Pivot);
                Layout();
            }
        }
        public Vector2 offsetMax
        {
            get { Layout(); return m_AnchoredPosition + Mul(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Layout();
                Vector2 d = value - (m_AnchoredPosition + Mul(m_SizeDelta, Vector2.one - m_Pivot));
                m_SizeDelta += d;
                m_AnchoredPosition += Mul(d, m_Pivot);
                Layout();
            }
        }

        public Rect rect { get { Layout(out _, out _, out Rect r); return r; } }

        /// <summary>
        /// Rotation is never applied here and z is always 0; Unity passes the local corners through
        /// the full world matrix, so a rotated or z-offset rect has other corners there.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Vector2[] c = ScreenCorners();
            for (int i = 0; i < 4; i++) fourCornersArray[i] = new Vector3(c[i].x, c[i].y, 0f);
        }

        // Corners in screen pixels (overlay canvas): bottom-left, top-left, top-right, bottom-right.
        internal Vector2[] ScreenCorners()
        {
            Layout(out Vector2 o, out Vector2 s, out Rect r);
            return new[]
            {
                o + Mul(s, new Vector2(r.xMin, r.yMin)), o + Mul(s, new Vector2(r.xMin, r.yMax)),
                o + Mul(s, new Vector2(r.xMax, r.yMax)), o + Mul(s, new Vector2(r.xMax, r.yMin)),
            };
        }

        // The axis-aligned screen rectangle (x, y = bottom-left).
        internal Rect ScreenRect()
        {
            Vector2[] c = ScreenCorners();
            float x0 = Math.Min(c[0].x, c[2].x), x1 = Math.Max(c[0].x, c[2].x);
            float y0 = Math.Min(c[0].y, c[2].y), y1 = Math.Max(c[0].y, c[2].y);
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }

        // Whether a screen point lies in the rect (Unity's half-open Rect.Contains, in local space).
        internal bool ContainsScreenPoint(Vector2 p)
        {
            // Like the corners, this ignores rotation, so a rotated rect is tested as its
            // unrotated box; Unity tests the point in the rect's own local space.
            Layout(out Vector2 o, out Vector2 s, out Rect r);
            if (s.x == 0f || s.y == 0f) return false;
            return r.Contains(new Vector2((p.x - o.x) / s.x, (p.y - o.y) / s.y));
        }

        private void Layout() => Layout(out _, out _, out _);

        // origin: the pivot in screen pixels; scale: local units to pixels; local: the rect around the pivot.
        internal void Layout(out Vector2 origin, out Vector2 scale, out Rect local)
        {
            RectTransform prt = parent as RectTransform;
            Canvas canvas = gameObject != null ? gameObject.GetComponent<Canvas>() : null;
            Vector2 size;
            // Every root canvas is placed and scaled on the screen here, whatever its render mode;
            // Unity drives a root canvas's RectTransform only in the screen-space modes and leaves
            // a World Space canvas where it was put.
            if (canvas != null && canvas.isRootCanvas)
            {
                float f = canvas.scaleFactor;
                Vector2 screen = new Vector2(Screen.width, Screen.height);
                size = screen / f;
                origin = Mul(screen, m_Pivot);
                scale = new Vector2(f, f);
                m_AnchorMin = Vector2.zero; m_AnchorMax = Vector2.zero;
                m_AnchoredPosition = origin; m_SizeDelta = size;
                // Unity drives the root canvas: placed on the screen, scaled by the scale factor.
                Vector3 want = new Vector3(origin.x, origin.y, 0f);
                if (!Same(position, want)) position = want;
                Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
                Vector3 wantScale = new Vector3(Div(f, ps.x), Div(f, ps.y), Div(f, ps.z));
                if (!Same(localScale, wantScale)) localScale = wantScale;
                m_Synced = localPosition;
            }
            else if (prt != null)
            {
                prt.Layout(out Vector2 po, out Vector2 pscale, out Rect pr);
                Vector2 psize = new Vector2(pr.width, pr.height);
                ApplyFitter(psize);
                size = Mul(psize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                Vector2 refPoint = new Vector2(pr.xMin, pr.yMin) + Mul(psize, LerpUnclamped(m_AnchorMin, m_AnchorMax, m_Pivot));
                Vector2 lp = Sync(refPoint);
                origin = po + Mul(pscale, lp);
                scale = Mul(pscale, (Vector2)localScale);
            }
            else
            {
                ApplyFitter(Vector2.zero);
                size = m_SizeDelta;
                Sync(Vector2.zero);
                origin = position;
                scale = lossyScale;
            }
            local = new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
        }

        // Takes a localPosition written from outside back into anchoredPosition, then writes the
        // pivot's place into localPosition. Returns that place.
        private Vector2 Sync(Vector2 refPoint)
        {
            Vector3 lp = localPosition;
            if (!Same(lp, m_Synced)) m_AnchoredPosition = new Vector2(lp.x - refPoint.x, lp.y - refPoint.y);
            Vector3 want = new Vector3(refPoint.x + m_AnchoredPosition.x, refPoint.y + m_AnchoredPosition.y, lp.z);
            if (!Same(lp, want)) localPosition = want;
            m_Synced = want;
            return want;
        }

        // An enabled AspectRatioFitter on this object drives the size (and, for the parent-fitting
        // modes, the anchors and position), as Unity's layout pass does.
        private void ApplyFitter(Vector2 psize)
        {
            AspectRatioFitter fit = gameObject != null ? gameObject.GetComponent<AspectRatioFitter>() : null;
            if (fit == null || !fit.isActiveAndEnabled || fit.aspectRatio <= 0f) return;
            float ratio = fit.aspectRatio;
            Vector2 span = Mul(psize, m_AnchorMax - m_AnchorMin);
            switch (fit.aspectMode)
            {
                case AspectRatioFitter.AspectMode.HeightControlsWidth:
                    m_SizeDelta.x = (span.y + m_SizeDelta.y) * ratio - span.x;
                    break;
                case AspectRatioFitter.AspectMode.WidthControlsHeight:
                    m_SizeDelta.y = (span.x + m_SizeDelta.x) / ratio - span.y;
                    break;
                case AspectRatioFitter.AspectMode.FitInParent:
                case AspectRatioFitter.AspectMode.EnvelopeParent:
                    if (parent as RectTransform == null) return;
                    float w = psize.y * ratio, h = psize.y;
                    bool tooWide = w > psize.x;
                    if (fit.aspectMode == AspectRatioFitter.AspectMode.FitInParent ? tooWide : !tooWide) { w = psize.x; h = psize.x / ratio; }
                    m_AnchorMin = Vector2.zero; m_AnchorMax = Vector2.one;
                    m_AnchoredPosition = Vector2.zero;
                    m_SizeDelta = new Vector2(w - psize.x, h - psize.y);
                    m_Synced = localPosition; // the fitter's position wins over an outside one
                    break;
            }
        }

        internal static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        private static Vector2 LerpUnclamped(Vector2 a, Vector2 b, Vector2 t) => new Vector2(a.x + (b.x - a.x) * t.x, a.y + (b.y - a.y) * t.y);
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
        private static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            rect != null && rect.ContainsScreenPoint(screenPoint);
        /// <summary>
        /// The camera is ignored in this stub; Unity uses it to project the screen point onto the
        /// rect's plane, which matters for camera and world-space canvases.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect != null && rect.ContainsScreenPoint(screenPoint);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private float storedScaleFactor = 1f;

        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        // From an enabled CanvasScaler on the same object when there is one (Unity's scaler sets it).
        public float scaleFactor
        {
            get
            {
                CanvasScaler scaler = gameObject != null ? gameObject.GetComponent<CanvasScaler>() : null;
                if (scaler != null && scaler.enabled && isRootCanvas) return scaler.ComputeScaleFactor();
                return storedScaleFactor;
            }
            set => storedScaleFactor = Math.Max(value, 0.0001f);
        }

        public bool isRootCanvas => transform == null || transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        // Layout is computed on demand, so there is nothing to flush.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }
}
