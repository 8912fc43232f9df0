// Stand-in part of Unity's uGUI renderer: one graphic shown on screen now (see Frames.Ui).
namespace UnityEngine
{
    public sealed class UiItem
    {
        internal UiItem(string kind, string text, Rect rect, Color color, GameObject gameObject, int order)
        {
            Kind = kind;
            Text = text;
            Rect = rect;
            Color = color;
            GameObject = gameObject;
            Order = order;
        }

        // "text" (a TMP_Text), "image" (an Image) or "rawimage" (a RawImage).
        public string Kind { get; }
        public string Text { get; }

        // On screen, in pixels with the origin at the top left.
        public Rect Rect { get; }

        // The graphic's colour with the alpha of the canvas groups above it.
        public Color Color { get; }
        public GameObject GameObject { get; }

        // Paint order: a higher order is drawn later, on top.
        public int Order { get; }

        public override string ToString() => Kind + " '" + Text + "' at " + Rect.ToString("F0");
    }
}
