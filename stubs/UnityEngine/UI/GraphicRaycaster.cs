// Stand-in for uGUI's GraphicRaycaster: lets the pointer hit the raycast-target graphics of its canvas.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
