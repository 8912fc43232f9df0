// Stand-in part of Unity's uGUI renderer: one graphic shown on screen now (see Frames.Ui).
namespace UnityEngine
{
    public sealed class UiItem
    {
        internal UiItem(string kind, string text, Rect rect, GameObject gameObject)
        {
            Kind = kind;
            Text = text;
            Rect = rect;
            GameObject = gameObject;
        }

        // "text" (a TMP_Text), "image" (an Image) or "rawimage" (a RawImage).
        public string Kind { get; }
        public string Text { get; }

        // On screen, in pixels with the origin at the top left.
        public Rect Rect { get; }
        public GameObject GameObject { get; }

        public override string ToString() => Kind + " '" + Text + "' at " + Rect.ToString("F0");
    }
}
