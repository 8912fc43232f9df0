// Stand-in for the game's Console: the developer console, opened and closed with F5.
using UnityEngine;

public class Console : MonoBehaviour
{
    public static Console instance;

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

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.F5)) m_visible = !m_visible;
        else if (m_visible && ZInput.GetKeyDown(KeyCode.Escape))
        {
            m_visible = false;
            ZInput.UseEscape();
        }
    }
}
