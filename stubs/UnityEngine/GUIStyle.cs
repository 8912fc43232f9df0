// Stand-in for Unity's GUIStyle: how IMGUI draws text. Text is measured with a plain fixed-width rule:
// each character is 0.5 x fontSize wide (0.55 when bold), each line 1.2 x fontSize tall, plus padding.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUIStyle
    {
        internal const int DefaultFontSize = 14;

        private static GUIStyle noneStyle;

        public GUIStyle()
        {
        }

        // A copy: later changes to either style do not reach the other.
        public GUIStyle(GUIStyle other)
        {
            if (other == null)
                return;
            name = other.name;
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            normal = other.normal.Copy();
            padding = other.padding.Copy();
            margin = other.margin.Copy();
        }

        public static GUIStyle none => noneStyle ??= new GUIStyle { name = "none" };

        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();

        internal float EffectiveFontSize => fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : DefaultFontSize;

        internal float CharWidth => EffectiveFontSize * ((fontStyle & FontStyle.Bold) != 0 ? 0.55f : 0.5f);

        public float lineHeight => EffectiveFontSize * 1.2f;

        // Size of the content on one line per explicit line break (no wrapping), padding included.
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content?.text ?? "";
            string[] lines = text.Length == 0 ? Array.Empty<string>() : text.Split('\n');
            float width = 0f;
            foreach (string line in lines)
                width = Math.Max(width, line.Length * CharWidth);
            float height = Math.Max(1, lines.Length) * lineHeight;
            if (content?.image != null)
            {
                width += content.image.width;
                height = Math.Max(height, content.image.height);
            }
            width += padding.horizontal;
            height += padding.vertical;
            if (fixedWidth > 0f)
                width = fixedWidth;
            if (fixedHeight > 0f)
                height = fixedHeight;
            return new Vector2(width, height);
        }

        // Height of the content in the given width, word-wrapped when the style wraps.
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f)
                return fixedHeight;
            string text = content?.text ?? "";
            int lines = wordWrap ? WrapLines(text, width - padding.horizontal).Count : Math.Max(1, text.Split('\n').Length);
            return lines * lineHeight + padding.vertical;
        }

        // The text broken into lines that fit the width: at spaces when possible, inside a word when it alone is too long.
        internal List<string> WrapLines(string text, float width)
        {
            var result = new List<string>();
            int perLine = Math.Max(1, (int)Math.Floor(width / CharWidth));
            foreach (string paragraph in (text ?? "").Split('\n'))
            {
                string rest = paragraph;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0)
                    {
                        result.Add(rest.Substring(0, perLine));
                        rest = rest.Substring(perLine);
                    }
                    else
                    {
                        result.Add(rest.Substring(0, cut));
                        rest = rest.Substring(cut + 1);
                    }
                }
                result.Add(rest);
            }
            return result;
        }

        public override string ToString() => "GUIStyle '" + name + "'";
    }
}
