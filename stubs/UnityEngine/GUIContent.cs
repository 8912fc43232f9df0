// Stand-in for Unity's GUIContent: what an IMGUI control shows (text, image).
namespace UnityEngine
{
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent(string text)
        {
            this.text = text;
        }

        private string textValue = "";

        public string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        public Texture image { get; set; }
    }
}
