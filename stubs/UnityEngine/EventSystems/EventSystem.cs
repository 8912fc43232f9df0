// Stand-in for Unity's EventSystem: the current uGUI input owner and its selected object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem currentValue;
        private GameObject selected;

        public static EventSystem current
        {
            get => currentValue;
            set => currentValue = value;
        }

        public GameObject currentSelectedGameObject => selected ? selected : null;

        public GameObject firstSelectedGameObject { get; set; }

        public bool sendNavigationEvents { get; set; } = true;

        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting)
                return;
            alreadySelecting = true;
            this.selected = selected;
            alreadySelecting = false;
        }

        // Unity makes an enabled event system the current one.
        private void OnEnable()
        {
            if (currentValue == null)
                currentValue = this;
        }

        private void OnDisable()
        {
            if (currentValue == this)
                currentValue = null;
        }
    }
}
