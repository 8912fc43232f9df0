/*
 * Shows an on-screen warning when the bag's soonest expiring batch is five minutes or less away.
 * ExpiryWarningRules.Next finds the earliest expiry time among items that can expire. It returns
 * the seconds left and every item that shares that time. ExpiryWarning.Tick calls it at most ten
 * times a second, hides the panel while the HUD is hidden or a menu is open, builds the panel on
 * first need through Ensure, and places it just below a message feed. Dispose destroys the panel
 * so the next Ensure builds it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Computer.AutoLootbag;

internal sealed class ExpiryNotice
{
	internal readonly long Seconds;
	internal readonly List<KeyValuePair<string, int>> Items;

	internal ExpiryNotice(long seconds, List<KeyValuePair<string, int>> items)
	{
		Seconds = seconds;
		Items = items;
	}

	/// <summary>
	/// Minutes and zero-padded seconds, e.g. 125 gives "2:05".
	/// </summary>
	internal string Countdown => (Seconds / 60).ToString(CultureInfo.InvariantCulture) + ":" + (Seconds % 60).ToString("00", CultureInfo.InvariantCulture);
}

internal static class ExpiryWarningRules
{
	/// <summary>
	/// 300 seconds; WarnMinutes only switches the warning on or off here, it does not change this
	/// limit.
	/// </summary>
	internal const int FinalSeconds = 5 * 60;
	internal const int FontMultiplier = 3;

	internal static ExpiryNotice Next(BagModel bag, bool enabled, Func<string, bool> neverExpires)
	{
		if (!enabled || bag == null) return null;
		long first = long.MaxValue;
		// long.MaxValue marks that no expiring batch was found, and items without batches are
		// skipped.
		foreach (BagItem item in bag.Items.Values) if (!neverExpires(item.Name) && item.Batches.Count > 0 && item.Soonest < first) first = item.Soonest;
		if (first == long.MaxValue) return null;
		// The clock is floored and the result clamped at zero, e.g. first 1000 and Clock 899.7
		// give 101; an overdue batch shows 0:00.
		long remaining = Math.Max(0, first - (long)Math.Floor(bag.Clock));
		if (remaining > FinalSeconds) return null;
		List<KeyValuePair<string, int>> items = new List<KeyValuePair<string, int>>();
		// Every item tied on the earliest time is listed, with the amount from its soonest batch.
		foreach (BagItem item in bag.Items.Values) if (!neverExpires(item.Name) && item.Soonest == first) items.Add(new KeyValuePair<string, int>(item.Name, bag.SoonestAmount(item.Name)));
		// The ordinal sort keeps Items[0] the same across ticks, so the named item does not
		// flicker.
		items.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.Ordinal));
		return new ExpiryNotice(remaining, items);
	}
}

internal static class ExpiryWarning
{
	private static GameObject root;
	private static RectTransform rect;
	private static RectTransform feed;
	private static TMP_Text title;
	private static TMP_Text detail;
	/// <summary>
	/// Labels are rewritten only when the combined text differs from this.
	/// </summary>
	private static string shown = "";
	private static float nextUpdate;
	private static float nextFeedSearch;
	/// <summary>
	/// Reused by GetWorldCorners on each tick.
	/// </summary>
	private static readonly Vector3[] corners = new Vector3[4];

	internal static void Tick()
	{
		if (Time.unscaledTime < nextUpdate) return;
		nextUpdate = Time.unscaledTime + 0.1f;
		Player player = Player.m_localPlayer;
		bool visible = player && !player.IsDead() && Hud.instance && Hud.instance.IsVisible() && !InventoryGui.IsVisible() && !BagWindow.IsOpen && !Minimap.IsOpen() && !Menu.IsVisible() && !StoreGui.IsVisible() && !Console.IsVisible();
		ExpiryNotice notice = visible ? ExpiryWarningRules.Next(BagStore.Bag, Plugin.Expires.Value && Plugin.WarnExpiry.Value && Plugin.WarnMinutes.Value > 0, RareItems.NeverExpires) : null;
		if (notice == null)
		{
			if (root && root.activeSelf) root.SetActive(false);
			return;
		}
		// Ensure fails until the HUD, the message text and a canvas exist; a later tick retries.
		if (!Ensure()) return;
		FindFeed();
		TMP_Text source = MessageHud.instance ? MessageHud.instance.m_messageText : null;
		RectTransform target = feed ? feed : source ? source.rectTransform : null;
		if (!target) { root.SetActive(false); return; }
		target.GetWorldCorners(corners);
		RectTransform parent = (RectTransform)rect.parent;
		// corners[0] is the target's bottom-left, and with the panel's top-left pivot the panel
		// hangs below the feed.
		Vector3 local = parent.InverseTransformPoint(corners[0]);
		bool namedFeed = feed;
		// Target scale relative to the canvas, never below 0.25.
		float rootScale = Mathf.Max(0.25f, Mathf.Abs(target.lossyScale.x / parent.lossyScale.x));
		float sourceSize = namedFeed ? 14f : source ? source.fontSize : 14f;
		float width = Mathf.Min(parent.rect.width - 24f, 900f * rootScale);
		float height = sourceSize * ExpiryWarningRules.FontMultiplier * 2.5f * rootScale + 20f;
		float x = Mathf.Clamp(local.x, parent.rect.xMin + 12f, parent.rect.xMax - width - 12f);
		// The lower bound keeps the panel's bottom edge 12 units above the canvas bottom.
		float y = Mathf.Clamp(local.y - 8f, parent.rect.yMin + height + 12f, parent.rect.yMax - 12f);
		// Anchors sit at the parent's center, so the position is taken from that center.
		rect.anchoredPosition = new Vector2(x - parent.rect.center.x, y - parent.rect.center.y);
		rect.sizeDelta = new Vector2(width, height);
		// e.g. a 14-point source at scale 1 gives 42 points.
		title.fontSize = detail.fontSize = sourceSize * ExpiryWarningRules.FontMultiplier * rootScale;
		string countdown = "Next batch expires in " + notice.Countdown;
		string item = Feed.Display(notice.Items[0].Key);
		// e.g. three tied items read "N name + 2 other kinds (next batch)".
		string line = LootRules.Number(notice.Items[0].Value) + " " + item + (notice.Items.Count > 1 ? " + " + (notice.Items.Count - 1) + " other kinds" : "") + " (next batch)";
		string text = countdown + "\n" + line;
		if (text != shown)
		{
			shown = text;
			title.text = countdown;
			detail.text = line;
		}
		if (!root.activeSelf) root.SetActive(true);
	}

	private static void FindFeed()
	{
		// Searches at most every two seconds until the feed is found, then keeps it until Dispose.
		if (feed || Time.unscaledTime < nextFeedSearch) return;
		nextFeedSearch = Time.unscaledTime + 2f;
		Hud hud = Hud.instance;
		if (!hud || !hud.m_rootObject) return;
		foreach (RectTransform candidate in hud.m_rootObject.GetComponentsInChildren<RectTransform>(true))
			if (candidate.name == "CQOL_MessageFeed") { feed = candidate; return; }
	}

	private static bool Ensure()
	{
		// Unity's null check treats destroyed objects as missing, so a destroyed panel is rebuilt.
		if (root && rect && title && detail) return true;
		Hud hud = Hud.instance;
		TMP_Text source = MessageHud.instance ? MessageHud.instance.m_messageText : null;
		if (!hud || !hud.m_rootObject || !source) return false;
		Canvas canvas = hud.m_rootObject.GetComponentInParent<Canvas>();
		if (!canvas) return false;
		root = new GameObject("ComputerAutoLootbag_ExpiryWarning", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
		// The panel starts hidden; Tick shows it only after sizing and placing it.
		root.SetActive(false);
		root.layer = canvas.gameObject.layer;
		rect = (RectTransform)root.transform;
		rect.SetParent(canvas.transform, false);
		rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
		rect.pivot = new Vector2(0f, 1f);
		CanvasGroup group = root.GetComponent<CanvasGroup>();
		// The panel takes no clicks.
		group.blocksRaycasts = false;
		group.interactable = false;
		Image background = root.GetComponent<Image>();
		background.color = new Color(0.04f, 0.025f, 0.025f, 0.9f);
		background.raycastTarget = false;
		// The countdown fills the upper half, and the item line fills the lower half.
		title = Text("Countdown", new Vector2(0f, 0.5f), Vector2.one, source);
		detail = Text("Next expiry", Vector2.zero, new Vector2(1f, 0.5f), source);
		// Cleared so the new labels receive text on the next tick.
		shown = "";
		return true;
	}

	private static TMP_Text Text(string name, Vector2 min, Vector2 max, TMP_Text source)
	{
		// Uses root and rect, so it must run after Ensure sets them.
		GameObject label = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI)) { layer = root.layer };
		label.transform.SetParent(rect, false);
		TextMeshProUGUI text = label.GetComponent<TextMeshProUGUI>();
		text.font = source.font;
		text.color = BagGui.Danger;
		text.fontStyle = FontStyles.Bold;
		text.alignment = TextAlignmentOptions.MidlineLeft;
		text.richText = false;
		text.textWrappingMode = TextWrappingModes.NoWrap;
		text.overflowMode = TextOverflowModes.Ellipsis;
		text.raycastTarget = false;
		RectTransform child = text.rectTransform;
		child.anchorMin = min;
		child.anchorMax = max;
		child.offsetMin = new Vector2(12f, 4f);
		child.offsetMax = new Vector2(-12f, -4f);
		return text;
	}

	internal static void Dispose()
	{
		if (root) UnityEngine.Object.Destroy(root);
		// The references are cleared even if root was already destroyed, so Ensure builds a fresh
		// panel.
		root = null;
		feed = null;
		rect = null;
		detail = null;
		title = null;
		shown = "";
	}
}
