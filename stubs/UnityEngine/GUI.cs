// Stand-in for Unity's IMGUI GUI class. It is a renderer, so it is not rebuilt: during a Repaint event the
// drawing calls record what they draw (kind, text, screen rect after GUI.matrix and group offsets, clipped to
// the open groups, colour) into Frames.Drawn; the controls read the current mouse/key event. GUI.Button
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
        internal static MonoBehaviour Drawing;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static string tooltip { get; set; } = "";

        public static GUISkin skin
        {
            get => skinValue ??= new GUISkin { name = "GameSkin" };
            set => skinValue = value;
        }

        // The state each OnGUI call starts from.
        internal static void BeginCall(MonoBehaviour behaviour)
        {
            Drawing = behaviour;
            matrix = Matrix4x4.identity;
            color = backgroundColor = contentColor = Color.white;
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
            Drawing = null;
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

        internal static void Record(string kind, string text, Rect local, GUIStyle style, Color tint, Texture texture = null)
        {
            Event e = Current;
            if (e.type != EventType.Repaint)
                return;
            Rect full = LocalToScreen(local);
            Rect visible = Intersect(full, Clip);
            if (visible.width < 0f || visible.height < 0f || (visible.width == 0f && visible.height == 0f))
                return;
            Recorded.Add(new DrawnItem(kind, text ?? "", visible, full, tint, depth, texture, style, Drawing));
        }

        private static Color TextTint(GUIStyle style) => (style ?? GUIStyle.none).normal.textColor * color * contentColor;

        // --- Groups and scroll views ---

        public static void BeginGroup(Rect position) => BeginGroup(position, GUIContent.none, GUIStyle.none);

        public static void BeginGroup(Rect position, GUIStyle style) => BeginGroup(position, GUIContent.none, style);

        public static void BeginGroup(Rect position, string text) => BeginGroup(position, new GUIContent(text), GUIStyle.none);

        public static void BeginGroup(Rect position, GUIContent content, GUIStyle style)
        {
            Event e = Current;
            if (style != null && style != GUIStyle.none || !string.IsNullOrEmpty(content?.text))
                Record("box", content?.text, position, style, TextTint(style));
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

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) =>
            BeginScrollView(position, scrollPosition, viewRect, false, false);

        // The wheel over the view scrolls it (20 units a notch); its content is drawn in viewRect space,
        // shifted by the scroll position and clipped to the view.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            Event e = Current;
            float maxX = Math.Max(0f, viewRect.width - position.width);
            float maxY = Math.Max(0f, viewRect.height - position.height);
            if (e.type == EventType.ScrollWheel && Hit(e, position) && (maxX > 0f || maxY > 0f))
            {
                scrollPosition.y += e.delta.y * 20f;
                scrollPosition.x += e.delta.x * 20f;
                e.Use();
            }
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, maxX);
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, maxY);
            Groups.Add(new Group
            {
                Offset = Offset + position.position - viewRect.position - scrollPosition,
                Clip = Intersect(Clip, LocalToScreen(position))
            });
            return scrollPosition;
        }

        public static void EndScrollView() => EndGroup();

        public static void EndScrollView(bool handleScrollWheel) => EndGroup();

        // --- Drawing ---

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);

        public static void Label(Rect position, Texture image) => Label(position, new GUIContent(image), skin.label);

        public static void Label(Rect position, GUIContent content) => Label(position, content, skin.label);

        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);

        public static void Label(Rect position, Texture image, GUIStyle style) => Label(position, new GUIContent(image), style);

        public static void Label(Rect position, GUIContent content, GUIStyle style) =>
            Record("label", content?.text, position, style, TextTint(style), content?.image);

        public static void Box(Rect position, string text) => Box(position, new GUIContent(text), skin.box);

        public static void Box(Rect position, Texture image) => Box(position, new GUIContent(image), skin.box);

        public static void Box(Rect position, GUIContent content) => Box(position, content, skin.box);

        public static void Box(Rect position, string text, GUIStyle style) => Box(position, new GUIContent(text), style);

        public static void Box(Rect position, Texture image, GUIStyle style) => Box(position, new GUIContent(image), style);

        public static void Box(Rect position, GUIContent content, GUIStyle style) =>
            Record("box", content?.text, position, style, TextTint(style) * backgroundColor, content?.image);

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => DrawTexture(position, image, scaleMode, true, 0f);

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
            Record("texture", image.name, drawn, null, color, image);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) =>
            DrawTextureWithTexCoords(position, image, texCoords, true);

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend)
        {
            if (image == null)
            {
                Debug.LogError("DrawTextureWithTexCoords: texture is null");
                return;
            }
            Record("texture", image.name, position, null, color, image);
        }

        // --- Controls ---

        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), skin.button);

        public static bool Button(Rect position, Texture image) => Button(position, new GUIContent(image), skin.button);

        public static bool Button(Rect position, GUIContent content) => Button(position, content, skin.button);

        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);

        public static bool Button(Rect position, Texture image, GUIStyle style) => Button(position, new GUIContent(image), style);

        public static bool Button(Rect position, GUIContent content, GUIStyle style) => DoButton("button", position, content, style);

        private static bool DoButton(string kind, Rect position, GUIContent content, GUIStyle style)
        {
            Event e = Current;
            GUIUtility.GetControlID(FocusType.Passive);
            switch (e.type)
            {
                case EventType.Repaint:
                    Record(kind, content?.text, position, style, TextTint(style), content?.image);
                    return false;
                case EventType.MouseDown:
                    if (enabled && e.button == 0 && Hit(e, position))
                        e.Use();
                    return false;
                case EventType.MouseUp:
                    if (enabled && e.button == 0 && Hit(e, position) && PressedOver(e, position))
                    {
                        e.Use();
                        changed = true;
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, new GUIContent(text), skin.toggle);

        public static bool Toggle(Rect position, bool value, GUIContent content) => Toggle(position, value, content, skin.toggle);

        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Toggle(position, value, new GUIContent(text), style);

        public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) => Toggle(position, value, new GUIContent(image), style);

        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) =>
            DoButton(value ? "toggle on" : "toggle off", position, content, style) ? !value : value;
    }
}
