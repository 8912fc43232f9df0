// Stand-in for the game's Menu: the pause menu. Escape opens it when no other screen is up (a screen closed by
// the same press counts as up), and closes it again.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Menu : MonoBehaviour
{
    public static Menu instance;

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

    public void Show() => m_visible = true;

    public void Hide() => m_visible = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!ZInput.GetKeyDown(KeyCode.Escape)) return;
        if (m_visible)
        {
            Hide();
            return;
        }
        if (ZInput.EscapeUsed() || InventoryGui.IsVisible() || Minimap.IsOpen() ||
            StoreGui.IsVisible() || Console.IsVisible() || TextInput.IsVisible() ||
            (TextViewer.instance && TextViewer.instance.IsVisible()) || (Chat.instance && Chat.instance.HasFocus()))
            return;
        Show();
    }
}
