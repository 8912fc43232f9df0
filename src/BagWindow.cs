/*
 * Runs the loot bag window and the bag's buttons beside the game's inventory, with all state held
 * in static fields. Tick runs the Azoth conversion and the Azoth quote preview, creates the hidden
 * hosts, and opens or closes the window on the bag key. It also closes the window when the player,
 * map, menu, pause or inventory state no longer allows it. Refresh turns BagStore data into cached
 * rows, texts and strips, so Draw and Body only read prepared values. Row and footer buttons call
 * Take, TakeAll, Ask/Confirm or StartAzoth, which set revision to -1 to force the next Refresh.
 * InventoryButtons places the switch and bag button under the inventory panel. An exception in
 * Tick, InventoryButtons or Draw goes to Fault, which switches the window off.
 */
using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace Computer.AutoLootbag
{
    internal static class BagWindow
    {
        /// <summary>
        /// Last finished and valid Azoth quote plan for the open bag. Draw and Body read it for the
        /// bulk and row buttons, and StartAzoth hands it to the batch; TickAzothPreview drops it
        /// when the window closes, a conversion runs or the bag changes.
        /// </summary>
        private static AzothPlan azothPreview;
        /// <summary>
        /// Plan still being built a few steps per frame; it replaces azothPreview only once it is
        /// Done and Valid.
        /// </summary>
        private static AzothPlan azothBuilding;
        /// <summary>
        /// Pending offer to send what did not fit in the inventory to storage, set by Take. Escape,
        /// Ask, Take, TakeAll, StartAzoth and Close clear it, and the footer shows it ahead of any
        /// note.
        /// </summary>
        private static OverflowStorage.Offer overflow;
        /// <summary>
        /// Unscaled time after which TickAzothPreview starts a fresh plan even while the current
        /// preview still matches the bag.
        /// </summary>
        private static float nextAzothPreview;
        /// <summary>
        /// Set by StartAzoth and cleared by TickAzoth when the batch ends; while set, no preview is
        /// built, no new conversion starts and Send to storage is disabled.
        /// </summary>
        private static bool converting;
        /// <summary>
        /// Running conversion batch, stepped by TickAzoth until Done.
        /// </summary>
        private static AzothBatch azothRun;
        /// <summary>
        /// Player the batch was started for. The batch's bag getter returns null once the local
        /// player differs from it, or is gone, dead or teleporting.
        /// </summary>
        private static Player azothPlayer;

        /// <summary>
        /// One displayed row per item kind in the bag, filled by Refresh so drawing never has to
        /// query the bag or the item database.
        /// </summary>
        private struct Line
        {
            internal string Name;
            internal string Label;
            internal string Amount;
            internal string Time;
            internal Sprite Icon;
            /// <summary>
            /// Total is the count held in the bag; Stack is the item's max stack size, never below
            /// 1, and drives the Stack button.
            /// </summary>
            internal int Total;
            internal int Stack;
            /// <summary>
            /// Seconds until the item leaves the bag, from bag.Remaining, or long.MaxValue when
            /// expiry is off or the item is rare; also the first sort key.
            /// </summary>
            internal long Remaining;
            /// <summary>
            /// True when Remaining is at or under WarnMinutes * 60 seconds; it colours the time
            /// cell.
            /// </summary>
            internal bool Urgent;
            /// <summary>
            /// True only when RareItems.Find resolved the name to an ItemDrop; unknown rows can be
            /// deleted but not taken out.
            /// </summary>
            internal bool Known;
            /// <summary>
            /// Set from RareItems.NeverExpires; passed to LootRules.DeleteSteps so deletion of such
            /// rows may need extra confirmations.
            /// </summary>
            internal bool Rare;
        }

        /// <summary>
        /// Sorted soonest-expiring first, ties by label ignoring case, and rebuilt in full by every
        /// Refresh.
        /// </summary>
        private static readonly List<Line> lines = new List<Line>();
        /// <summary>
        /// Scratch buffer for GetWorldCorners, shared by the panel measuring methods: index 0 is
        /// the bottom-left corner, index 2 the top-right.
        /// </summary>
        private static readonly Vector3[] corners = new Vector3[4];
        /// <summary>
        /// Header line under the title, built by WindowRules.Summary from kinds, pieces and the
        /// soonest expiry.
        /// </summary>
        private static string summary = "";
        /// <summary>
        /// Free inventory slots text shown at the header's right.
        /// </summary>
        private static string room = "";
        /// <summary>
        /// Transient footer message from Say, shown only until noteUntil.
        /// </summary>
        private static string note = "";
        private static string hint = "";
        /// <summary>
        /// Text of the inventory bag button, rebuilt by RefreshBadge.
        /// </summary>
        private static string badge = "";

        /// <summary>
        /// At most three warning lines about bags left behind, built by Strips and drawn under the
        /// header.
        /// </summary>
        private static readonly List<string> strips = new List<string>();

        /// <summary>
        /// BagStore.LeftRevision the strips were built from; when it no longer matches, Tick calls
        /// Refresh.
        /// </summary>
        private static int leftShown = -1;

        /// <summary>
        /// Confirmations already given for the item named in asking, counted from 0.
        /// </summary>
        private static int askStep;
        /// <summary>
        /// Unscaled deadline of the delete question; Tick drops the question when it passes, and
        /// each Ask or extra confirmation sets it 8 seconds ahead.
        /// </summary>
        private static float askUntil;

        private static bool open;
        /// <summary>
        /// True when the window sits with the open inventory rather than floating. Tick closes the
        /// window once inventory visibility no longer matches this.
        /// </summary>
        private static bool docked;
        /// <summary>
        /// Set by Fault. Tick, InventoryButtons and Draw then return at once, and nothing in this
        /// class clears it.
        /// </summary>
        private static bool faulted;
        /// <summary>
        /// Badge is drawn as urgent when the soonest expiry is within the warning time, or when the
        /// only loot lies at a left-behind bag in this world.
        /// </summary>
        private static bool badgeUrgent;
        /// <summary>
        /// Name of the item whose deletion awaits confirmation; empty means no question is open.
        /// </summary>
        private static string asking = "";
        /// <summary>
        /// Name of the item row under the mouse, set only on Repaint events in Body; the delete key
        /// acts on it.
        /// </summary>
        private static string hovered = "";
        /// <summary>
        /// Bag revision the rows were built from. The value -1 never matches, so actions set it to
        /// force a Refresh on the next Tick.
        /// </summary>
        private static int revision = -1;
        /// <summary>
        /// Unscaled time of the next timed Refresh, one second after the last, so expiry texts keep
        /// counting down.
        /// </summary>
        private static float nextRefresh;
        private static float nextBadge;
        private static float noteUntil;
        /// <summary>
        /// Scroll offset of the body in GUI units, clamped by Draw against the current content and
        /// view heights.
        /// </summary>
        private static float scroll;
        /// <summary>
        /// Frame on which a floating window last closed; starting at -10 keeps HoldsEscape false
        /// until a first close.
        /// </summary>
        private static int closedFrame = -10;
        /// <summary>
        /// Hidden host components on one persistent object, created the first time they are needed;
        /// Tick keeps host enabled only while the window is open, and buttonsHost only while the
        /// inventory is shown.
        /// </summary>
        private static BagWindowHost host;
        private static BagButtonsHost buttonsHost;
        /// <summary>
        /// Overlay canvas that holds the raycast catchers, created once by Catch.
        /// </summary>
        private static GameObject blocker;
        /// <summary>
        /// The window's raycast catcher: whole-screen while floating, sized to the window while
        /// docked, and inactive when closed.
        /// </summary>
        private static RectTransform windowCatch;
        /// <summary>
        /// InventoryGui instance whose canvas camera is cached in panelCamera. An overlay canvas
        /// gives a null camera, which RectTransformUtility treats as plain screen space.
        /// </summary>
        private static InventoryGui canvasOf;
        private static Camera panelCamera;
        /// <summary>
        /// Combined bag and left-bag revision key the badge was built from.
        /// </summary>
        private static int badgeRevision = -1;
        private static float nextObstacle;
        /// <summary>
        /// Screen x in pixels of the crafting panel's left edge, or float.MaxValue when there is
        /// none; cached for half a second by ObstacleLeft.
        /// </summary>
        private static float obstacleLeft = float.MaxValue;
        /// <summary>
        /// Ratio of the inventory panel's on-screen width to its layout width, from
        /// WindowRules.PanelScale; updated by every successful InventoryPanel call.
        /// </summary>
        private static float lineScale = 1f;
        /// <summary>
        /// Looked up once per session: whether the Chainloader lists the other plugin's id.
        /// </summary>
        private static bool? qolThere;
        /// <summary>
        /// Unscaled time before which Ignored logs nothing more, so at most one ignored key press
        /// is logged per second.
        /// </summary>
        private static float nextIgnored;
        /// <summary>
        /// AzothLink.Available sampled once at the start of each Draw, so the footer and every row
        /// agree for the whole pass.
        /// </summary>
        private static bool azothShown;
        /// <summary>
        /// InventoryButtons treats a gap of more than two frames since the inventory was last drawn
        /// as a fresh opening and stamps this frame.
        /// </summary>
        private static int inventoryOpenedFrame = -100;
        private static int inventorySeenFrame = -100;

        internal static bool IsOpen { get { return open; } }

        // True while the bag holds Escape away from the game's own Escape-closes-the-inventory step:
        // the floating window closes first, then Escape behaves as the game expects.
        internal static bool HoldsEscape
        {
            // The frame test covers the closing frame and the next one. closedFrame is set only
            // when a floating window closes, so closing a docked window hands Escape straight back
            // to the game.
            get { return (open && !docked) || Time.frameCount - closedFrame <= 1; }
        }

        /// <summary>
        /// Logs only the first error. It then tries to close the window and hide the buttons,
        /// reports any failure there, and disables both hosts either way.
        /// </summary>
        private static void Fault(Exception error)
        {
            if (!faulted) Plugin.Log.LogWarning("Computer Auto Lootbag: the loot bag window is switched off for this session: " + error);
            faulted = true;
            try
            {
                Close();
                BagButtonsUi.Hide();
            }
            catch (Exception closeError) { Faults.Report("BagWindow.Close", closeError); }
            // Unity's object bool test skips hosts that were never made or have been destroyed.
            if (host) host.enabled = false;
            if (buttonsHost) buttonsHost.enabled = false;
        }

        /// <summary>
        /// The two Azoth ticks run before the faulted check, so a running conversion is still
        /// stepped to its end and its bag operation closed after the window is switched off.
        /// </summary>
        internal static void Tick()
        {
            TickAzoth();
            TickAzothPreview();
            if (faulted) return;
            try
            {
                BagModel bag = BagStore.Bag;
                bool inventoryShown = bag != null && InventoryGui.IsVisible();
                // Hosts are made on first need, survive scene loads, and start disabled; the two
                // lines below then match them to the current state.
                if ((open || inventoryShown) && !host)
                {
                    GameObject holder = new GameObject("ComputerAutoLootbag_Window");
                    UnityEngine.Object.DontDestroyOnLoad(holder);
                    host = holder.AddComponent<BagWindowHost>();
                    host.enabled = false;
                    buttonsHost = holder.AddComponent<BagButtonsHost>();
                    buttonsHost.enabled = false;
                }
                if (host && host.enabled != open) host.enabled = open;
                if (buttonsHost && buttonsHost.enabled != inventoryShown) buttonsHost.enabled = inventoryShown;
                if (!inventoryShown) BagButtonsUi.Hide();

                if (open)
                {
                    Player player = Player.m_localPlayer;
                    // A docked window closes when the inventory closes, and a floating one closes
                    // when the inventory opens, because inventoryShown must equal docked. A docked
                    // window also closes when another screen hides the inventory panel.
                    if (bag == null || !player || player.IsDead() || Minimap.IsOpen() || Menu.IsVisible()
                        || Game.IsPaused() || inventoryShown != docked || (docked && !NativeInventoryPanelVisible()))
                    {
                        Close();
                        return;
                    }
                    // While the split panel is up, the catcher goes off and hover is cleared so
                    // the delete key has no target; keys and Refresh are skipped for this frame.
                    if (docked && BagButtonsUi.SplitOpen)
                    {
                        // The native Split panel owns every key and pixel beside the inventory.
                        Catch(ref windowCatch, "Window", false, new Rect(), false);
                        hovered = "";
                        return;
                    }

                    // The floating window takes Escape first; the bag key and the delete key are left alone
                    // while the keyboard belongs to somebody's text.
                    if (!docked && ZInput.GetKeyDown(KeyCode.Escape))
                    {
                        // Escape peels one layer per press: first the delete question, then a
                        // storage offer, and only then the window itself.
                        if (asking.Length > 0) StopAsking();
                        else if (overflow != null) overflow = null;
                        else { Close(); return; }
                    }

                    bool typing = Typing();
                    if (!typing && Pressed(Plugin.BagKey.Value)) { Close(); return; }

                    // An unanswered delete question expires on its own once askUntil passes.
                    if (asking.Length > 0 && Time.unscaledTime >= askUntil) StopAsking();

                    if (!typing)
                    {
                        // The delete key asks about the hovered row, and pressing it again over
                        // the row already asked about does nothing. Enter or keypad Enter confirms
                        // the open question; neither acts while the keyboard belongs to text.
                        if (Pressed(Plugin.DeleteKey.Value) && hovered.Length > 0 && hovered != asking) Ask(hovered);
                        else if (asking.Length > 0 && (ZInput.GetKeyDown(KeyCode.Return) || ZInput.GetKeyDown(KeyCode.KeypadEnter)))
                            Confirm();
                    }

                    // Rows rebuild once a second, and at once after any change to the bag or to
                    // the left-behind bags.
                    if (Time.unscaledTime >= nextRefresh || revision != bag.Revision || leftShown != BagStore.LeftRevision)
                        Refresh(bag);
                    return;
                }

                // Without a loaded bag the window cannot open; a bag key press is only logged, and
                // only when a local player exists.
                if (bag == null)
                {
                    if (Player.m_localPlayer && Pressed(Plugin.BagKey.Value)) Ignored("bag not loaded yet");
                    return;
                }
                // The bag key is typed into a chat message, a console command or an on-screen text box as often as it is meant
                // to open the bag; a keypress that belongs to somebody's text must never close one screen to open another.
                if (!Pressed(Plugin.BagKey.Value)) return;
                string why = TypingReason();
                if (why.Length > 0) { Ignored(why); return; }

                // With the inventory up the window opens docked, but not over the split panel or a
                // covered inventory; otherwise it floats, provided BusyReason finds nothing in the
                // way.
                if (inventoryShown)
                {
                    if (BagButtonsUi.SplitOpen) { Ignored("split stack window open"); return; }
                    if (!NativeInventoryPanelVisible()) { Ignored("inventory panel hidden by another window"); return; }
                    Open(bag, true);
                }
                else
                {
                    why = BusyReason();
                    if (why.Length > 0) { Ignored(why); return; }
                    Open(bag, false);
                }
            }
            catch (Exception error) { Fault(error); }
        }

        /// <summary>
        /// KeyCode.None means the key is unbound and never counts as pressed.
        /// </summary>
        private static bool Pressed(KeyCode key)
        {
            return key != KeyCode.None && ZInput.GetKeyDown(key);
        }

        private static bool Typing() { return TypingReason().Length > 0; }

        // Why the keyboard belongs to somebody's text right now: a chat line, the console, a box asking for a
        // value, a text viewer, a focused text field, or an IMGUI text box. Empty = free.
        private static string TypingReason()
        {
            if (Console.IsVisible()) return "console open";
            if (Chat.instance && Chat.instance.HasFocus()) return "chat typing";
            if (TextInput.IsVisible()) return "text input open";
            if (TextViewer.instance && TextViewer.instance.IsVisible()) return "text viewer open";

            // Both TextMeshPro and legacy UI input fields are checked on the selected object, and
            // only when that object is active and the field is focused and enabled.
            GameObject selected = UnityEngine.EventSystems.EventSystem.current ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
            if (selected && selected.activeInHierarchy)
            {
                TMPro.TMP_InputField tmp;
                if (selected.TryGetComponent(out tmp) && tmp.isFocused && tmp.isActiveAndEnabled)
                    return "text field focused: " + selected.name;
                UnityEngine.UI.InputField plain;
                if (selected.TryGetComponent(out plain) && plain.isFocused && plain.isActiveAndEnabled)
                    return "text field focused: " + selected.name;
            }

            // IMGUI text boxes never take a Unity selection.
            int control = GUIUtility.keyboardControl;
            // A nonzero keyboard control counts only when Unity has TextEditor state for that
            // control id, that is, when it is an IMGUI text field.
            if (control != 0 && GUIUtility.QueryStateObject(typeof(TextEditor), control) != null)
                return "on-screen text field focused";
            return "";
        }

        /// <summary>
        /// Returns the first reason in this fixed order that blocks the floating window, or an
        /// empty string when it may open.
        /// </summary>
        private static string BusyReason()
        {
            if (Minimap.IsOpen()) return "map open";
            if (Menu.IsVisible()) return "menu open";
            if (InventoryGui.IsVisible()) return "inventory open";
            if (StoreGui.IsVisible()) return "trader open";
            if (Game.IsPaused()) return "game paused";
            Player player = Player.m_localPlayer;
            if (!player) return "no player";
            if (player.IsDead()) return "player dead";
            if (player.InCutscene()) return "cutscene";
            return "";
        }

        /// <summary>
        /// Writes at most one "ignored" diagnostic per second, however often the key is pressed.
        /// </summary>
        private static void Ignored(string why)
        {
            if (Time.unscaledTime < nextIgnored) return;
            nextIgnored = Time.unscaledTime + 1f;
            Plugin.Diag("bag key", ("result", "ignored"), ("why", why));
        }

        /// <summary>
        /// Resets scroll, note, hover and any delete question. A floating window also takes a
        /// whole-screen catcher and has Jotunn block game input. A docked window waits for Draw to
        /// place its catcher on the next repaint. Refresh runs at once so the first Draw already
        /// has rows.
        /// </summary>
        private static void Open(BagModel bag, bool beside)
        {
            docked = beside;
            open = true;
            scroll = 0f;
            note = "";
            hovered = "";
            StopAsking();

            if (!docked)
            {
                Catch(ref windowCatch, "Window", true, new Rect(), true);
                Jotunn.Managers.GUIManager.BlockInput(true);
            }

            Plugin.Diag("window", ("result", "opened"), ("docked", docked),
                ("kinds", bag.Items.Count), ("pieces", bag.Pieces));
            Refresh(bag);
        }

        /// <summary>
        /// Can run when nothing is open: it then only switches the catcher off and clears state.
        /// BlockInput(false) runs only when a floating window was open, pairing it with the
        /// BlockInput(true) in Open.
        /// </summary>
        internal static void Close()
        {
            Catch(ref windowCatch, "Window", false, new Rect(), false);
            if (open && !docked)
            {
                Jotunn.Managers.GUIManager.BlockInput(false);
                // Remember when the floating window let go of Escape, so the very same key press that closed
                // it cannot also go through to the game and close the inventory.
                closedFrame = Time.frameCount;
            }
            open = false;
            hovered = "";
            StopAsking();
            // A storage offer never outlives the window.
            overflow = null;
        }

        // An invisible raycast target on its own overlay canvas, so Unity's EventSystem does not pass clicks
        // on the window through to the game.
        private static void Catch(ref RectTransform catcher, string name, bool on, Rect pixels, bool wholeScreen)
        {
            // Turning a catcher off only deactivates it, so the object is reused on the next call.
            if (!on)
            {
                if (catcher && catcher.gameObject.activeSelf) catcher.gameObject.SetActive(false);
                return;
            }
            // One shared overlay canvas with a GraphicRaycaster so its catchers take UI raycasts.
            if (!blocker)
            {
                blocker = new GameObject("ComputerAutoLootbag_Blocker", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.GraphicRaycaster));
                UnityEngine.Object.DontDestroyOnLoad(blocker);
                Canvas canvas = blocker.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // Above the game's own windows (inventory, map, pause menu) and below Unity's debug overlay.
                canvas.sortingOrder = 32400;
            }
            if (!catcher)
            {
                GameObject go = new GameObject(name, typeof(RectTransform), typeof(UnityEngine.UI.Image));
                go.transform.SetParent(blocker.transform, false);
                UnityEngine.UI.Image image = go.GetComponent<UnityEngine.UI.Image>();
                // Fully transparent, but raycastTarget keeps it hit by the EventSystem.
                image.color = new Color(0f, 0f, 0f, 0f);
                image.raycastTarget = true;
                catcher = (RectTransform)go.transform;
            }
            // A whole-screen catcher stretches to all four edges of the canvas and ignores pixels.
            if (wholeScreen)
            {
                catcher.anchorMin = Vector2.zero;
                catcher.anchorMax = Vector2.one;
                catcher.offsetMin = catcher.offsetMax = Vector2.zero;
            }
            else
            {
                // pixels uses GUI coordinates with y from the top, while anchoredPosition is
                // measured from the bottom-left. For example, on a 1080-pixel screen a rect with y
                // 100 and height 200 is placed at 1080 - 300 = 780 from the bottom.
                catcher.anchorMin = catcher.anchorMax = catcher.pivot = Vector2.zero;
                catcher.sizeDelta = new Vector2(pixels.width, pixels.height);
                catcher.anchoredPosition = new Vector2(pixels.x, Screen.height - pixels.yMax);
            }
            if (!catcher.gameObject.activeSelf) catcher.gameObject.SetActive(true);
        }

        // Whether the game's own inventory panel is up right now. Chests, crafting stations and cooking ovens
        // all show through this one screen. A panel faded out by a parent canvas group counts as gone.
        private static bool NativeInventoryPanelVisible()
        {
            InventoryGui inventory = InventoryGui.instance;
            // No inventory instance, or an inactive player grid, also counts as hidden.
            if (!inventory || !inventory.m_player || !inventory.m_player.gameObject.activeInHierarchy) return false;
            // Walks from the player grid up through every parent: an enabled CanvasGroup with
            // alpha 0 anywhere above hides the panel.
            for (Transform walk = inventory.m_player; walk != null; walk = walk.parent)
            {
                CanvasGroup group;
                if (walk.TryGetComponent(out group) && group.isActiveAndEnabled && group.alpha <= 0f) return false;
            }
            return true;
        }

        // The game's own inventory panel, in Screen-Space-Overlay pixels with the top edge at panel.y.
        private static bool InventoryPanel(out Rect panel)
        {
            panel = new Rect();
            InventoryGui inventory = InventoryGui.instance;
            if (!NativeInventoryPanelVisible()) return false;
            // The canvas camera is looked up again only when a new InventoryGui instance appears.
            // ChestBottom and ObstacleLeft reuse this camera, so they depend on this method having
            // run first.
            if (canvasOf != inventory)
            {
                canvasOf = inventory;
                Canvas canvas = inventory.m_player.GetComponentInParent<Canvas>();
                panelCamera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            }
            inventory.m_player.GetWorldCorners(corners);
            Vector2 low = RectTransformUtility.WorldToScreenPoint(panelCamera, corners[0]);
            Vector2 high = RectTransformUtility.WorldToScreenPoint(panelCamera, corners[2]);
            // Screen y grows upward, so the top edge is flipped into GUI space. For example, a
            // panel top at screen y 900 on a 1080 screen gives panel.y = 180.
            panel = new Rect(low.x, Screen.height - high.y, high.x - low.x, high.y - low.y);
            // lineScale is updated even when the size check below fails.
            lineScale = WindowRules.PanelScale(panel.width, inventory.m_player.rect.width);
            return panel.width > 0f && panel.height > 0f;
        }

        // The game's own chest or workbench grid, in the same Overlay pixels as InventoryPanel: its bottom edge.
        private static bool ChestBottom(out float bottom)
        {
            bottom = 0f;
            InventoryGui inventory = InventoryGui.instance;
            if (!inventory || !inventory.m_container || !inventory.m_container.gameObject.activeInHierarchy) return false;
            inventory.m_container.GetWorldCorners(corners);
            // Only the bottom edge is needed; corner 0 is bottom-left, flipped into top-down
            // pixels like InventoryPanel.
            bottom = Screen.height - RectTransformUtility.WorldToScreenPoint(panelCamera, corners[0]).y;
            return true;
        }

        /// <summary>
        /// Measured at most every half second; between measurements the cached value is returned.
        /// </summary>
        private static float ObstacleLeft()
        {
            if (Time.unscaledTime < nextObstacle) return obstacleLeft;
            nextObstacle = Time.unscaledTime + 0.5f;
            obstacleLeft = float.MaxValue;
            InventoryGui inventory = InventoryGui.instance;
            // Without an active crafting panel nothing blocks the right side, and float.MaxValue
            // is returned.
            if (!inventory || !inventory.m_crafting || !inventory.m_crafting.gameObject.activeInHierarchy) return obstacleLeft;
            inventory.m_crafting.GetWorldCorners(corners);
            obstacleLeft = RectTransformUtility.WorldToScreenPoint(panelCamera, corners[0]).x;
            // Checks at most 64 active children, and only those wider than 200 pixels on screen
            // may pull the obstacle edge further left.
            for (int i = 0; i < inventory.m_crafting.childCount && i < 64; i++)
            {
                RectTransform child = inventory.m_crafting.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                child.GetWorldCorners(corners);
                float left = RectTransformUtility.WorldToScreenPoint(panelCamera, corners[0]).x;
                float right = RectTransformUtility.WorldToScreenPoint(panelCamera, corners[2]).x;
                if (right - left > 200f && left < obstacleLeft) obstacleLeft = left;
            }
            return obstacleLeft;
        }

        private static void Refresh(BagModel bag)
        {
            // The timer restarts on every Refresh, whatever triggered it.
            nextRefresh = Time.unscaledTime + 1f;
            revision = bag.Revision;
            lines.Clear();

            bool expiring = Plugin.Expires.Value;
            bool stillListed = false;
            long warnSeconds = Plugin.WarnMinutes.Value * 60L;
            long soonest = long.MaxValue;
            int total = 0;
            foreach (var pair in bag.Items)
            {
                BagItem item = pair.Value;
                // Items the game cannot resolve still get a row, but with no icon, no stack data
                // and Known false.
                ItemDrop drop = RareItems.Find(item.Name);
                ItemDrop.ItemData data = drop ? drop.m_itemData : null;
                Sprite icon = null;
                // Any exception from the icon lookup just leaves the row without an icon.
                try { if (data?.m_shared?.m_icons != null && data.m_shared.m_icons.Length > 0) icon = data.GetIcon(); }
                catch (Exception) { icon = null; }

                bool keeps = RareItems.NeverExpires(item.Name);
                // soonest takes the smallest Remaining across all rows, so it stays long.MaxValue
                // when nothing in the bag can expire.
                long remaining = expiring && !keeps ? bag.Remaining(item.Name) : long.MaxValue;
                if (remaining < soonest) soonest = remaining;
                total += item.Total;
                // Marks whether the item under a delete question is still in the bag; if it is
                // gone, the question is dropped below.
                if (item.Name == asking) stillListed = true;

                // Stack falls back to 1 for unknown items, so the Stack button stays disabled for
                // them.
                lines.Add(new Line
                {
                    Name = item.Name,
                    Label = Feed.Display(item.Name),
                    Amount = LootRules.Number(item.Total),
                    Time = LootRules.TimeLeft(remaining),
                    Icon = icon,
                    Total = item.Total,
                    Stack = Math.Max(1, data?.m_shared?.m_maxStackSize ?? 1),
                    Remaining = remaining,
                    Urgent = remaining <= warnSeconds,
                    Known = data != null,
                    Rare = keeps
                });
            }
            if (!stillListed) StopAsking();

            // For example, rows with 120 seconds, 3600 seconds and long.MaxValue are listed in
            // that order. Rows with equal time are ordered alphabetically by label.
            lines.Sort((a, b) => a.Remaining != b.Remaining ? a.Remaining.CompareTo(b.Remaining)
                : string.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase));

            summary = WindowRules.Summary(lines.Count, total, soonest);

            Strips();
            Player local = Player.m_localPlayer;
            // Without a local player the room text reports 0 free slots.
            int slots = local ? local.GetInventory().GetEmptySlots() : 0;
            room = "Inventory: " + slots + (slots == 1 ? " free slot" : " free slots");
            KeyCode deleteKey = Plugin.DeleteKey.Value;
            hint = "Loot leaves the bag when its time is up. Rare items stay."
                + (deleteKey != KeyCode.None ? " " + deleteKey + " key: delete the item under the mouse." : "");
        }

        // One strip per bag left behind: this world first, then nearest first; past three bags the third
        // line counts the rest. Built on refresh, never while drawing.
        private static void Strips()
        {
            // Records LeftRevision before building, so Tick does not rebuild again until the
            // left-behind list changes.
            strips.Clear();
            leftShown = BagStore.LeftRevision;
            IReadOnlyList<LeftBag> all = BagStore.Left;
            if (all.Count == 0) return;

            ZNet network = ZNet.instance;
            Player local = Player.m_localPlayer;
            // Without a network instance the world id is 0, and without a player distances are
            // measured from the origin.
            long world = network ? network.GetWorldUID() : 0L;
            Vector3 here = local ? local.transform.position : Vector3.zero;

            List<LeftBag> order = new List<LeftBag>(all);
            // Sorts a copy, leaving BagStore.Left in its order; ties on distance keep no set
            // order.
            order.Sort((a, b) =>
            {
                bool aHere = a.World == world;
                bool bHere = b.World == world;
                if (aHere != bHere) return aHere ? -1 : 1;
                return LeftBags.Meters(a, here.x, here.z).CompareTo(LeftBags.Meters(b, here.x, here.z));
            });

            for (int i = 0; i < order.Count; i++)
            {
                // With four or more bags, two are listed and the third line counts the rest; for
                // example, five bags give two strips plus MoreStrips(3). With exactly three, all
                // three are listed.
                if (i == 2 && order.Count > 3)
                {
                    strips.Add(WindowRules.MoreStrips(order.Count - i));
                    return;
                }
                strips.Add(LeftBags.Strip(order[i].Bag.Pieces, order[i].World == world, LeftBags.Meters(order[i], here.x, here.z), order[i].WorldName));
            }
        }

        // The inventory button's badge: how many kinds are in the bag and how soon the first one runs out.
        // Cached, checked once a second.
        private static void RefreshBadge(BagModel bag)
        {
            // Both revisions are folded into one key, so a change to either one, or a passed
            // second, rebuilds the badge. For example, Revision 7 with LeftRevision 2 gives
            // 200013.
            if (badgeRevision == bag.Revision + BagStore.LeftRevision * 100003 && Time.unscaledTime < nextBadge) return;
            badgeRevision = bag.Revision + BagStore.LeftRevision * 100003;
            nextBadge = Time.unscaledTime + 1f;
            bool expiring = Plugin.Expires.Value;
            long soonest = long.MaxValue;
            // Rare items and a disabled expiry leave soonest at long.MaxValue.
            if (expiring) foreach (BagItem item in bag.Items.Values) if (!RareItems.NeverExpires(item.Name))
                {
                    long left = bag.Remaining(item.Name);
                    if (left < soonest) soonest = left;
                }
            badge = WindowRules.Badge(bag.Items.Count, soonest);
            // A soonest of long.MaxValue can never be within the warning time, so such a badge is
            // never urgent.
            badgeUrgent = soonest <= Plugin.WarnMinutes.Value * 60L;
            // Nothing in the active bag, but something back at the fall site: point at that rather than
            // showing an empty slot and letting the player wonder where their loot went.
            if (bag.Items.Count == 0)
            {
                ZNet network = ZNet.instance;
                long world = network ? network.GetWorldUID() : 0L;
                foreach (LeftBag left in BagStore.Left) if (left.World == world) { badge = LeftBags.BadgeAtBody; badgeUrgent = true; return; }
            }
        }

        /// <summary>
        /// Sets the footer note for four seconds; a later Say replaces it.
        /// </summary>
        private static void Say(string text)
        {
            note = text;
            noteUntil = Time.unscaledTime + 4f;
        }

        /// <summary>
        /// Calls AzothLink.Forget before each quote and packs the refund, value and current
        /// AzothLink.Status into an AzothQuote. It is the quoting callback given to both AzothPlan
        /// and AzothBatch.
        /// </summary>
        private static AzothQuote QuoteAzoth(string name, int held)
        {
            AzothLink.Forget();
            int refund, value;
            AzothLink.Quote(name, held, out refund, out value);
            return new AzothQuote(refund, value, AzothLink.Status);
        }

        private static void TickAzothPreview()
        {
            BagModel bag = BagStore.Bag;
            // Closing the window, a running conversion, or Azoth being unavailable drops both
            // plans.
            if (!open || bag == null || converting || !AzothLink.CheckedAvailable)
            {
                azothBuilding = null;
                azothPreview = null;
                return;
            }
            // Plans that no longer match the bag are discarded.
            if (azothPreview != null && !azothPreview.Current(bag)) azothPreview = null;
            if (azothBuilding != null && !azothBuilding.Current(bag)) azothBuilding = null;
            // A new build starts when none is running and there is either no preview or the
            // one-second wait has passed.
            if (azothBuilding == null && (azothPreview == null || Time.unscaledTime >= nextAzothPreview))
                azothBuilding = new AzothPlan(bag, QuoteAzoth);
            if (azothBuilding == null) return;
            // At most 16 steps per frame, so a large bag is quoted over several frames.
            for (int step = 0; step < 16 && !azothBuilding.Done; step++) azothBuilding.Step();
            if (!azothBuilding.Done) return;
            // A finished plan that is not Valid is discarded, but the timer still advances, so the
            // next try comes a second later.
            if (azothBuilding.Valid) azothPreview = azothBuilding;
            azothBuilding = null;
            nextAzothPreview = Time.unscaledTime + 1f;
        }

        /// <summary>
        /// Pass null to convert the whole bag, or an item name to convert only that row.
        /// </summary>
        private static void StartAzoth(string selectedRow)
        {
            // Nothing starts while a batch is running or a delete question is open.
            if (converting || asking.Length > 0) return;
            BagModel bag = BagStore.Bag;
            AzothPlan plan = azothPreview;
            // The click is refused unless Azoth was checked available and the shown preview is
            // finished and matches the current bag.
            if (!AzothLink.CheckedAvailable || bag == null || plan == null || !plan.Done || !plan.Current(bag))
            {
                Say(!AzothLink.CheckedAvailable ? AzothLink.Status : "The lootbag changed or its quote is refreshing. Check the updated yield first.");
                return;
            }
            // Needs a positive whole-bag total, or for a single row, a planned row with positive
            // Azoth.
            if (selectedRow == null ? plan.Total <= 0 : (!plan.Rows.TryGetValue(selectedRow, out AzothPlan.Row planRow) || planRow.Azoth <= 0)) return;
            azothPlayer = Player.m_localPlayer;
            if (!azothPlayer || !BagStore.Ready)
            {
                Say("Your active lootbag is not ready.");
                return;
            }
            // BagStore may refuse to begin the operation; its reason goes to both the footer note
            // and the feed.
            if (!BagStore.BeginAzothOperation(azothPlayer, selectedRow, out string refusal))
            {
                Say(refusal); Feed.Post(refusal); return;
            }
            overflow = null;
            converting = true;
            // The batch receives a bag getter tied to azothPlayer, the commit, quote, convert and
            // intent-staging callbacks, the row filter and the plan shown to the player.
            azothRun = new AzothBatch(
                () =>
                {
                    if (!ReferenceEquals(Player.m_localPlayer, azothPlayer) || !azothPlayer || azothPlayer.IsDead() || azothPlayer.IsTeleporting()) return null;
                    return BagStore.Bag;
                },
                BagStore.CommitAzoth, QuoteAzoth,
                (name, amount, value, consume, done) => AzothLink.ConvertChecked(azothPlayer, name, amount, value, consume, done),
                selectedRow, BagStore.StageAzothIntent, plan);
            Say(selectedRow == null ? "Converting eligible active-bag loot..." : "Converting this row's eligible loot...");
        }

        /// <summary>
        /// Advances the batch by at most 8 steps per Tick. Once it is Done, it logs the counts,
        /// closes the bag operation (if the player object still exists), reports the outcome and
        /// clears the conversion state.
        /// </summary>
        private static void TickAzoth()
        {
            if (azothRun == null) return;
            for (int step = 0; step < 8 && !azothRun.Done; step++) azothRun.Step();
            if (!azothRun.Done) return;
            string outcome = azothRun.Summary;
            Plugin.Diag("azoth batch", ("pieces", azothRun.Pieces), ("azoth", azothRun.Azoth),
                ("skipped", azothRun.Skipped), ("result", outcome));
            if (azothPlayer) BagStore.EndAzothOperation(azothPlayer, azothRun.Uncertain, outcome);
            Say(outcome); Feed.Post(outcome);
            azothRun = null;
            azothPlayer = null;
            converting = false;
            // Forces a Refresh of the rows after the conversion.
            revision = -1;
            AzothLink.Forget();
        }

        /// <summary>
        /// requested is capped at what the bag holds, but TakeOut gets the raw amount.
        /// </summary>
        private static void Take(Line line, int amount)
        {
            StopAsking();
            overflow = null;
            int requested = Math.Min(amount, BagStore.Count(line.Name));
            int taken = BagStore.TakeOut(line.Name, amount, out string refusal);
            Say(taken > 0 && refusal.Length == 0 ? "Took " + LootRules.Number(taken) + " " + line.Label
                : taken > 0 ? "Took " + LootRules.Number(taken) + " " + line.Label + " - " + refusal : refusal);
            // An overflow offer is made only for an inventory-full refusal that left part of the
            // request behind. For example, asking 10 with 6 in the bag and 4 taken offers the
            // remaining 2. A failing preview is reported and leaves no offer.
            if (refusal == BagStore.InventoryFull && requested > taken)
            {
                BagModel bag = BagStore.Bag;
                if (bag != null)
                    try { overflow = OverflowStorage.Preview(bag, line.Name, line.Label, requested - taken); }
                    catch (Exception error) { Faults.Report("OverflowStorage.Preview", error); }
            }
            revision = -1;
        }

        /// <summary>
        /// Takes every known row in full, in display order, and stops at the first refusal; unknown
        /// rows are skipped.
        /// </summary>
        private static void TakeAll()
        {
            StopAsking();
            overflow = null;
            int total = 0;
            string refusal = "";
            foreach (Line line in lines.ToArray())
            {
                if (!line.Known) continue;
                total += BagStore.TakeOut(line.Name, line.Total, out string shortNow);
                if (shortNow.Length > 0) { refusal = shortNow; break; }
            }
            // The note gives the total pieces taken plus the refusal when there was one. With
            // nothing taken it gives the refusal, or "Nothing to take".
            Say(total > 0 ? "Took " + LootRules.Number(total) + (total == 1 ? " piece" : " pieces") + (refusal.Length > 0 ? " - " + refusal : "")
                : refusal.Length > 0 ? refusal : "Nothing to take");
            revision = -1;
        }

        /// <summary>
        /// Opens a fresh delete question on the named item: the step is reset, any storage offer is
        /// dropped, and the question lasts 8 seconds.
        /// </summary>
        private static void Ask(string name)
        {
            overflow = null;
            asking = name;
            askStep = 0;
            askUntil = Time.unscaledTime + 8f;
        }

        private static void StopAsking()
        {
            asking = "";
            askStep = 0;
        }

        /// <summary>
        /// Looks the asked item up in the current rows; if it has left the bag, the question just
        /// ends.
        /// </summary>
        private static void Confirm()
        {
            int index = lines.FindIndex(line => line.Name == asking);
            if (index < 0) { StopAsking(); return; }
            Line line = lines[index];

            // For example, if DeleteSteps returns 2, the first Confirm moves askStep to 1 and
            // renews the deadline, and the second deletes. With 1, the first Confirm deletes at
            // once.
            if (askStep + 1 < LootRules.DeleteSteps(line.Rare))
            {
                // Rare loot may take more than one confirmation before it is deleted.
                askStep++;
                askUntil = Time.unscaledTime + 8f;
                return;
            }

            StopAsking();
            int removed = BagStore.Delete(line.Name);
            if (removed > 0) Say("Deleted " + LootRules.Number(removed) + " " + line.Label);
            // The note appears only when something was removed, but the rows rebuild either way.
            revision = -1;
        }

        // ------------------------------------------------------------------
        // The game's inventory menu: the bag's buttons beside the native inventory
        // ------------------------------------------------------------------

        internal static void InventoryButtons()
        {
            if (faulted)
                return;
            try
            {
                BagModel bag = BagStore.Bag;
                // A gap of more than two frames since the inventory was last drawn counts as a
                // fresh opening.
                if (Time.frameCount - inventorySeenFrame > 2) inventoryOpenedFrame = Time.frameCount;
                inventorySeenFrame = Time.frameCount;
                // Once per drawn frame, however many times the inventory is painted inside it.
                bool toggleBag = BagButtonsUi.TakeBagClick();
                bool toggleSwitch = BagButtonsUi.TakeSwitchClick();
                // The split popup owns the right side while it is up; anything the bag drew there would sit on
                // top of it and aim a click at the game's own split button instead of the amount box.
                if (bag != null && !BagButtonsUi.SplitOpen)
                {
                    if (toggleBag)
                    {
                        if (open) Close();
                        else Open(bag, true);
                    }
                    if (toggleSwitch) BagStore.SetUse(!Plugin.UseBag.Value, "inventory");
                }
                // Holding either Shift key hides the buttons, as do a closed inventory, a missing
                // bag and an unmeasurable panel.
                if (bag == null || !InventoryGui.IsVisible()
                    || ZInput.GetKey(KeyCode.LeftShift, false) || ZInput.GetKey(KeyCode.RightShift, false)
                    || !InventoryPanel(out Rect panel))
                {
                    BagButtonsUi.Hide();
                    return;
                }
                RefreshBadge(bag);

                // Let Auto Loot's two lines decide where this pair starts. If their own plugin knows
                // but its lines are switched off or sit off-screen, only its measured gap is reused.
                bool qolKnown = qolThere ?? (qolThere = Chainloader.PluginInfos.ContainsKey("com.computer.qol")).Value;
                bool qolFound = BagGui.QolLine.Found;
                bool qolHas = BagGui.QolLine.TryGetNext(out float nextX, out float nextY, out float nextScale);
                if (BagGui.QolLine.ButtonsSuppressed) { BagButtonsUi.Hide(); return; }
                // If the lines are not found this pass but a unit offset is remembered, their
                // position is rebuilt from the panel: x = panel.x + recalled * lineScale, and y
                // sits GapY units below the panel's bottom.
                if (!qolFound && BagGui.QolLine.TryGetUnits(out float recalled))
                {
                    qolFound = qolHas = true;
                    nextScale = lineScale;
                    nextX = panel.x + recalled * lineScale;
                    nextY = panel.yMax + BagGui.QolLine.GapY * lineScale;
                }
                // WindowRules.WaitForQol decides, from what was found and the frames since
                // opening, whether to keep the buttons hidden for now.
                if (WindowRules.WaitForQol(qolFound, qolHas,
                    Time.frameCount - inventoryOpenedFrame))
                { BagButtonsUi.Hide(); return; }
                float height = BagGui.QolLine.Height, gap = BagGui.QolLine.Gap;
                // Positions are turned into units by dividing by the reference scale, laid out
                // with fixed widths (212 for the switch, 70 for the bag button, with gap between),
                // then scaled back to pixels. For example, at scale 1.5 a start of 300 pixels
                // becomes 200 units.
                float referenceScale = qolHas ? nextScale : lineScale;
                float buttonX = WindowRules.LineStartX(panel.x, qolThere.Value, qolFound,
                    qolHas, nextX) / referenceScale;
                // The top edge follows the other plugin's next line when there is one; otherwise
                // it sits GapY scaled units below the inventory panel.
                float topUnits = (qolHas ? nextY : panel.yMax + BagGui.QolLine.GapY * referenceScale) / referenceScale;
                Rect switchPart = new Rect(buttonX, topUnits, 212f, height);
                Rect bagButton = new Rect(switchPart.xMax + gap, topUnits, 70f, height);

                if (Event.current.type == EventType.Repaint)
                    BagButtonsUi.Place(new Rect(switchPart.x * referenceScale, topUnits * referenceScale,
                        switchPart.width * referenceScale, height * referenceScale),
                        new Rect(bagButton.x * referenceScale, topUnits * referenceScale,
                            bagButton.width * referenceScale, height * referenceScale),
                        referenceScale, open, Plugin.UseBag.Value, badge, badgeUrgent);
            }
            catch (Exception error) { Fault(error); }
        }

        // ------------------------------------------------------------------
        // Drawing
        // ------------------------------------------------------------------

        internal static void Draw()
        {
            // The docked window also yields to the split panel; its catcher was already switched
            // off by Tick.
            if (!open || (docked && BagButtonsUi.SplitOpen)) return;
            Matrix4x4 savedMatrix = GUI.matrix;
            Color savedColor = GUI.color;
            int savedDepth = GUI.depth;
            try
            {
                GUI.depth = -1000;
                GUI.color = Color.white;
                azothShown = AzothLink.Available;
                float stripHeight = WindowRules.StripsHeight(strips.Count);
                // Each seal row adds 50 units of content above the item rows.
                float contentHeight = WindowRules.Content(lines.Count) + BagStore.Seals.Count * 50f;
                // A docked window uses a screen-size scale. A floating one is fitted by
                // BagGui.WindowScale to a window height worked out against a 1080-unit reference.
                float scale = docked ? WindowRules.Scale(Screen.width, Screen.height)
                    : BagGui.WindowScale(Screen.width, Screen.height, WindowRules.Width, WindowRules.WindowHeight(contentHeight + stripHeight, 1080f));
                // From here on, all rects are in scaled units; for example, a 2560x1440 screen at
                // scale 1.333 is about 1920x1080 units.
                GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));

                float width = Screen.width / scale;
                float height = Screen.height / scale;
                float windowHeight = WindowRules.WindowHeight(contentHeight + stripHeight, height);

                Rect window;
                float anchorX;
                if (docked)
                {
                    Rect panel;
                    bool panelFound = InventoryPanel(out panel);
                    // Docking starts 16 units below a chest or workbench grid when one is open,
                    // otherwise under the inventory and button line; without a panel,
                    // float.MaxValue makes docking below impossible.
                    float panelTop = !panelFound ? float.MaxValue
                        : (ChestBottom(out float chestBottom) ? chestBottom + 16f * scale
                            : WindowRules.DockTopUnderInventory(panel.yMax, lineScale, BagGui.QolLine.GapY, BagGui.QolLine.Height)) / scale;
                    // When the window fits below the panel it is shortened to the space left and
                    // kept left of the crafting panel; otherwise it is placed by DockX and DockY,
                    // next to the panel's top or centred vertically.
                    if (panelFound && WindowRules.DockFits(panelTop, height))
                    {
                        windowHeight = WindowRules.DockHeight(contentHeight + stripHeight, panelTop, height);
                        window = new Rect(
                            Mathf.Round(WindowRules.DockUnderX(panel.x / scale, ObstacleLeft() / scale, width)),
                            Mathf.Round(panelTop), WindowRules.Width, windowHeight);
                    }
                    else
                    {
                        float anchorY = panelFound ? panel.y / scale : (height - windowHeight) / 2f;
                        window = new Rect(
                            Mathf.Round(WindowRules.DockX(width)),
                            Mathf.Round(WindowRules.DockY(anchorY, windowHeight, height)),
                            WindowRules.Width, windowHeight);
                    }
                    // The catcher is moved only on Repaint, converted back to pixels, so it covers
                    // exactly the drawn window.
                    if (Event.current.type == EventType.Repaint)
                        Catch(ref windowCatch, "Window", true,
                            new Rect(window.x * scale, window.y * scale, window.width * scale, window.height * scale), false);
                }
                else
                {
                    // Floating window: dim the world and sit in the middle of the screen.
                    BagGui.Fill(new Rect(0f, 0f, width, height), new Color(0f, 0f, 0f, 0.5f));
                    window = new Rect(
                        Mathf.Round((width - WindowRules.Width) / 2f),
                        Mathf.Round((height - windowHeight) / 2f),
                        WindowRules.Width, windowHeight);
                }

                // Scroll is clamped on every draw, so a list that shrank never leaves the view
                // scrolled past its end.
                float viewHeight = Mathf.Max(0f, WindowRules.ViewHeight(windowHeight) - stripHeight);
                scroll = WindowRules.ClampScroll(scroll, contentHeight, viewHeight);

                BagGui.Frame(window);

                Texture2D mark = BagGui.Emblem;
                float titleX = window.x + 20f;
                // The emblem draws only on Repaint, and the title moves right when an emblem
                // exists.
                if (mark && Event.current.type == EventType.Repaint)
                    GUI.DrawTexture(new Rect(window.x + 16f, window.y + 11f, 48f, 48f), mark, ScaleMode.ScaleToFit, true);
                if (mark) titleX = window.x + 72f;
                BagGui.Label(new Rect(titleX, window.y + 12f, 300f, 30f), "Loot bag", BagGui.Title(21), BagGui.Gold);
                BagGui.Label(new Rect(titleX, window.y + 42f, 494f, 20f), summary,
                    BagGui.Style(14, false, TextAnchor.MiddleLeft), BagGui.Muted);
                BagGui.Label(new Rect(window.xMax - 280f, window.y + 42f, 210f, 20f), room,
                    BagGui.Style(13, false, TextAnchor.MiddleRight), BagGui.Soft);

                // Returning right after Close skips the rest of a window that is no longer open.
                if (BagGui.Button(new Rect(window.xMax - 56f, window.y + 14f, 40f, 28f), "x", true, false, false, false, 14))
                {
                    Close();
                    return;
                }

                // Whether newly picked loot goes into the bag.
                bool receive = Plugin.UseBag.Value;
                // The window returns after a toggle so the rest is drawn with the new value on the
                // next pass.
                if (BagGui.LabeledSwitch(new Rect(window.xMax - 64f - 150f, window.y + 14f, 150f, 28f),
                    WindowRules.UseLabel(receive), receive, 13))
                {
                    BagStore.SetUse(!receive, "window");
                    return;
                }

                // The switch shows sharing as on when DoNotShare is false. A click stores the old
                // shown value, so sharing that was on sets DoNotShare to true, and LootNet is
                // flagged at once.
                bool companions = !Plugin.DoNotShare.Value;
                if (BagGui.LabeledSwitch(new Rect(window.xMax - 410f, window.y + 14f, 180f, 28f), WindowRules.ShareLabel(companions), companions, 13))
                {
                    Plugin.DoNotShare.Value = companions;
                    LootNet.FlagNow(); Feed.Post(WindowRules.ShareNote(!companions));
                    return;
                }

                // Strips in their own band under the header, one text line each.
                for (int i = 0; i < strips.Count && i < 3; i++)
                    BagGui.Label(new Rect(titleX, window.y + 64f + i * 18f, WindowRules.Width - 100f, 18f),
                        strips[i], BagGui.Style(13, true, TextAnchor.MiddleLeft), BagGui.Warn);

                float left = window.x + 18f;
                // Column headings sit 24 units above the body, and the separator line sits 5 units
                // above it.
                float colTop = window.y + 96f + stripHeight - 24f;
                GUIStyle colStyle = BagGui.Style(12, false, TextAnchor.MiddleLeft);
                BagGui.Label(new Rect(left + 54f, colTop, 200f, 18f), "Item", colStyle, BagGui.Soft);
                BagGui.Label(new Rect(left + 214f, colTop, 62f, 18f), "Amount", BagGui.Style(12, false, TextAnchor.MiddleRight), BagGui.Soft);
                BagGui.Label(new Rect(left + 286f, colTop, 62f, 18f), "Time left", colStyle, BagGui.Soft);
                BagGui.Label(new Rect(left + 354f, colTop, 200f, 18f), "Take out", colStyle, BagGui.Soft);
                BagGui.Fill(new Rect(left, window.y + 96f + stripHeight - 5f, WindowRules.Width - 36f, 1f), BagGui.Line);

                Rect body = new Rect(left, window.y + 96f + stripHeight, WindowRules.Width - 36f, viewHeight);

                Event current = Event.current;
                bool inWindow = window.Contains(current.mousePosition);
                // The wheel moves 24 units per delta step and acts only when there is more content
                // than view. A docked window scrolls only with the mouse over it, while a floating
                // one scrolls from anywhere.
                if (current.type == EventType.ScrollWheel && contentHeight > viewHeight)
                {
                    if (inWindow || !docked) scroll = WindowRules.ClampScroll(scroll + current.delta.y * 24f, contentHeight, viewHeight);
                }

                // The whole body is one scroll area, so the seal rows above the item list scroll with it.
                GUI.BeginGroup(body);
                // Body is given -scroll as its first row's y, so rows shift up inside the clipping
                // group.
                bool clickedRow = Body(-scroll, viewHeight);
                GUI.EndGroup();
                // The scrollbar is drawn only when ThumbLength gives a positive length.
                float thumb = WindowRules.ThumbLength(contentHeight, viewHeight);
                if (thumb > 0f)
                {
                    Rect track = new Rect(body.xMax - 14f + 2f, body.y, 10f, viewHeight);
                    BagGui.Fill(track, new Color(1f, 1f, 1f, 0.07f));
                    BagGui.Fill(new Rect(track.x, track.y + WindowRules.ThumbOffset(scroll, contentHeight, viewHeight), track.width, thumb), BagGui.Line);
                    Rect grip = new Rect(track.x - 6f, track.y, track.width + 12f, track.height);
                    // A press or drag anywhere in the track, widened by 6 units on each side,
                    // centres the thumb on the mouse. For example, a 400 view, 100 thumb and 1000
                    // content with the mouse 200 into the track gives (200 - 50) / 300 * 600 =
                    // 300.
                    if ((current.type == EventType.MouseDown || current.type == EventType.MouseDrag) && grip.Contains(current.mousePosition))
                        scroll = WindowRules.ClampScroll((current.mousePosition.y - track.y - thumb / 2f) / Mathf.Max(1f, viewHeight - thumb)
                            * (contentHeight - viewHeight), contentHeight, viewHeight);
                }

                float footer = window.yMax - 52f;
                BagGui.Fill(new Rect(left, footer + 4f, WindowRules.Width - 36f, 1f), BagGui.Line);

                // The footer line: a pending storage offer, a recent note, or the bag's state.
                bool noting = note.Length > 0 && Time.unscaledTime < noteUntil;
                float takeAll = window.xMax - 18f - 130f;
                float close = takeAll - 8f - 100f;
                // Leaves 200 units for the storage offer or Azoth buttons, otherwise 120 for the
                // key hint, and the footer text takes the rest.
                float hintRight = close - 8f - (azothShown || overflow != null ? 200f : 120f);
                OverflowStorage.Offer pendingOffer = overflow;
                // Footer priority: storage offer, recent note, bag switched off, conversion
                // running, Azoth explanation, then AzothLink.Status.
                string foot = pendingOffer != null ? "Send " + LootRules.Number(pendingOffer.Amount) + " " + pendingOffer.ItemLabel + " to " + pendingOffer.Label + "?"
                    : noting ? note : !receive ? "Loot bag is off: your share of new loot drops on the ground. What is in the bag stays."
                    : converting ? "Converting active bag..." : azothShown ? "Row actions convert only that row. Whole-batch leftovers stay." : AzothLink.Status;
                float footWidth = hintRight - window.x - 28f;
                BagGui.Label(new Rect(window.x + 20f, footer + 8f, footWidth, 38f), foot,
                    BagGui.Style(azothShown || overflow != null ? BagGui.FootNoteSize(foot, footWidth) : 13, false, TextAnchor.MiddleLeft, true), noting || !receive || overflow != null ? BagGui.Warn : BagGui.Muted);
                OverflowStorage.Offer offer = overflow;
                if (offer != null)
                {
                    // Disabled while converting. The offer is cleared before sending, and an
                    // exception gives a note asking the player to check the destination.
                    if (BagGui.Button(new Rect(hintRight, footer + 12f, 116f, 30f), "Send to storage", !converting, true))
                    {
                        overflow = null;
                        try { Say(OverflowStorage.Send(offer)); }
                        catch (Exception error) { Faults.Report("OverflowStorage.Send", error); Say("Storage delivery could not be confirmed. Check the destination."); }
                        revision = -1; return;
                    }
                    if (BagGui.Button(new Rect(hintRight + 124f, footer + 12f, 76f, 30f), "Cancel", true, false, false, false, 14))
                    { overflow = null; return; }
                }
                else if (azothShown)
                {
                    // The bulk button is enabled only when no batch or question is open and the
                    // preview matches the bag with a positive total.
                    string bulk = azothPreview == null ? "Calculating Azoth..." : WindowRules.BulkAzothLabel(azothPreview.Total);
                    if (BagGui.Button(new Rect(hintRight, footer + 12f, 200f, 30f), bulk, !converting && asking.Length == 0 && azothPreview != null && azothPreview.Current(BagStore.Bag) && azothPreview.Total > 0, false, false, true, BagGui.BulkSize(bulk, 188f)))
                    { StartAzoth(null); return; }
                }
                else
                {
                    BagGui.Label(new Rect(hintRight, footer + 14f, 120f, 24f),
                        WindowRules.KeyHint(Plugin.BagKey.Value.ToString(), docked),
                        BagGui.Style(13, false, TextAnchor.MiddleRight), BagGui.Soft);
                }
                if (BagGui.Button(new Rect(close, footer + 12f, 100f, 30f), "Close", true, false, false, false, 14))
                {
                    Close();
                    return;
                }
                // Skipped when a row button already took this event; disabled while the list is
                // empty.
                if (!clickedRow && BagGui.Button(new Rect(takeAll, footer + 12f, 130f, 30f), "Take all", lines.Count > 0, true))
                    TakeAll();

                // Mouse and wheel events over the window, or anywhere while it floats, stop here.
                if (current.isMouse || current.type == EventType.ScrollWheel)
                {
                    // A docked window swallows only events over itself, so the inventory beside it
                    // keeps working.
                    if (inWindow || !docked) current.Use();
                }
            }
            catch (Exception error) { Fault(error); }
            finally
            {
                GUI.matrix = savedMatrix;
                GUI.color = savedColor;
                GUI.depth = savedDepth;
            }
        }

        // The seals first, then one row per kind, all in one scrolling list. Returns whether a row button
        // was clicked.
        private static bool Body(float top, float view)
        {
            bool repainting = Event.current.type == EventType.Repaint;
            // Hover is cleared and set again only on Repaint, so a layout or input event never
            // leaves hovered empty.
            if (repainting) hovered = "";
            float cursorY = top;
            Vector2 point = Event.current.mousePosition;
            foreach (SealedBag seal in BagStore.Seals)
            {
                // 774 wide so each recovery button stays inside the scroll clip at the right edge.
                BagGui.RoundPanel(new Rect(0f, cursorY, 774f, 46f), 12f, BagGui.RowFlat, BagGui.RowEdge);
                // A sealed bag held in escrow by its own owner counts as recovered and can be
                // unsealed. Other escrow bags are recalled, and non-escrow seals are returned to
                // their owner.
                bool recovered = seal.Escrow && seal.Owner == seal.Carrier;
                string caption = recovered ? "Recovered Computer Lootbag" : seal.Escrow ? "Your sealed bag with " + seal.CarrierName : "Sealed bag for " + seal.OwnerName;
                BagGui.Label(new Rect(10f, cursorY, 609f, 46f), caption + " (" + LootRules.Number(seal.Record.Bag.Pieces) + " pieces; timers paused)",
                    BagGui.Style(14, true, TextAnchor.MiddleLeft, true), BagGui.Gold);
                // Disabled while CarryNet is busy; a click returns true so no other button acts on
                // the same event.
                if (BagGui.Button(new Rect(629f, cursorY + 8f, 140f, 30f), recovered ? "Unseal" : seal.Escrow ? "Recall bag" : "Return to owner",
                    !CarryNet.Busy))
                {
                    if (seal.Escrow) BagStore.RecallSeal(seal); else CarryNet.Return(seal);
                    return true;
                }
                // 46-unit panel plus 4 units of spacing, matching the 50 units per seal counted in
                // Draw.
                cursorY += 50f;
            }
            // The empty message still shows below any seals.
            if (lines.Count == 0)
            {
                BagGui.Label(new Rect(0f, cursorY + 26f, 774f, 26f), "Your loot bag is empty.",
                    BagGui.Style(16, true, TextAnchor.MiddleCenter), BagGui.Text);
                BagGui.Label(new Rect(0f, cursorY + 56f, 774f, 22f), "Loot from kills, trees, rocks and picking arrives here.",
                    BagGui.Style(14, false, TextAnchor.MiddleCenter), BagGui.Muted);
                return false;
            }
            for (int index = 0; index < lines.Count; index++)
            {
                Line line = lines[index];
                Rect row = new Rect(0f, cursorY, 774f, 46f);
                // The mouse must also be inside the visible band of the group, so rows scrolled
                // out of the clip never count as hovered.
                bool over = BagGui.Hover(row) && point.y >= 0f && point.y <= view;
                if (repainting && over) hovered = line.Name;
                bool askingRow = line.Name == asking;
                BagGui.RoundPanel(row, 12f, askingRow ? new Color(0.85f, 0.30f, 0.22f, 0.16f)
                    : over ? BagGui.RowOver : BagGui.RowFlat, askingRow ? BagGui.DangerEdge : over ? BagGui.ControlEdge : BagGui.RowEdge);

                Rect slot = new Rect(6f, cursorY + 4f, 38f, 38f);
                BagGui.RoundPanel(slot, 9f, BagGui.Well, BagGui.WellEdge);
                BagGui.Picture(new Rect(slot.x + 3f, slot.y + 3f, 32f, 32f), line.Icon, Color.white);
                AzothPlan.Row azoth = null;
                // The convert button only appears on a known row that is not under a delete
                // question, when the preview matches the bag and gives that row positive Azoth.
                if (!askingRow && azothShown && line.Known && azothPreview != null && azothPreview.Current(BagStore.Bag) && azothPreview.Rows.TryGetValue(line.Name, out AzothPlan.Row planRow) && planRow.Azoth > 0) azoth = planRow;
                // When only part of the row is eligible, the label shrinks to a top line with the
                // eligible count below it.
                if (azoth != null && azoth.Pieces < line.Total)
                {
                    BagGui.Label(new Rect(54f, cursorY + 3f, 156f, 24f), line.Label,
                        BagGui.Style(BagGui.NameSize(line.Label, 156f), true, TextAnchor.MiddleLeft), line.Known ? BagGui.Text : BagGui.Dim);
                    string note = WindowRules.EligibleNote(azoth.Pieces);
                    BagGui.Label(new Rect(54f, cursorY + 26f, 156f, 16f), note,
                        BagGui.Style(BagGui.NoteSize(note, 156f), false, TextAnchor.MiddleLeft), BagGui.Muted);
                }
                else
                {
                    BagGui.Label(new Rect(54f, cursorY, 156f, 46f), line.Label,
                        BagGui.Style(15, true, TextAnchor.MiddleLeft, true), line.Known ? BagGui.Text : BagGui.Dim);
                }
                BagGui.Label(new Rect(214f, cursorY, 62f, 46f), line.Amount,
                    BagGui.Style(16, true, TextAnchor.MiddleRight), BagGui.Gold);
                // A row under a delete question shows the question with Delete and Keep in place
                // of its time and take buttons.
                if (askingRow)
                {
                    BagGui.Label(new Rect(286f, cursorY, 298f, 46f), WindowRules.DeleteQuestion(line.Amount, line.Rare, askStep),
                        BagGui.Style(13, true, TextAnchor.MiddleLeft, true), BagGui.Warn);
                    if (BagGui.Button(new Rect(592f, cursorY + 8f, 86f, 30f), "Delete", true, false, true))
                    {
                        Confirm();
                        return true;
                    }
                    if (BagGui.Button(new Rect(684f, cursorY + 8f, 86f, 30f), "Keep", true, false, false, false, 14))
                    {
                        StopAsking();
                        return true;
                    }
                }
                else
                {
                    // The time text is muted for items that never expire and warns when within the
                    // warning time.
                    BagGui.Label(new Rect(286f, cursorY, 62f, 46f), line.Time,
                        BagGui.Style(14, false, TextAnchor.MiddleLeft),
                        line.Remaining == long.MaxValue ? BagGui.Muted : line.Urgent ? BagGui.Warn : BagGui.Text);

                    // Fixed slots so the buttons line up whatever a given stack size is.
                    float column = 354f;
                    float gap = 52f;
                    // Every take button needs a known row. 10 also needs more than one piece, and
                    // Stack a max stack above 1; Take caps the amount at what the bag holds.
                    if (BagGui.Button(new Rect(column, cursorY + 8f, 46f, 30f), "1", line.Known, false, false, false, 14)) { Take(line, 1); return true; }
                    if (BagGui.Button(new Rect(column + gap, cursorY + 8f, 46f, 30f), "10", line.Known && line.Total > 1, false, false, false, 14)) { Take(line, 10); return true; }
                    if (BagGui.Button(new Rect(column + gap * 2f, cursorY + 8f, 46f, 30f), "Stack", line.Known && line.Stack > 1, false, false, false, 14)) { Take(line, line.Stack); return true; }
                    if (BagGui.Button(new Rect(column + gap * 3f, cursorY + 8f, 46f, 30f), "All", line.Known, false, false, false, 14)) { Take(line, line.Total); return true; }
                    // Delete stays enabled even for unknown rows, which is the only way to remove
                    // them.
                    if (BagGui.Button(new Rect(716f, cursorY + 8f, 54f, 30f), "Delete", true, false, true, false, 14))
                    {
                        Ask(line.Name);
                        return true;
                    }
                    // Row conversion is disabled while a batch runs or any delete question is
                    // open.
                    if (azoth != null)
                    {
                        string convert = WindowRules.RowAzothLabel(azoth.Azoth);
                        if (BagGui.Button(new Rect(566f, cursorY + 8f, 140f, 30f), convert, !converting && asking.Length == 0, false, false, true, BagGui.AzothSize(convert, 128f)))
                        { StartAzoth(line.Name); return true; }
                    }
                }
                cursorY += 50f;
            }
            // Reaching the end means no row button was clicked, so Draw may still offer Take all.
            return false;
        }
    }
}
