// Stand-in for Unity's TextEditor: the type of the editing state IMGUI keeps for a focused text box.
namespace UnityEngine
{
    public class TextEditor
    {
    }
}
