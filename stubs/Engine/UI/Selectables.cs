// Stand-in for Unity's UnityEngine.UI selectables (Selectable, Button, InputField, Dropdown, Slider, Scrollbar): values, clamping and their UnityEvents.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public virtual bool IsInteractable() { return m_Interactable; }

        public virtual void Select()
        {
            EventSystem es = Object.FindObjectOfType<EventSystem>();
            if (es != null) es.SetSelectedGameObject(gameObject);
        }

        internal virtual void onSelect() { }
        internal virtual void onDeselect() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get { return UnityEventBase.of<ButtonClickedEvent>(this); } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The event data is not read in this stub, so any click presses the button, whereas
            // Unity presses it only for the left mouse button.
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        string m_Text = "";
        int m_CharacterLimit;
        bool m_Focused;

        public OnChangeEvent onValueChanged { get { return UnityEventBase.of<OnChangeEvent>(this); } }
        public SubmitEvent onEndEdit { get { return UnityEventBase.of<SubmitEvent>(this); } }

        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = value < 0 ? 0 : value; } }
        public bool isFocused { get { return m_Focused; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (value == null) value = "";
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            // Focus starts at once in this stub, while Unity only marks the field to activate on
            // its next update, so isFocused turns true a frame later there.
            m_Focused = true;
        }

        // ending the edit sends onEndEdit, as Unity does
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            if (IsInteractable()) onEndEdit.Invoke(m_Text);
        }

        internal override void onSelect() { ActivateInputField(); }
        internal override void onDeselect() { DeactivateInputField(); }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public DropdownEvent onValueChanged { get { return UnityEventBase.of<DropdownEvent>(this); } }
        public Text captionText { get; set; }

        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText == null) return;
            captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float m_MinValue, m_MaxValue = 1f, m_Value;

        public SliderEvent onValueChanged { get { return UnityEventBase.of<SliderEvent>(this); } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        float m_Value;

        /// <summary>
        /// Setting the value fires no event in this stub, and this Scrollbar has no onValueChanged,
        /// whereas Unity's scrollbar sends onValueChanged when its value changes.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
    }
}
