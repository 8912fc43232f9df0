// Stand-in for uGUI's ContentSizeFitter: the component that sizes its rect to its content (no layout runs
// here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
    }
}
