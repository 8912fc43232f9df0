// Stand-in for Unity's IMGUI GUI class. It is a renderer, so it is not rebuilt: during a Repaint event the
// drawing calls record what they draw (kind, text, screen rect after GUI.matrix and group offsets, clipped to
// the open groups) into Frames.Drawn; the controls read the current mouse/key event. GUI.Button
// reports a click on a left mouse-up inside its rect when the matching mouse-down was inside it too.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        private struct Group
        {
            public Vector2 Offset; // GUI units, before GUI.matrix
            public Rect Clip;      // screen pixels
        }

        private static readonly List<Group> Groups = new List<Group>();
        private static GUISkin skinValue;

        internal static readonly List<DrawnItem> Recorded = new List<DrawnItem>();

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// The colour is stored but never reaches what Record keeps, whereas Unity tints the
        /// controls it draws with GUI.color.
        /// </summary>
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get => skinValue ??= new GUISkin { name = "GameSkin" };
            set => skinValue = value;
        }

        // The state each OnGUI call starts from.
        internal static void BeginCall()
        {
            matrix = Matrix4x4.identity;
            color = Color.white;
            enabled = true;
            depth = 0;
            Groups.Clear();
            GUIUtility.NextControlId = 1;
        }

        internal static void EndCall()
        {
            if (Groups.Count > 0)
                Debug.LogError("GUI Error: You are pushing more GUIClips than you are popping. Make sure they are balanced.");
            Groups.Clear();
            matrix = Matrix4x4.identity;
        }

        // --- Coordinates ---

        private static Vector2 Offset => Groups.Count > 0 ? Groups[Groups.Count - 1].Offset : Vector2.zero;

        private static Rect ScreenRect => new Rect(0f, 0f, Screen.width, Screen.height);

        private static Rect Clip => Groups.Count > 0 ? Groups[Groups.Count - 1].Clip : ScreenRect;

        internal static Vector2 LocalToScreen(Vector2 p) => matrix.MultiplyPoint3x4(p + Offset);

        internal static Vector2 ScreenToLocal(Vector2 s) => (Vector2)matrix.inverse.MultiplyPoint3x4(s) - Offset;

        internal static Rect LocalToScreen(Rect r)
        {
            Vector2 a = LocalToScreen(r.min);
            Vector2 b = LocalToScreen(r.max);
            return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        private static Rect Intersect(Rect a, Rect b) =>
            Rect.MinMaxRect(Math.Max(a.xMin, b.xMin), Math.Max(a.yMin, b.yMin), Math.Min(a.xMax, b.xMax), Math.Min(a.yMax, b.yMax));

        private static Event Current
        {
            get
            {
                Event e = Event.current;
                if (e == null)
                    throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
                return e;
            }
        }

        // Whether the current event's mouse is over the rect (and inside the open groups).
        private static bool Hit(Event e, Rect local)
        {
            if (!e.live)
                return local.Contains(e.mousePosition);
            return Clip.Contains(e.screenMouse) && LocalToScreen(local).Contains(e.screenMouse);
        }

        // Whether the last left mouse-down of this frame's input was over the rect.
        private static bool PressedOver(Event e, Rect local)
        {
            if (!e.live)
                return true;
            Vector2? down = Frames.LastMouseDown;
            return down.HasValue && Clip.Contains(down.Value) && LocalToScreen(local).Contains(down.Value);
        }

        // --- Recording ---

        internal static void Record(string kind, string text, Rect local)
        {
            Event e = Current;
            if (e.type != EventType.Repaint)
                return;
            Rect full = LocalToScreen(local);
            Rect visible = Intersect(full, Clip);
            if (visible.width < 0f || visible.height < 0f || (visible.width == 0f && visible.height == 0f))
                return;
            Recorded.Add(new DrawnItem(kind, text ?? "", visible, depth));
        }

        // --- Groups ---

        public static void BeginGroup(Rect position) => BeginGroup(position, GUIContent.none, GUIStyle.none);

        public static void BeginGroup(Rect position, GUIContent content, GUIStyle style)
        {
            Event e = Current;
            if (style != null && style != GUIStyle.none || !string.IsNullOrEmpty(content?.text))
                Record("box", content?.text, position);
            Groups.Add(new Group { Offset = Offset + position.position, Clip = Intersect(Clip, LocalToScreen(position)) });
        }

        public static void EndGroup()
        {
            if (Groups.Count == 0)
            {
                Debug.LogError("GUI Error: You are popping more GUIClips than you are pushing. Make sure they are balanced.");
                return;
            }
            Groups.RemoveAt(Groups.Count - 1);
        }

        // --- Drawing ---

        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);

        public static void Label(Rect position, GUIContent content, GUIStyle style) =>
            Record("label", content?.text, position);

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) =>
            DrawTexture(position, image, scaleMode, alphaBlend, 0f);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
        {
            if (image == null)
            {
                Debug.LogError("DrawTexture: texture is null");
                return;
            }
            if (Current.type != EventType.Repaint)
                return;
            float aspect = imageAspect > 0f ? imageAspect : image.height > 0 ? (float)image.width / image.height : 1f;
            Rect drawn = position;
            if (scaleMode == ScaleMode.ScaleToFit && position.height > 0f && aspect > 0f)
            {
                float rectAspect = position.width / position.height;
                if (rectAspect > aspect)
                {
                    float w = position.height * aspect;
                    drawn = new Rect(position.x + (position.width - w) / 2f, position.y, w, position.height);
                }
                else
                {
                    float h = position.width / aspect;
                    drawn = new Rect(position.x, position.y + (position.height - h) / 2f, position.width, h);
                }
            }
            Record("texture", image.name, drawn);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend)
        {
            if (image == null)
            {
                Debug.LogError("DrawTextureWithTexCoords: texture is null");
                return;
            }
            // texCoords and alphaBlend are ignored and the whole rect is recorded, whereas in
            // Unity texCoords picks which part of the texture fills the rect.
            Record("texture", image.name, position);
        }

        // --- Controls ---

        public static bool Button(Rect position, GUIContent content, GUIStyle style) => DoButton("button", position, content, style);

        private static bool DoButton(string kind, Rect position, GUIContent content, GUIStyle style)
        {
            Event e = Current;
            GUIUtility.GetControlID(FocusType.Passive);
            switch (e.type)
            {
                case EventType.Repaint:
                    Record(kind, content?.text, position);
                    return false;
                case EventType.MouseDown:
                    if (enabled && e.button == 0 && Hit(e, position))
                        e.Use();
                    return false;
                case EventType.MouseUp:
                    // Unity ties the press to this control through GUIUtility.hotControl, which is
                    // set when this control takes the MouseDown. So a press from an earlier frame
                    // still clicks in Unity but not here, and a press that another overlapping
                    // control took first clicks here but not in Unity.
                    if (enabled && e.button == 0 && Hit(e, position) && PressedOver(e, position))
                    {
                        e.Use();
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }
    }
}
