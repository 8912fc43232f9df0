using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Computer.AutoLootbag;

/// <summary>The single-drop delivery grant and its restart recovery list.</summary>
internal static class GrantRules
{
	/// <summary>
	/// Shape compares this exactly. Any other protocol number is refused.
	/// </summary>
	internal const int Protocol = 3;
	internal const int EndMarker = 0x4C42454E;
	internal const int ReceiptVersion = 1;
	internal const int IdLength = 16;
	// Addressed entries are remembered long: repeated late repeats must keep being recognized.
	internal const int RememberIds = 512;
	internal const int MaxHeld = 500;
	internal const float SourceReach = 400f;
	internal const float ResendSpotReach = 350f;
	internal const float HeldNoticeSeconds = 10f;

	/// <summary>
	/// Takes the first 16 lowercase hex characters of the "N" form, which ValidId accepts.
	/// </summary>
	internal static string NewId(Guid guid) => guid.ToString("N").Substring(0, IdLength);

	internal static bool ValidId(string id)
	{
		if (id == null || id.Length != IdLength) return false;
		foreach (char c in id)
			if (!(c is >= '0' and <= '9' || c is >= 'a' and <= 'f')) return false;
		return true;
	}

	internal static bool ValidSource(int source) => source >= 1 && source <= 6;

	/// <summary>
	/// Every field must pass. A zero replyTo or recipient is refused.
	/// </summary>
	internal static bool Shape(int protocol, string id, long replyTo, long recipient, int source, int entries) =>
		protocol == Protocol && ValidId(id) && replyTo != 0 && recipient != 0 && ValidSource(source) && LootRules.SaneGrant(Protocol, entries);

	internal static bool Entry(string name, int amount) => LootRules.ValidName(name) && LootRules.SaneAmount(amount);

	// Sum and count agree; the marker is exact.
	internal static bool Ending(long sum, long expectedSum, int marker, bool atEnd) => sum == expectedSum && marker == EndMarker && atEnd;

	/// <summary>Only a live object from that body may vouch for its identity.</summary>
	internal static string SourceProblem(bool found, bool isPlayer, long creator, long owner, long replyTo, long objectPlayerId, long sender, long recipient, float distance)
	{
		// A player cannot grant to itself.
		if (sender == 0 || sender == recipient) return "sender id";
		if (!found) return "sender not here";
		if (!isPlayer) return "sender not a player";
		if (creator != replyTo || owner != replyTo) return "sender not that game";
		if (objectPlayerId != sender) return "sender id differs";
		// Written as a negation so a NaN distance counts as far.
		if (!(distance <= SourceReach)) return "spot far from sender";
		return "";
	}

	/// <summary>The answer names the server peer, isn't local (that was the sender check), and the person asking is still near the spot.</summary>
	internal static string ServerProblem(long sender, long replyTo, long serverPeer, long self, float receiverDistance)
	{
		// A server answer must carry sender 0.
		if (sender != 0) return "sender id";
		if (serverPeer == 0 || replyTo != serverPeer || replyTo == self) return "not the server";
		if (!(receiverDistance <= SourceReach)) return "spot far from receiver";
		return "";
	}

	/// <summary>Seconds to wait before the next resend.</summary>
	internal static float ResendAfter(int tries) => tries switch
	{
		<= 1 => 5f,
		2 => 10f,
		3 => 20f,
		_ => 30f
	};

	/// <summary>How many of <paramref name="amount"/> a budget of stacks accepts, and how many stacks that takes.</summary>
	internal static int Spill(int amount, int maxStack, int budget, out int stacks)
	{
		stacks = 0;
		if (amount <= 0 || budget <= 0) return 0;
		// A maxStack below 1 is treated as 1.
		long per = Math.Max(1, maxStack);
		// Ceiling division in long, so amounts near int.MaxValue cannot overflow. For 250 at 100
		// per stack, 3 stacks are wanted; a budget of 2 accepts 200 in 2 stacks.
		long wanted = (amount + per - 1) / per;
		stacks = (int)Math.Min(wanted, budget);
		return (int)Math.Min(amount, (long)stacks * per);
	}

