// Stand-in for the Unity engine (not Unity's code): 2D colliders, Rigidbody2D (values only) and the per-frame trigger pass.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    // Keeps its values; nothing is simulated.
    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] private float m_GravityScale = 1f;

        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool isKinematic
        {
            get => m_BodyType == RigidbodyType2D.Kinematic;
            set => m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
    }

    // A collider's world shape: an oriented box (centre, unit axes u and v, half sizes) or a circle.
    internal struct Shape2D
    {
        public bool circle;
        public Vector2 center, u, v;
        public float hx, hy, radius;
        public float minX, maxX, minY, maxY;

        public Vector2 Closest(Vector2 p)
        {
            Vector2 d = p - center;
            if (circle)
            {
                float m = d.magnitude;
                return m <= radius ? p : center + d * (radius / m);
            }
            float lx = Math.Clamp(d.x * u.x + d.y * u.y, -hx, hx);
            float ly = Math.Clamp(d.x * v.x + d.y * v.y, -hy, hy);
            return center + u * lx + v * ly;
        }

        // Half length of the shape's shadow on a unit axis.
        private float Reach(Vector2 axis) => circle ? radius
            : Math.Abs(u.x * axis.x + u.y * axis.y) * hx + Math.Abs(v.x * axis.x + v.y * axis.y) * hy;

        public static bool Overlap(in Shape2D a, in Shape2D b)
        {
            if (a.maxX < b.minX || b.maxX < a.minX || a.maxY < b.minY || b.maxY < a.minY) return false;
            if (a.circle && b.circle)
            {
                float r = a.radius + b.radius;
                return (a.center - b.center).sqrMagnitude <= r * r;
            }
            if (a.circle || b.circle)
            {
                Shape2D c = a.circle ? a : b, box = a.circle ? b : a;
                return (box.Closest(c.center) - c.center).sqrMagnitude <= c.radius * c.radius;
            }
            // Two boxes: separating axes (for unrotated boxes the AABB test above already decided).
            Vector2 d = b.center - a.center;
            foreach (Vector2 axis in new[] { a.u, a.v, b.u, b.v })
                if (Math.Abs(d.x * axis.x + d.y * axis.y) > a.Reach(axis) + b.Reach(axis)) return false;
            return true;
        }
    }

    public class Collider2D : Behaviour
    {
        private static int nextId;
        [NonSerialized] internal readonly int id = ++nextId;   // not copied by Instantiate

        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset = Vector2.zero;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        internal virtual Shape2D WorldShape() => MakeBox(Vector2.zero);

        internal Shape2D MakeBox(Vector2 size)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Vector3 right = t.rotation * Vector3.right;
            Vector2 u = new Vector2(right.x, right.y);
            u = u.sqrMagnitude > 1e-10f ? u.normalized : Vector2.right;
            var shape = new Shape2D
            {
                center = t.TransformPoint(m_Offset),
                u = u,
                v = new Vector2(-u.y, u.x),
                hx = Math.Abs(size.x * s.x) * 0.5f,
                hy = Math.Abs(size.y * s.y) * 0.5f,
            };
            float ex = Math.Abs(shape.u.x) * shape.hx + Math.Abs(shape.v.x) * shape.hy;
            float ey = Math.Abs(shape.u.y) * shape.hx + Math.Abs(shape.v.y) * shape.hy;
            return Box(shape, ex, ey);
        }

        internal Shape2D MakeCircle(float radius)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            var shape = new Shape2D { circle = true, center = t.TransformPoint(m_Offset), u = Vector2.right, v = Vector2.up, radius = r };
            return Box(shape, r, r);
        }

        private static Shape2D Box(Shape2D shape, float ex, float ey)
        {
            shape.minX = shape.center.x - ex; shape.maxX = shape.center.x + ex;
            shape.minY = shape.center.y - ey; shape.maxY = shape.center.y + ey;
            return shape;
        }

        public Bounds bounds
        {
            get
            {
                Shape2D s = WorldShape();
                return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z),
                    new Vector3(s.maxX - s.minX, s.maxY - s.minY, 0f));
            }
        }

        // The point of the collider nearest to position (position itself when inside).
        public Vector2 ClosestPoint(Vector2 position) => WorldShape().Closest(position);

    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override Shape2D WorldShape() => MakeBox(m_Size);
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override Shape2D WorldShape() => MakeCircle(m_Radius);
    }

    // Once per frame: finds overlapping collider pairs (at least one a trigger) and sends
    // OnTriggerEnter2D / OnTriggerStay2D / OnTriggerExit2D to the MonoBehaviours of both objects.
    internal static class TriggerPass
    {
        private struct Entry
        {
            public Collider2D col;
            public GameObject go;
            public Shape2D shape;
        }

        private struct Pair
        {
            public Collider2D a, b;
        }

        private static Dictionary<long, Pair> previous = new Dictionary<long, Pair>();
        private static readonly List<Entry> entries = new List<Entry>();

        internal static void Reset() => previous = new Dictionary<long, Pair>();

        /// <summary>
        /// Unity sends these messages after each physics step, and only when at least one collider
        /// of the pair has a Rigidbody2D and the layer collision matrix lets their layers collide.
        /// Here the pass runs once per frame and pairs any enabled colliders on two different
        /// active objects where one is a trigger. It reads neither Rigidbody2D nor layers.
        /// </summary>
        internal static void Run()
        {
            entries.Clear();
            foreach (GameObject go in World.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Collider2D c in go.GetComponents<Collider2D>())
                    if (c.enabled) entries.Add(new Entry { col = c, go = go, shape = c.WorldShape() });
            }

            // Sweep along x: only neighbours whose x ranges meet are tested.
            entries.Sort((p, q) => p.shape.minX != q.shape.minX ? p.shape.minX.CompareTo(q.shape.minX) : p.col.id.CompareTo(q.col.id));
            var current = new Dictionary<long, Pair>();
            var order = new List<long>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count && entries[j].shape.minX <= a.shape.maxX; j++)
                {
                    Entry b = entries[j];
                    if (ReferenceEquals(a.go, b.go)) continue;
                    if (!a.col.isTrigger && !b.col.isTrigger) continue;
                    if (!Shape2D.Overlap(a.shape, b.shape)) continue;
                    bool aFirst = a.col.id < b.col.id;
                    Pair pair = aFirst ? new Pair { a = a.col, b = b.col } : new Pair { a = b.col, b = a.col };
                    long key = ((long)pair.a.id << 32) | (uint)pair.b.id;
                    if (current.ContainsKey(key)) continue;
                    current[key] = pair;
                    order.Add(key);
                }
            }

            var before = previous;
            previous = current;
            foreach (long key in order)
            {
                Pair p = current[key];
                string message = before.ContainsKey(key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Deliver(p.a, message, p.b);
                Deliver(p.b, message, p.a);
            }
            foreach (var kv in before)
            {
                if (current.ContainsKey(kv.Key)) continue;
                Deliver(kv.Value.a, "OnTriggerExit2D", kv.Value.b);
                Deliver(kv.Value.b, "OnTriggerExit2D", kv.Value.a);
            }
        }

        // Sends to every MonoBehaviour on the collider's object, if that side is still alive.
        private static void Deliver(Collider2D self, string message, Collider2D other)
        {
            if (ReferenceEquals(self, null) || self.destroyed) return;
            GameObject go = self.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (!go.activeInHierarchy) return;
                World.Send(mb, message, other);
            }
        }
    }
}
