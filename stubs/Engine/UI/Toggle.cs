// Stand-in for the engine's UI Toggle: an on/off control; a changed isOn invokes onValueChanged, and in a
// ToggleGroup turning one on turns the others off. A click flips it when interactable (a toggle that is on
// in a group that does not allow switching off stays on).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null)
                    m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && isActiveAndEnabled)
                    m_Group.RegisterToggle(this);
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (value && m_Group != null)
                    m_Group.NotifyToggleOn(this);
                m_OnValueChanged.Invoke(value);
            }
        }

        void OnEnable()
        {
            if (m_Group != null)
                m_Group.RegisterToggle(this);
        }

        void OnDisable()
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            if (m_IsOn && m_Group != null && !m_Group.allowSwitchOff)
                return;
            isOn = !m_IsOn;
        }
    }
}
