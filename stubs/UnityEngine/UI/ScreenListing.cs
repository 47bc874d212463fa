// Stand-in for the Unity engine (not Unity's code): the UI draw order and the screen listing (the renderer's plain stand-in).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    // Overlay canvases in draw order: root canvases by sortingOrder (ties: hierarchy order), each
    // walked depth first, so a later graphic is drawn over an earlier one. A disabled Canvas hides
    // what is under it.
    internal static class UIDraw
    {
        internal struct Item
        {
            public Graphic graphic;
            public Canvas canvas;   // the nearest canvas, whose GraphicRaycaster hits the graphic
            public Canvas root;
            public int index;       // place in the global draw order
        }

        internal static List<Item> Graphics()
        {
            var roots = new List<Canvas>();
            foreach (Transform t in World.Roots) FindRootCanvases(t, roots);
            var items = new List<Item>();
            foreach (Canvas root in roots.OrderBy(c => c.sortingOrder).ToList()) Walk(root.transform, root, root, items);
            return items;
        }

        private static void FindRootCanvases(Transform t, List<Canvas> roots)
        {
            if (t.gameObject == null || !t.gameObject.activeInHierarchy) return;
            Canvas c = t.gameObject.GetComponent<Canvas>();
            if (c != null)
            {
                if (c.enabled) roots.Add(c);
                return;
            }
            foreach (Transform child in t.children.ToList()) FindRootCanvases(child, roots);
        }

        private static void Walk(Transform t, Canvas canvas, Canvas root, List<Item> items)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) return;
            Canvas own = go.GetComponent<Canvas>();
            if (own != null)
            {
                if (!own.enabled) return;
                canvas = own;
            }
            foreach (Graphic g in go.GetComponents<Graphic>())
                if (g.enabled) items.Add(new Item { graphic = g, canvas = canvas, root = root, index = items.Count });
            foreach (Transform child in t.children.ToList()) Walk(child, canvas, root, items);
        }

        // The screen rect after the RectMask2D clips above it; null when nothing is left.
        internal static Rect? Clipped(Graphic g, Rect r)
        {
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                RectMask2D mask = t.gameObject.GetComponent<RectMask2D>();
                if (mask == null || !mask.isActiveAndEnabled) continue;
                Rect m = mask.rectTransform.ScreenRect();
                float x0 = Math.Max(r.xMin, m.xMin), y0 = Math.Max(r.yMin, m.yMin);
                float x1 = Math.Min(r.xMax, m.xMax), y1 = Math.Min(r.yMax, m.yMax);
                if (x1 <= x0 || y1 <= y0) return null;
                r = new Rect(x0, y0, x1 - x0, y1 - y0);
            }
            return r;
        }
    }

    // One line per visible thing, in draw order: world sprites and TextMeshes (by sortingOrder,
    // farther first), then the overlay UI. Things fully transparent (colour alpha times CanvasGroup
    // alpha), empty texts and things clipped away by a RectMask2D are left out.
    internal static class ScreenListing
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static string Build()
        {
            var sb = new StringBuilder();
            var world = new List<(int order, float z, int n, string line)>();
            int n = 0;
            foreach (GameObject go in World.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (SpriteRenderer sr in go.GetComponents<SpriteRenderer>())
                    if (sr.enabled && sr.sprite != null && sr.color.a > 0f)
                        world.Add((sr.sortingOrder, go.transform.position.z, n++, Line("Sprite", Quote(sr.sprite.name), WorldPos(go))));
                foreach (TextMesh tm in go.GetComponents<TextMesh>())
                {
                    Renderer r = go.GetComponent<Renderer>();
                    if (r != null && !r.enabled || tm.color.a <= 0f || string.IsNullOrEmpty(tm.text)) continue;
                    world.Add((r != null ? r.sortingOrder : 0, go.transform.position.z, n++, Line("TextMesh", Quote(tm.text), WorldPos(go))));
                }
            }
            foreach (var w in world.OrderBy(w => w.order).ThenByDescending(w => w.z).ThenBy(w => w.n)) sb.Append(w.line).Append('\n');

            foreach (UIDraw.Item item in UIDraw.Graphics())
            {
                Graphic g = item.graphic;
                if (g.EffectiveAlpha() <= 0f || g.rectTransform == null) continue;
                Rect r = g.rectTransform.ScreenRect();
                string what, extra = "";
                if (g is Text text)
                {
                    if (string.IsNullOrEmpty(text.text)) continue;
                    what = Line("Text", Quote(text.text));
                }
                else if (g is Image image)
                {
                    what = Line("Image", image.sprite != null ? Quote(image.sprite.name) : "none");
                    if (image.preserveAspect && image.sprite != null) r = Fit(r, image.sprite.rect);
                    if (image.type == Image.Type.Filled) extra = "  fill " + image.fillAmount.ToString("0.##", Inv);
                }
                else continue;
                Rect? clipped = UIDraw.Clipped(g, r);
                if (clipped == null) continue;
                Rect c = clipped.Value;
                sb.Append(what).Append("  rect(").Append(Num(c.x)).Append(',').Append(Num(c.y)).Append(',')
                  .Append(Num(c.width)).Append(',').Append(Num(c.height)).Append(')').Append(extra).Append('\n');
            }
            return sb.ToString();
        }

        // The sprite's aspect fitted inside the rect, centred.
        private static Rect Fit(Rect r, Rect sprite)
        {
            if (sprite.width <= 0f || sprite.height <= 0f || r.width <= 0f || r.height <= 0f) return r;
            float aspect = sprite.width / sprite.height;
            float w = r.width, h = r.height;
            if (w / h > aspect) w = h * aspect; else h = w / aspect;
            return new Rect(r.x + (r.width - w) / 2f, r.y + (r.height - h) / 2f, w, h);
        }

        private static string Line(string kind, string what) => kind.PadRight(6) + " " + what;
        private static string Line(string kind, string what, string where) => Line(kind, what) + "  " + where;
        private static string WorldPos(GameObject go)
        {
            Vector3 p = go.transform.position;
            return "world(" + p.x.ToString("0.##", Inv) + "," + p.y.ToString("0.##", Inv) + ")";
        }
        private static string Num(float v) => Math.Round(v).ToString("0", Inv);
        private static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
    }
}
