/*
 * Moves a friend's share of loot to that friend over a routed RPC and keeps it until the receiver
 * answers. Send splits the loot into packages of at most MaxGrantEntries kinds and records each as
 * a held share that Save stores in the character's custom data. Tick resends due shares, using a
 * backoff, while a current connection to the receiver can be found. On the receiver, OnGrant
 * checks the package and bags the known kinds once per share id; on the sender, OnReceipt drops
 * the held share and spawns refused kinds back at the drop point. Register must run on each new
 * routed RPC instance before Tick sends anything.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using static Computer.AutoLootbag.LootRules;

namespace Computer.AutoLootbag;

internal static class LootNet
{
    internal const string GrantRpc = "ComputerAutoLootbag_Grant";
    internal const string ReceiptRpc = "ComputerAutoLootbag_GrantReceipt_v2";

    /// <summary>
    /// Written on this character's network object by PublishFlag, so others can see whether it
    /// takes shares and whether it shares.
    /// </summary>
    internal const string FlagKey = "ComputerAutoLootbag_on";
    internal const string DoNotShareKey = "ComputerAutoLootbag_doNotShare_v1";
    /// <summary>
    /// Custom-data keys: DeliveredKey holds the share ids already accepted with their answers,
    /// HeldKey the shares still owed. Load reads both and Save writes both.
    /// </summary>
    internal const string DeliveredKey = "ComputerAutoLootbag.grants.v1";
    internal const string HeldKey = "ComputerAutoLootbag.held.v1";

    private static readonly int PlayerPrefab = "Player".GetStableHashCode();

    /// <summary>
    /// The routed RPC instance the handlers were registered on; while it differs from the current
    /// one, Tick sends nothing.
    /// </summary>
    private static ZRoutedRpc? registeredOn;
    private static List<GrantRules.Held> held = new();
    private static GrantRules.Delivered delivered = new();
    /// <summary>
    /// Recipients already told about a wait, so TellWaiting runs once per recipient per absence.
    /// </summary>
    private static readonly HashSet<long> toldAway = new();
    /// <summary>
    /// Each counter limits its diagnostic line to the first 500 events of its kind.
    /// </summary>
    private static int received, repeated, refused, confirmed, confirmedFirst;
    private static float nextCheck, nextFlag;

    internal static int Held => held.Count;

    internal static void Register()
    {
        ZRoutedRpc? rpc = ZRoutedRpc.instance;
        // A second call on the same instance does nothing, so resetting the handles and
        // registering the handlers happen once per connection.
        if (rpc == null || rpc == registeredOn) return;
        registeredOn = rpc;
        foreach (GrantRules.Held share in held)
        {
            // Handles are per connection. The records themselves are not.
            share.Peer = 0;
            share.Tries = 0;
            share.NextTry = 0f;
            share.AwaySince = -1f;
        }
        toldAway.Clear();
        Ground.NewConnection();
        rpc.Register<ZPackage>(GrantRpc, OnGrant);
        rpc.Register<ZPackage>(ReceiptRpc, OnReceipt);
    }

    internal static void Load(Player player)
    {
        string? text;
        player.m_customData.TryGetValue(DeliveredKey, out text);
        // An unreadable record starts empty, but its text is kept under another key so it is not
        // silently lost.
        if (!GrantRules.Delivered.TryParse(text, out delivered))
        {
            delivered = new();
            KeepAside(player, DeliveredKey, text, "the share ids this character took");
        }
        player.m_customData.TryGetValue(HeldKey, out text);
        if (!GrantRules.TryParse(text, out held))
        {
            held = new();
            KeepAside(player, HeldKey, text, "the shares this character still owes friends");
        }
        toldAway.Clear();   // the warning is once per pending stretch, even after another character
        if (held.Count > 0)
        {
            int pieces = 0;
            foreach (GrantRules.Held share in held)
                foreach (KeyValuePair<string, int> entry in share.Items)
                    pieces += entry.Value;
            Plugin.Diag("held loaded", ("shares", held.Count), ("pieces", pieces));
        }
    }

    private static void KeepAside(Player player, string key, string? text, string what)
    {
        // A record this build cannot read is set aside; an earlier copy set aside is never overwritten.
        if (!player.m_customData.ContainsKey(key + ".unreadable"))
            player.m_customData[key + ".unreadable"] = text ?? "";
        Plugin.Log.LogError("Computer Auto Lootbag: " + what + " could not be read. The text was kept under '" +
            key + ".unreadable'.");
    }

    internal static void Save(Player player)
    {
        // Empty records are removed rather than stored as empty text.
        if (delivered.Count > 0) player.m_customData[DeliveredKey] = delivered.Serialize();
        else player.m_customData.Remove(DeliveredKey);
        if (held.Count > 0) player.m_customData[HeldKey] = GrantRules.Serialize(held);
        else player.m_customData.Remove(HeldKey);
    }

    /// <summary>
    /// On the server a peer counts only when its connection is ready; a client can only see the
    /// player list, so it matches the peer against each player's user id.
    /// </summary>
    internal static bool Connected(long peer)
    {
        ZNet net = ZNet.instance;
        if (!net || peer == 0) return false;
        if (net.IsServer())
        {
            ZNetPeer? target = net.GetPeer(peer);
            return target != null && target.IsReady();
        }
        foreach (ZNet.PlayerInfo info in net.GetPlayerList())
            if (info.m_characterID.UserID == peer) return true;
        return false;
    }

    internal static bool Reachable(long peer)
    {
        ZNet net = ZNet.instance;
        // A client treats every peer as reachable; only the server checks the actual connection.
        return net && (!net.IsServer() || Connected(peer));
    }

    // Hands a friend's share over. It is held here until the receiver confirms it.
    internal static void Send(Receiver receiver, Vector3 at, LootSource source)
    {
        List<KeyValuePair<string, int>> items = receiver.Items;
        // Nothing is held for a share without a target handle, a recipient id or items.
        if (receiver.Peer == 0 || receiver.Id == 0 || items.Count == 0) return;
        ZNet net = ZNet.instance;
        Player? recipient = Player.GetPlayer(receiver.Id);
        string name = GrantRules.CleanName(recipient ? recipient.GetPlayerName() : "");
        // More kinds than one RPC allows: split along whole kinds. Each part has its own id.
        for (int first = 0; first < items.Count; first += MaxGrantEntries)
        {
            int count = Math.Min(MaxGrantEntries, items.Count - first);
            // Each part records its world, drop point, source and creation time, so it can be
            // resent later and, if refused, spawned back in place.
            var share = new GrantRules.Held {
                Id = GrantRules.NewId(Guid.NewGuid()),
                Recipient = receiver.Id,
                Name = name,
                World = net ? net.GetWorldUID() : 0,
                X = at.x, Y = at.y, Z = at.z, Source = (byte)source,
                Created = DateTime.UtcNow.Ticks,
                Peer = receiver.Peer,
            };
            for (int n = 0; n < count; n++) share.Items.Add(items[first + n]);
            held.Add(share);
            GrantRules.Held? dropped = GrantRules.Trim(held);
            // A share returned by Trim is reported as given up, naming its recipient.
            if (dropped != null)
                Plugin.Log.LogWarning("Computer Auto Lootbag: more than " + GrantRules.MaxHeld +
                    " shares wait for friends; the oldest (for " + dropped.Name + ") was given up.");
            // The first attempt goes out at once; later attempts come from Tick.
            Try(share);
        }
    }

    private static void Try(GrantRules.Held share)
    {
        ZRoutedRpc? rpc = ZRoutedRpc.instance;
        ZNet net = ZNet.instance;
        Player? me = Player.m_localPlayer;
        if (rpc == null || !net || share.Peer == 0) return;

        // A position beyond reach is pulled in to the sender (or, on the server, to the receiver).
        Vector3 at = new Vector3(share.X, share.Y, share.Z);
        ZDOID source = ZDOID.None;
        long sourceId = 0;
        // A player sender includes its own object and player id so the receiver can check them,
        // and it waits while either is unset. Without a local player only the server sends, with
        // an empty actor.
        if (me)
        {
            sourceId = me.GetPlayerID();
            source = me.GetZDOID();
            if (sourceId == 0 || source.IsNone()) return;
            if (Vector3.Distance(me.transform.position, at) > GrantRules.ResendSpotReach)
                at = me.transform.position;
        }
        else if (net.IsServer())
        {
            Player? target = Player.GetPlayer(share.Recipient);
            if (target && Vector3.Distance(target.transform.position, at) > GrantRules.ResendSpotReach)
                at = target.transform.position;
        }
        else return;

        // The field order must match Read: protocol, id, reply session, actor, sender id,
        // recipient, position, source, count, entries, the summed amount, then the end marker.
        var write = new ZPackage();
        write.Write(GrantRules.Protocol);
        write.Write(share.Id);
        write.Write(ZDOMan.GetSessionID());
        write.Write(source);
        write.Write(sourceId);
        write.Write(share.Recipient);
        write.Write(at);
        write.Write((byte)share.Source);
        write.Write(share.Items.Count);
        long expected = 0;
        foreach (KeyValuePair<string, int> entry in share.Items)
        {
            write.Write(entry.Key);
            write.Write(entry.Value);
            expected += entry.Value;
        }
        write.Write(expected);
        write.Write(GrantRules.EndMarker);

        // Tries counts attempts, and ResendAfter of that count sets the wait before the next one.
        share.Tries++;
        share.NextTry = Time.unscaledTime + GrantRules.ResendAfter(share.Tries);
        rpc.InvokeRoutedRPC(share.Peer, GrantRpc, write);
    }

    internal static void Tick()
    {
        // Runs at most every half second, and only while shares are held.
        if (held.Count == 0 || Time.unscaledTime < nextCheck) return;
        nextCheck = Time.unscaledTime + 0.5f;
        ZNet net = ZNet.instance;
        // Until Register has run on the current instance, nothing is resent on old handles.
        if (ZRoutedRpc.instance == null || ZRoutedRpc.instance != registeredOn || !net) return;
        if (!Player.m_localPlayer && !net.IsServer()) return;
        long world = net.GetWorldUID();
        float now = Time.unscaledTime;
        for (int i = 0; i < held.Count; i++)
        {
            GrantRules.Held share = held[i];
            // Shares from another world stay held until that world is loaded again.
            if (share.World != world) continue;
            long peer = PeerOf(share);
            // The first unreachable pass records AwaySince. A later pass at least
            // HeldNoticeSeconds after it posts one notice per recipient, and only when a local
            // player is there to read it.
            if (peer == 0)
            {
                if (share.AwaySince < 0f) share.AwaySince = now;
                else if (now - share.AwaySince >= GrantRules.HeldNoticeSeconds &&
                         Player.m_localPlayer && toldAway.Add(share.Recipient))
                    TellWaiting(share);
            }
            else
            {
                share.AwaySince = -1f;
                if (toldAway.Remove(share.Recipient))
                    Plugin.Diag("held back", ("for", share.Name), ("result", "receiver reachable again, sending"));
                // A new handle resets the backoff, so the share goes out at once on the new
                // connection.
                if (peer != share.Peer)
                {
                    share.Peer = peer;
                    share.NextTry = 0f;
                }
                if (now >= share.NextTry) Try(share);
            }
        }
    }

    // The handle the share is to be sent to, or 0 while the receiver cannot be reached. The handle
    // recorded at the time is used only while that connection is still up.
    private static long PeerOf(GrantRules.Held share)
    {
        // The owner of a loaded receiver's object is preferred, unless this session owns that
        // object itself.
        Player? loaded = Player.GetPlayer(share.Recipient);
        if (loaded && loaded.TryGetComponent(out ZNetView view) && view.IsValid())
        {
            ZDO zdo = view.GetZDO();
            long owner = zdo.GetOwner();
            if (owner != 0 && owner != ZDOMan.GetSessionID()) return owner;
        }
        if (share.Peer == 0 || !Connected(share.Peer)) return 0;
        return share.Peer;
    }

    // One line per stretch of absence, not per share.
    private static void TellWaiting(GrantRules.Held first)
    {
        // Counts every held share and piece for the same recipient, not only the share that
        // triggered the notice.
        int pieces = 0, shares = 0;
        foreach (GrantRules.Held share in held)
        {
            if (share.Recipient != first.Recipient) continue;
            shares++;
            foreach (KeyValuePair<string, int> entry in share.Items) pieces += entry.Value;
        }
        Feed.Post("Loot for " + first.Name + " waits until you are both in the game again (" +
                  Number(pieces) + (pieces == 1 ? " piece)" : " pieces)"));
        Plugin.Diag("held", ("for", first.Name), ("shares", shares), ("pieces", pieces));
    }

    // The answer that releases a share. It has to name both the share and its recipient.
    private static void OnReceipt(long sender, ZPackage package)
    {
        try
        {
            // Receipt layout: version, id, recipient, refused indexes, end marker. A malformed
            // receipt, or one with bytes left over, is ignored and the share stays held for
            // another try.
            if (package == null || package.ReadInt() != GrantRules.ReceiptVersion) return;
            string id = package.ReadString();
            long recipient = package.ReadLong();
            string refusedText = package.ReadString();
            if (package.ReadInt() != GrantRules.EndMarker || package.GetPos() != package.Size() ||
                !GrantRules.ValidId(id) || !GrantRules.ValidIndexes(refusedText)) return;
            for (int i = 0; i < held.Count; i++)
            {
                GrantRules.Held share = held[i];
                // Both id and recipient must match, so a receipt naming another recipient releases
                // nothing.
                if (share.Id != id || share.Recipient != recipient) continue;
                held.RemoveAt(i);
                // What the receiver refused is spawned back where the share was dropped; the rest
                // has been accepted.
                int back = 0;
                // Indexes point into this share's Items as they were sent; any beyond its count
                // are skipped.
                foreach (int index in GrantRules.ParseIndexes(refusedText))
                    if (index < share.Items.Count)
                    {
                        Ground.Spawn(share.Items[index].Key, share.Items[index].Value,
                            new Vector3(share.X, share.Y, share.Z));
                        back += share.Items[index].Value;
                    }
                // Confirmations after a resend or with refused kinds count against one 500-line
                // limit, first-try clean ones against another.
                if (share.Tries > 1 || back > 0 ? confirmed++ < 500
                    : confirmedFirst++ < 500)
                {
                    int pieces = 0;
                    foreach (KeyValuePair<string, int> entry in share.Items) pieces += entry.Value;
                    Plugin.Diag("confirmed", ("id", ShortId(share.Id)), ("for", share.Name),
                        ("pieces", pieces), ("tries", share.Tries), ("unknownThere", back));
                }
                return;
            }
        }
        catch (Exception error) { Faults.Report("LootNet.OnReceipt", error); }
    }

    private static void OnGrant(long sender, ZPackage package)
    {
        try
        {
            // The checks run in order: package shape, then a ready bag and local player, then the
            // recipient, then the sender. A failure is only logged and gets no answer, so the
            // sender keeps the share and retries it later.
            if (!Read(package, out Grant grant, out string why))
            {
                Refuse(why);
                return;
            }
            Player? me = Player.m_localPlayer;
            if (!BagStore.Ready || !me)
            {
                Refuse("bag not ready");
                return;
            }
            if (grant.Recipient != me.GetPlayerID())
            {
                Refuse("not for this character");
                return;
            }
            string? sourceProblem = SourceProblem(grant, me);
            if (sourceProblem.Length > 0)
            {
                Refuse(sourceProblem);
                return;
            }
            // Already accepted: answer again so the held copy can be released.
            if (delivered.Has(grant.Id, out string earlier))
            {
                Answer(grant, earlier);
                if (repeated++ < 500)
                    Plugin.Diag("repeat", ("id", ShortId(grant.Id)), ("kinds", grant.Items.Count),
                        ("result", "answered, not added"));
                return;
            }

            // Decided per item: a name unknown here is refused on its own, and the sender puts it
            // back on the ground.
            var accepted = new List<KeyValuePair<string, int>>(grant.Items.Count);
            var refusedIndexes = new List<int>();
            for (int i = 0; i < grant.Items.Count; i++)
                if (RareItems.Find(grant.Items[i].Key)) accepted.Add(grant.Items[i]);
                else refusedIndexes.Add(i);

            if (accepted.Count > 0) BagStore.Receive(accepted, grant.At, grant.Source);

            // What the sender gets back names each refused kind by where it sits in this package.
            string answer = GrantRules.Indexes(refusedIndexes);
            // The id is stored with its answer before replying, so a repeated package gets back
            // the same refused list.
            delivered.Add(grant.Id, answer);
            Answer(grant, answer);
            if (received++ < 500)
            {
                int pieces = 0;
                foreach (KeyValuePair<string, int> entry in accepted) pieces += entry.Value;
                Plugin.Diag("received", ("id", ShortId(grant.Id)), ("source", grant.Source),
                    ("kinds", accepted.Count), ("pieces", pieces), ("unknown", refusedIndexes.Count),
                    ("from", grant.Actor.IsNone() ? "server" : "player"));
            }
        }
        catch (Exception error) { Faults.Report("LootNet.OnGrant", error); }
    }

    /// <summary>
    /// A read past the end throws and is reported as short. why names the check that failed, and
    /// stays shape when Shape rejects the header fields.
    /// </summary>
    private static bool Read(ZPackage package, out Grant grant, out string why)
    {
        grant = new Grant();
        why = "shape";
        if (package == null) return false;
        try
        {
            int protocol = package.ReadInt();
            if (protocol != GrantRules.Protocol)
            {
                why = "protocol " + protocol;
                return false;
            }
            grant.Id = package.ReadString();
            grant.ReplyTo = package.ReadLong();
            grant.Actor = package.ReadZDOID();
            grant.Sender = package.ReadLong();
            grant.Recipient = package.ReadLong();
            grant.At = package.ReadVector3();
            int source = package.ReadByte();
            int count = package.ReadInt();
            if (!GrantRules.Shape(protocol, grant.Id, grant.ReplyTo, grant.Recipient, source, count)) return false;
            grant.Source = (LootSource)source;
            long total = 0;
            for (int n = 0; n < count; n++)
            {
                string name = package.ReadString();
                int amount = package.ReadInt();
                if (!GrantRules.Entry(name, amount))
                {
                    why = "entry";
                    return false;
                }
                grant.Items.Add(new KeyValuePair<string, int>(name, amount));
                // Summed as a long so that Ending can compare it against the sender's sum.
                total += amount;
            }
            long expected = package.ReadLong();
            int ending = package.ReadInt();
            // The last argument tells Ending whether the package was read to its final byte.
            if (!GrantRules.Ending(total, expected, ending, package.GetPos() == package.Size()))
            {
                why = "ending";
                return false;
            }
            return true;
        }
        catch (Exception)
        {
            why = "short";
            return false;
        }
    }

    // Why the sender named in the package may not hand this over, or an empty text.
    private static string SourceProblem(Grant grant, Player me)
    {
        // An empty actor marks a share sent by the server. The check gets the server peer's uid (0
        // on the server itself), this session and the distance from this player to the drop point.
        if (grant.Actor.IsNone())
        {
            ZNet net = ZNet.instance;
            ZNetPeer? server = net && !net.IsServer() ? net.GetServerPeer() : null;
            return GrantRules.ServerProblem(grant.Sender, grant.ReplyTo, server != null ? server.m_uid : 0,
                ZDOMan.GetSessionID(), Vector3.Distance(me.transform.position, grant.At));
        }
        // Otherwise the actor's object is looked up here, and its prefab, owner, stored player id
        // and distance to the drop point go to GrantRules.SourceProblem. The distance is infinite
        // when the object is unknown.
        ZDO? actor = ZDOMan.instance?.GetZDO(grant.Actor);
        return GrantRules.SourceProblem(actor != null, actor != null && actor.GetPrefab() == PlayerPrefab,
            grant.Actor.UserID, actor != null ? actor.GetOwner() : 0, grant.ReplyTo,
            actor != null ? actor.GetLong(ZDOVars.s_playerID, 0L) : 0, grant.Sender, grant.Recipient,
            actor != null ? Vector3.Distance(actor.GetPosition(), grant.At) : float.PositiveInfinity);
    }

    private static void Answer(Grant grant, string refusedText)
    {
        var write = new ZPackage();
        write.Write(GrantRules.ReceiptVersion);
        write.Write(grant.Id);
        write.Write(grant.Recipient);
        write.Write(refusedText);
        write.Write(GrantRules.EndMarker);
        // The receipt goes to the session the package named as ReplyTo.
        ZRoutedRpc.instance?.InvokeRoutedRPC(grant.ReplyTo, ReceiptRpc, write);
    }

    private static string ShortId(string id) => id.Length <= 8 ? id : id.Substring(0, 8);

    private static void Refuse(string why)
    {
        if (refused++ < 500) Plugin.Diag("refused", ("why", why));
    }

    internal static void FlagNow() => nextFlag = 0f;

    // Tells the others, on this character's own object, whether it takes shares into its bag.
    internal static void PublishFlag(Player player)
    {
        // Runs at most once every two seconds unless FlagNow cleared the wait. Only the object's
        // owner writes, and a value is set only when it changed.
        if (Time.unscaledTime < nextFlag) return;
        nextFlag = Time.unscaledTime + 2f;
        if (!player.TryGetComponent(out ZNetView view) || !view.IsValid() || !view.IsOwner()) return;
        ZDO zdo = view.GetZDO();
        // Nonzero only while the bag option is on and the bag is ready.
        int flag = Plugin.UseBag.Value && BagStore.Ready ? 3 : 0;
        if (zdo.GetInt(FlagKey, 0) != flag) zdo.Set(FlagKey, flag);
        if (zdo.GetBool(DoNotShareKey, false) != Plugin.DoNotShare.Value)
            zdo.Set(DoNotShareKey, Plugin.DoNotShare.Value);
    }

    /// <summary>
    /// One grant package as Read decoded it.
    /// </summary>
    private sealed class Grant
    {
        internal long ReplyTo;
        internal long Sender;
        internal long Recipient;
        internal ZDOID Actor;
        internal Vector3 At;
        internal LootSource Source;
        internal string Id = "";
        internal readonly List<KeyValuePair<string, int>> Items = new();
    }
}
