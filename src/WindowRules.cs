using System;
using System.Globalization;

namespace Computer.AutoLootbag;

// The bag window's pure rules: sizes, positions, scrolling and its short texts. No game or Unity
// references; sizes are GUI units (pixels divided by the GUI scale) unless a rule says pixels.
internal static class WindowRules
{
    /// <summary>
    /// The window width: rows 774 wide, the 14-wide scroll track beside them, 18 on each side
    /// (the body is Width - 36).
    /// </summary>
    internal const float Width = 824f;

    private const float Top = 96f;           // header, switches and column line above the body
    private const float Footer = 52f;        // the footer band under the body
    private const float RowStep = 50f;       // rows 46 tall every 50
    private const float RowGap = 4f;
    private const float Strip = 18f;         // one line per left-behind bag, at most three
    private const int MaxStrips = 3;
    private const float Empty = 104f;        // "Your loot bag is empty." at +26 and its second line ending at +78, 26 below
    private const float Margin = 24f;        // kept free at every screen edge
    private const float Gap = 16f;           // between the docked window and what it docks to
    private const float ReferenceHeight = 1080f;
    private const float MinScale = 0.25f;
    private const float MinThumb = 24f;
    private const int QolWaitFrames = 10;

    // The layout is made for a 1080-unit-high screen; smaller only so the window plus a margin fits.
    // A height of 0 or less asks nothing of the screen's height. Never below 0.25, so units stay finite.
    internal static float WindowScale(float screenWidth, float screenHeight, float width, float height)
    {
        float scale = screenHeight / ReferenceHeight;
        if (width > 0f) scale = Math.Min(scale, screenWidth / (width + 2f * Margin));
        if (height > 0f) scale = Math.Min(scale, screenHeight / (height + 2f * Margin));
        // Written as a negation so a NaN or a zero-sized screen falls to the floor.
        return !(scale >= MinScale) ? MinScale : scale;
    }

    // Docked, the height follows the room left beside the inventory, so only the width has to fit.
    internal static float Scale(float screenWidth, float screenHeight) => WindowScale(screenWidth, screenHeight, Width, 0f);

    // Screen pixels per unit of the game's inventory panel; 1 when the panel has no usable size.
    internal static float PanelScale(float panelPixels, float panelUnits)
    {
        float scale = panelPixels / panelUnits;
        return scale > 0f && !float.IsInfinity(scale) ? scale : 1f;
    }

    // Rows 46 tall every 50, so the last one ends at the bottom; an empty bag keeps room for its two lines.
    internal static float Content(int rows) => rows <= 0 ? Empty : rows * RowStep - RowGap;

    internal static float StripsHeight(int strips) => Math.Max(0, Math.Min(strips, MaxStrips)) * Strip;

    // Content plus header and footer, never shorter than the empty bag's window, and never taller than
    // the screen less a margin at top and bottom (the screen wins).
    internal static float WindowHeight(float content, float screenHeight)
        => Math.Max(0f, Math.Min(Math.Max(content + Top + Footer, Top + Footer + Empty), screenHeight - 2f * Margin));

    // The scrolling body: from +96 to the footer, 52 above the window's bottom.
    internal static float ViewHeight(float windowHeight) => Math.Max(0f, windowHeight - Top - Footer);

    // 0 at the top, content - view at the bottom; 0 whenever everything fits. NaN counts as the top.
    internal static float ClampScroll(float scroll, float content, float view)
    {
        float most = Math.Max(0f, content - view);
        if (!(scroll > 0f)) return 0f;
        return Math.Min(scroll, most);
    }

    // The thumb is to the track what the view is to the content, at least 24 and at most the track;
    // 0 when everything fits (no bar is drawn).
    internal static float ThumbLength(float content, float view)
    {
        if (!(view > 0f) || !(content > view)) return 0f;
        return Math.Min(view, Math.Max(MinThumb, view * view / content));
    }

    // Where the thumb starts below the track's top: the inverse of Draw's drag, which maps the thumb's
    // travel (view - thumb) onto the scroll range (content - view).
    internal static float ThumbOffset(float scroll, float content, float view)
    {
        float range = content - view;
        if (!(range > 0f)) return 0f;
        return ClampScroll(scroll, content, view) / range * (view - ThumbLength(content, view));
    }

    // Pixels: under the inventory panel, its button line (gapY + lineHeight in panel units) and a gap.
    internal static float DockTopUnderInventory(float panelBottom, float lineScale, float gapY, float lineHeight)
        => panelBottom + (gapY + lineHeight + Gap) * lineScale;

    // Room under the panel for at least the empty bag's window, with the bottom margin kept.
    internal static bool DockFits(float top, float screenHeight) => top + Top + Footer + Empty <= screenHeight - Margin;

    // The window's height under the panel: as tall as its content wants, down to the bottom margin at most.
    internal static float DockHeight(float content, float top, float screenHeight)
        => Math.Max(0f, Math.Min(WindowHeight(content, screenHeight), screenHeight - Margin - top));

