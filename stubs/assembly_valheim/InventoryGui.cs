// Stand-in for the game's InventoryGui: the inventory screen. Its panels are uGUI objects under a screen canvas:
// the player's grid (m_player), the open container's grid (m_container, with its "Take all" button), the
// crafting panel (m_crafting) and the split dialog. Show opens it for the local player, with a container or
// without; Tab opens and closes it, Escape closes it.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_inventoryRoot;
    public RectTransform m_player;
    public RectTransform m_container;
    public RectTransform m_crafting;
    public Button m_takeAllButton;
    public SplitDialog m_splitDialog;

    private Container m_currentContainer;

    private void Awake()
    {
        instance = this;
        if (!m_inventoryRoot) Build();
        m_inventoryRoot.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // The screen's panels, placed in pixels from the top-left corner of the screen.
    private void Build()
    {
        Canvas canvas = GuiParts.ScreenCanvas(gameObject);
        m_inventoryRoot = GuiParts.Fill("Inventory_screen", canvas.transform);
        m_player = GuiParts.Panel("Player", m_inventoryRoot, 560f, 110f, 580f, 330f);
        m_container = GuiParts.Panel("Container", m_inventoryRoot, 560f, 460f, 580f, 330f);
        m_takeAllButton = GuiParts.Button("TakeAll", m_container, 400f, 280f, 170f, 40f, "Take all");
        m_takeAllButton.onClick.AddListener(OnTakeAll);
        m_crafting = GuiParts.Panel("Crafting", m_inventoryRoot, 1160f, 110f, 600f, 680f);
        GuiParts.Panel("RecipeList", m_crafting, 10f, 10f, 280f, 660f);
        GuiParts.Panel("Description", m_crafting, 300f, 10f, 290f, 660f);
        RectTransform split = GuiParts.Panel("SplitDialog", m_inventoryRoot, 760f, 400f, 400f, 200f);
        m_splitDialog = split.gameObject.AddComponent<SplitDialog>();
        split.gameObject.SetActive(false);
    }

    public static bool IsVisible() => instance && instance.m_inventoryRoot && instance.m_inventoryRoot.gameObject.activeSelf;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        Player player = Player.m_localPlayer;
        if (!player || player.IsDead()) return;
        if (m_currentContainer && m_currentContainer != container) m_currentContainer.SetInUse(false);
        m_currentContainer = container;
        if (container) container.SetInUse(true);
        m_container.gameObject.SetActive(container);
        m_crafting.gameObject.SetActive(!container);
        m_inventoryRoot.gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (!IsVisible()) return;
        if (m_splitDialog && m_splitDialog.IsActive) m_splitDialog.Hide();
        if (m_currentContainer) m_currentContainer.SetInUse(false);
        m_currentContainer = null;
        m_inventoryRoot.gameObject.SetActive(false);
    }

    private void Update()
    {
        bool visible = IsVisible();
        Player player = Player.m_localPlayer;
        if (visible && (!player || player.IsDead()))
        {
            Hide();
            return;
        }
        // A container that went away (destroyed, or no longer reachable) closes the screen.
        if (visible && m_currentContainer is object && !m_currentContainer)
        {
            m_currentContainer = null;
            Hide();
            return;
        }
        if (visible && ZInput.GetKeyDown(KeyCode.Escape))
        {
            // The split dialog takes Escape first, whichever of the two runs first this frame.
            if ((m_splitDialog && m_splitDialog.IsActive) || ZInput.EscapeUsed()) return;
            Hide();
            ZInput.UseEscape();
        }
        else if (ZInput.GetKeyDown(KeyCode.Tab))
        {
            if (visible) Hide();
            else if (!Menu.IsVisible() && !Minimap.IsOpen() && !(Chat.instance && Chat.instance.HasFocus())) Show(null);
        }
    }

    // "Take all": everything in the open container moves to the local player.
    public void OnTakeAll()
    {
        Player player = Player.m_localPlayer;
        if (!player || player.IsDead() || !m_currentContainer) return;
        m_currentContainer.TakeAll(player);
    }
}
