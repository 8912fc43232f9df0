// Stand-in part of Unity's IMGUI renderer: one thing drawn during the last Repaint (see Frames.Drawn).
namespace UnityEngine
{
    public sealed class DrawnItem
    {
        internal DrawnItem(string kind, string text, Rect rect, int depth)
        {
            Kind = kind;
            Text = text;
            Rect = rect;
            Depth = depth;
        }

        // "label", "button", "box", "texture".
        public string Kind { get; }
        public string Text { get; }

        // On screen, in pixels with the origin at the top left, clipped to the groups it was drawn in.
        public Rect Rect { get; }
        public int Depth { get; }

        public override string ToString() => Kind + " '" + Text + "' at " + Rect.ToString("F0");
    }
}