    // Left-aligned with the panel, moved left to end a gap before the crafting panel's edge
    // (float.MaxValue: nothing in the way), then kept on screen; the left edge wins.
    internal static float DockUnderX(float panelX, float obstacleLeft, float screenWidth)
    {
        float x = panelX;
        if (obstacleLeft - Gap - Width < x) x = obstacleLeft - Gap - Width;
        if (x > screenWidth - Margin - Width) x = screenWidth - Margin - Width;
        return !(x >= Margin) ? Margin : x;
    }

    // Without room under the panel the window stands at the screen's right edge.
    internal static float DockX(float screenWidth) => Math.Max(Margin, screenWidth - Margin - Width);

    // Level with the anchor, moved up to keep the bottom margin; the top margin wins over the bottom.
    internal static float DockY(float anchorY, float windowHeight, float screenHeight)
    {
        float y = anchorY;
        if (!(y <= screenHeight - Margin - windowHeight)) y = screenHeight - Margin - windowHeight;
        return !(y >= Margin) ? Margin : y;
    }

    // The host's line exists but has not reported a position yet: wait a few frames after the
    // inventory opens rather than draw the buttons where its own line is about to be.
    internal static bool WaitForQol(bool found, bool has, int framesSinceOpened) => found && !has && framesSinceOpened < QolWaitFrames;

    // Pixels: after the host's line when it reported a position on screen this frame, else at the
    // panel's left edge. The host being installed alone does not move the start: with its line off
    // or off screen only its gap is reused, and the caller applies that.
    internal static float LineStartX(float panelX, bool qolKnown, bool qolFound, bool qolHas, float nextX)
        => qolFound && qolHas && nextX > 0f && !float.IsInfinity(nextX) ? nextX : panelX;

    // To whole device pixels (value * scale + offset) and back to units; a scale of 0 or less counts as 1.
    // Half a pixel rounds up, so two edges at the same spot always land on the same pixel.
    internal static float Snap(float value, float scale, float offset)
    {
        if (!(scale > 0f)) scale = 1f;
        return ((float)Math.Floor(value * scale + offset + 0.5f) - offset) / scale;
    }

    // The largest size from start down to min whose measure fits the room, else min.
    internal static int FitFont(Func<int, float> measure, float room, int start, int min)
    {
        for (int size = start; size >= min; size--)
            if (measure(size) <= room) return size;
        return min;
    }

    // The header line; soonestSeconds is long.MaxValue when nothing in the bag expires.
    internal static string Summary(int kinds, int pieces, long soonestSeconds)
    {
        if (kinds <= 0) return "Empty";
        return LootRules.Number(kinds) + (kinds == 1 ? " kind, " : " kinds, ") + LootRules.Number(pieces) + (pieces == 1 ? " piece" : " pieces")
               + (soonestSeconds == long.MaxValue ? "; nothing expires" : "; next expires in " + LootRules.TimeLeft(soonestSeconds));
    }

    // The inventory button's badge: kinds, and the soonest expiry when anything expires; empty for an empty bag.
    internal static string Badge(int kinds, long soonestSeconds)
    {
        if (kinds <= 0) return "";
        return LootRules.Number(kinds) + (soonestSeconds == long.MaxValue ? "" : " (" + LootRules.TimeLeft(soonestSeconds) + ")");
    }

    // The third strip when more than three bags are left: the count of the rest.
    internal static string MoreStrips(int bags) => "Left at your bodies: " + LootRules.Number(bags) + (bags == 1 ? " more bag" : " more bags");

    internal static string UseLabel(bool on) => on ? "Bag on" : "Bag off";

    internal static string ShareLabel(bool sharing) => sharing ? "Sharing loot" : "Not sharing";

    // The feed line after the sharing switch. The caller passes the old "Do not share", so
    // wasKeeping true means the player shares from now on.
    internal static string ShareNote(bool wasKeeping) => wasKeeping
        ? "Sharing on: loot you earn is split with nearby players"
        : "Sharing off: loot you earn stays in your own bag";

    // The footer's key hint: the bag key closes either window, Escape only the floating one.
    internal static string KeyHint(string key, bool docked)
    {
        bool bound = !string.IsNullOrEmpty(key) && key != "None";
        if (docked) return bound ? key + ": close" : "";
        return bound ? key + " or Esc: close" : "Esc: close";
    }

    // Rare items ask twice: the first question says so, the second says it is the last one.
    internal static string DeleteQuestion(string amount, bool rare, int step)
    {
        if (!rare) return "Delete all " + amount + "? This cannot be undone.";
        return step <= 0
            ? "Delete all " + amount + "? Rare item: you will be asked twice."
            : "Rare item, second check: delete all " + amount + " for good?";
    }

    // Under the name when only part of the stack can be converted.
    internal static string EligibleNote(int pieces) => LootRules.Number(pieces) + (pieces == 1 ? " piece eligible" : " pieces eligible");

    internal static string RowAzothLabel(long azoth) => "Convert: " + Number(azoth) + " Azoth";

    internal static string BulkAzothLabel(long azoth) => "Convert all: " + Number(azoth) + " Azoth";

    // LootRules.Number for Azoth, which is counted in a long.
    private static string Number(long value)
        => value >= int.MinValue && value <= int.MaxValue ? LootRules.Number((int)value) : value.ToString("#,0", CultureInfo.InvariantCulture);
}
