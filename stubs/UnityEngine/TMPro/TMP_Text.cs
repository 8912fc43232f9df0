// Stand-in for TextMeshPro's TMP_Text: a uGUI text (content, size, colour, font, style, alignment, wrapping,
// overflow).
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
            // This set only stores the text; TextMeshPro also marks its mesh and layout dirty.
            set => textValue = value ?? "";
        }

        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public bool richText { get; set; } = true;
    }
}
