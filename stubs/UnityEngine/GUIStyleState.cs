// Stand-in for Unity's GUIStyleState: a style's look in one state (its text colour).
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor };
    }
}
