// Stand-in for Unity's TextEditor: the editing state IMGUI keeps for a focused text box.
namespace UnityEngine
{
    public class TextEditor
    {
        private string content = "";

        public string text
        {
            get => content;
            set => content = value ?? "";
        }

        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }
        public int controlID { get; set; }
        public bool multiline { get; set; }

        public bool hasSelection => cursorIndex != selectIndex;

        public string SelectedText
        {
            get
            {
                int a = Mathf.Clamp(Mathf.Min(cursorIndex, selectIndex), 0, content.Length);
                int b = Mathf.Clamp(Mathf.Max(cursorIndex, selectIndex), 0, content.Length);
                return content.Substring(a, b - a);
            }
        }

        public void SelectAll()
        {
            selectIndex = 0;
            cursorIndex = content.Length;
        }

        public void MoveTextEnd() => cursorIndex = selectIndex = content.Length;
    }
}
