// Stand-in for the game's TextInput: the box that asks the player for a text (a sign, a portal tag). Enter or
// Escape closes it.
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    private bool m_visible;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() => instance && instance.m_visible;

    public void Hide()
    {
        m_visible = false;
    }

    private void Update()
    {
        if (!m_visible) return;
        if (ZInput.GetKeyDown(KeyCode.Escape))
        {
            Hide();
            ZInput.UseEscape();
        }
        else if (ZInput.GetKeyDown(KeyCode.Return) || ZInput.GetKeyDown(KeyCode.KeypadEnter))
        {
            Hide();
        }
    }
}
