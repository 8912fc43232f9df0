// Stand-in for TextMeshPro's TMP_InputField: a text box that has the keyboard while focused.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public bool isFocused { get; private set; }

        private void OnDisable() => isFocused = false;
    }
}
