// Stand-in part of Unity's uGUI: which graphics are on screen and in what paint order (canvas sorting order,
// then hierarchy order), and what the pointer hits at a screen point (the topmost raycast target whose canvas
// groups let raycasts through), as the event system finds it.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class UiRaycast
    {
        private sealed class Shown
        {
            public UI.Graphic Graphic;
            public Rect Rect;
            public bool Blocks;
        }

        // Every active, enabled graphic under a canvas, back to front.
        private static List<Shown> Collect()
        {
            var result = new List<Shown>();
            var roots = Object.Find(typeof(Canvas), false).Cast<Canvas>()
                .Where(c => c.isActiveAndEnabled && c.isRootCanvas)
                .OrderBy(c => c.sortingOrder).ThenBy(c => c.GetInstanceID()).ToList();
            foreach (Canvas canvas in roots)
                Walk(canvas.transform, true, result);
            return result;
        }

        private static void Walk(Transform t, bool blocks, List<Shown> result)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy)
                return;
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled)
                blocks = group.ignoreParentGroups ? group.blocksRaycasts : blocks && group.blocksRaycasts;
            foreach (Component c in go.components)
            {
                if (c is UI.Graphic g && g.isActiveAndEnabled && t is RectTransform rt && rt.TryGetScreenRect(out Rect rect))
                    result.Add(new Shown { Graphic = g, Rect = rect, Blocks = blocks && g.raycastTarget });
            }
            foreach (Transform child in t.children.ToArray())
                Walk(child, blocks, result);
        }

        internal static List<UiItem> Items()
        {
            var items = new List<UiItem>();
            foreach (Shown s in Collect())
            {
                switch (s.Graphic)
                {
                    case TMP_Text text:
                        items.Add(new UiItem("text", text.text, s.Rect, text.gameObject));
                        break;
                    case Image image:
                        items.Add(new UiItem("image", image.sprite ? image.sprite.name : "", s.Rect, image.gameObject));
                        break;
                    case RawImage raw:
                        items.Add(new UiItem("rawimage", raw.texture ? raw.texture.name : "", s.Rect, raw.gameObject));
                        break;
                }
            }
            return items;
        }

        // The topmost graphic at the point that takes raycasts.
        internal static UI.Graphic Hit(Vector2 guiPoint)
        {
            Shown top = null;
            foreach (Shown s in Collect())
                if (s.Blocks && s.Rect.Contains(guiPoint))
                    top = s;
            return top?.Graphic;
        }

        // The button a click on the graphic reaches: the nearest one on it or above it.
        internal static Button ClickTarget(UI.Graphic hit) => hit != null ? hit.GetComponentInParent<Button>() : null;
    }
}
