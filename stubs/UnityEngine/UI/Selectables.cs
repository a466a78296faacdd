// Stand-in for the Unity engine (UnityEngine.UI controls: Selectable, Button, Toggle, ToggleGroup, InputField, Slider, Scrollbar,
// ScrollRect): they hold their state and raise their events. A click (OnPointerClick) on an active, interactable Button invokes
// onClick; on a Toggle it flips isOn. Setting a value raises the control's onValueChanged when the value changes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // The Image the control tints: the one on its object, as the editor sets it up.
        public Image image => GetComponent<Image>();

        // Interactable itself and not blocked by a CanvasGroup above it.
        public bool IsInteractable() => interactable && CanvasGroup.Allows(gameObject, true);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool isOnValue;
        ToggleGroup groupValue;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => groupValue;
            set
            {
                groupValue = value;
                if (groupValue != null && isOnValue && IsActive()) groupValue.NotifyToggleOn(this);
            }
        }

        public bool isOn
        {
            get => isOnValue;
            set
            {
                // In a group that may not be left empty, the last toggle on stays on.
                if (!value && isOnValue && groupValue != null && IsActive() && !groupValue.allowSwitchOff
                    && !groupValue.Toggles().Any(t => t != this && t.isOnValue)) return;
                if (isOnValue == value) return;
                isOnValue = value;
                if (value && groupValue != null && IsActive()) groupValue.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {

        public bool allowSwitchOff { get; set; }

        // The toggles that name this group.
        internal IEnumerable<Toggle> Toggles()
        {
            foreach (Component c in UnityRuntime.LiveComponents())
                if (c is Toggle t && ReferenceEquals(t.group, this)) yield return t;
        }

        public bool AnyTogglesOn() => Toggles().Any(t => t.isOn);

        // Turning one toggle on turns the others of the group off.
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in Toggles().ToArray())
                if (other != toggle && other.isOn) other.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string textValue = "";
        bool focused;

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        public string text
        {
            get => textValue;
            set
            {
                value = value ?? "";
                if (textValue == value) return;
                textValue = value;
                onValueChanged.Invoke(value);
            }
        }

        // Gives the field the keyboard focus.
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) focused = true;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float valueField;

        public SliderEvent onValueChanged { get; } = new SliderEvent();
        public RectTransform fillRect { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        // A new value (after clamping) raises onValueChanged.
        public float value
        {
            get => valueField;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (valueField == value) return;
                valueField = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        float valueField;

        public float value
        {
            get => valueField;
            set => valueField = Mathf.Clamp01(value);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        float horizontal, vertical;

        // 0 is the left or bottom end of the content, 1 the right or top.
        public float horizontalNormalizedPosition { get => horizontal; set => horizontal = Mathf.Clamp01(value); }
        public float verticalNormalizedPosition { get => vertical; set => vertical = Mathf.Clamp01(value); }
    }
}