	/// <summary>Dot-joined slot indexes.</summary>
	internal static string Indexes(IReadOnlyList<int> list)
	{
		StringBuilder sb = new StringBuilder();
		foreach (int i in list)
		{
			if (sb.Length > 0) sb.Append('.');
			sb.Append(i.ToString(CultureInfo.InvariantCulture));
		}
		return sb.ToString();
	}

	internal static List<int> ParseIndexes(string text)
	{
		List<int> list = new List<int>();
		// Empty text gives an empty list. Text must already pass ValidIndexes, because int.Parse
		// throws otherwise.
		if (text.Length == 0) return list;
		foreach (string part in text.Split('.'))
			list.Add(int.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture));
		return list;
	}

	/// <summary>Indexes of at most two decimal digits, each below 64.</summary>
	internal static bool ValidIndexes(string text)
	{
		if (text.Length == 0) return true;
		foreach (string part in text.Split('.'))
		{
			// NumberStyles.None refuses signs and spaces.
			if (part.Length == 0 || part.Length > 2) return false;
			if (!int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out int value) || value >= 64) return false;
		}
		return true;
	}

	internal static string Serialize(IReadOnlyList<Held> list)
	{
		StringBuilder sb = new StringBuilder("v1");
		foreach (Held h in list)
		{
			// Field order must match TryParse: indexes 0 to 8 are fixed, then name/amount pairs.
			// "R" round-trips the floats.
			sb.Append('\n').Append(h.Id).Append('\t')
				.Append(h.Recipient.ToString(CultureInfo.InvariantCulture)).Append('\t')
				.Append(h.World.ToString(CultureInfo.InvariantCulture)).Append('\t')
				.Append(h.X.ToString("R", CultureInfo.InvariantCulture)).Append('\t')
				.Append(h.Y.ToString("R", CultureInfo.InvariantCulture)).Append('\t')
				.Append(h.Z.ToString("R", CultureInfo.InvariantCulture)).Append('\t')
				.Append(h.Source.ToString(CultureInfo.InvariantCulture)).Append('\t')
				.Append(h.Created.ToString(CultureInfo.InvariantCulture)).Append('\t')
				.Append(CleanName(h.Name));
			foreach (KeyValuePair<string, int> it in h.Items)
				sb.Append('\t').Append(it.Key).Append('\t').Append(it.Value.ToString(CultureInfo.InvariantCulture));
		}
		return sb.ToString();
	}

	internal static bool TryParse(string text, out List<Held> list)
	{
		list = new List<Held>();
		// Null or empty means an empty list and counts as success.
		if (string.IsNullOrEmpty(text)) return true;
		string[] lines = text.Split('\n');
		if (lines[0] != "v1") return false;
		CultureInfo c = CultureInfo.InvariantCulture;
		for (int n = 1; n < lines.Length; n++)
		{
			string[] f = lines[n].Split('\t');
			// A name and at least one item pair still pass; anything ragged fails the whole list.
			if (f.Length < 11 || (f.Length - 9) % 2 != 0) return false;
			Held h = new Held { Id = f[0], Name = f[8] };
			// Any bad field fails the whole list rather than skipping that line.
			if (!ValidId(h.Id) || !long.TryParse(f[1], NumberStyles.Integer, c, out h.Recipient) || h.Recipient == 0 ||
			    !long.TryParse(f[2], NumberStyles.Integer, c, out h.World) || !float.TryParse(f[3], NumberStyles.Float, c, out h.X) ||
			    !float.TryParse(f[4], NumberStyles.Float, c, out h.Y) || !float.TryParse(f[5], NumberStyles.Float, c, out h.Z) ||
			    !int.TryParse(f[6], NumberStyles.Integer, c, out h.Source) || !ValidSource(h.Source) ||
			    !long.TryParse(f[7], NumberStyles.Integer, c, out h.Created)) return false;
			for (int i = 9; i < f.Length; i += 2)
			{
				if (!int.TryParse(f[i + 1], NumberStyles.Integer, c, out int amount) || !Entry(f[i], amount)) return false;
				h.Items.Add(new KeyValuePair<string, int>(f[i], amount));
			}
			// At most 64 item kinds, matching the index limit below 64.
			if (h.Items.Count == 0 || h.Items.Count > LootRules.MaxGrantEntries) return false;
			list.Add(h);
		}
		return true;
	}

	// Tabs and line breaks would unpack every later field; space keeps an unusual name legible.
	internal static string CleanName(string name)
	{
		// A missing name is stored as "a friend".
		if (string.IsNullOrEmpty(name)) return "a friend";
		StringBuilder sb = new StringBuilder(name.Length);
		foreach (char c in name) sb.Append(c == '\t' || c == '\n' || c == '\r' ? ' ' : c);
		return sb.ToString();
	}

	/// <summary>Bounds the list: the oldest goes first and is returned.</summary>
	internal static Held Trim(List<Held> list)
	{
		// Removes only one entry per call. The list is assumed to be in age order.
		if (list.Count <= MaxHeld) return null;
		Held gone = list[0];
		list.RemoveAt(0);
		return gone;
	}

	/// <summary>Grant ids already delivered, with the entries refused; an id is forgotten only after <see cref="RememberIds"/> newer ones.</summary>
	internal sealed class Delivered
	{
		private readonly List<string> order = new List<string>();
		private readonly Dictionary<string, string> refused = new Dictionary<string, string>(StringComparer.Ordinal);

		internal int Count => order.Count;

		internal bool Has(string id, out string refusedEntries) => refused.TryGetValue(id, out refusedEntries);

		internal void Add(string id, string refusedEntries)
		{
			// A repeated id is ignored and keeps its old place, so its age counts from the first
			// add.
			if (refused.ContainsKey(id)) return;
			refused[id] = refusedEntries;
			order.Add(id);
			// The 513th distinct id evicts the first.
			while (order.Count > RememberIds)
			{
				refused.Remove(order[0]);
				order.RemoveAt(0);
			}
		}

		internal string Serialize()
		{
			StringBuilder sb = new StringBuilder("v1");
			// Each entry is "id:indexes". The indexes may be empty.
			foreach (string id in order) sb.Append('\t').Append(id).Append(':').Append(refused[id]);
			return sb.ToString();
		}

		internal static bool TryParse(string text, out Delivered set)
		{
			set = new Delivered();
			if (string.IsNullOrEmpty(text)) return true;
			string[] fields = text.Split('\t');
			if (fields[0] != "v1") return false;
			for (int n = 1; n < fields.Length; n++)
			{
				int colon = fields[n].IndexOf(':');
				// The colon must sit at position 16. One bad entry refuses the whole set.
				if (colon != IdLength || !ValidId(fields[n].Substring(0, colon)) || !ValidIndexes(fields[n].Substring(colon + 1))) return false;
				// Add applies duplicates and eviction, so a saved set over 512 keeps only the
				// newest.
				set.Add(fields[n].Substring(0, colon), fields[n].Substring(colon + 1));
			}
			return true;
		}
	}

	internal sealed class Held
	{
		internal string Id = "";
		internal long Recipient;
		internal long World;
		internal float X, Y, Z;
		internal int Source;
		internal string Name = "";
		internal long Created;
		internal readonly List<KeyValuePair<string, int>> Items = new List<KeyValuePair<string, int>>();
		// Runtime only: who is trying right now, and when; never kept across a restart.
		internal long Peer;
		internal int Tries;
		internal float NextTry;
		/// <summary>Elapsed clock they have been away from the spot; -1 while not away.</summary>
		internal float AwaySince = -1;
	}
}
