/*
 * Shows short notices about the bag to the player. Post looks up another plugin's two-string Post
 * method once by reflection and forwards each line with a fixed source label. When that method is
 * absent or throws, it falls back to the game's top-left message. Display and List turn prefab
 * names into localised item names before LootRules.List formats them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace Computer.AutoLootbag;

internal static class Feed
{
    private const string Source = "Loot bag";

    private static MethodInfo? post;
    /// <summary>
    /// Set before the lookup, so a missing or failed method is not searched for again on each post.
    /// </summary>
    private static bool searched;

    // One line through QOL's feed when it is loaded, through the game's message corner when it is not.
    internal static void Post(string text)
    {
        if (string.IsNullOrEmpty(text)) return;
        if (!searched)
        {
            searched = true;
            try
            {
                post = Type.GetType("Computer.QOL.QolMessages, Computer-QOL")?.GetMethod(
                    "Post", new[] { typeof(string), typeof(string) });
            }
            catch (Exception error) { Faults.Report("Feed.find", error); }
        }
        if (post != null)
        {
            // post is cleared after a failed call, so later lines go straight to the fallback
            // message.
            try { post.Invoke(null, new object[] { text, Source }); return; }
            catch (Exception error) { Faults.Report("Feed.post", error); post = null; }
        }
        // With no local player, the fallback shows nothing.
        Player? player = Player.m_localPlayer;
        if (player) player.Message(MessageHud.MessageType.TopLeft, "Loot bag: " + text);
    }

    // The item's own name, localised to the listener's language.
    internal static string Display(string prefabName)
    {
        ItemDrop? item = RareItems.Find(prefabName);
        string? itemName = item ? item!.m_itemData?.m_shared?.m_name : null;
        // Falls back to the prefab name when the item or its name is unknown here.
        if (string.IsNullOrEmpty(itemName)) return prefabName;
        return Localization.instance != null ? Localization.instance.Localize(itemName) : itemName!;
    }

    // The items with their shown names, as one sentence.
    internal static string List(List<KeyValuePair<string, int>> items, string sign = "")
    {
        var shown = new List<KeyValuePair<string, int>>(items.Count);
        foreach (KeyValuePair<string, int> entry in items) shown.Add(new KeyValuePair<string, int>(Display(entry.Key), entry.Value));
        return LootRules.List(shown, 4, sign);
    }
}
