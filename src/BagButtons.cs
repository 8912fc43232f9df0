/*
 * Hooks the loot bag interface into the game's frame loop and input. Two host components forward
 * OnGUI to BagWindow, and a Harmony prefix skips Menu.Update while the bag window holds Escape.
 * CorpseButton.Tick must run every frame: it creates, places and relabels a cloned take-all button
 * beside an open corpse inventory, and a click on it starts CarryNet.TakeCorpse. A second prefix
 * on TombStone.Interact stops the local player from opening another player's corpse without Shift
 * or the alternate use.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Computer.AutoLootbag;

internal sealed class BagWindowHost : MonoBehaviour
{
    void OnGUI() => BagWindow.Draw();
}

internal sealed class BagButtonsHost : MonoBehaviour
{
    void OnGUI() => BagWindow.InventoryButtons();
}

// While the bag window holds Escape, the game menu must not open from the same key press.
[HarmonyPatch(typeof(Menu), "Update")]
internal static class BagEscapePatch
{
    /// <summary>
    /// Returning false makes Harmony skip the original Update for that frame, so the menu does not
    /// react while the window holds Escape.
    /// </summary>
    static bool Prefix() => !BagWindow.HoldsEscape;
}

/// <summary>
/// A copy of the native "take all" button, placed beside it while an accessible corpse inventory is open.
/// </summary>
internal static class CorpseButton
{
    static Button button;
    static InventoryGui guiOf;

    internal static void Tick()
    {
        InventoryGui gui = InventoryGui.instance;
        // OpenCorpse also requires a visible inventory, a living local player, a corpse owned by
        // this game and passing access checks; its out values are not needed here.
        bool open = CarryNet.OpenCorpse(out _, out _);
        if (!gui || !open)
        {
            if (button) button.gameObject.SetActive(false);
            return;
        }

        // The clone lives under this GUI's container, so it is rebuilt when the InventoryGui
        // instance changes or the clone has been destroyed.
        if (guiOf != gui || !button)
        {
            guiOf = gui;
            button = Object.Instantiate(gui.m_takeAllButton, gui.m_container);
            button.name = "ComputerAutoLootbag_TakeCorpse";
            // A fresh event drops the listeners copied from the native take-all button, so a click
            // runs only Clicked.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(Clicked);
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            // Keep only the visuals and layout; the copied behaviours would otherwise act like the original button.
            foreach (MonoBehaviour behaviour in button.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!(behaviour is Button) && !(behaviour is Graphic) && !(behaviour is LayoutElement) && !(behaviour is ContentSizeFitter))
                    behaviour.enabled = false;
            }

            RectTransform rect = (RectTransform)button.transform;
            RectTransform takeAll = (RectTransform)gui.m_takeAllButton.transform;
            RectTransform container = gui.m_container;
            // Converts the native button's centre into container-local space so both buttons share
            // one frame. Example: take-all centred at x=100 with width 120, container spanning
            // -200 to 200: width = min(250, 376) = 250, x = 100-60-8-125 = -93, clamped to the
            // range -67 to 67, giving -67.
            Vector3 center = container.InverseTransformPoint(takeAll.TransformPoint(takeAll.rect.center));
            float width = Mathf.Min(250f, container.rect.width - 24f);
            float x = Mathf.Clamp(center.x - takeAll.rect.width * 0.5f - 8f - width * 0.5f,
                container.rect.xMin + width * 0.5f + 8f, container.rect.xMax - width * 0.5f - 8f);
            // The button is at least 32 units tall and follows the native button's vertical
            // centre, kept 8 units inside the container.
            float height = Mathf.Max(32f, takeAll.rect.height);
            float y = Mathf.Clamp(center.y, container.rect.yMin + height * 0.5f + 8f, container.rect.yMax - height * 0.5f - 8f);
            Vector2 middle = new Vector2(0.5f, 0.5f);
            rect.pivot = middle;
            rect.anchorMax = middle;
            rect.anchorMin = middle;
            rect.sizeDelta = new Vector2(width, height);
            rect.localPosition = new Vector3(x, y, 0f);
        }

        button.gameObject.SetActive(true);
        // Disabled while a carry request awaits the owner's answer, so this game has at most one
        // request outstanding.
        button.interactable = !CarryNet.Busy;
        foreach (TMP_Text text in button.GetComponentsInChildren<TMP_Text>(true))
        {
            text.text = CarryNet.Busy ? "Contacting owner..." : "Take Computer Lootbag";
            text.fontSize = 15f;
        }
    }

    static void Clicked()
    {
        // Ignores invocations that do not come with a left mouse button release in the same frame.
        if (!Input.GetMouseButtonUp(0)) return;
        try
        {
            CarryNet.TakeCorpse();
        }
        catch (System.Exception error)
        {
            Faults.Report("CorpseButton.click", error);
        }
    }

    internal static void Hide()
    {
        if (button) button.gameObject.SetActive(false);
    }
}

/// <summary>
/// Another player's corpse opens only with Shift held (or the alternate use), so it is not opened by accident.
/// </summary>
[HarmonyPatch(typeof(TombStone), "Interact")]
internal static class CorpseUsePatch
{
    [HarmonyPrefix]
    [HarmonyPriority(Priority.Last)]
    static bool Prefix(TombStone __instance, Humanoid character, bool hold, bool alt, bool __runOriginal, ref bool __result)
    {
        // Holding the use key, a different character, or an earlier prefix that already skipped
        // the original all fall through to the normal interaction.
        if (!__runOriginal || hold || character != Player.m_localPlayer) return true;
        try
        {
            Player player = Player.m_localPlayer;
            if (!player || !__instance.TryGetComponent(out ZNetView view) || !view.IsValid()) return true;

            bool shift = alt || ZInput.GetKey(KeyCode.LeftShift, false) || ZInput.GetKey(KeyCode.RightShift, false);
            // The corpse owner's id is read from the corpse's networked ZDO; SealRules decides
            // from it and the Shift state whether this player is stopped.
            long owner = view.GetZDO().GetLong(ZDOVars.s_owner, 0L);
            if (!SealRules.ForeignUseBlocked(player.GetPlayerID(), owner, shift)) return true;

            string use = ZInput.instance.GetBoundKeyString("Use", false);
            player.Message(MessageHud.MessageType.Center, "Hold Shift + " + use + " to open another player's corpse.", 0, null, false);
            // Setting __result to false and returning false makes the interaction report failure
            // without opening the corpse; a thrown error blocks it the same way.
            __result = false;
            return false;
        }
        catch (System.Exception error)
        {
            Faults.Report("CorpseUsePatch", error);
            __result = false;
            return false;
        }
    }
}
