// Stand-in for Unity's GUISkin: the set of default IMGUI styles (label, button, box ...).
namespace UnityEngine
{
    public sealed class GUISkin : Object
    {
        public GUISkin()
        {
            label = Make("label", TextAnchor.UpperLeft, true, new Color(0.9f, 0.9f, 0.9f, 1f));
            label.padding = new RectOffset(2, 2, 1, 2);
            button = Make("button", TextAnchor.MiddleCenter, false, new Color(0.9f, 0.9f, 0.9f, 1f));
            button.padding = new RectOffset(6, 6, 3, 3);
            box = Make("box", TextAnchor.UpperCenter, false, new Color(0.8f, 0.8f, 0.8f, 1f));
            box.padding = new RectOffset(4, 4, 4, 4);
            toggle = Make("toggle", TextAnchor.UpperLeft, false, new Color(0.9f, 0.9f, 0.9f, 1f));
            toggle.padding = new RectOffset(15, 0, 3, 0);
            textField = Make("textfield", TextAnchor.UpperLeft, false, new Color(0.8f, 0.8f, 0.8f, 1f));
            textField.padding = new RectOffset(3, 3, 3, 3);
            textArea = Make("textarea", TextAnchor.UpperLeft, true, new Color(0.9f, 0.9f, 0.9f, 1f));
            textArea.padding = new RectOffset(3, 3, 3, 3);
            window = Make("window", TextAnchor.UpperCenter, false, new Color(0.9f, 0.9f, 0.9f, 1f));
            window.padding = new RectOffset(8, 8, 20, 8);
            scrollView = Make("scrollview", TextAnchor.UpperLeft, false, Color.white);
        }

        private static GUIStyle Make(string name, TextAnchor anchor, bool wrap, Color text) =>
            new GUIStyle { name = name, alignment = anchor, wordWrap = wrap, normal = { textColor = text } };

        public Font font { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle box { get; set; }
        public GUIStyle toggle { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }
        public GUIStyle window { get; set; }
        public GUIStyle scrollView { get; set; }

        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { label, button, box, toggle, textField, textArea, window, scrollView })
                if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase))
                    return s;
            return null;
        }

        public GUIStyle GetStyle(string styleName) => FindStyle(styleName) ?? GUIStyle.none;
    }
}
