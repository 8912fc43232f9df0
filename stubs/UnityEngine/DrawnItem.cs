// Stand-in part of Unity's IMGUI renderer: one thing drawn during the last Repaint (see Frames.Drawn).
namespace UnityEngine
{
    public sealed class DrawnItem
    {
        internal DrawnItem(string kind, string text, Rect rect, Rect fullRect, Color color, int depth, Texture texture, GUIStyle style, MonoBehaviour owner)
        {
            Kind = kind;
            Text = text;
            Rect = rect;
            FullRect = fullRect;
            Color = color;
            Depth = depth;
            Texture = texture;
            Style = style;
            Owner = owner;
        }

        // "label", "button", "box", "texture", "toggle on"/"toggle off".
        public string Kind { get; }
        public string Text { get; }

        // On screen, in pixels with the origin at the top left, clipped to the groups it was drawn in.
        public Rect Rect { get; }

        // The same before clipping.
        public Rect FullRect { get; }

        // Text colour for text (style colour x GUI.color x GUI.contentColor), GUI.color for textures.
        public Color Color { get; }
        public int Depth { get; }
        public Texture Texture { get; }
        public GUIStyle Style { get; }
        public MonoBehaviour Owner { get; }

        public override string ToString() => Kind + " '" + Text + "' at " + Rect.ToString("F0");
    }
}
