// Stand-in for the game's StoreGui: the trader's screen, shown for a trader and closed with Escape.
using UnityEngine;

public class StoreGui : MonoBehaviour
{
    public static StoreGui instance;

    private bool m_visible;
    private string m_trader = "";

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() => instance && instance.m_visible;

    public string GetTraderName() => m_trader;

    public void Show(string trader)
    {
        m_trader = trader ?? "";
        m_visible = true;
    }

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
