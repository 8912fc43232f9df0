// Stand-in for Unity's BaseRaycaster: a component that lets the event system hit things under the pointer.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
