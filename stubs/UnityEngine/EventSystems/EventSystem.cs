// Stand-in for Unity's EventSystem: the current uGUI input owner and its selected object (nothing here
// selects one).
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem currentValue;

        public static EventSystem current
        {
            get => currentValue;
            set => currentValue = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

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
