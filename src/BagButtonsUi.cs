/*
 * Builds once, and then lays out again on every Place, a small overlay under the inventory root.
 * It holds a bag button with emblem, label and badge, plus an on/off switch, all placed from
 * screen Rects that the caller passes with the origin top-left and y pointing down. Place maps
 * those Rects into the parent's local space and scales every child by k, the ratio of local height
 * to screen height. It also keeps the overlay behind the split dialog, or hides it when it cannot
 * be kept behind. Button listeners only set flags, which the caller reads and clears through the
 * two Take methods.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Computer.AutoLootbag;

// The two bag-level buttons, sharing one edge box (#6 / #18).
//
//   [ 💰  Loot bag        [ off  (o) ]
//     ^---- bag edge + fill ----^   ^-^ switch edge
internal static class BagButtonsUi {
    private static RectTransform root;
    private static Image bagEdge, bagFill, useEdge, useFill, track, knob;
    private static RawImage emblem;
    private static TMP_Text label, badgeText;
    private static Sprite round;
    private static bool bagClicked, switchClicked;
    private static bool splitWasOpen;
    private static float nextSplitLog;

    internal static bool SplitOpen {
        // Both null checks are kept. The first catches a real null and the second Unity's
        // destroyed-object case.
        get { InventoryGui ig = InventoryGui.instance; return ig != null && ig && ig.m_splitDialog && ig.m_splitDialog.IsActive; }
    }

    /// <summary>
    /// Clears the click flags too, so a click made before hiding is not reported after showing.
    /// </summary>
    internal static void Hide() { if (root && root.gameObject.activeSelf) root.gameObject.SetActive(false); bagClicked = switchClicked = false; splitWasOpen = false; }
    /// <summary>
    /// Read-and-clear, so each click is reported only once.
    /// </summary>
    internal static bool TakeBagClick() { bool c = bagClicked; bagClicked = false; return c; }
    internal static bool TakeSwitchClick() { bool c = switchClicked; switchClicked = false; return c; }

    internal static void Place(Rect bag, Rect use, float unit, bool highlight, bool on, string badge, bool urgent) {
        InventoryGui ig = InventoryGui.instance;
        // Prefers m_inventoryRoot and falls back to the player panel's parent. The as casts give
        // null when either is not a RectTransform.
        RectTransform parent = ig ? ig.m_inventoryRoot as RectTransform ?? ig.m_player.parent as RectTransform : null;
        if (!parent) { Hide(); return; }
        if (!root) Build(parent);
        else if (root.parent != parent) root.SetParent(parent, false);
        SplitDialog sd = ig.m_splitDialog;
        Transform top = sd ? sd.transform : null;
        while (top && top.parent != parent) top = top.parent;
        bool below = top;
        // A lower sibling index draws earlier. Taking the dialog's index places the overlay just
        // behind it.
        if (below && root.GetSiblingIndex() > top.GetSiblingIndex()) root.SetSiblingIndex(top.GetSiblingIndex());
        bool split = SplitOpen;
        // Logs only when the dialog opens, and at most once per second.
        if (split && !splitWasOpen && Time.unscaledTime >= nextSplitLog) {
            nextSplitLog = Time.unscaledTime + 1f;
            Plugin.Diag("inventory footer", ("key", "split"), ("result", below ? "behind dialog" : "hidden for dialog"));
        }
        splitWasOpen = split;
        // An open dialog that cannot be ordered against the overlay gets the overlay hidden
        // instead of drawn over it.
        if (split && !below) { root.gameObject.SetActive(false); return; }
        // Turning off the edges' raycasts stops both buttons from taking clicks while the dialog
        // is open.
        bagEdge.raycastTarget = useEdge.raycastTarget = !split;

        Canvas canvas = parent.GetComponentInParent<Canvas>();
        Camera cam = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        // One screen box covers both buttons, from the bag's top-left to the switch's right edge
        // and the lower of the two bottoms.
        Rect area = Rect.MinMaxRect(bag.x, bag.y, use.xMax, Mathf.Max(bag.yMax, use.yMax));
        // Screen points count y up from the bottom, so y is flipped. With Screen.height 1080 and
        // area.y 900, the point's y is 180.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, new Vector2(area.x, Screen.height - area.y), cam, out Vector2 a0);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, new Vector2(area.xMax, Screen.height - area.yMax), cam, out Vector2 a1);
        // Anchoring at the parent's pivot makes anchoredPosition equal the local point found
        // above.
        root.anchorMin = root.anchorMax = parent.pivot;
        root.pivot = new Vector2(0, 1);
        root.anchoredPosition = a0;
        // Local y grows upward, so the height is top minus bottom.
        root.sizeDelta = new Vector2(a1.x - a0.x, a0.y - a1.y);
        // Local units per screen pixel. A 60-pixel area that maps to 30 local units gives k = 0.5,
        // and a zero-height area falls back to 1.
        float k = area.height > 0 ? root.sizeDelta.y / area.height : 1f;
        float refPpu = canvas ? canvas.rootCanvas.referencePixelsPerUnit : 100f;

        Vector2 mouse = ZInput.pointerPosition;
        // Tested before Paint moves the edges, so hover uses the layout left by the previous Place
        // call.
        bool bagHover = RectTransformUtility.RectangleContainsScreenPoint(bagEdge.rectTransform, mouse, cam);
        bool switchHover = RectTransformUtility.RectangleContainsScreenPoint(useEdge.rectTransform, mouse, cam);
        Paint(bagEdge, bagFill, bag, bagHover || highlight, ref area, k, unit, refPpu);
        Paint(useEdge, useFill, use, switchHover, ref area, k, unit, refPpu);

        // Emblem + title, sharing the footer's headline size and ivory.
        float h = bag.height / unit;
        // Sizes in unit steps. With h 40, the emblem is 34 units square.
        float emblemSize = h - 6;                       // #20: fills the footer, no longer dwarfed by the label
        Texture2D img = BagGui.Emblem;
        emblem.texture = img;
        emblem.enabled = img != null;
        FitRect(emblem, new Rect(bag.x + 8 * unit, bag.y + 3 * unit, emblemSize * unit, emblemSize * unit), ref area, k);
        label.fontSize = BagGui.QolLine.Font * unit * k;
        label.color = BagGui.Text;
        // The label starts after the emblem when there is one, otherwise 12 units in.
        FitRect(label, new Rect(bag.x + (img != null ? emblemSize + 14 : 12) * unit, bag.y, 100 * unit, bag.height), ref area, k);
        badgeText.text = badge;
        badgeText.fontSize = 14f * unit * k;
        badgeText.color = urgent ? BagGui.Warn : BagGui.Muted;
        FitRect(badgeText, new Rect(bag.xMax - 82 * unit, bag.y, 72 * unit, bag.height), ref area, k);

        // Switch button (#6): green-over-grey supplied kit, gold/grey fallback.
        float sh = Mathf.Min(22, h - 10), sw = sh * 54f / 28f, knobSize = sh - 6;
        Rect sr = new Rect(use.center.x - sw * unit / 2, use.center.y - sh * unit / 2, sw * unit, sh * unit);
        Color tint = switchHover ? new Color(1f, 0.93f, 0.78f, 1f) : Color.white;
        Skin(track, on ? "switch_track_on" : "switch_track_off", on ? BagGui.Gold : BagGui.ButtonFlat, tint);
        Skin(knob, on ? "switch_knob_on" : "switch_knob_off", on ? BagGui.Text : BagGui.Muted, tint);
        track.pixelsPerUnitMultiplier = knob.pixelsPerUnitMultiplier = 1;
        FitRect(track, sr, ref area, k);
        // The knob sits at the right end when on and the left end when off, with a 3-unit inset.
        FitRect(knob, new Rect(on ? sr.xMax - (knobSize + 3) * unit : sr.x + 3 * unit, sr.y + 3 * unit, knobSize * unit, knobSize * unit), ref area, k);
        // Only the fallback sprite is rescaled, so its 32-pixel corners span half the track height
        // and make a pill. With refPpu 100, sh 22 and unit and k of 1, this is 32/11, about 2.91.
        if (track.sprite == round) track.pixelsPerUnitMultiplier = 32 * refPpu / 100f / Mathf.Max(0.01f, sh / 2 * unit * k);
        if (knob.sprite == round) knob.pixelsPerUnitMultiplier = 32 * refPpu / 100f / Mathf.Max(0.01f, knobSize / 2 * unit * k);

        if (!root.gameObject.activeSelf) root.gameObject.SetActive(true);
    }

    // Supplied art is solid. The captured switch transition has no alpha anywhere,
    // so it tiles exactly like procedural 32px corners and cannot double-draw.
    private static void Skin(Image image, string kit, Color flat, Color tint) {
        Sprite sprite = BagGui.Kit(kit);
        // With no kit sprite, the rounded fallback shows the flat colour times tint. A kit sprite
        // keeps its own colours under the tint alone.
        image.sprite = sprite ? sprite : round;
        image.type = Image.Type.Sliced;
        image.color = sprite ? tint : flat * tint;
    }

    private static void Build(RectTransform parent) {
        if (!round) {
            Texture2D tex = BagGui.Rounded();
            // 32-pixel borders on all four sides let sliced images keep round corners at any size.
            round = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect, new Vector4(32, 32, 32, 32));
            round.hideFlags = HideFlags.HideAndDontSave;
        }
        root = new GameObject("ComputerAutoLootbag_Buttons", typeof(RectTransform)).GetComponent<RectTransform>();
        root.SetParent(parent, false);
        // The first text under the parent, inactive ones included, supplies the font and material.
        // Without one, TMP defaults stay.
        TMP_Text vanilla = parent.GetComponentInChildren<TMP_Text>(true);    // vanilla Del. (#12) -- the game font.
        bagEdge = NewImage("BagEdge", true); bagFill = NewImage("BagFill", false);
        emblem = NewChild("Emblem", typeof(RawImage)).GetComponent<RawImage>(); emblem.raycastTarget = false;
        label = NewText("Label", vanilla, TextAlignmentOptions.Left); label.text = "Loot bag"; label.fontStyle = FontStyles.Bold;
        badgeText = NewText("Badge", vanilla, TextAlignmentOptions.Right);
        useEdge = NewImage("SwitchEdge", true); useFill = NewImage("SwitchFill", false);
        track = NewImage("Track", false); knob = NewImage("Knob", false);
        // Only the edges take clicks. The fills drawn over them have raycasts off, so clicks pass
        // through to the edges.
        Clickable(bagEdge, () => bagClicked = true);
        Clickable(useEdge, () => switchClicked = true);
    }

    private static GameObject NewChild(string name, System.Type graphic) {
        GameObject go = new GameObject(name, typeof(RectTransform), graphic);
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(root, false);
        rt.pivot = new Vector2(0, 1);
        rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
        return go;
    }

    private static Image NewImage(string name, bool raycast) {
        Image img = NewChild(name, typeof(Image)).GetComponent<Image>();
        img.sprite = round;
        img.type = Image.Type.Sliced;
        img.raycastTarget = raycast;
        return img;
    }

    // Inherits the game's resolved UI TMP (Norse), wrapping off so a shortened label
    // can never wrap to two lines (#7, #15).
    private static TMP_Text NewText(string name, TMP_Text vanilla, TextAlignmentOptions align) {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // The object stays inactive while the text component is set up and is switched on only at
        // the end.
        go.SetActive(false);
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(root, false);
        rt.pivot = new Vector2(0, 1);
        rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
        TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
        if (vanilla) {
            t.font = vanilla.font;
            t.fontSharedMaterial = vanilla.fontSharedMaterial;
        }
        t.alignment = align;
        t.textWrappingMode = TextWrappingModes.NoWrap;
        t.overflowMode = TextOverflowModes.Overflow;
        t.raycastTarget = false;
        go.SetActive(true);
        return t;
    }

    private static void Clickable(Image target, UnityAction click) {
        Button b = target.gameObject.AddComponent<Button>();
        b.targetGraphic = target;
        // Hover colours come from Paint, so the Button has no visual transition and no keyboard
        // navigation.
        b.transition = Selectable.Transition.None;
        Navigation n = b.navigation; n.mode = Navigation.Mode.None; b.navigation = n;
        b.onClick.AddListener(click);
    }

    private static void FitRect(Graphic g, Rect screen, ref Rect area, float k) {
        RectTransform rt = g.rectTransform;
        // Offsets from the area's top-left are scaled by k. y is negated because children pivot
        // top-left while local y grows upward.
        rt.anchoredPosition = new Vector2((screen.x - area.x) * k, -(screen.y - area.y) * k);
        rt.sizeDelta = new Vector2(screen.width * k, screen.height * k);
    }

    // The two slices must meet exactly for the cut between them to be invisible (#18).
    private static void Paint(Image edge, Image fill, Rect screen, bool hover, ref Rect area, float k, float unit, float refPpu) {
        // Maps the 32-pixel corner to ControlRadius units. Edge and fill share this value so their
        // curves line up.
        float ppm = 32f * refPpu / 100f / Mathf.Max(0.01f, BagGui.ControlRadius * unit * k);
        edge.pixelsPerUnitMultiplier = fill.pixelsPerUnitMultiplier = ppm;
        FitRect(edge, screen, ref area, k);
        // The fill is inset one screen pixel on each side, leaving a one-pixel edge ring.
        FitRect(fill, new Rect(screen.x + 1, screen.y + 1, screen.width - 2, screen.height - 2), ref area, k);
        edge.color = BagGui.ControlEdge;
        fill.color = hover ? Color.Lerp(BagGui.ButtonFlat, Color.white, .06f) : BagGui.ButtonFlat;
    }
}
