/*
 * Unit-tests the pure layout and text rules of the bag window by calling WindowRules directly,
 * with no game running: scroll clamping and thumb geometry, scale and height against the screen,
 * docking beside or under the inventory, pixel snapping, font fitting, and the summary, badge and
 * delete texts. The cases fix edge inputs such as NaN, zero and negative counts, so the expected
 * values serve as the rules' contract.
 */
using Computer.AutoLootbag;
using Xunit;

namespace Tests;

public class WindowRulesTests
{
    // BagWindow.Draw's drag: the thumb centred on the mouse.
    private static float Drag(float mouseBelowTrackTop, float content, float view)
    {
        float thumb = WindowRules.ThumbLength(content, view);
        return WindowRules.ClampScroll((mouseBelowTrackTop - thumb / 2f) / System.Math.Max(1f, view - thumb) * (content - view), content, view);
    }

    /// <summary>
    /// NaN clamps to 0 like a negative scroll, and content shorter than the view allows no scroll
    /// at all.
    /// </summary>
    [Theory]
    [InlineData(-5f, 1000f, 400f, 0f)]
    [InlineData(float.NaN, 1000f, 400f, 0f)]
    [InlineData(120f, 1000f, 400f, 120f)]
    [InlineData(5000f, 1000f, 400f, 600f)]
    [InlineData(50f, 300f, 400f, 0f)]
    public void ScrollClampsToTopAndBottom(float scroll, float content, float view, float expected)
        => Assert.Equal(expected, WindowRules.ClampScroll(scroll, content, view));

    /// <summary>
    /// The thumb is view squared over content, 400 * 400 / 1000 = 160, with a floor of 24 that
    /// never exceeds the view (10 for a view of 10), and 0 when content fits or the view is zero.
    /// </summary>
    [Theory]
    [InlineData(300f, 400f, 0f)]
    [InlineData(400f, 400f, 0f)]
    [InlineData(1000f, 0f, 0f)]
    [InlineData(1000f, 400f, 160f)]
    [InlineData(100000f, 400f, 24f)]
    [InlineData(1000f, 10f, 10f)]
    public void ThumbLengthIsProportionalWithinBounds(float content, float view, float expected)
        => Assert.Equal(expected, WindowRules.ThumbLength(content, view));

    [Fact]
    public void ThumbTravelsTheTrackAndFollowsTheDrag()
    {
        float content = 1000f, view = 400f, thumb = WindowRules.ThumbLength(content, view);
        Assert.Equal(0f, WindowRules.ThumbOffset(0f, content, view));
        // The offset runs from 0 to view minus thumb, so offset plus thumb reaches the view at the
        // bottom, and a scroll past the end is clamped first.
        Assert.Equal(view, WindowRules.ThumbOffset(content - view, content, view) + thumb, 3);
        Assert.Equal(view, WindowRules.ThumbOffset(9999f, content, view) + thumb, 3);
        Assert.Equal(0f, WindowRules.ThumbOffset(50f, 300f, view));
        // Drag followed by ThumbOffset returns the thumb's top at the mouse minus half the thumb,
        // within three decimals.
        foreach (float mouse in new[] { 100f, 200f, 300f })
            Assert.Equal(mouse - thumb / 2f, WindowRules.ThumbOffset(Drag(mouse, content, view), content, view), 3);
        Assert.Equal(content - view, Drag(view, content, view));
    }

    [Theory]
    [InlineData(1920f, 1080f, 40)]
    [InlineData(1280f, 720f, 3)]
    [InlineData(800f, 1200f, 200)]
    [InlineData(3840f, 2160f, 0)]
    public void WindowFitsTheScreen(float screenWidth, float screenHeight, int rows)
    {
        // Two strips are added to the rows. The scale comes from the window height at a 1080
        // reference, and the height is then recomputed in scaled units, so the window plus a 48
        // margin must fit both screen sides within 0.01.
        float content = WindowRules.Content(rows) + WindowRules.StripsHeight(2);
        float scale = WindowRules.WindowScale(screenWidth, screenHeight, WindowRules.Width, WindowRules.WindowHeight(content, 1080f));
        float height = WindowRules.WindowHeight(content, screenHeight / scale);
        Assert.True((WindowRules.Width + 48f) * scale <= screenWidth + 0.01f);
        Assert.True((height + 48f) * scale <= screenHeight + 0.01f);
        Assert.True((WindowRules.Width + 48f) * WindowRules.Scale(screenWidth, screenHeight) <= screenWidth + 0.01f);
    }

