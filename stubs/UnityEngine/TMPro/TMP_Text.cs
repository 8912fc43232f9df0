// Stand-in for TextMeshPro's TMP_Text: a uGUI text (content, size, colour, font, style, alignment, wrapping,
// overflow). Its preferred size uses the same fixed-width rule as IMGUI's GUIStyle: 0.5 x fontSize per
// character (0.55 bold), 1.2 x fontSize per line.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string textValue = "";

        public virtual string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }

        public bool enableWordWrapping
        {
            get => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        private float CharWidth => fontSize * ((fontStyle & FontStyles.Bold) != 0 ? 0.55f : 0.5f);

        public float preferredWidth => GetPreferredValues(textValue).x;

        public float preferredHeight => GetPreferredValues(textValue).y;

        public Vector2 GetPreferredValues() => GetPreferredValues(textValue);

        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = (text ?? "").Split('\n');
            float width = 0f;
            foreach (string line in lines)
                width = Math.Max(width, line.Length * CharWidth);
            return new Vector2(width, lines.Length * fontSize * 1.2f);
        }

        public void SetText(string sourceText) => text = sourceText;

        public virtual void ForceMeshUpdate()
        {
        }
    }
}
