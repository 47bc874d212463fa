// Stand-in for the Unity engine (not Unity's code): the scene's objects, the lifecycle messages, the frame loop and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        private static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        private static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        internal static bool CreatingAssets;

        internal class PendingInvoke
        {
            public MonoBehaviour target; public string method; public float at;
            public PendingInvoke(MonoBehaviour target, string method, float at)
            { this.target = target; this.method = method; this.at = at; }
        }

        internal static IEnumerable<GameObject> AllObjects() => Objects.Where(g => !g.destroyed).ToList();
        internal static List<Transform> Roots => Objects.Where(g => !g.destroyed && g.transform.parent == null).Select(g => g.transform).ToList();

        internal static IEnumerable<T> Find<T>()
        {
            foreach (GameObject go in AllObjects())
                if (go.activeInHierarchy)
                    foreach (T c in go.GetComponents<T>()) yield return c;
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        // Unloads everything, as quitting does: OnDisable and OnDestroy run, then all is forgotten.
        internal static void Reset()
        {
            foreach (GameObject go in AllObjects().Where(g => g.transform.parent == null)) DestroyNow(go);
            foreach (GameObject go in Objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            Objects.Clear(); Coroutines.Clear(); Invokes.Clear(); destroyQueue.Clear(); startQueue.Clear();
        }

        // ---- messages ----
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methodCache[(type, name)] = m;
        }

        internal static object Call(Component target, string method, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), method);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{e.InnerException?.GetType().Name}: {e.InnerException?.Message} in {target.GetType().Name}.{method}\n{e.InnerException?.StackTrace}");
                return null;
            }
        }

        // Sends a message to an enabled MonoBehaviour (by reflection, private methods too).
        internal static void Send(Component target, string method, object arg)
        {
            if (target is MonoBehaviour mb && mb.enabled && !mb.destroyed) Call(mb, method, arg);
        }

        // ---- lifecycle ----
        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        private static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled)
            {
                Call(mb, "OnEnable");
                QueueStart(mb);
            }
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (mb.started || mb.startQueued) return;
            mb.startQueued = true;
            startQueue.Add(mb);
        }

        internal static void OnBehaviourToggled(Behaviour b, bool on)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (on)
            {
                if (!mb.awoken) { Activate(mb); return; }
                Call(mb, "OnEnable");
                QueueStart(mb);
            }
            else if (mb.awoken) Call(mb, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool before)
        {
            if (go.activeInHierarchy == before || go.isAsset) return;
            if (go.activeInHierarchy) ActivateTree(go);
            else DeactivateTree(go);
        }

        private static void ActivateTree(GameObject go)
        {
            if (!go.selfActive || go.destroyed) return;
            foreach (Component c in go.components.ToList()) Activate(c);
            foreach (Transform child in go.transform.children.ToList()) ActivateTree(child.gameObject);
        }

        private static void DeactivateTree(GameObject go)
        {
            if (!go.selfActive) return;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed) Call(mb, "OnDisable");
            foreach (Coroutine co in Coroutines) if (co.owner != null && co.owner.gameObject == go) co.done = true;
            foreach (Transform child in go.transform.children.ToList()) DeactivateTree(child.gameObject);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                DestroyTree(go, wasActive);
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy && mb.awoken)
                {
                    if (mb.enabled) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyTree(GameObject go, bool active)
        {
            if (go.destroyed) return;
            active = active && go.selfActive;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    if (active && mb.enabled) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject, active);
            go.destroyed = true;
            foreach (Component c in go.components) { c.destroyed = true; Forget(c); }
            Objects.Remove(go);
        }

        private static void Forget(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            foreach (Coroutine co in Coroutines) if (co.owner == mb) co.done = true;
            Invokes.RemoveAll(i => i.target == mb);
        }

        // ---- the frame ----
        private static IEnumerable<MonoBehaviour> Running() =>
            AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList())
                .Where(mb => mb.started && mb.enabled && !mb.destroyed).ToList();

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Running())
                if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message);
        }

        internal static void RunFrame()
        {
            Time.Advance();
            InputSystem.InputState.BeginFrame();
            RunStarts();
            // FixedUpdate runs at most once per frame here, with no fixed timestep, whereas Unity
            // runs it as many times as whole fixed steps fit into the elapsed scaled time, which
            // can be zero or several times per frame.
            if (Time.timeScale > 0) SendAll("FixedUpdate");
            TriggerPass.Run();
            SendAll("Update");
            foreach (Coroutine co in Coroutines.ToList()) if (co.Ready) co.Step();
            RunInvokes();
            SendAll("LateUpdate");
            foreach (Coroutine co in Coroutines.ToList()) if (co.waitsEndOfFrame && !co.done) co.StepEndOfFrame();
            Coroutines.RemoveAll(c => c.done);
            foreach (var d in destroyQueue.ToList())
                if (d.at <= Time.time + 1e-5f) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            SceneManagement.SceneManager.RunPendingLoad();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in startQueue.ToList())
            {
                if (mb.destroyed || PendingDestroy(mb)) { startQueue.Remove(mb); continue; }
                if (!mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                startQueue.Remove(mb);
                mb.startQueued = false;
                mb.started = true;
                object r = Call(mb, "Start");
                if (r is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        // Destroyed in Awake or OnEnable: Unity never starts it.
        private static bool PendingDestroy(MonoBehaviour mb) =>
            destroyQueue.Exists(d => d.at <= Time.time + 1e-5f && (d.obj == mb || d.obj == mb.gameObject));

        private static void RunInvokes()
        {
            foreach (PendingInvoke inv in Invokes.ToList())
            {
                if (inv.at > Time.time + 1e-5f || !Invokes.Contains(inv)) continue;
                Invokes.Remove(inv);
                if (!inv.target || !inv.target.gameObject.activeInHierarchy) continue;
                Call(inv.target, inv.method);
            }
        }
    }

    /// <summary>
    /// This Time has no fixedDeltaTime, maximumDeltaTime or realtimeSinceStartup, which Unity's
    /// Time provides.
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly Step, 1/60 s of unscaled time, unlike Unity, where deltaTime
        /// follows the measured frame time; at timeScale 20, for example, each frame adds 20/60 =
        /// 1/3 s to time.
        /// </summary>
        public const float Step = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Step;
            deltaTime = Step * timeScale;
            unscaledTime += Step;
            time += deltaTime;
        }
        internal static void Reset()
        {
            timeScale = 1f; deltaTime = unscaledDeltaTime = time = unscaledTime = 0; frameCount = 0;
        }
    }
}
