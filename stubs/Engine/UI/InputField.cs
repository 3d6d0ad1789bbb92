// Stand-in for the engine's UI InputField: editable text with a placeholder graphic and keyboard focus
// (ActivateInputField or Select gives focus at once; disabling the field takes it away).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = "";
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        bool m_Focused;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public bool isFocused => m_Focused;

        public void ActivateInputField()
        {
            // Only the active-and-enabled check is made here; Unity's InputField also returns
            // without focusing when the field is not interactable or has no text component.
            if (isActiveAndEnabled)
                m_Focused = true;
        }

        public override void Select()
        {
            ActivateInputField();
        }

        void OnDisable()
        {
            m_Focused = false;
        }
    }
}