    [Fact]
    public void HeightsFollowRowsAndTheEmptyBag()
    {
        // Its second line ends at +78.
        Assert.True(WindowRules.Content(0) >= 78f);
        Assert.Equal(WindowRules.Content(0), WindowRules.ViewHeight(WindowRules.WindowHeight(WindowRules.Content(1), 1080f)));
        // Three rows need 146 and are shown whole, while 500 rows are capped at the screen height
        // minus the 48 margin.
        Assert.Equal(146f, WindowRules.Content(3));
        Assert.Equal(WindowRules.Content(3), WindowRules.ViewHeight(WindowRules.WindowHeight(WindowRules.Content(3), 1080f)));
        Assert.Equal(1080f - 48f, WindowRules.WindowHeight(WindowRules.Content(500), 1080f));
        // Zero or NaN screen sizes fall back to a scale of 0.25 instead of zero or NaN.
        Assert.Equal(0.25f, WindowRules.WindowScale(0f, 0f, WindowRules.Width, 0f));
        Assert.Equal(0.25f, WindowRules.WindowScale(float.NaN, float.NaN, WindowRules.Width, 500f));
        Assert.Equal(54f, WindowRules.StripsHeight(5));
        // A negative strip count gives 0 rather than a negative height.
        Assert.Equal(0f, WindowRules.StripsHeight(-1));
    }

    /// <summary>
    /// Pixels over units, 900 / 600 = 1.5, and a zero on either side falls back to 1.
    /// </summary>
    [Theory]
    [InlineData(900f, 600f, 1.5f)]
    [InlineData(0f, 600f, 1f)]
    [InlineData(900f, 0f, 1f)]
    public void PanelScaleFallsBackToOne(float pixels, float units, float expected)
        => Assert.Equal(expected, WindowRules.PanelScale(pixels, units));

    /// <summary>
    /// A panel clear of the obstacle keeps its x; otherwise x is limited to the range DockX gives,
    /// 1072 at most on a 1920 screen and 24 at least.
    /// </summary>
    [Theory]
    [InlineData(100f, float.MaxValue, 1920f, 100f)]
    [InlineData(500f, 1200f, 1920f, 360f)]
    [InlineData(1500f, float.MaxValue, 1920f, 1072f)]
    [InlineData(100f, 500f, 1920f, 24f)]
    public void DockUnderXAvoidsTheObstacleAndStaysOnScreen(float panelX, float obstacle, float screenWidth, float expected)
        => Assert.Equal(expected, WindowRules.DockUnderX(panelX, obstacle, screenWidth));

    [Fact]
    public void DockBesideStaysOnScreen()
    {
        Assert.Equal(1072f, WindowRules.DockX(1920f));
        Assert.Equal(24f, WindowRules.DockX(500f));
        Assert.Equal(100f, WindowRules.DockY(100f, 500f, 1080f));
        // A 500-high window below 800 is moved up to end 24 above the bottom, 1080 - 24 - 500 =
        // 556, and a window taller than the screen is pinned at 24.
        Assert.Equal(556f, WindowRules.DockY(800f, 500f, 1080f));
        Assert.Equal(24f, WindowRules.DockY(100f, 1200f, 1080f));
    }

    [Fact]
    public void DockUnderOnlyWhenTheEmptyWindowFits()
    {
        float empty = WindowRules.WindowHeight(WindowRules.Content(0), 1080f);
        Assert.Equal(578f, WindowRules.DockTopUnderInventory(500f, 1.5f, 2f, 34f));
        // DockFits accepts a top exactly 24 plus the empty window's height above the bottom, and
        // rejects one pixel lower.
        Assert.True(WindowRules.DockFits(1080f - 24f - empty, 1080f));
        Assert.False(WindowRules.DockFits(1080f - 24f - empty + 1f, 1080f));
        // Under a top of 800, tall content is cut to 1080 - 24 - 800 = 256, while the empty bag
        // keeps its full window height.
        Assert.Equal(1080f - 24f - 800f, WindowRules.DockHeight(WindowRules.Content(20), 800f, 1080f));
        Assert.Equal(empty, WindowRules.DockHeight(WindowRules.Content(0), 300f, 1080f));
    }

