// Stand-in for the Unity engine (not Unity's code): Selectable, ColorBlock, Button, Toggle, Slider.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }

        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor &&
            pressedColor == o.pressedColor && selectedColor == o.selectedColor && disabledColor == o.disabledColor;
        public override bool Equals(object obj) => obj is ColorBlock o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(normalColor, highlightedColor, pressedColor, disabledColor);
    }

    // Keeps the pointer state; the colour tint is not drawn.
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        internal bool pointerInside, pointerDown;
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        [SerializeField] private Graphic m_TargetGraphic;
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        [SerializeField] private ColorBlock m_Colors;
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        // Interactable itself and allowed by every CanvasGroup above it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            pointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            pointerDown = false;
        }
        public virtual void OnPointerEnter(PointerEventData eventData) => pointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => pointerInside = false;
    }

    /// <summary>
    /// Only a left-button pointer click presses this Button; Unity's Button also implements
    /// ISubmitHandler and clicks on a submit event.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        // Runtime listeners are not copied by Instantiate, as in Unity.
        [NonSerialized] private ButtonClickedEvent clicked = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => clicked; set => clicked = value; }

        private void Press()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            clicked.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
    }

    /// <summary>
    /// This Toggle has no isOn, group or onValueChanged, unlike Unity's Toggle.
    /// </summary>
    public class Toggle : Selectable { }

    public class Slider : Selectable
    {
        /// <summary>
        /// Setting value raises no event here, whereas Unity's Slider invokes onValueChanged when
        /// the value changes.
        /// </summary>
        [SerializeField] private float m_Value;
        // Kept between the default limits, 0 and 1.
        public virtual float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }
}
