// Stand-in for uGUI's InputField: a text box that has the keyboard while focused.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public bool isFocused { get; private set; }

        private void OnDisable() => isFocused = false;
    }
}
