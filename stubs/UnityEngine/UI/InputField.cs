// Stand-in for uGUI's InputField: a text box that has the keyboard while focused.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        private string value = "";

        public string text
        {
            get => value;
            set => this.value = value ?? "";
        }

        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            if (isActiveAndEnabled && IsInteractable())
            {
                isFocused = true;
                Select();
            }
        }

        public void DeactivateInputField() => isFocused = false;

        private void OnDisable() => isFocused = false;
    }
}
