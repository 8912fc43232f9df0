// Stand-in helper for the game's screens (Hud, MessageHud, InventoryGui): the few uGUI pieces the game's
// prefabs would bring with them (a screen canvas, a placed panel, a text, a button), built in code.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class GuiParts
{
    // The canvas the screen hangs under: the one above it, or an overlay canvas on the screen's own object.
    internal static Canvas ScreenCanvas(GameObject owner)
    {
        Canvas canvas = owner.GetComponentInParent<Canvas>(true);
        if (canvas) return canvas;
        owner.AddComponent<RectTransform>();
        canvas = owner.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var rect = (RectTransform)owner.transform;
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = new Vector2(Screen.width, Screen.height);
        return canvas;
    }

    // A panel placed by its top-left corner, in pixels from the parent's top-left corner.
    internal static RectTransform Panel(string name, Transform parent, float x, float y, float width, float height)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = new Vector2(x, -y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    // A panel covering the whole parent.
    internal static RectTransform Fill(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = Vector2.zero;
        return rect;
    }

    internal static TextMeshProUGUI Text(string name, Transform parent, float x, float y, float width, float height, float size)
    {
        RectTransform rect = Panel(name, parent, x, y, width, height);
        TextMeshProUGUI text = rect.gameObject.AddComponent<TextMeshProUGUI>();
        text.fontSize = size;
        text.text = "";
        return text;
    }

    internal static Button Button(string name, Transform parent, float x, float y, float width, float height, string caption)
    {
        RectTransform rect = Panel(name, parent, x, y, width, height);
        rect.gameObject.AddComponent<Image>();
        Button button = rect.gameObject.AddComponent<Button>();
        TextMeshProUGUI label = Text("Text", rect, 0f, 0f, width, height, 16f);
        label.text = caption;
        return button;
    }
}
