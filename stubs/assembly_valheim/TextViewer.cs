// Stand-in for the game's TextViewer: the window that shows a longer text (a rune stone, a tutorial). Escape closes it.
using UnityEngine;

public class TextViewer : MonoBehaviour
{
    public static TextViewer instance;

    private bool m_visible;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsVisible() => m_visible;

    public void Hide() => m_visible = false;

    private void Update()
    {
        if (m_visible && ZInput.GetKeyDown(KeyCode.Escape))
        {
            Hide();
            ZInput.UseEscape();
        }
    }
}
