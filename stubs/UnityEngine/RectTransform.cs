// Stand-in for Unity's RectTransform: a uGUI rectangle laid out in its parent's rect by anchors, pivot,
// anchoredPosition and sizeDelta. A root Screen Space Overlay canvas covers the screen, so its world space
// is screen pixels (origin at the bottom left).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 anchored;
        private float z;

        private RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get => anchorMinValue;
            set => anchorMinValue = value;
        }

        public Vector2 anchorMax
        {
            get => anchorMaxValue;
            set => anchorMaxValue = value;
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => pivotValue = value;
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => sizeDeltaValue = value;
        }

        public Vector2 anchoredPosition
        {
            get => anchored;
            set => anchored = value;
        }

        public Vector2 offsetMin
        {
            get => anchored - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDeltaValue -= offset;
                anchored += Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchored + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDeltaValue += offset;
                anchored += Vector2.Scale(offset, pivotValue);
            }
        }

        // The root overlay canvas this transform carries, if any: it is sized and placed by the screen.
        private Canvas OverlayRoot
        {
            get
            {
                // Only an overlay root is sized and placed by the screen here. In Unity a Screen
                // Space Camera root canvas is sized to the screen as well, while this stub sizes
                // it by its sizeDelta over an empty parent rect.
                if (gameObjectRef == null || parentRef is RectTransform)
                    return null;
                Canvas canvas = gameObjectRef.GetComponent<Canvas>();
                return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas : null;
            }
        }

        private Rect ParentRect => parentRef is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        private Vector2 Size
        {
            get
            {
                Canvas root = OverlayRoot;
                if (root != null)
                {
                    float k = root.scaleFactor > 0f ? root.scaleFactor : 1f;
                    return new Vector2(Screen.width / k, Screen.height / k);
                }
                Rect parent = ParentRect;
                return new Vector2(parent.width * (anchorMaxValue.x - anchorMinValue.x), parent.height * (anchorMaxValue.y - anchorMinValue.y)) + sizeDeltaValue;
            }
        }

        // The rectangle in this transform's own space, with the pivot at the origin.
        public Rect rect
        {
            get
            {
                Vector2 size = Size;
                Vector2 p = OverlayRoot != null ? new Vector2(0.5f, 0.5f) : pivotValue;
                return new Rect(-p.x * size.x, -p.y * size.y, size.x, size.y);
            }
        }

        // Where, in the parent's space, the anchors put the pivot when anchoredPosition is zero.
        private Vector2 AnchorReference
        {
            get
            {
                if (!(parentRef is RectTransform))
                    return Vector2.zero;
                Rect parent = ParentRect;
                float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
                float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
                return new Vector2(parent.xMin + parent.width * ax, parent.yMin + parent.height * ay);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (OverlayRoot != null)
                    return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                Vector2 p = AnchorReference + anchored;
                return new Vector3(p.x, p.y, z);
            }
            set
            {
                if (OverlayRoot != null)
                    return;
                anchored = new Vector2(value.x, value.y) - AnchorReference;
                z = value.z;
            }
        }

        public override Vector3 localScale
        {
            get
            {
                Canvas root = OverlayRoot;
                if (root != null)
                {
                    float k = root.scaleFactor > 0f ? root.scaleFactor : 1f;
                    return new Vector3(k, k, k);
                }
                return base.localScale;
            }
            set => base.localScale = value;
        }

        // Corners in this transform's space: bottom-left, top-left, top-right, bottom-right.
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        // The rectangle on screen in GUI pixels (top-left origin), through the camera of its canvas.
        internal bool TryGetScreenRect(out Rect screen)
        {
            screen = new Rect();
            Canvas canvas = GetComponentInParent<Canvas>(true);
            Camera cam = canvas != null && canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.worldCamera : null;
            var corners = new Vector3[4];
            GetWorldCorners(corners);
            Vector2 a = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
            Vector2 b = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
            float xMin = Mathf.Min(a.x, b.x), xMax = Mathf.Max(a.x, b.x);
            float yMin = Mathf.Min(a.y, b.y), yMax = Mathf.Max(a.y, b.y);
            screen = Rect.MinMaxRect(xMin, Screen.height - yMax, xMax, Screen.height - yMin);
            return screen.width > 0f && screen.height > 0f;
        }
    }
}
