// Stand-in for the game's Hud: the in-game overlay (health, hotbar, messages). Its root object hangs under a
// screen canvas; the overlay shows while that root is active. F3 hides and shows it.
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;

    private void Awake()
    {
        instance = this;
        if (!m_rootObject)
        {
            Canvas canvas = GuiParts.ScreenCanvas(gameObject);
            m_rootObject = GuiParts.Fill("root", canvas.transform).gameObject;
        }
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsVisible() => m_rootObject && m_rootObject.activeInHierarchy;

    public void SetVisible(bool visible)
    {
        if (m_rootObject) m_rootObject.SetActive(visible);
    }

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.F3)) SetVisible(!IsVisible());
    }
}
