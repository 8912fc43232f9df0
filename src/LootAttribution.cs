using System;
using HarmonyLib;

namespace Computer.AutoLootbag;

/// <summary>Who earns a monster's drop: the player who killed it, carried with the loot.</summary>
internal static class LootAttribution
{
	/// <summary>Key on a body for the player id that earned its drop.</summary>
	internal const string RagdollOwnerKey = "ComputerAutoLootbag_earnedBy_v1";
	/// <summary>The attacker of the destructible hit being handled.</summary>
	internal static long DestructibleActor;
	/// <summary>
	/// Reads the private m_lastHit field through a field reference.
	/// </summary>
	private static readonly AccessTools.FieldRef<Character, HitData> lastHit = AccessTools.FieldRefAccess<Character, HitData>("m_lastHit");

	internal static long PlayerId(HitData hit)
	{
		// Returns 0 when there is no hit, no attacker, or the attacker is not a Player.
		Player player = hit?.GetAttacker() as Player;
		return player == null ? 0 : player.GetPlayerID();
	}

	/// <summary>0 unless a player dealt the last hit.</summary>
	internal static long Killer(CharacterDrop drop) =>
		drop && drop.TryGetComponent(out Character character) ? PlayerId(lastHit(character)) : 0;
}

/// <summary>Carries a monster's killer onto its body. Only the owner writes.</summary>
[HarmonyPatch(typeof(Ragdoll), "Setup")]
internal static class RagdollEarnerPatch
{
	private static void Postfix(Ragdoll __instance, CharacterDrop characterDrop)
	{
		try
		{
			if (__instance.TryGetComponent(out ZNetView netView) && netView.IsValid() && netView.IsOwner())
			{
				// Only the owner writes, so the body holds one value. If no player dealt the last
				// hit, 0 is stored.
				netView.GetZDO().Set(LootAttribution.RagdollOwnerKey, LootAttribution.Killer(characterDrop));
			}
		}
		catch (Exception e)
		{
			// The fault is reported, not rethrown, so ragdoll setup still finishes.
			Faults.Report("RagdollEarner", e);
		}
	}
}

/// <summary>Records who hit a destructible while its damage is handled.</summary>
[HarmonyPatch(typeof(Destructible), "RPC_Damage")]
internal static class DestructibleEarnerPatch
{
	private static void Prefix(HitData hit, out long __state)
	{
		// The previous actor is saved so nested damage handling restores it afterwards.
		__state = LootAttribution.DestructibleActor;
		try { LootAttribution.DestructibleActor = LootAttribution.PlayerId(hit); }
		catch (Exception e) { LootAttribution.DestructibleActor = 0; Faults.Report("DestructibleEarner", e); }
	}

	/// <summary>
	/// A finalizer runs even when RPC_Damage throws, so the actor is never left set after the call.
	/// </summary>
	private static void Finalizer(long __state) => LootAttribution.DestructibleActor = __state;
}
