// Stand-in for the Unity engine (not Unity's code): GameObject and Transform with real hierarchy math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform trans;
        internal bool selfActive = true;
        internal bool dontDestroy;
        internal bool isAsset;
        private string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = World.CreatingAssets;
            trans = new Transform();
            Attach(trans);
            if (!isAsset) World.Register(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => trans;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the tag manager.
        /// </summary>
        public string tag { get => tagName; set => tagName = value; }
        public int layer { get; set; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && !isAsset && selfActive && (trans.parent == null || trans.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tagName == t;

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool before = activeInHierarchy;
            selfActive = value;
            World.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { req.m_Type0, req.m_Type1 })
                    if (need != null && GetComponent(need) == null && need != type) AddComponent(need);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(trans)) return trans;
                ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                return trans;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            World.ComponentAdded(c);
            return c;
        }

        // Swaps the Transform for a subclass (RectTransform), keeping the hierarchy and local values.
        private void ReplaceTransform(Transform replacement)
        {
            Transform old = trans;
            replacement.owner = this;
            replacement.CopyFrom(old);
            components[components.IndexOf(old)] = replacement;
            trans = replacement;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.isAsset) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.trans.children.ToArray()) Collect(child.gameObject, includeInactive, result);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = trans; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => World.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.CompareTag(tag));
        public static GameObject[] FindGameObjectsWithTag(string tag) => World.AllObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();
        /// <summary>
        /// Only the object's own name is compared, so a name with '/' finds nothing; Unity reads
        /// such a name as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => World.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        /// <summary>
        /// Only a MeshRenderer is added, plus a MeshCollider for Quad and Plane; Unity also adds a
        /// MeshFilter holding the primitive's mesh, and gives the other shapes their own sphere,
        /// capsule or box collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            if (type != PrimitiveType.Quad && type != PrimitiveType.Plane) return go;
            go.AddComponent<MeshCollider>();
            return go;
        }
    }

    // Kept so that CreatePrimitive gives a quad its collider, as Unity does.
    public class MeshCollider : Collider { }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal void CopyLocal(Transform src)
        {
            localPos = src.localPos;
            localRot = src.localRot;
            localScl = src.localScl;
        }

        internal virtual void CopyFrom(Transform old)
        {
            localPos = old.localPos;
            localRot = old.localRot;
            localScl = old.localScl;
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentTransform = this;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (inParent - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            Vector3 pos = position, scl = lossyScale;
            Quaternion rot = rotation;
            bool before = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(scl.x, ps.x), Div(scl.y, ps.y), Div(scl.z, ps.z));
            }
            World.ActivationChanged(gameObject, before);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        private List<Transform> Siblings => parentTransform != null ? parentTransform.children : World.Roots;
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(Siblings.Count - 1);
        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            if (!s.Remove(this)) return;
            s.Insert(Math.Clamp(index, 0, s.Count), this);
        }
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