    /// <summary>
    /// Waiting lasts only while found is true, has is false and fewer than ten frames have passed:
    /// at 9 it still waits, at 10 it stops.
    /// </summary>
    [Theory]
    [InlineData(true, false, 0, true)]
    [InlineData(true, false, 9, true)]
    [InlineData(true, false, 10, false)]
    [InlineData(false, false, 0, false)]
    [InlineData(true, true, 0, false)]
    public void WaitForQolWaitsTenFrames(bool found, bool has, int frames, bool expected)
        => Assert.Equal(expected, WindowRules.WaitForQol(found, has, frames));

    /// <summary>
    /// The line starts at the reported x only when found and has are true, and 0 or infinity fall
    /// back to 300.
    /// </summary>
    [Theory]
    [InlineData(true, true, 520f, 520f)]
    [InlineData(true, false, 520f, 300f)]
    [InlineData(true, true, 0f, 300f)]
    [InlineData(true, true, float.PositiveInfinity, 300f)]
    public void LineStartsAfterAReportedLineOnly(bool found, bool has, float nextX, float expected)
        => Assert.Equal(expected, WindowRules.LineStartX(300f, true, found, has, nextX));

    /// <summary>
    /// The value is rounded in device pixels and mapped back: 10.3 * 1.5 = 15.45 gives 15, which
    /// maps back to 10. With offset 0.25, 10.2 * 1.5 + 0.25 = 15.55 gives 16, and (16 - 0.25) / 1.5
    /// = 10.5. A half rounds up, and scale 0 is treated as 1.
    /// </summary>
    [Theory]
    [InlineData(10.3f, 1.5f, 0f, 10f)]
    [InlineData(10.2f, 1.5f, 0.25f, 10.5f)]
    [InlineData(0.5f, 1f, 0f, 1f)]
    [InlineData(2.6f, 0f, 0f, 3f)]
    public void SnapsToDevicePixels(float value, float scale, float offset, float expected)
        => Assert.Equal(expected, WindowRules.Snap(value, scale, offset), 4);

    /// <summary>
    /// With width size * 10, room 120 fits 12 exactly, 1000 is held at the maximum 15, and 50 fits
    /// nothing, so the minimum 10 is used.
    /// </summary>
    [Theory]
    [InlineData(120f, 12)]
    [InlineData(1000f, 15)]
    [InlineData(50f, 10)]
    public void FitFontTakesTheLargestFitElseMin(float room, int expected)
        => Assert.Equal(expected, WindowRules.FitFont(size => size * 10f, room, 15, 10));

    /// <summary>
    /// The soonest expiry is in seconds, so 90 shows as 2 min, long.MaxValue means nothing expires,
    /// and counts get thousands separators.
    /// </summary>
    [Theory]
    [InlineData(0, 0, long.MaxValue, "Empty")]
    [InlineData(1, 1, long.MaxValue, "1 kind, 1 piece; nothing expires")]
    [InlineData(3, 1234, 90L, "3 kinds, 1,234 pieces; next expires in 2 min")]
    public void SummaryText(int kinds, int pieces, long soonest, string expected)
        => Assert.Equal(expected, WindowRules.Summary(kinds, pieces, soonest));

    /// <summary>
    /// The badge is empty at zero, drops the time when nothing expires, and shows seconds below a
    /// minute.
    /// </summary>
    [Theory]
    [InlineData(0, 30L, "")]
    [InlineData(2, long.MaxValue, "2")]
    [InlineData(1200, 30L, "1,200 (30 s)")]
    public void BadgeText(int kinds, long soonest, string expected)
        => Assert.Equal(expected, WindowRules.Badge(kinds, soonest));

    [Fact]
    public void Texts()
    {
        Assert.Equal("Left at your bodies: 1,234 more bags", WindowRules.MoreStrips(1234));
        Assert.Equal("Left at your bodies: 1 more bag", WindowRules.MoreStrips(1));
        string plain = WindowRules.DeleteQuestion("1,500", false, 0);
        // A plain item's question ignores the step number, while a rare item's text differs
        // between steps 0 and 1.
        Assert.Equal(plain, WindowRules.DeleteQuestion("1,500", false, 1));
        string first = WindowRules.DeleteQuestion("3", true, 0), second = WindowRules.DeleteQuestion("3", true, 1);
        Assert.Contains("twice", first);
        Assert.Contains("second", second);
        Assert.NotEqual(first, second);
        // BagWindow passes the old "Do not share": true means sharing starts now.
        Assert.StartsWith("Sharing on", WindowRules.ShareNote(true));
        Assert.StartsWith("Sharing off", WindowRules.ShareNote(false));
    }
}
