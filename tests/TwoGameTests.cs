/*
 * Runs two joined games through one session, with most commands prefixed by the game they go to.
 * It checks loot sharing by distance and personal switches, shares held for a player who left, a
 * corpse bag carried by a friend, and config sync. Joined starts a session and joins before any
 * step, while the sync test joins itself because it needs the config folder.
 */
using System.IO;
using Xunit;

namespace Tests;

// The jobs that need two games: A the server with its own player, B a client.
public class TwoGameTests
{
    static Example.Session Joined()
    {
        var game = Support.Start(out _);
        game.Run("join");
        return game;
    }

    [Fact]
    public void LootIsSharedWithNearbyBagsAndGoesToTheNearestWhenNobodyIsInRange()
    {
        var game = Joined();
        string shared = game.Run("A spawn Boar", "A hit Boar");
        Assert.Contains("A | feed: Loot bag: +", shared);
        Assert.Contains("B | feed: Loot bag: +", shared);
        // Concatenating both listings checks in one assertion that neither bag is empty.
        Assert.DoesNotContain("empty", game.Run("A bag") + game.Run("B bag"));
        // B's receipt released A's held share: nothing waits for B.
        Assert.DoesNotContain("waits", game.Run("wait 12"));

        game.Run("B walk 0 150", "A spawn Boar", "A hit Boar");
        // B is 150 away when the boar dies, and walking back brings no late feed, so out-of-range
        // loot is not queued for B.
        Assert.DoesNotContain("B | feed", game.Run("B walk 0 0"));
        game.Run("B set Personal settings/Use the loot bag false", "A spawn Boar");
        // With the personal switch off, B gets nothing even within range.
        Assert.DoesNotContain("B | feed", game.Run("A hit Boar"));
    }

    [Fact]
    public void AShareForAFriendWhoLeftIsHeldSavedAndDeliveredOnReturn()
    {
        var game = Joined();
        // The leave shares the kill's step, so B is gone before its share can arrive.
        game.Run("A spawn Boar", "A hit Boar; leave");
        Assert.Contains("Loot for B waits until you are both in the game again", game.Run("wait 12"));
        // A saves and restarts before B rejoins, so the held share must survive in A's save to be
        // delivered.
        game.Run("A save", "A restart");
        Assert.Contains("B | feed: Loot bag: +", game.Run("join"));

        // An item B's game does not know comes back on the ground at A.
        game.Run("A api give Amber 4 for B");
        Assert.Contains("Amber x2", game.Run("A ground"));
    }

    [Fact]
    public void DoNotShareKeepsOnesOwnKillsButStillReceivesOthers()
    {
        var game = Joined();
        game.Run("A set Personal settings/Do not share true", "A spawn Boar");
        // Do not share on A stops A's kills reaching B, while B's kills still reach A.
        Assert.DoesNotContain("B | feed", game.Run("A hit Boar"));
        game.Run("B spawn Boar");
        string shared = game.Run("B hit Boar");
        Assert.Contains("A | feed: Loot bag: +", shared);
        Assert.Contains("B | feed: Loot bag: +", shared);
    }

    [Fact]
    public void AFriendCarriesTheCorpseBagAndTheOwnerRecallsIt()
    {
        // A's player id is negative; the sealed-bag records are read the same in a locale whose minus sign differs.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The culture is changed for the whole test and restored in finally, so later tests in the
        // same process keep the original culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ar-SA");
        try
        {
            var game = Joined();
            game.Run("A api give Wood 40", "A key J", "A click 10 row Wood", "A key J", "A die", "A respawn", "A walk 5 5");
            Assert.Contains("Hold Shift", game.Run("B use Player_tombstone", "B screen"));
            // Using the tombstone with shift lets B take the bag itself instead of only opening
            // it, as the Hold Shift hint asks.
            game.Run("B use Player_tombstone shift", "B click Take Computer Lootbag", "B key J");
            Assert.Contains("Sealed bag for A (10 pieces; timers paused) | Return to owner", game.Run("B screen"));
            Assert.Contains("Your sealed bag with B (10 pieces; timers paused) | Recall bag", game.Run("A key J", "A screen"));
            game.Run("A click Recall bag");
            Assert.Equal("  Wood x10", game.Run("A bag"));
            // After A's recall, B's return finds the record gone and the row disappears, so the
            // bag cannot be delivered twice.
            Assert.Contains("already returned or recalled", game.Run("B click Return to owner"));
            Assert.DoesNotContain("Sealed bag for A", game.Run("B screen"));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void TheCarryRequestTimesOutWhenTheOwnersGameIsGone()
    {
        var game = Joined();
        game.Run("B api give Wood 40", "B key J", "B click 10 row Wood", "B key J", "B die", "B respawn", "leave");
        // B has left before A asks to carry B's bag, so no one answers, and thirty seconds are
        // enough for the request to time out.
        string asked = game.Run("use Player_tombstone shift", "click Take Computer Lootbag", "wait 30");
        Assert.Contains("Contacting the loot bag owner", asked);
        Assert.Contains("Transfer not confirmed", asked);
    }

    [Fact]
    public void TheServersSettingsRuleTheClientsUnlessSyncIsOff()
    {
        var game = Support.Start(out string folder);
        game.Run("join", "A set Loot bag/Share range 50");
        // Without admin, B's change is overridden by the server's 50.
        Assert.Contains("Share range = 50", game.Run("B set Loot bag/Share range 80"));
        game.Run("admin on");
        Assert.Contains("Share range = 80", game.Run("B set Loot bag/Share range 80"));
        // With admin on, B's change is accepted and written into A's config file.
        Assert.Contains("Share range = 80", File.ReadAllText(Support.Config(folder, "A")));
        game.Run("A set Loot bag/Max per item 7");
        game.Run("A set ServerSync/Enabled false");
        Assert.Contains("Share range = 70", game.Run("B set Loot bag/Share range 70"));
        Assert.Contains("Max per item = 8", game.Run("A set Loot bag/Max per item 8"));
        string file = File.ReadAllText(Support.Config(folder, "B"));
        // B's file holds neither the synced 7 nor the synced 50, so values received through sync
        // are not written into the client's file, and after sync is off, changes on either side
        // stay local.
        Assert.DoesNotContain("Max per item = 7", file);
        Assert.DoesNotContain("Share range = 50", file);
    }
}
