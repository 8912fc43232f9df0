// Stand-in for uGUI's LayoutElement: the component that holds size wishes for a layout group (no layout runs
// here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
    }
}
