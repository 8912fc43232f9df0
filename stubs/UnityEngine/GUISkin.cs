// Stand-in for Unity's GUISkin: the set of default IMGUI styles (the label style).
namespace UnityEngine
{
    public sealed class GUISkin : Object
    {
        public GUISkin()
        {
            label = Make("label", TextAnchor.UpperLeft, true, new Color(0.9f, 0.9f, 0.9f, 1f));
            label.padding = new RectOffset(2, 2, 1, 2);
        }

        private static GUIStyle Make(string name, TextAnchor anchor, bool wrap, Color text) =>
            new GUIStyle { name = name, alignment = anchor, wordWrap = wrap, normal = { textColor = text } };

        public GUIStyle label { get; set; }
    }
}
