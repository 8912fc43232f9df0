// Stand-in for Unity's GUIContent: what an IMGUI control shows (text, image, tooltip).
namespace UnityEngine
{
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(Texture image)
        {
            this.image = image;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public GUIContent(GUIContent src)
        {
            text = src.text;
            image = src.image;
            tooltip = src.tooltip;
        }

        private string textValue = "";
        private string tooltipValue = "";

        public string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        public Texture image { get; set; }

        public string tooltip
        {
            get => tooltipValue;
            set => tooltipValue = value ?? "";
        }

        internal static GUIContent Temp(string t) => new GUIContent(t);

        internal static GUIContent Temp(Texture i) => new GUIContent(i);
    }
}
