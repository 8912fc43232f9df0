// Stand-in for TextMeshPro's TMP_InputField: a text box that has the keyboard while focused.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        private string value = "";

        public string text
        {
            get => value;
            set => this.value = value ?? "";
        }

        public TMP_Text textComponent { get; set; }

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
