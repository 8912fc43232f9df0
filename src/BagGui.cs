using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Computer.AutoLootbag
{
    // Shared IMGUI drawing helpers: rounded frames, controls, labels and the
    // switch. Colours default to the house values (dark slate + pale gold).
    // When Computer.QOL is present they are read back from QolUiKit so our
    // panel stays in step with the host's own windows.
    internal static class BagGui
    {
        internal const float WindowRadius = 20f;
        // Section fills and wells nest one step tighter so the corner reads as
        // concentric rather than a second, competing curve.
        internal const float PanelRadius = 12f;
        // Controls - buttons, rows, the switch - sit between the two.
        internal const float ControlRadius = 9f;

        // House palette. The first group may be replaced by the host's values.
        internal static Color Gold = Hex("e6bd66");
        internal static Color Text = Hex("f1ebdf");
        internal static Color Muted = Hex("aaa293");
        internal static Color Soft = Hex("aaa293");
        internal static Color Dim = Hex("736c60");
        internal static Color Warn = Hex("f2a44b");
        internal static Color Danger = Hex("f07a6c");
        internal static Color Good = Hex("83c77e");
        internal static Color Panel = Hex("11151b", 0.98f);

        /// <summary>
        /// These stay at the house values even when a host palette is read. RowOver and Line keep
        /// the house gold rather than the host's Gold.
        /// </summary>
        internal static readonly Color RowFlat = new Color(1f, 1f, 1f, 0.05f);
        internal static readonly Color RowOver = Hex("e6bd66", 0.1f);
        internal static readonly Color Well = Hex("0c0f14");
        internal static readonly Color ButtonFlat = Hex("1c222b");
        internal static readonly Color Line = Hex("e6bd66", 0.45f);
        internal static readonly Color Edge = Hex("4a3c26");
        internal static readonly Color ControlEdge = Hex("6d5632");
        internal static readonly Color PrimaryFill = Hex("2a2118");
        internal static readonly Color PrimaryEdge = Hex("91703d");
        internal static readonly Color DangerFill = Hex("421f1c");
        internal static readonly Color DangerEdge = Hex("7a3a33");
        internal static readonly Color RowEdge = Hex("272d36");
        internal static readonly Color WellEdge = Hex("323a45");
        internal static readonly Color YellowFill = Hex("e2b862");
        internal static readonly Color YellowEdge = Hex("3a2c16");
        internal static readonly Color YellowText = Hex("2a2118");

        // All rounded shapes share one white texture and are steered by UV, so
        // there is a single corner mask to reason about.

        private static bool paletteRead;

        // QOL reports the scale its own window applied; see WindowRules.
        private static Func<float, float, float, float, float> qolWindowScale;
        private static MethodInfo kitSprite;
        private static bool kitSearched;
        private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>(StringComparer.Ordinal);
        private static readonly Dictionary<int, GUIStyle> styles = new Dictionary<int, GUIStyle>();

        // The game's own face, found once and cached: the same font every label
        // on its panel uses. Found lazily because at plugin load the font bundle
        // may not be in memory yet - lookups can come back null and only succeed
        // a few seconds into the session.
        private static Font body;
        private static Font bold;
        private static float nextFontSearch;
        private static Texture2D rounded;

        private static void Palette()
        {
            // Read the host's own colours once, or keep the house fallback.
            // Every step is optional: without Computer.QOL there is nothing to
            // read and the literals above stand in.
            if (paletteRead) return;
            // The flag is set before the attempt, so a host that throws is read at most once
            // rather than every frame. Colours assigned before a failure remain.
            paletteRead = true;
            try
            {
                Type kit = null;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if ((kit = a.GetType("Computer.QOL.QolUiKit", false)) != null) break;
                if (kit == null) return;

                var version = kit.GetField("Version", BindingFlags.Public | BindingFlags.Static);
                // Only a kit reporting Version 2 or higher is read. An older kit leaves the house
                // palette and the fallback window scaling in place.
                if (!(version != null && version.GetValue(null) is int v && v >= 2)) return;

                Color HostColor(string name, Color fallback) =>
                    kit.GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is Color c ? c : fallback;

                Gold = HostColor("Gold", Gold);
                Text = HostColor("Text", Text);
                // Soft always tracks Muted once a host palette is read.
                Muted = Soft = HostColor("Muted", Muted);
                Dim = HostColor("Dim", Dim);
                Good = HostColor("Ok", Good);
                Warn = HostColor("Warn", Warn);
                Danger = HostColor("DangerText", Danger);

                // The kit's own panel colour, at the opacity this frame is drawn with.
                var hostPanel = HostColor("Panel", Panel);
                // The host's alpha is discarded so the frame's translucency stays fixed at 0.98.
                Panel = new Color(hostPanel.r, hostPanel.g, hostPanel.b, 0.98f);

                // If the host already sizes its own windows, use that rule so
                // the two stay in step. Found as its own optional binding.
                var scale = kit.GetMethod("WindowScale", BindingFlags.Public | BindingFlags.Static,
                    null, new[] { typeof(float), typeof(float), typeof(float), typeof(float) }, null);
                // The return type is checked first because CreateDelegate would throw on a
                // mismatch and abandon the rest of the palette read.
                if (scale != null && scale.ReturnType == typeof(float))
                    qolWindowScale = (Func<float, float, float, float, float>)
                        Delegate.CreateDelegate(typeof(Func<float, float, float, float, float>), scale);

                // Palette feeds the style cache; rebuild anything read first with the fallback.
                styles.Clear();
            }
            catch (Exception e)
            {
                Faults.Report("BagGui.palette", e);
            }
        }

        // The host's window sizing rule when it offers one, else our own.
        internal static float WindowScale(float screenWidth, float screenHeight, float width, float height)
        {
            Palette();
            if (qolWindowScale != null)
            {
                // A throwing host rule is dropped for the rest of the session. Later calls go
                // straight to WindowRules.
                try { return qolWindowScale(screenWidth, screenHeight, width, height); }
                catch (Exception e) { Faults.Report("BagGui.windowScale", e); qolWindowScale = null; }
            }
            return WindowRules.WindowScale(screenWidth, screenHeight, width, height);
        }

        /// <summary>
        /// Expects exactly six hex digits and no '#'. "e6bd66" gives (230, 189, 102)/255, about
        /// (0.902, 0.741, 0.400). A shorter string throws during type initialisation, because the
        /// fields above call this.
        /// </summary>
        private static Color Hex(string hex, float alpha = 1f) => new Color(
            Convert.ToInt32(hex.Substring(0, 2), 16) / 255f,
            Convert.ToInt32(hex.Substring(2, 2), 16) / 255f,
            Convert.ToInt32(hex.Substring(4, 2), 16) / 255f,
            alpha);

        // The host's artwork, when it has any. Resolved by reflection so this
        // project stays off the host's build graph, and lookup failure - an old
        // host, a missing sprite - is a normal state that falls back to flat
        // fills, never an error per frame.
        internal static Sprite Kit(string name)
        {
            Sprite hit;
            if (sprites.TryGetValue(name, out hit)) return hit;

            if (!kitSearched)
            {
                // The assembly search runs once. A kit assembly loaded after the first call is not
                // seen.
                kitSearched = true;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var kit = a.GetType("Computer.QOL.QolUiKit", false);
                    if (kit == null) continue;
                    kitSprite = kit.GetMethod("TryGetSprite", BindingFlags.Public | BindingFlags.Static);
                    break;
                }
            }

            Sprite found = null;
            if (kitSprite != null)
            {
                try
                {
                    // The sprite comes back through the out slot, which reflection writes into
                    // args[1].
                    var args = new object[] { name, null };
                    if (kitSprite.Invoke(null, args) is bool ok && ok) found = args[1] as Sprite;
                }
                catch (Exception e) { Faults.Report("BagGui.Kit", e); kitSprite = null; }
            }
            // Misses are cached as null too, so a missing sprite costs one lookup, not one per
            // frame.
            return sprites[name] = found;
        }

        // When the font cannot be found the styles below keep the skin's own
        // font - slightly plain, never broken. The search repeats every ten
        // seconds until the regular face turns up.
        private static void Fonts()
        {
            // Unity's object truth test is used, so a destroyed font counts as missing. Once the
            // regular face is found the search never runs again, even if the bold face was not
            // seen.
            if (body || Time.realtimeSinceStartup < nextFontSearch) return;
            nextFontSearch = Time.realtimeSinceStartup + 10f;
            foreach (var f in Resources.FindObjectsOfTypeAll<Font>())
            {
                if (f.name == "AveriaSerifLibre-Regular") body = f;
                else if (f.name == "AveriaSerifLibre-Bold") bold = f;
            }
            // Styles built earlier hold a null font. They are rebuilt with the game face on next
            // use.
            if (body) styles.Clear();
        }

        internal static GUIStyle Style(int size, bool strong = false, TextAnchor anchor = TextAnchor.MiddleLeft, bool wrap = false)
        {
            Palette();
            Fonts();
            // The key packs every style option into one int. Anchor is 0..8, so anchor*4 plus the
            // two flag bits stays under 64 and keys never collide. For example, size 14 centred
            // and strong gives 896 + 16 + 2 = 914.
            int key = size * 64 + (int)anchor * 4 + (strong ? 2 : 0) + (wrap ? 1 : 0);
            GUIStyle style;
            // On a miss the style is built once. A strong style uses the bold face if it was
            // found, or else the regular face with synthesised bold. With no face at all, font is
            // null and the skin's font applies.
            if (styles.TryGetValue(key, out style)) return style;

            // GUI.skin.label rather than a new GUIStyle: the skin carries the
            // base label, and building from it keeps anything IMGUI adds by default.
            style = new GUIStyle(GUI.skin.label)
            {
                font = strong ? (bold ? bold : body) : body,
                fontSize = size,
                fontStyle = strong && !bold ? FontStyle.Bold : FontStyle.Normal,
                alignment = anchor,
                wordWrap = wrap,
                richText = false,
                clipping = TextClipping.Overflow,
                padding = new RectOffset(0, 0, 0, 0),
                margin = new RectOffset(0, 0, 0, 0)
            };
            return styles[key] = style;
        }

        internal static GUIStyle Title(int size) { return Style(size, true, TextAnchor.MiddleLeft); }

        // ---- Shapes -----------------------------------------------------------
        //
        // GUI.Box draws 90-degree corners, so every shape is drawn with a
        // corner mask instead.

        // A white square with a rounded mask: nine-slice borders can't bend,
        // so one shared UV-steered texture carries the corner for every shape.
        internal static Texture2D Rounded()
        {
            if (rounded) return rounded;
            const int n = 96;
            var px = new Color32[n * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    float fx = x + 0.5f, fy = y + 0.5f;
                    // Flat until inside a corner square, then the anti-aliased
                    // quarter-circle.
                    float dx = fx - Mathf.Clamp(fx, 32f, 64f);
                    float dy = fy - Mathf.Clamp(fy, 32f, 64f);
                    // Each corner third of the 96-pixel texture is a quarter circle of radius 32
                    // about the central square's corner, softened across one pixel. For pixel
                    // (0,0), dx = dy = -31.5, the distance is about 44.5 and coverage is 0
                    // (transparent). For pixel (0,40), dx = -31.5 and dy = 0, so coverage is
                    // clamped to 1.
                    float cov = Mathf.Clamp01(32.5f - Mathf.Sqrt(dx * dx + dy * dy));
                    px[y * n + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(255f * cov));
                }
            }
            // Clamp wrap keeps bilinear filtering from pulling opposite edges into the corners.
            // HideAndDontSave keeps the texture across scene loads.
            rounded = new Texture2D(n, n, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            rounded.SetPixels32(px);
            // No mipmaps, and the CPU copy is released, since the pixels are never read back.
            rounded.Apply(false, true);
            return rounded;
        }

        // A rounded, filled rectangle: the rounded white square drawn as nine
        // quads, corners at the radius and the middle strips stretched.
        internal static void Round(Rect r, float radius, Color color)
        {
            // Only repaint draws. Empty or inverted rects draw nothing.
            if (Event.current.type != EventType.Repaint || r.width <= 0f || r.height <= 0f) return;
            // The radius never exceeds half the shorter side. A 30x16 rect asked for radius 12
            // gets 8, so the two corners meet and there is no middle strip.
            float rad = Mathf.Min(radius, Mathf.Min(r.width, r.height) / 2f);
            var rt = Rounded();

            // Every boundary is snapped, so neighbouring quads meet exactly.
            Snapped(r.x, r.x + rad, r.xMax - rad, r.xMax, r.y, r.y + rad, r.yMax - rad, r.yMax,
                out float cx0, out float cx1, out float cx2, out float cx3, out float cy0, out float cy1, out float cy2, out float cy3);
            var store = GUI.color; GUI.color = color;
            // GUI texture coordinates run bottom-up, so the top row of quads samples v 2/3..1 and
            // the bottom row samples v 0..1/3. The middle thirds are solid white and stretch
            // without distortion.
            Quad(cx0, cy0, cx1, cy1, 0, 2f / 3, 1f / 3, 1, rt);
            Quad(cx1, cy0, cx2, cy1, 1f / 3, 2f / 3, 2f / 3, 1, rt);
            Quad(cx2, cy0, cx3, cy1, 2f / 3, 2f / 3, 1, 1, rt);
            Quad(cx0, cy1, cx1, cy2, 0, 1f / 3, 1f / 3, 2f / 3, rt);
            Quad(cx1, cy1, cx2, cy2, 1f / 3, 1f / 3, 2f / 3, 2f / 3, rt);
            Quad(cx2, cy1, cx3, cy2, 2f / 3, 1f / 3, 1, 2f / 3, rt);
            Quad(cx0, cy2, cx1, cy3, 0, 0, 1f / 3, 1f / 3, rt);
            Quad(cx1, cy2, cx2, cy3, 1f / 3, 0, 2f / 3, 1f / 3, rt);
            Quad(cx2, cy2, cx3, cy3, 2f / 3, 0, 1, 1f / 3, rt);
            GUI.color = store;
        }

        // A rounded, filled, outlined rectangle: the single primitive every
        // control and surface is drawn from. The outline shows through a fill
        // inset by one device pixel, so under a GUI scale the fill never
        // swallows the border.
        internal static void RoundPanel(Rect r, float radius, Color fill, Color edge)
        {
            Round(r, radius, edge);
            var m = GUI.matrix;
            // One device pixel expressed in GUI units. At a GUI scale of 1.5 this is about 0.667,
            // so the border stays one screen pixel wide at any scale. A zero or negative scale
            // falls back to 1.
            float insetX = m.m00 > 0f ? 1f / m.m00 : 1f;
            float insetY = m.m11 > 0f ? 1f / m.m11 : 1f;
            // The inner radius shrinks by the inset so the fill's curve follows the outline. It
            // never drops below one device pixel.
            Round(new Rect(r.x + insetX, r.y + insetY, r.width - 2 * insetX, r.height - 2 * insetY),
                Mathf.Max(insetX, radius - insetX), fill);
        }

        // Boundaries snapped the same way `WindowRules.Snap` treats an edge - to
        // whole pixels under the GUI scale - then clamped so a run never crosses
        // its neighbour.
        private static void Snapped(float ax0, float ax1, float ax2, float ax3,
            float ay0, float ay1, float ay2, float ay3,
            out float x0, out float x1, out float x2, out float x3,
            out float y0, out float y1, out float y2, out float y3)
        {
            var m = GUI.matrix;
            x0 = WindowRules.Snap(ax0, m.m00, m.m03);
            x3 = WindowRules.Snap(ax3, m.m00, m.m03);
            // The inner boundaries are clamped into the outer run, in order. When snapping pushes
            // x1 past x2, the middle strip collapses to zero width and Quad skips it instead of
            // drawing it inverted.
            x1 = Mathf.Clamp(WindowRules.Snap(ax1, m.m00, m.m03), x0, x3);
            x2 = Mathf.Clamp(WindowRules.Snap(ax2, m.m00, m.m03), x1, x3);
            y0 = WindowRules.Snap(ay0, m.m11, m.m13);
            y3 = WindowRules.Snap(ay3, m.m11, m.m13);
            y1 = Mathf.Clamp(WindowRules.Snap(ay1, m.m11, m.m13), y0, y3);
            y2 = Mathf.Clamp(WindowRules.Snap(ay2, m.m11, m.m13), y1, y3);
        }

        internal static void Frame(Rect r) { RoundPanel(r, WindowRadius, Panel, Edge); }

        internal static void Control(Rect r, bool primary, bool danger, bool hover, bool enabled = true, bool yellow = false)
        {
            if (yellow && enabled)
            {
                // Yellow applies only when enabled. A disabled yellow button falls through to the
                // plain control.
                RoundPanel(r, ControlRadius, hover ? Color.Lerp(YellowFill, Color.white, 0.12f) : YellowFill, YellowEdge);
                return;
            }
            Color fill = danger ? DangerFill : primary ? PrimaryFill : ButtonFlat;
            // Hover is a slight lightening of the control's own fill.
            if (hover && enabled) fill = Color.Lerp(fill, Color.white, 0.06f);
            // A disabled primary button loses its gold edge, while a danger edge stays and is only
            // faded.
            Color edge = danger ? DangerEdge : primary && enabled ? PrimaryEdge : ControlEdge;
            if (!enabled) { fill.a *= 0.6f; edge.a *= 0.6f; }
            RoundPanel(r, ControlRadius, fill, edge);
        }

        internal static void Fill(Rect r, Color c)
        {
            if (Event.current.type != EventType.Repaint) return;
            var store = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = store;
        }

        // A nine-sliced kit sprite, or a flat fill when the host has no such artwork.
        internal static void Slice(Rect r, string kit, Color flat) { Slice(r, kit, flat, Color.white); }

        // `tint` multiplies the artwork, so one asset serves every state - idle,
        // hover, disabled - as the host's own atlases do, instead of baked copies.
        internal static void Slice(Rect r, string kit, Color flat, Color tint)
        {
            if (Event.current.type != EventType.Repaint) return;
            var sprite = kit != null ? Kit(kit) : null;
            // A sprite without a live texture falls back to the flat fill, so a failed kit lookup
            // still draws a shape.
            if (sprite == null || !sprite.texture) { Fill(r, flat); return; }

            // The skin sprites are standalone textures, so the border converts
            // straight to UVs across the whole texture.
            var tex = sprite.texture;
            var b = sprite.border;
            // Converts sprite pixels to GUI units with 100 pixels per unit as 1:1. A 200-ppu
            // sprite's 20-pixel border spans 10 units.
            float f = sprite.pixelsPerUnit > 0f ? 100f / sprite.pixelsPerUnit : 1f; // pixels per GUI unit
            float bl = b.x * f, bb = b.y * f, br = b.z * f, bt = b.w * f;
            // Borders wider than the rect shrink in proportion. Borders of 20+20 in a 30-wide rect
            // become 15+15. The positive check keeps the divisor non-zero.
            if (bl + br > r.width && bl + br > 0f) { float k = r.width / (bl + br); bl *= k; br *= k; }
            if (bt + bb > r.height && bt + bb > 0f) { float k = r.height / (bt + bb); bt *= k; bb *= k; }

            float tw = tex.width, th = tex.height;
            // Sprite border order is left, bottom, right, top.
            float uLeft = b.x / tw, uRight = 1f - b.z / tw;
            float vBottom = b.y / th, vTop = 1f - b.w / th;

            // GUI y grows downward, so the top border is added at r.y while its UVs sit at the top
            // of the texture (vTop..1).
            Snapped(r.x, r.x + bl, r.xMax - br, r.xMax, r.y, r.y + bt, r.yMax - bb, r.yMax,
                out float x0, out float x1, out float x2, out float x3, out float y0, out float y1, out float y2, out float y3);
            var store = GUI.color; GUI.color = tint;
            Quad(x0, y0, x1, y1, 0f, vTop, uLeft, 1f, tex);
            Quad(x1, y0, x2, y1, uLeft, vTop, uRight, 1f, tex);
            Quad(x2, y0, x3, y1, uRight, vTop, 1f, 1f, tex);
            Quad(x0, y1, x1, y2, 0f, vBottom, uLeft, vTop, tex);
            Quad(x1, y1, x2, y2, uLeft, vBottom, uRight, vTop, tex);
            Quad(x2, y1, x3, y2, uRight, vBottom, 1f, vTop, tex);
            Quad(x0, y2, x1, y3, 0f, 0f, uLeft, vBottom, tex);
            Quad(x1, y2, x2, y3, uLeft, 0f, uRight, vBottom, tex);
            Quad(x2, y2, x3, y3, uRight, 0f, 1f, vBottom, tex);
            GUI.color = store;
        }

        // One stretched draw of a texture sub-rect; empty runs are skipped.
        private static void Quad(float x0, float y0, float x1, float y1, float u0, float v0, float u1, float v1, Texture tex)
        {
            // Runs collapsed by snapping or by border scaling are skipped.
            if (x1 - x0 <= 0f || y1 - y0 <= 0f) return;
            GUI.DrawTextureWithTexCoords(new Rect(x0, y0, x1 - x0, y1 - y0), tex, new Rect(u0, v0, u1 - u0, v1 - v0), true);
        }

        internal static void Picture(Rect r, Sprite sprite, Color tint)
        {
            if (Event.current.type != EventType.Repaint || sprite == null || !sprite.texture) return;
            // Drawn from the sprite's rect within its texture; a sprite whose
            // rect cannot be read is skipped rather than failing every frame.
            Rect uv;
            try
            {
                var pos = sprite.textureRect;
                var tex = sprite.texture;
                // textureRect is in texture pixels; dividing by the texture size gives normalised
                // UVs.
                uv = new Rect(pos.x / tex.width, pos.y / tex.height, pos.width / tex.width, pos.height / tex.height);
            }
            catch (Exception)
            {
                return;
            }
            var store = GUI.color;
            GUI.color = tint;
            GUI.DrawTextureWithTexCoords(r, sprite.texture, uv, true);
            GUI.color = store;
        }

        // Every label carries a dark drop shadow so it stays legible on any fill.
        internal static readonly Color Shadow = new Color(0f, 0f, 0f, 0.85f);

        internal static void Label(Rect r, string text, GUIStyle style, Color color)
        {
            // Nothing is drawn for empty text, and only on repaint. The style's colour is restored
            // afterwards because styles are shared through the cache.
            if (Event.current.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            // Shadow first, offset by a pixel, then the real glyphs on top.
            var store = style.normal.textColor;
            style.normal.textColor = Shadow;
            GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), text, style);
            style.normal.textColor = color;
            GUI.Label(r, text, style);
            style.normal.textColor = store;
        }

        internal static bool Hover(Rect r) { return r.Contains(Event.current.mousePosition); }

        /// <summary>
        /// This sets the colour on a cached, shared style and does not restore it. Label always
        /// sets its own colour, so this does not leak into Label's draws.
        /// </summary>
        private static GUIStyle Coloured(GUIStyle style, Color color) { style.normal.textColor = color; return style; }

        // Yellow is the gold button: its caption is the kit's dark slate, drawn
        // without the shadow. Inactive yellow falls back to the plain control.
        internal static bool Button(Rect r, string caption, bool enabled = true, bool primary = false, bool danger = false, bool yellow = false, int size = 14)
        {
            bool hover = enabled && Hover(r);
            Control(r, primary, danger, hover, enabled, yellow);

            // The yellow caption skips the shadow, and the repaint check keeps it in step with
            // Label's own.
            if (yellow && enabled && Event.current.type == EventType.Repaint)
                GUI.Label(r, caption, Coloured(Style(size, true, TextAnchor.MiddleCenter), YellowText));
            else
                Label(r, caption, Style(size, true, TextAnchor.MiddleCenter),
                    !enabled ? Dim : danger ? Danger : primary ? Gold : Text);

            // The visible control is drawn above; this invisible button only supplies the click. A
            // disabled control never reaches GUI.Button and never reports a click.
            return enabled && GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        // ---- Text fitting -------------------------------------------------------
        //
        // Rows are fixed width and names are unbounded, so the font size is
        // shrunk to the room actually left.
        //
        // Results are cached per string, at most 256 per cache: the rows redraw
        // every frame, so the measuring cost stays bounded. The caches are
        // cleared when the game's font resolves - its bold face is wider.
        private static readonly Dictionary<string, int> fitNames = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly Dictionary<string, int> fitNotes = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly Dictionary<string, int> fitAzoth = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly Dictionary<string, int> fitBulk = new Dictionary<string, int>(StringComparer.Ordinal);
        private static readonly Dictionary<string, int> fitFoot = new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>
        /// Each cache is keyed by text alone, so it assumes one fixed room per call site. A
        /// different room for the same text gets the first answer until the cache is cleared.
        /// </summary>
        internal static int NameSize(string text, float room) { return Fit(fitNames, text, room, 15, 12, true); }
        internal static int NoteSize(string text, float room) { return Fit(fitNotes, text, room, 12, 10, false); }
        internal static int AzothSize(string text, float room) { return Fit(fitAzoth, text, room, 13, 11, true); }
        internal static int BulkSize(string text, float room) { return Fit(fitBulk, text, room, 14, 12, true); }
        internal static int FootNoteSize(string text, float width)
        {
            FitFonts();
            int hit;
            if (fitFoot.TryGetValue(text, out hit)) return hit;
            if (fitFoot.Count >= 256) fitFoot.Clear();
            var content = new GUIContent(text);
            // Footnotes wrap, so the fit is by wrapped height at the given width against 38 units,
            // rather than by single-line width.
            hit = WindowRules.FitFont(s => Style(s, false, TextAnchor.MiddleLeft, true).CalcHeight(content, width), 38f, 13, 11);
            return fitFoot[text] = hit;
        }

        private static void FitFonts()
        {
            Fonts();
            // The game's font resolves a few seconds in, and its bold face is
            // wider - every cached measurement is stale the moment it does.
            if (fitBody != body || fitBold != bold)
            {
                // References are compared, so this clears only when a face changes. Because the
                // search stops once the regular face is found, this normally happens once per
                // session.
                fitNames.Clear(); fitNotes.Clear(); fitAzoth.Clear(); fitBulk.Clear(); fitFoot.Clear();
                fitBody = body;
                fitBold = bold;
            }
        }

        private static Font fitBody, fitBold;

        private static int Fit(Dictionary<string, int> known, string text, float room, int start, int min, bool strong)
        {
            FitFonts();
            int hit;
            if (known.TryGetValue(text, out hit)) return hit;
            // At 256 entries the whole cache is dropped rather than evicted piecemeal. This keeps
            // memory bounded at the cost of remeasuring.
            if (known.Count >= 256) known.Clear();
            var content = new GUIContent(text);
            hit = WindowRules.FitFont(s => Style(s, strong).CalcSize(content).x, room, start, min);
            return known[text] = hit;
        }

        // ---- The switch ---------------------------------------------------------
        //
        // Track and knob artwork come from the host kit when present, flat
        // fills otherwise.

        internal static bool Switch(Rect r, bool on)
        {
            if (Event.current.type == EventType.Repaint)
            {
                bool hover = Hover(r);
                var tint = hover ? new Color(1.0f, 0.93f, 0.78f, 1f) : Color.white;
                Slice(r, on ? "switch_track_on" : "switch_track_off", on ? Gold : ButtonFlat, tint);
                // The knob is inset 3 units on every side. On a 54x28 track it is 22 square,
                // sitting at xMax - 25 when on.
                float knobSize = r.height - 6f;
                var knob = new Rect(on ? r.xMax - knobSize - 3f : r.x + 3f, r.y + 3f, knobSize, knobSize);
                var sprite = Kit(on ? "switch_knob_on" : "switch_knob_off");
                // Unity's object truth test, so a destroyed sprite falls back to the flat knob.
                if (sprite) Picture(knob, sprite, tint);
                else Fill(knob, on ? Text : Muted);
            }
            // Unlike drawing, the button runs on every event, because IMGUI needs the mouse events
            // to report a click.
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        // Label drawn to the *left* of the switch: label first, control last.
        // A click anywhere on the row toggles.
        internal static bool LabeledSwitch(Rect r, string label, bool on, int size = 13)
        {
            // The switch is at most 28 tall with its width kept at 54:28. A 20-tall row gives a
            // switch about 38.6 wide.
            float h = Mathf.Min(28f, r.height);
            // The host knob's own 54:28 artwork ratio.
            float w = h * 54f / 28f;
            var sw = new Rect(r.xMax - w, r.y + (r.height - h) / 2f, w, h);
            bool hover = Hover(r);
            // The label ends 8 units short of the switch and right-aligns against it.
            Label(new Rect(r.x, r.y, r.width - w - 8f, r.height), label, Style(size, true, TextAnchor.MiddleRight),
                hover ? Gold : on ? Text : Muted);
            bool switchHit = Switch(sw, on);
            // Either button's click is folded into one result, so the caller toggles once.
            return GUI.Button(r, GUIContent.none, GUIStyle.none) || switchHit;
        }

        // The plugin's own bag icon, loaded once from the embedded resource;
        // null when the resource is missing or cannot be decoded.
        internal static Texture2D Emblem
        {
            get
            {
                if (emblemLoaded) return emblem;
                // The flag is set first, so a missing or undecodable resource is tried only once
                // and later reads return null.
                emblemLoaded = true;
                try
                {
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Computer.AutoLootbag.Assets.bag.png"))
                    {
                        if (stream == null) return null;
                        using (var buffer = new MemoryStream())
                        {
                            stream.CopyTo(buffer);
                            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "ComputerAutoLootbag_Bag", wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                            // LoadImage resizes the 2x2 placeholder to the image and marks it
                            // non-readable. On failure emblem stays null.
                            if (ImageConversion.LoadImage(texture, buffer.ToArray(), true)) emblem = texture;
                        }
                    }
                }
                catch (Exception e) { Faults.Report("BagGui.Emblem", e); }
                return emblem;
            }
        }
        private static Texture2D emblem;
        private static bool emblemLoaded;

        // ---- The host's inventory line ----------------------------------------
        //
        // Where the next button on the stock inventory's button row goes, and
        // that row's metrics, read from Computer.QOL when it offers them. Absent,
        // the defaults below stand.
        internal static class QolLine
        {
            /// <summary>
            /// Defaults that stand when the host offers no metrics or offers values outside the
            /// accepted ranges.
            /// </summary>
            internal static float Height = 34f;
            internal static float GapY = 2f;
            internal static float Gap = 8f;
            internal static int Font = 16;

            /// <summary>
            /// These signatures must match the host methods exactly, or CreateDelegate throws and
            /// the binding is not made.
            /// </summary>
            private delegate bool NextLine(out float x, out float y, out float scale);
            private delegate bool UnitsLine(out float height, out float gapY, out int fontSize, out float nextX);

            private static bool searched;
            private static NextLine next;
            private static Func<bool> suppressed;
            private static bool unitsSearched;
            private static UnitsLine units;

            // A failing host is read as "suppressed", so we never add buttons
            // the host may be hiding.
            internal static bool ButtonsSuppressed
            {
                get
                {
                    Find();
                    // With no host hook, buttons are never suppressed.
                    if (suppressed == null) return false;
                    try { return suppressed(); }
                    catch (Exception e) { Faults.Report("QolLine.suppressed", e); return true; }
                }
            }

            internal static bool Found
            {
                get
                {
                    Find();
                    return next != null;
                }
            }

            private static void Find()
            {
                if (searched) return;
                searched = true;
                try
                {
                    Type api = null;
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                        if ((api = a.GetType("Computer.QOL.InventoryLineApi", false)) != null) break;
                    if (api == null) return;

                    var tryGetNext = api.GetMethod("TryGetNext", BindingFlags.Public | BindingFlags.Static, null,
                        new[] { typeof(float).MakeByRefType(), typeof(float).MakeByRefType(), typeof(float).MakeByRefType() }, null);
                    // Without a usable TryGetNext the metrics below are not read at all and Found
                    // stays false.
                    if (tryGetNext == null || tryGetNext.ReturnType != typeof(bool)) return;

                    // Host metrics are taken only inside sane bounds.
                    float height = Constant(api, "Height");
                    float fontSize = Constant(api, "FontSize");
                    float gapY = Constant(api, "GapY");
                    float gap = Constant(api, "Gap");
                    // A missing constant reads as -1, which fails every range, so the default
                    // stays.
                    if (height >= 20f && height <= 80f) Height = height;
                    if (fontSize >= 10f && fontSize <= 40f) Font = Mathf.RoundToInt(fontSize);
                    if (gapY >= 0f && gapY <= 20f) GapY = gapY;
                    if (gap >= 0f && gap <= 30f) Gap = gap;

                    var buttons = api.GetProperty("ButtonsSuppressed", BindingFlags.Public | BindingFlags.Static);
                    if (buttons?.PropertyType == typeof(bool) && buttons.GetIndexParameters().Length == 0)
                    {
                        var getter = buttons.GetGetMethod();
                        if (getter != null && getter.IsStatic)
                            suppressed = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), getter);
                    }

                    // Bound last, so Found becomes true only after every earlier step has
                    // succeeded.
                    next = (NextLine)Delegate.CreateDelegate(typeof(NextLine), tryGetNext);
                }
                catch (Exception e)
                {
                    Faults.Report("QolLine.find", e);
                }
            }

            // A public float constant of the host, or -1 when it has none.
            private static float Constant(Type type, string name)
            {
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
                // Only compile-time float constants count. A static readonly field or a constant
                // of another type reads as -1.
                return field != null && field.IsLiteral && field.GetRawConstantValue() is float value ? value : -1f;
            }

            internal static bool TryGetNext(out float x, out float y, out float scale)
            {
                // The out values are zeroed first, so every false return carries zeros.
                x = y = scale = 0f;
                Find();
                if (next == null) return false;
                try
                {
                    if (!next(out x, out y, out scale)) return false;
                    // A host reporting a non-positive scale is treated as having no position.
                    return scale > 0f;
                }
                catch (Exception e)
                {
                    Faults.Report("QolLine.read", e);
                    // A throwing host is dropped for the rest of the session and Found turns
                    // false.
                    next = null;
                    return false;
                }
            }

            internal static bool TryGetUnits(out float nextX)
            {
                nextX = 0f;
                if (!unitsSearched)
                {
                    unitsSearched = true;
                    try
                    {
                        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            // Units come from QolUiKit, not from InventoryLineApi. The search
                            // stops at the first kit even if it lacks the method.
                            var kit = a.GetType("Computer.QOL.QolUiKit", false);
                            if (kit == null) continue;
                            var line = kit.GetMethod("TryGetInventoryLine", BindingFlags.Public | BindingFlags.Static, null,
                                new[] { typeof(float).MakeByRefType(), typeof(float).MakeByRefType(), typeof(int).MakeByRefType(), typeof(float).MakeByRefType() }, null);
                            if (line != null && line.ReturnType == typeof(bool))
                                units = (UnitsLine)Delegate.CreateDelegate(typeof(UnitsLine), line);
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Faults.Report("QolLine.findUnits", e);
                    }
                }
                if (units == null) return false;
                try
                {
                    if (!units(out float height, out float gapY, out int fontSize, out float x)) return false;
                    // A next position outside 0..600 is rejected and no metrics are taken from
                    // that read.
                    if (x <= 0f || x > 600f) return false;
                    // Every successful read overwrites the shared metrics, so the latest host
                    // values win.
                    if (height >= 20f && height <= 80f) Height = height;
                    if (gapY >= 0f && gapY <= 20f) GapY = gapY;
                    if (fontSize >= 10 && fontSize <= 40) Font = fontSize;
                    // Gap is fixed at 6 whenever units are read, replacing any value taken from
                    // the host's Gap constant.
                    Gap = 6f;
                    nextX = x;
                    return true;
                }
                catch (Exception e)
                {
                    Faults.Report("QolLine.readUnits", e);
                    units = null;
                    return false;
                }
            }
        }
    }
}
