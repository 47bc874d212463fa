// Stand-in for the Unity engine (not Unity's code): the event system (pointer events, raycasts, EventTrigger) and the Input System UI module.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    // The messages are virtual, as in Unity, so that subclasses can override them.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() => m_Used = false;
        public virtual void Use() => m_Used = true;
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// Ignores the event system it is given; Unity's BaseEventData keeps it and also exposes
        /// the current input module and the selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    /// <summary>
    /// Has fewer fields than Unity's RaycastResult (no sorting layer, world position, world normal
    /// or isValid), and ToString gives only the object's name where Unity's lists every field.
    /// </summary>
    public struct RaycastResult
    {
        private GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector2 screenPosition;
        public void Clear() => this = default;
        public override string ToString() => gameObject != null ? gameObject.name : "(none)";
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public InputButton button { get; set; } = InputButton.Left;
    }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6,
        Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12,
        BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16,
    }

    // As in Unity it handles every pointer event, so it takes them from the handlers above it.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [NonSerialized] private List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ??= new List<Entry>(); set => m_Delegates = value; }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers.ToArray())
                if (e != null && e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
        }

        /// <summary>
        /// Only these five pointer callbacks exist here, so entries for Drag, Scroll, Select,
        /// Submit and the other types are kept but never invoked, unlike Unity's EventTrigger,
        /// which handles them all.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
    }

    // Each frame the current EventSystem lets the Input System UI module on its object handle the mouse.
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null || s.gameObject == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }


        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }
        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // Only the first active module runs; Unity's EventSystem also ticks every module and
            // keeps a selected object for navigation, which this stub lacks.
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                if (module.isActiveAndEnabled) { module.Process(); break; }
        }

        // Every active raycaster's hits, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var all = new List<RaycastResult>();
            foreach (GameObject go in World.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (BaseRaycaster r in go.GetComponents<BaseRaycaster>())
                    if (r.isActiveAndEnabled) r.Raycast(eventData, all);
            }
            // Orders hits by sorting order and then depth only; Unity's comparer also weighs
            // camera depth, sort priorities, sorting layer, distance and index.
            raycastResults.AddRange(all.OrderByDescending(r => r.sortingOrder).ThenByDescending(r => r.depth));
        }

    }

    // Sends events the way Unity's ExecuteEvents does: to the enabled handlers on one object, or on
    // the first object up the parent chain that has one.
    internal static class Dispatch
    {
        private static bool Usable(Component c) => c != null && (!(c is Behaviour b) || b.isActiveAndEnabled);

        internal static bool Has<T>(GameObject go) where T : IEventSystemHandler =>
            go != null && go.GetComponents<Component>().Any(c => c is T && Usable(c));

        internal static bool Execute<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            if (go == null) return false;
            bool any = false;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T handler) || !Usable(c)) continue;
                any = true;
                try { call(handler); }
                catch (Exception e) { Debug.LogError($"{e.GetType().Name}: {e.Message} in {c.GetType().Name}\n{e.StackTrace}"); }
            }
            return any;
        }

        internal static GameObject HandlerOf<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (Has<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            GameObject target = HandlerOf<T>(go);
            if (target != null) Execute(target, call);
            return target;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    using UnityEngine.EventSystems;

    // The mouse as one pointer: hover (enter/exit along the parent chains), press, release and click.
    public class InputSystemUIInputModule : BaseInputModule
    {
        [NonSerialized] private PointerEventData data;
        [NonSerialized] private readonly List<RaycastResult> hits = new List<RaycastResult>();

        /// <summary>
        /// Handles the left button only, with no drag, drop, scroll or keyboard navigation events,
        /// unlike the Input System's module; scrollDelta is recorded, but no scroll handler is
        /// called.
        /// </summary>
        public override void Process()
        {
            Mouse mouse = Mouse.current;
            EventSystem system = eventSystem;
            if (mouse == null || system == null) return;
            if (data == null) data = new PointerEventData(system);
            data.Reset();

            Vector2 pos = mouse.position.ReadValue();
            data.delta = pos - data.position;
            data.position = pos;
            data.scrollDelta = mouse.scroll.ReadValue();
            data.button = PointerEventData.InputButton.Left;
            system.RaycastAll(data, hits);
            RaycastResult top = hits.Count > 0 ? hits[0] : default;
            data.pointerCurrentRaycast = top;
            hits.Clear();
            GameObject over = top.gameObject;

            HoverChange(over);

            if (mouse.leftButton.wasPressedThisFrame)
            {
                data.eligibleForClick = true;
                data.pressPosition = pos;
                data.pointerPressRaycast = top;
                GameObject pressed = Dispatch.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data));
                GameObject click = Dispatch.HandlerOf<IPointerClickHandler>(over);
                data.pointerPress = pressed != null ? pressed : click;
                data.pointerClick = click;
                data.rawPointerPress = over;
                data.clickTime = Time.unscaledTime;
                // Always 1, so double clicks are never counted, whereas the real module raises
                // clickCount for presses that come close together in time.
                data.clickCount = 1;
            }
            if (mouse.leftButton.wasReleasedThisFrame)
            {
                Dispatch.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                GameObject click = Dispatch.HandlerOf<IPointerClickHandler>(over);
                if (data.pointerClick != null && data.pointerClick == click && data.eligibleForClick)
                    Dispatch.Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                data.pointerClick = null;
            }
        }

        // Exit for the objects no longer under the pointer, then enter for the new ones, stopping
        // at the parent the old and new targets share.
        private void HoverChange(GameObject target)
        {
            if (target == null || data.pointerEnter == null)
            {
                foreach (GameObject h in data.hovered.ToArray())
                    if (h != null) Dispatch.Execute<IPointerExitHandler>(h, x => x.OnPointerExit(data));
                data.hovered.Clear();
                if (target == null) { data.pointerEnter = null; return; }
            }
            if (data.pointerEnter == target) return;

            GameObject common = CommonRoot(data.pointerEnter, target);
            if (data.pointerEnter != null)
            {
                for (Transform t = data.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (common != null && t.gameObject == common) break;
                    Dispatch.Execute<IPointerExitHandler>(t.gameObject, x => x.OnPointerExit(data));
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.pointerEnter = target;
            for (Transform t = target.transform; t != null && t.gameObject != common; t = t.parent)
            {
                Dispatch.Execute<IPointerEnterHandler>(t.gameObject, x => x.OnPointerEnter(data));
                data.hovered.Add(t.gameObject);
            }
        }

        private static GameObject CommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (Transform ta = a.transform; ta != null; ta = ta.parent)
                for (Transform tb = b.transform; tb != null; tb = tb.parent)
                    if (ta == tb) return ta.gameObject;
            return null;
        }
    }
}
