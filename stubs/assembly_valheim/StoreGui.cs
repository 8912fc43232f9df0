// Stand-in for the game's StoreGui: the trader's screen, closed with Escape.
using UnityEngine;

public class StoreGui : MonoBehaviour
{
    public static StoreGui instance;

    /// <summary>
    /// Nothing in this stub sets this true, so IsVisible is always false.
    /// </summary>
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
