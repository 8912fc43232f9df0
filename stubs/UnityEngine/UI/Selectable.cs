// Stand-in for uGUI's Selectable: a control that can be interacted with (interactable, transition,
// navigation, its target graphic). It is not interactable when a CanvasGroup above it says so.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1
        }

        private Navigation navigationValue = Navigation.defaultNavigation;

        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }

        public Navigation navigation
        {
            get => navigationValue;
            set => navigationValue = value;
        }

        public virtual bool IsInteractable()
        {
            if (!interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                        return false;
                    if (group.ignoreParentGroups)
                        break;
                }
            }
            return true;
        }
    }
}
