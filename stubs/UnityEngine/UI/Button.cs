// Stand-in for uGUI's Button: a selectable whose onClick runs when it is clicked while active and interactable.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        // A click delivered by the host (Frames.Click) or by the event system.
        internal void ClickFromHost()
        {
            if (!this || !IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }
    }
}
