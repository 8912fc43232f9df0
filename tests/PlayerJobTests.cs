/*
 * Drives one game through text commands the way a player would: spawning and hitting objects,
 * picking, opening the bag window, clicking rows and changing settings, then asserting on the
 * printed text. Each test starts a fresh session and reads state mainly through the bag, ground
 * and screen commands. Two tests reach past the commands by reflection, one to spoil saved bytes
 * and one to pause the game. Settings are addressed as Section/Key paths, so the assertions also
 * fix the visible setting names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using Xunit;

namespace Tests;

// The jobs of one player, typed into the example as a player would.
public class PlayerJobTests
{
    /// <summary>
    /// The config folder reported by Support.Start is discarded, because these tests change
    /// settings only through set commands.
    /// </summary>
    static Example.Session Start() => Support.Start(out _);

    [Fact]
    public void MonsterLootGoesIntoTheBagUnlessSwitchedOffOrListed()
    {
        var game = Start();
        // One boar kill shows a feed line, leaves its trophy in the bag and leaves nothing on the
        // ground.
        Assert.Contains("feed: Loot bag: +", game.Run("spawn Boar", "hit Boar"));
        Assert.Contains("TrophyBoar x1", game.Run("bag"));
        Assert.Contains("Nothing lies on the ground.", game.Run("ground"));

        // A boss leaves a body that drops later: its one-per-player item still reaches the bag.
        game.Run("spawn Eikthyr", "hit Eikthyr", "wait 10");
        Assert.Contains("HardAntler x1", game.Run("bag"));

        // The same boar kill tests each switch in turn, and the ground count climbs x1, x2, x3
        // because each earlier trophy is still lying there.
        game.Run("set Loot bag/Items that never go into the bag TrophyBoar", "spawn Boar", "hit Boar");
        Assert.Contains("TrophyBoar x1", game.Run("ground"));
        game.Run("set Loot bag/Monster loot false", "spawn Boar", "hit Boar");
        Assert.Contains("TrophyBoar x2", game.Run("ground"));
        // Monster loot is switched back on first, so only Enabled decides where the third trophy
        // goes.
        game.Run("set Loot bag/Monster loot true", "set Loot bag/Enabled false", "spawn Boar", "hit Boar");
        Assert.Contains("TrophyBoar x3", game.Run("ground"));
    }

    [Fact]
    public void TreeLogAndStumpLootGoIntoTheBagUnlessSwitchedOff()
    {
        var game = Start();
        game.Run("spawn Beech", "hit Beech", "hit Beech_log", "spawn Beech_Stub", "hit Beech_Stub");
        string bag = game.Run("bag");
        // These totals sum the tree, its log and the stump, so no single source is pinned here.
        Assert.Contains("Wood x14", bag);
        Assert.Contains("Resin x2", bag);
        game.Run("set Loot bag/Tree loot false", "spawn Beech_log", "hit Beech_log");
        // With tree loot off, one log's wood lands on the ground, which shows a log alone yields
        // ten.
        Assert.Contains("Wood x10", game.Run("ground"));
    }

    [Fact]
    public void RockAndOreGoIntoTheBagUnlessSwitchedOff()
    {
        var game = Start();
        game.Run("spawn Rock", "hit Rock", "spawn rock4_copper", "hit rock4_copper");
        string bag = game.Run("bag");
        Assert.Contains("Stone x12", bag);
        Assert.Contains("CopperOre x6", bag);
        // The rock's stone now reaches the ground instead of the bag.
        game.Run("set Loot bag/Rock and ore loot false", "spawn Rock", "hit Rock");
        Assert.Contains("Stone x6", game.Run("ground"));
    }

    [Fact]
    public void BreakablesGoIntoTheBagButBuiltPiecesDoNot()
    {
        var game = Start();
        game.Run("spawn Bush01", "hit Bush01", "spawn RockSmall", "hit RockSmall", "spawn wood_wall", "hit wood_wall");
        string bag = game.Run("bag");
        Assert.Contains("Wood x2", bag);
        Assert.Contains("Stone x1", bag);
        // The wood wall is a built piece, so its wood stays on the ground while the bush's wood
        // and the small rock's stone go into the bag.
        Assert.Contains("Wood x2", game.Run("ground"));
    }

    [Fact]
    public void PickedPlantsGoIntoThePickersBagUnlessSwitchedOff()
    {
        var game = Start();
        game.Run("spawn Pickable_Raspberry", "pick Pickable_Raspberry");
        Assert.Contains("Raspberry x3", game.Run("bag"));
        game.Run("set Loot bag/Pickable loot false", "spawn Pickable_Raspberry 5 5", "pick 2");
        // The ground's three raspberries come from the second pick alone, since the first pick's
        // three went into the bag.
        Assert.Contains("Raspberry x3", game.Run("ground"));
    }

    [Fact]
    public void WhatDoesNotFitOrComesWhileTheBagIsOffFallsOnTheGround()
    {
        var game = Start();
        game.Run("set Loot bag/Max per item 5", "spawn Beech_log");
        // A log gives ten wood; with the cap at five, five go into the bag and the other five
        // fall, as the message states.
        Assert.Contains("Bag full: 5 Wood fell on the ground", game.Run("hit Beech_log"));
        Assert.Contains("Wood x5", game.Run("bag"));
        // The personal switch, not the server-wide Enabled, keeps this rock's stone out of the
        // bag.
        game.Run("set Personal settings/Use the loot bag false", "spawn Rock", "hit Rock");
        Assert.Contains("Stone x6", game.Run("ground"));
        Assert.DoesNotContain("Stone", game.Run("bag"));
    }

    [Fact]
    public void TheBagIsSavedWithTheCharacter()
    {
        var game = Start();
        // The 600 seconds pass after the wood arrives and before the trophy, so after the restart
        // the wood shows 51 min against the 61 min a fresh item shows, and the trophy never
        // expires.
        game.Run("api give Wood 20", "wait 600", "api give TrophyBoar 1", "save", "restart");
        // Equal rather than Contains fixes both the full listing and the order in which the items
        // were added.
        Assert.Equal("  Wood x20\n  TrophyBoar x1", game.Run("bag"));
        string window = game.Run("key J", "screen");
        Assert.Contains("Wood | 20 | 51 min", window);
        Assert.Contains("Boar trophy | 1 | never", window);
    }

    [Fact]
    public void AnUnreadableSavedBagIsKeptAsideAndANewBagStarts()
    {
        var game = Start();
        const string key = "ComputerAutoLootbag.v1";
        game.Run("api give Wood 20", "save");
        // The bag's saved text is read from the player's custom data under the versioned key
        // before it is spoiled.
        string text = ((Dictionary<string, string>)Support.Field("A", "Player", "m_customData"))[key];
        // The saved character's bag text is overwritten in place with as many unreadable characters.
        object launcher = typeof(Example.Session).GetField("games", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        var saved = (Dictionary<string, byte[]>)typeof(Example.Launcher).GetField("saved", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(launcher);
        byte[] bytes = saved["A"], bag = Encoding.UTF8.GetBytes(text);
        // First throws when the bag text's UTF-8 bytes are not found in the save, which fails the
        // test.
        int at = Enumerable.Range(0, bytes.Length - bag.Length).First(i => bytes.AsSpan(i, bag.Length).SequenceEqual(bag));
        // Overwriting byte for byte keeps the save's length and every later offset unchanged.
        Array.Fill(bytes, (byte)'?', at, bag.Length);
        game.Run("restart");
        Assert.Equal("  The bag is empty.", game.Run("bag"));
        var data = (Dictionary<string, string>)Support.Field("A", "Player", "m_customData");
        // The spoiled text is kept verbatim under the key with an ".unreadable" suffix while the
        // bag itself starts empty.
        Assert.Equal(new string('?', bag.Length), data[key + ".unreadable"]);
    }

    [Fact]
    public void LootExpiresAfterItsPlayTimeButRareItemsStay()
    {
        var game = Start();
        game.Run("api give Wood 20", "api give TrophyBoar 1");
        // While the game is paused, 3700 seconds pass with the wood still in the bag, so expiry
        // time counts only unpaused play.
        Support.Call("A", "Game", "Pause");
        game.Run("wait 3700");
        Assert.Contains("Wood x20", game.Run("bag"));
        Support.Call("A", "Game", "Unpause");
        // Unpaused, 3700 seconds exceed the 61 minutes (3660 s) a fresh item has, so the wood
        // expires and the trophy stays.
        Assert.Contains("Expired: 20 Wood", game.Run("wait 3700"));
        Assert.Equal("  TrophyBoar x1", game.Run("bag"));
        game.Run("set Loot bag/Loot expires false", "api give Wood 5", "wait 3700");
        Assert.Contains("Wood x5", game.Run("bag"));
    }

    [Fact]
    public void TheCountdownShowsInTheLastFiveMinutesAndHidesBehindScreens()
    {
        var game = Start();
        // Four minutes until expiry already lies inside the last five, so the banner shows at once
        // with a 4: countdown.
        game.Run("set Loot bag/Minutes until loot expires 4", "api give Wood 20");
        string banner = game.Run("screen");
        Assert.Contains("Next batch expires in 4:", banner);
        Assert.Contains("20 Wood (next batch)", banner);
        Assert.DoesNotContain("Next batch", game.Run("inventory open", "screen"));
        // The banner stays hidden while the inventory is open and after it closes and Escape is
        // pressed.
        Assert.DoesNotContain("Next batch", game.Run("inventory close", "key Escape", "screen"));
    }

    [Fact]
    public void TheWindowTakesItemsOutInAmounts()
    {
        var game = Start();
        game.Run("api give Wood 120", "api give Stone 30", "key J");
        // Stone is listed above Wood although given later, and [\s\S]* lets the match span the
        // line breaks between the rows.
        Assert.Matches(@"Stone \| 30 \| 61 min[\s\S]*Wood \| 120", game.Run("screen"));
        // From 120 wood, taking 1, then 10, then a stack leaves 59, so a stack here is 50.
        game.Run("click 1 row Wood", "click 10 row Wood", "click Stack row Wood");
        Assert.Contains("Wood x59", game.Run("bag"));
        game.Run("click All row Wood");
        Assert.Equal("  Stone x30", game.Run("bag"));
        game.Run("click Take all");
        Assert.Equal("  The bag is empty.", game.Run("bag"));

        game.Run("api give Resin 5", "inventory fill");
        // With the inventory filled, taking all the resin reports Inventory full and leaves all
        // five in the bag.
        Assert.Contains("Inventory full", game.Run("click All row Resin", "screen"));
        Assert.Contains("Resin x5", game.Run("bag"));
    }

    [Fact]
    public void TheWindowDeletesOnlyAfterConfirmingAndRareItemsAskTwice()
    {
        var game = Start();
        game.Run("api give Wood 20", "api give TrophyBoar 1", "key J", "click Delete row Wood");
        Assert.Contains("Delete all 20? This cannot be undone.", game.Run("screen"));
        game.Run("click Delete");
        Assert.Equal("  TrophyBoar x1", game.Run("bag"));
        // The trophy counts as rare, so its first confirmation leads to a second check instead of
        // deleting.
        game.Run("click Delete row Boar trophy", "click Delete");
        Assert.Contains("second check", game.Run("screen"));
        game.Run("click Delete");
        Assert.Equal("  The bag is empty.", game.Run("bag"));

        // Hovering a row, Delete and then Return confirm the deletion from the keyboard alone.
        game.Run("api give Stone 30", "hover Stone", "key Delete", "key Return");
        Assert.Equal("  The bag is empty.", game.Run("bag"));
    }

    [Fact]
    public void TheWindowSwitchesAndClosesAndDocksBesideTheInventory()
    {
        var game = Start();
        game.Run("api give Wood 20", "key J");
        // Each click flips its switch and reports the new state, and the window's status line then
        // shows both states.
        Assert.Contains("Loot bag off", game.Run("click Bag on"));
        Assert.Contains("Sharing off", game.Run("click Sharing loot"));
        Assert.Contains("Not sharing | Bag off", game.Run("screen"));

        // The window is reopened with J before each way of closing, and the missing Take all
        // button shows it shut.
        foreach (string close in new[] { "click x", "click Close", "key J" })
            Assert.DoesNotContain("Take all", game.Run("key J", close, "screen"));
        string escaped = game.Run("key J", "key Escape", "screen");
        Assert.DoesNotContain("Take all", escaped);
        // Escape closes only the bag window and is not passed on to open the game menu.
        Assert.DoesNotContain("the game menu is open", escaped);

        // Opened while the inventory is open, the window docks beside it and closes when the
        // inventory closes.
        Assert.Contains("Take all", game.Run("inventory open", "key J", "screen"));
        Assert.DoesNotContain("Take all", game.Run("inventory close", "screen"));
    }

    [Fact]
    public void TheInventoryButtonsShowTheBadgeSwitchTheBagAndOpenTheWindow()
    {
        var game = Start();
        game.Run("api give Wood 20", "inventory open");
        // One kind of item with 61 minutes left shows as 1 (61 min) between the two edge buttons.
        Assert.Contains("[BagEdge] | Loot bag | 1 (61 min) | [SwitchEdge]", game.Run("screen"));
        Assert.Contains("Loot bag off", game.Run("click SwitchEdge"));
        Assert.Contains("Loot bag on", game.Run("click SwitchEdge"));
        Assert.Contains("Take all", game.Run("click BagEdge", "screen"));
        Assert.DoesNotContain("Take all", game.Run("click BagEdge", "screen"));
    }

    [Fact]
    public void TheBagStaysAtTheBodyAndComesBack()
    {
        var game = Start();
        // Dying at 50 50 leaves the bag at the body, and walking back to that spot after
        // respawning recovers it.
        game.Run("api give Wood 20", "walk 50 50");
        string died = game.Run("die");
        Assert.Contains("Your loot bag stays at your body: 20 pieces", died);
        Assert.Contains("map pin: Loot bag", died);
        game.Run("respawn");
        Assert.Contains("at body", game.Run("inventory open", "screen"));
        Assert.Equal("  The bag is empty.", game.Run("bag"));
        Assert.Contains("recovered", game.Run("inventory close", "walk 50 50"));
        Assert.Equal("  Wood x20", game.Run("bag"));

        // Dying with things in the inventory leaves a tombstone; opening one's own brings the bag back.
        game.Run("key J", "click 10 row Wood", "key J", "die", "respawn");
        Assert.DoesNotContain("recovered", game.Run("walk 49 49"));
        Assert.Contains("recovered", game.Run("use Player_tombstone"));
        Assert.Equal("  Wood x10", game.Run("bag"));
    }

    [Fact]
    public void ABagRecoveredIntoAFullBagStaysSealedUntilUnsealed()
    {
        var game = Start();
        // The cap of ten is filled before death and again after respawning, so the recovered ten
        // cannot merge and stay sealed.
        game.Run("set Loot bag/Max per item 10", "api give Wood 10", "walk 50 50", "die", "respawn", "api give Wood 10");
        Assert.Contains("active bag full", game.Run("walk 50 50"));
        Assert.Contains("Recovered Computer Lootbag (10 pieces; timers paused) | Unseal", game.Run("key J", "screen"));
        Assert.Contains("Your active bag is full", game.Run("click Unseal"));
        // Deleting the active wood frees room, so the second unseal moves the recovered ten into
        // the bag.
        game.Run("click Delete row Wood", "click Delete", "click Unseal");
        Assert.Equal("  Wood x10", game.Run("bag"));
        Assert.DoesNotContain("Unseal", game.Run("screen"));
    }

    [Fact]
    public void OtherModsGiveAndCountThroughTheApi()
    {
        var game = Start();
        Assert.Contains("Give: True", game.Run("api give Coins 5"));
        Assert.Contains("GiveForPlayer: True", game.Run("api give Coins 5 for A"));
        // Give and GiveForPlayer each added five coins, so the count reads ten.
        Assert.Contains("Coins in the bag: 10", game.Run("api count Coins"));
    }
}
