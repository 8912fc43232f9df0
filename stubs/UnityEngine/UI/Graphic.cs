// Stand-in for uGUI's Graphic: something drawn on a canvas (colour, material, whether it takes raycasts).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color colorValue = Color.white;

        public virtual Color color
        {
            get => colorValue;
            set => colorValue = value;
        }

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => GetComponentInParent<Canvas>(true);

        public int depth => rectTransform != null ? rectTransform.GetSiblingIndex() : -1;

        public virtual void SetAllDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        // The colour with every CanvasGroup alpha above it applied: what is actually seen.
        internal Color VisibleColor
        {
            get
            {
                Color c = color;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    CanvasGroup group = t.GetComponent<CanvasGroup>();
                    if (group != null && group.enabled)
                    {
                        c.a *= group.alpha;
                        if (group.ignoreParentGroups)
                            break;
                    }
                }
                return c;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }
}
