/*
 * Checks where bag items go when the inventory is full: the window offers to send them to a chest
 * of one's own or to the storage mod's Heart, and the alchemy mod turns rows into Azoth at a
 * quoted rate. The Azoth quote test runs one scripted session through Support.Alone and asserts on
 * its whole transcript. The last test calls the bag store's private Azoth begin and end methods
 * through reflection and leaves an unconfirmed exchange across a save and restart.
 */
using System;
using System.Reflection;
using Xunit;

namespace Tests;

// Overflow storage (a chest of one's own, the storage mod's Heart) and Azoth conversion through the alchemy mod.
public class StorageAzothTests
{
    [Fact]
    public void AFullInventorySendsTheRestToAChestOfOnesOwn()
    {
        var game = Support.Start(out _);
        game.Run("api give Stone 30", "inventory fill", "key J", "click All row Stone");
        // With no chest nearby, a full inventory brings no storage offer.
        Assert.DoesNotContain("Send to storage", game.Run("screen"));

        game.Run("spawn piece_chest_wood", "api give Wood 120", "click All row Wood");
        Assert.Contains("Send 120 Wood to Chest", game.Run("screen"));
        game.Run("click Send to storage");
        Assert.Equal("  Stone x30", game.Run("bag"));
        // Only the wood was sent, and cancelling the next offer keeps the stone in the bag.
        game.Run("click All row Stone", "click Cancel");
        Assert.Equal("  Stone x30", game.Run("bag"));
        Assert.Equal("Chest: Wood x120", game.Run("key J", "use piece_chest_wood"));
    }

    [Fact]
    public void TheStorageHeartStoresRefusesAndAnswersAStoreSentAgainAfterARestart()
    {
        var game = Support.Start(out _);
        game.Run("spawn Computer_Storage_Heart", "api give Wood 120", "inventory fill", "key J", "click All row Wood");
        Assert.Contains("Send 120 Wood to Storage Heart", game.Run("screen"));
        Assert.Contains("Sent 120 to Storage Heart.", game.Run("click Send to storage"));
        // Switching off the storage mod's own option makes the Heart refuse, and the refused stone
        // stays in the bag.
        game.Run("set com.computer.storage:General/Accept stores false", "api give Stone 30", "click All row Stone");
        Assert.Contains("refused", game.Run("click Send to storage"));
        Assert.Equal("  Stone x30", game.Run("bag"));

        // B's store is saved while the Heart's answer is on its way, and sent again after B's restart.
        game.Run("set com.computer.storage:General/Accept stores true", "join", "B api give Coins 40", "B inventory fill",
            "B key J", "B click All row Coins", "B click Send to storage; B save", "B restart");
        Assert.Equal("  The bag is empty.", game.Run("B bag"));
        Assert.Equal("Storage Heart: Wood x120, Coins x20", game.Run("B inventory fill", "B use Computer_Storage_Heart"));
    }

    [Fact]
    public void AzothConvertsARowOrAllAndStopsWhenTheRateChanged()
    {
        // At the first rate, 30 stone quote 60 and wood quotes 240, which gives 300 in all. The
        // rate then changes in the same step as Convert all, so that click meets a stale quote,
        // and the next click converts at three per item.
        string run = Support.Alone("api give Wood 123", "api give Stone 30", "api give TrophyBoar 1", "key J", "screen",
            "click Convert: 60 Azoth row Stone", "bag", "set com.computer.alchemy:General/Azoth per item 3; click Convert all", "bag",
            "click Convert all", "bag", "set com.computer.alchemy:General/Conversion available false", "screen");
        Assert.Contains("Wood | 123 | 61 min | 1 | 10 | Stack | All | Convert: 240 Azoth", run);
        Assert.Contains("Convert all: 300 Azoth", run);
        Assert.Contains("Converted 30 items (1 kinds) into 60 Azoth", run);
        // After the row conversion only the wood and the trophy remain.
        Assert.Contains("> bag\n  Wood x123\n  TrophyBoar x1\n> set", run);
        Assert.Contains("Nothing converted. The displayed Azoth quote changed.", run);
        Assert.Contains("> bag\n  Wood x123\n  TrophyBoar x1\n> click Convert all", run);
        // The refreshed quote converts 120 wood at three each into 360 and leaves three wood
        // behind.
        Assert.Contains("Converted 120 items (1 kinds) into 360 Azoth", run);
        Assert.Contains("> bag\n  Wood x3\n  TrophyBoar x1", run);
        Assert.Contains("Azoth conversion is off on this server", run);
    }

    // The exchange is provoked as the window's batch would end it when the alchemy mod's answer was not certain.
    [Fact]
    public void AnUnconfirmedExchangeKeepsItsMarkerAndHoldsLaterConversions()
    {
        var game = Support.Start(out _);
        game.Run("api give Wood 120");
        Type store = Support.GameType("A", "Computer-AutoLootbag", "Computer.AutoLootbag.BagStore");
        MethodInfo begin = store.GetMethod("BeginAzothOperation", BindingFlags.NonPublic | BindingFlags.Static);
        object player = Support.GameType("A", "assembly_valheim", "Player").GetField("m_localPlayer").GetValue(null);
        // The array carries the player and two null arguments, and the later test reads the third
        // slot back after the call.
        Assert.True((bool)begin.Invoke(null, new[] { player, null, null }));
        store.GetMethod("EndAzothOperation", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { player, true, "uncertain" });
        // Saving and restarting shows the open marker persists with the character.
        game.Run("save", "restart");

        // Type and player are looked up again, so the checks use the objects of the restarted
        // game.
        store = Support.GameType("A", "Computer-AutoLootbag", "Computer.AutoLootbag.BagStore");
        player = Support.GameType("A", "assembly_valheim", "Player").GetField("m_localPlayer").GetValue(null);
        var asked = new[] { player, null, null };
        // Begin now refuses, writes its reason into the third slot, and the wood is left
        // untouched.
        Assert.False((bool)store.GetMethod("BeginAzothOperation", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, asked));
        Assert.Contains("needs inspection", (string)asked[2]);
        Assert.Equal("  Wood x120", game.Run("bag"));
    }
}
