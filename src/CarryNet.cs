/*
 * Runs a request and answer exchange over routed RPC so a carrier can take a corpse's contents as
 * a sealed receipt, or return a sealed bag to its owner. Start publishes an intent string on the
 * carrier's own player ZDO and sends RequestRpc; OnRequest on receiving games queues it in
 * incoming. Tick rechecks each queued request against the synced intent, world, liveness and, for
 * a take, the corpse; the server also relays the ZDOs, and only the bag owner's game calls
 * BagStore and answers with ResultRpc. OnResult matches the answer to the single outgoing request
 * and clears the intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Computer.AutoLootbag;

/// <summary>
/// Routed handshake for carrying loot bags. A player standing at a corpse asks the bag's owner to seal its
/// contents into a receipt, or hands a sealed bag back. The owner's game checks the carrier's published intent
/// and position before answering.
/// </summary>
internal static class CarryNet
{
    internal const string RequestRpc = "ComputerAutoLootbag_CarryRequest_v1";
    internal const string ResultRpc = "ComputerAutoLootbag_CarryResult_v1";
    internal const string IntentKey = "ComputerAutoLootbag_carryIntent_v1";
    internal const string OwnerKey = "ComputerAutoLootbag_owner_v1";

    static ZRoutedRpc registered;
    static Request outgoing;
    static readonly List<Request> incoming = new List<Request>();
    /// <summary>
    /// Both private game members are bound through reflection once; on failure Bind reports it and
    /// leaves the field null, which CurrentContainer treats as no container and CanAccessCorpse as
    /// no access.
    /// </summary>
    static readonly AccessTools.FieldRef<InventoryGui, Container> currentContainer =
        Bind("m_currentContainer", () => AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer"));
    static readonly Func<Container, long, bool> checkAccess =
        Bind("CheckAccess", () => AccessTools.MethodDelegate<Func<Container, long, bool>>(
            AccessTools.Method(typeof(Container), "CheckAccess", new[] { typeof(long) }), null, true));

    /// <summary>
    /// A request this game sent stays pending until an answer arrives or Tick gives up on it.
    /// </summary>
    internal static bool Busy => outgoing != null;

    static T Bind<T>(string what, Func<T> make) where T : class
    {
        try
        {
            return make();
        }
        catch (Exception error)
        {
            Faults.Report("CarryNet.bind " + what, error);
            return null;
        }
    }

    internal static Container CurrentContainer(InventoryGui gui)
    {
        if (currentContainer == null || !gui) return null;
        return currentContainer(gui);
    }

    internal static bool OpenCorpse(out Container container, out TombStone stone)
    {
        container = null;
        stone = null;
        InventoryGui gui = InventoryGui.instance;
        Player player = Player.m_localPlayer;
        if (!gui || !InventoryGui.IsVisible() || !player || player.IsDead() || !BagStore.Ready || Game.IsPaused()) return false;

        container = CurrentContainer(gui);
        // The corpse must be owned by this game; the bag owner later requires the corpse ZDO's
        // owner to equal the carrier's peer.
        if (!container || !container.TryGetComponent(out stone) || !container.TryGetComponent(out ZNetView view) ||
            !view.IsValid() || !view.IsOwner() || !container.IsInUse() || !CanAccessCorpse(container, player))
            return false;
        return true;
    }

    /// <summary>
    /// The player must be within 5 units, or the interaction distance if that is shorter; the guard
    /// stone check applies only when the container asks for it.
    /// </summary>
    internal static bool CanAccessCorpse(Container container, Player player) =>
        Vector3.Distance(player.transform.position, container.transform.position) <= Mathf.Min(5f, player.m_maxInteractDistance) &&
        checkAccess != null && checkAccess(container, player.GetPlayerID()) &&
        (!container.m_checkGuardStone || PrivateArea.CheckAccess(container.transform.position, 0f, false, false));

    internal static void TakeCorpse()
    {
        if (Busy || !OpenCorpse(out Container container, out _))
        {
            Feed.Post("Open an accessible corpse inventory first.");
            return;
        }

        ZNetView view = container.GetComponent<ZNetView>();
        // Op 0 asks the corpse's owner to seal it; Owner is the tombstone's owner id and Tomb
        // names the corpse ZDO the owner will inspect.
        Start(new Request
        {
            Op = 0,
            Owner = view.GetZDO().GetLong(ZDOVars.s_owner, 0L),
            World = ZNet.instance.GetWorldUID(),
            Actor = Player.m_localPlayer.GetZDOID(),
            Tomb = view.GetZDO().m_uid
        });
    }

    internal static void Return(SealedBag entry)
    {
        // Does nothing when a request is pending, the store is not ready, the player is dead, the
        // bag is in escrow or this player is not its carrier.
        if (Busy || !BagStore.Ready || Player.m_localPlayer.IsDead() || entry.Escrow || entry.Carrier != Player.m_localPlayer.GetPlayerID()) return;
        if (entry.Record.World != ZNet.instance.GetWorldUID())
        {
            Feed.Post("Return this sealed bag in its original world.");
            return;
        }

        // Op 1 sends the sealed bag's token instead of a corpse; Tomb keeps its default value.
        Start(new Request
        {
            Op = 1,
            Owner = entry.Owner,
            World = entry.Record.World,
            Token = entry.Token,
            Actor = Player.m_localPlayer.GetZDOID()
        });
    }

    static void Start(Request request)
    {
        // A fresh nonce ties the published intent, the queued copies and the answer together. The
        // carrier waits 8 seconds, one more than receiving games keep the request.
        request.Nonce = Guid.NewGuid().ToString("N");
        request.Until = Time.unscaledTime + 8f;
        outgoing = request;
        // The owner only acts on a request whose intent the carrier has published on its own ZDO.
        ZDOMan.instance.GetZDO(request.Actor).Set(IntentKey, Intent(request));
        // Forcing the send pushes the new intent to peers at once, and for a take the corpse's ZDO
        // too, since receivers check both before acting.
        ZDOMan.instance.ForceSendZDO(request.Actor);
        if (request.Op == 0) ZDOMan.instance.ForceSendZDO(request.Tomb);

        // Field order must match the reads in OnRequest; the leading 1 is a format version that
        // OnRequest checks.
        ZPackage package = new ZPackage();
        package.Write(1);
        package.Write(request.Op);
        package.Write(request.Owner);
        package.Write(request.World);
        package.Write(request.Actor);
        package.Write(request.Tomb);
        package.Write(request.Nonce);
        package.Write(request.Token);
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, RequestRpc, package);
        Feed.Post("Contacting the loot bag owner...");
        Plugin.Diag("carry request",
            ("op", request.Op == 0 ? "take corpse bag" : "return sealed bag"),
            ("owner", request.Owner));
    }

    /// <summary>
    /// Every field the owner relies on is part of the string, so a request whose fields differ from
    /// what the carrier published never matches; for op 1 the tomb parts come from the default
    /// ZDOID.
    /// </summary>
    static string Intent(Request request) =>
        request.Nonce + ":" + request.Op + ":" + request.Owner + ":" + request.Tomb.UserID + ":" + request.Tomb.ID + ":" + request.Token;

    internal static void Tick()
    {
        ZRoutedRpc rpc = ZRoutedRpc.instance;
        // Without a routed RPC instance all state resets, and handlers are registered again once
        // an instance appears.
        if (rpc == null)
        {
            incoming.Clear();
            outgoing = null;
            registered = null;
            return;
        }

        // A new RPC instance gets the handlers registered on it, and requests kept from the
        // previous instance are dropped.
        if (rpc != registered)
        {
            incoming.Clear();
            outgoing = null;
            registered = rpc;
            rpc.Register<ZPackage>(RequestRpc, OnRequest);
            rpc.Register<ZPackage>(ResultRpc, OnResult);
        }

        Player player = Player.m_localPlayer;
        if (player && BagStore.Ready && player.TryGetComponent(out ZNetView view) && view.IsValid() && view.IsOwner())
        {
            // Publishes the player id on the player's ZDO so the bag owner can read who is
            // carrying; it is written only when it differs.
            if (view.GetZDO().GetLong(OwnerKey, 0L) != player.GetPlayerID()) view.GetZDO().Set(OwnerKey, player.GetPlayerID());

            // The pending request is abandoned after its 8 seconds, on death, on a world or
            // character change, or for a take once that corpse is no longer the open, accessible
            // one.
            if (outgoing != null && (Time.unscaledTime >= outgoing.Until || player.IsDead() ||
                outgoing.World != ZNet.instance.GetWorldUID() || player.GetZDOID() != outgoing.Actor ||
                outgoing.Op == 0 && (!OpenCorpse(out Container open, out _) || open.GetComponent<ZNetView>().GetZDO().m_uid != outgoing.Tomb)))
            {
                bool take = outgoing.Op == 0;
                Plugin.Diag("carry request",
                    ("op", take ? "take corpse bag" : "return sealed bag"),
                    ("owner", outgoing.Owner),
                    ("result", "not confirmed (owner away, timeout or corpse closed)"));
                ClearIntent();
                Feed.Post(take
                    ? "Transfer not confirmed. Open the corpse and retry while its owner is online; sealed contents remain safe."
                    : "Return not confirmed. Retry when the owner is online/alive in this world; sealed contents remain safe.");
            }
        }

        // Walks backwards so RemoveAt leaves the indexes still to visit unchanged.
        for (int i = incoming.Count - 1; i >= 0; i--)
        {
            Request request = incoming[i];
            if (Time.unscaledTime > request.Until)
            {
                incoming.RemoveAt(i);
                continue;
            }
            if (Time.unscaledTime < request.Next) continue;
            // Each queued request is rechecked at most every 0.25 seconds until its 7 seconds run
            // out, because the carrier's intent and position may arrive after the RPC.
            request.Next = Time.unscaledTime + 0.25f;

            ZDO actor = ZDOMan.instance.GetZDO(request.Actor);
            // A mismatch keeps the request waiting, since the intent may not have synced yet; it
            // is dropped only at timeout.
            if (actor == null || actor.GetString(IntentKey, "") != Intent(request)) continue;
            if (request.World != ZNet.instance.GetWorldUID() || actor.GetBool(ZDOVars.s_dead, false))
            {
                incoming.RemoveAt(i);
                continue;
            }

            long carrier = actor.GetLong(OwnerKey, 0L);
            long peer = actor.GetOwner();
            // Waits until the carrier's ZDO names a player id and has an owning peer, which is
            // where the answer is sent.
            if (carrier == 0L || peer == 0L) continue;
            // The carrier must be this game's own character or appear in the player list.
            if (request.Actor != (player ? player.GetZDOID() : ZDOID.None) &&
                !ZNet.instance.GetPlayerList().Any(p => p.m_characterID == request.Actor))
                continue;

            ZDO tomb = request.Op == 0 ? ZDOMan.instance.GetZDO(request.Tomb) : null;
            if (request.Op == 0)
            {
                if (tomb == null) continue;
                GameObject prefab = ZNetScene.instance.GetPrefab(tomb.GetPrefab());
                // A take is dropped when the ZDO is not a tombstone, belongs to another owner, is
                // not owned by the carrier's peer, or lies more than 5 units from the carrier.
                if (!prefab || !prefab.GetComponent<TombStone>() || tomb.GetLong(ZDOVars.s_owner, 0L) != request.Owner ||
                    tomb.GetOwner() != peer || Vector3.Distance(actor.GetPosition(), tomb.GetPosition()) > 5f)
                {
                    incoming.RemoveAt(i);
                    continue;
                }
            }

            // The server relays the carrier (and corpse) so the owner sees the same intent and position.
            if (ZNet.instance.IsServer())
            {
                foreach (ZNetPeer other in ZNet.instance.GetPeers())
                {
                    ZDOMan.instance.ForceSendZDO(other.m_uid, request.Actor);
                    if (request.Op == 0) ZDOMan.instance.ForceSendZDO(other.m_uid, request.Tomb);
                }
            }

            // Only the bag owner's game acts; other games keep the request until it times out, and
            // the server keeps relaying on each pass.
            if (BagStore.Ready && player && player.GetPlayerID() == request.Owner)
            {
                string receipt = "";
                string note;
                // SealCorpse gives 1 or 0 and a receipt for the carrier; ReturnSeal returns its
                // own code, which OnResult treats as finished when it is 1 or 2.
                int result = request.Op == 0
                    ? (BagStore.SealCorpse(request.World, request.Tomb, carrier, Name(request.Actor), out receipt, out note) ? 1 : 0)
                    : BagStore.ReturnSeal(request.Token, carrier, out note);
                ZPackage answer = new ZPackage();
                answer.Write(1);
                answer.Write(request.Nonce);
                answer.Write(request.Owner);
                answer.Write(result);
                answer.Write(receipt);
                answer.Write(note);
                // The answer goes only to the carrier's peer, and the request leaves the queue
                // once answered, whatever the result.
                rpc.InvokeRoutedRPC(peer, ResultRpc, answer);
                incoming.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// A carrier missing from the player list, or listed without a name, is called Friend.
    /// </summary>
    static string Name(ZDOID actor) =>
        ZNet.instance.GetPlayerList().FirstOrDefault(p => p.m_characterID == actor).m_name ?? "Friend";

    static void OnRequest(long sender, ZPackage package)
    {
        try
        {
            // Other format versions are ignored, and the queue holds at most 32 requests.
            if (package.ReadInt() != 1 || incoming.Count >= 32) return;
            Request request = new Request
            {
                Op = package.ReadInt(),
                Owner = package.ReadLong(),
                World = package.ReadLong(),
                Actor = package.ReadZDOID(),
                Tomb = package.ReadZDOID(),
                Nonce = package.ReadString(),
                Token = package.ReadString(),
                Until = Time.unscaledTime + 7f
            };
            // Op must be 0 or 1, the owner non-zero and the nonce a 32-digit GUID without hyphens;
            // a return also needs a token in that form.
            if (request.Op < 0 || request.Op > 1 || request.Owner == 0L || !Guid.TryParseExact(request.Nonce, "N", out _) ||
                request.Op == 1 && !Guid.TryParseExact(request.Token, "N", out _))
                return;
            // A repeated nonce is ignored, so a duplicated message does not queue the same request
            // twice.
            if (!incoming.Any(q => q.Nonce == request.Nonce)) incoming.Add(request);
        }
        catch (Exception error)
        {
            Faults.Report("CarryNet.request", error);
        }
    }

    static void OnResult(long sender, ZPackage package)
    {
        try
        {
            if (package.ReadInt() != 1) return;
            string nonce = package.ReadString();
            long owner = package.ReadLong();
            int result = package.ReadInt();
            string receipt = package.ReadString();
            string note = package.ReadString();
            Request pending = outgoing;
            // Answers with another nonce or owner are ignored, including late ones that arrive
            // after Tick gave up on the request.
            if (pending == null || pending.Nonce != nonce || pending.Owner != owner || !BagStore.Ready) return;

            // When the carrier is not the owner, a successful take must store the receipt here; if
            // that fails the intent stays published and the request pending until Tick times it
            // out.
            if (result == 1 && pending.Op == 0 && owner != Player.m_localPlayer.GetPlayerID() && !BagStore.AcceptReceipt(receipt, owner))
            {
                Plugin.Diag("carry result",
                    ("owner", owner),
                    ("result", "failed: receipt not saved"));
                Feed.Post("Sealed receipt could not be saved. Owner retains escrow; retry the corpse button.");
                return;
            }

            // Results 1 and 2 both end a return, so its receipt is removed locally; any other
            // result keeps it.
            if (result == 1 || result == 2)
            {
                if (pending.Op == 1) BagStore.ForgetReceipt(pending.Token);
            }

            Plugin.Diag("carry result",
                ("op", pending.Op == 0 ? "take corpse bag" : "return sealed bag"),
                ("owner", owner),
                ("result", result),
                ("note", note));
            // Every other answer ends the pending request and shows the owner's note.
            ClearIntent();
            Feed.Post(note);
        }
        catch (Exception error)
        {
            Faults.Report("CarryNet.result", error);
        }
    }

    static void ClearIntent()
    {
        Request pending = outgoing;
        outgoing = null;
        Player player = Player.m_localPlayer;
        // outgoing is reset in every case, but the intent is cleared only on the ZDO of the
        // character that published it and only while this game owns that ZDO.
        if (pending == null || !player || player.GetZDOID() != pending.Actor ||
            !player.TryGetComponent(out ZNetView view) || !view.IsValid() || !view.IsOwner())
            return;
        view.GetZDO().Set(IntentKey, "");
        ZDOMan.instance.ForceSendZDO(pending.Actor);
    }

    /// <summary>
    /// One carry request, used both as this game's outgoing copy and as an entry queued on
    /// receiving games; Until and Next are local times and are never sent.
    /// </summary>
    sealed class Request
    {
        internal int Op;
        internal long Owner;
        internal long World;
        internal ZDOID Actor;
        internal ZDOID Tomb;
        internal float Until;
        internal float Next;
        internal string Nonce = "";
        internal string Token = "";
    }
}
