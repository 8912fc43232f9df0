// Stand-in for the game's Chat: the chat line. While it has focus the keyboard types into it; Escape leaves it.
using UnityEngine;

public class Chat : MonoBehaviour
{
    public static Chat instance;

    private bool m_focused;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool HasFocus() => m_focused;

    private void Update()
    {
        if (m_focused && ZInput.GetKeyDown(KeyCode.Escape))
        {
            m_focused = false;
            ZInput.UseEscape();
        }
    }
}
