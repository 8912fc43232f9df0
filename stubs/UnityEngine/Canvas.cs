// Stand-in for Unity's Canvas: the root of a uGUI tree (render mode, sorting, camera, scale).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;

        // The nearest enclosing canvas above this one, if any.
        private Canvas ParentCanvas
        {
            get
            {
                for (Transform t = transform?.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled)
                        return c;
                }
                return null;
            }
        }

        public bool isRootCanvas => ParentCanvas == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Canvas up = c.ParentCanvas; up != null; up = up.ParentCanvas)
                    c = up;
                return c;
            }
        }
    }
}
