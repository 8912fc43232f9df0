// Stand-in for Unity's player loop, the host's side. One call runs a frame: Time advances, queued input
// takes effect, uGUI clicks are delivered, Start/Update/LateUpdate run, then OnGUI gets a Layout event before
// each queued input event (mouse down/up, keys) and before a final Repaint, whose drawing is kept in Drawn.
// The host queues input for the next frame with PressKey/HoldKey/ReleaseKey, MouseTo and Click.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Frames
    {
        private enum Kind
        {
            Tap,
            Hold,
            Release,
            MouseTo,
            Click
        }

        private struct Queued
        {
            public Kind Kind;
            public KeyCode Key;
            public Vector2 Point;
            public int Button;
        }

        private static readonly List<Queued> Queue = new List<Queued>();
        private static readonly HashSet<KeyCode> ReleaseNextFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<MonoBehaviour, int> LastDepth = new Dictionary<MonoBehaviour, int>();
        private static List<DrawnItem> drawn = new List<DrawnItem>();

        public static bool InFrame { get; private set; }

        // Exceptions thrown by behaviours' messages (logged and swallowed, as Unity does).
        public static List<Exception> Errors { get; } = new List<Exception>();

        // What IMGUI drew during the last Repaint, back to front.
        public static IReadOnlyList<DrawnItem> Drawn => drawn;

        // Raised at the start of each frame, after time advanced and before any behaviour runs (a host
        // delivers network messages here), and at its end.
        public static event Action FrameStarting;
        public static event Action FrameEnded;

        // The screen point (top-left origin) of this frame's last left mouse-down, for GUI.Button.
        internal static Vector2? LastMouseDown { get; private set; }

        internal static void Report(Exception e, Object context)
        {
            Errors.Add(e);
            Debug.LogException(e, context);
        }

        // --- Host input, taking effect at the next frame ---

        public static void SetScreen(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("Screen size must be positive");
            Screen.width = width;
            Screen.height = height;
        }

        // Down for the next frame (GetKeyDown and GetKey true, a KeyDown event to OnGUI), up the frame after.
        public static void PressKey(KeyCode key) => Queue.Add(new Queued { Kind = Kind.Tap, Key = key });

        public static void HoldKey(KeyCode key) => Queue.Add(new Queued { Kind = Kind.Hold, Key = key });

        public static void ReleaseKey(KeyCode key) => Queue.Add(new Queued { Kind = Kind.Release, Key = key });

        // guiPoint: screen pixels with the origin at the top left (Input.mousePosition counts from the bottom).
        public static void MouseTo(Vector2 guiPoint) => Queue.Add(new Queued { Kind = Kind.MouseTo, Point = guiPoint });

        // A mouse-down and a mouse-up at the point in the next frame, for IMGUI (OnGUI events, GUI.Button) and
        // for uGUI (a left click runs the onClick of the button under the topmost raycast target there).
        // A click does not select or focus anything.
        public static void Click(Vector2 guiPoint, int button = 0) => Queue.Add(new Queued { Kind = Kind.Click, Point = guiPoint, Button = button });

        // What uGUI shows now (active, enabled graphics under a canvas), back to front.
        public static List<UiItem> Ui() => UiRaycast.Items();

        // --- The frame ---

        public static void Run(float deltaTime)
        {
            if (InFrame)
                throw new InvalidOperationException("Frames.Run called from inside a frame");
            InFrame = true;
            try
            {
                // Destroy calls the host made between frames take effect before the new frame.
                Object.FlushPendingDestroys();
                AdvanceTime(Math.Max(0f, deltaTime));
                List<Event> events = TakeInput(out List<Button> uiClicks);
                Invoke(FrameStarting);

                foreach (Button button in uiClicks)
                    button.ClickFromHost();

                foreach (MonoBehaviour mono in Snapshot())
                {
                    if (!mono.started && mono.isActiveAndEnabled)
                    {
                        mono.started = true;
                        Messages.Send(mono, "Start");
                    }
                }
                foreach (MonoBehaviour mono in Snapshot())
                    if (mono.started && mono.isActiveAndEnabled)
                        Messages.Send(mono, "Update");
                foreach (MonoBehaviour mono in Snapshot())
                    if (mono.started && mono.isActiveAndEnabled)
                        Messages.Send(mono, "LateUpdate");

                RunGui(events);
                Object.FlushPendingDestroys();
                Invoke(FrameEnded);
            }
            finally
            {
                Event.current = null;
                InFrame = false;
            }
        }

        private static void Invoke(Action action)
        {
            if (action == null)
                return;
            foreach (Action handler in action.GetInvocationList().Cast<Action>())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Report(e, null);
                }
            }
        }

        private static List<MonoBehaviour> Snapshot() => MonoBehaviour.All.Where(m => !m.destroyed).ToList();

        private static void AdvanceTime(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            Time.deltaTime = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;
        }

        private static Event NewEvent(EventType type, Vector2 screenPoint)
        {
            return new Event { type = type, live = true, screenMouse = screenPoint };
        }

        // Applies the queued input to this frame's Input state and builds the GUI events in order.
        private static List<Event> TakeInput(out List<Button> uiClicks)
        {
            Input.Down.Clear();
            Input.MouseUp.Clear();
            LastMouseDown = null;
            var events = new List<Event>();
            uiClicks = new List<Button>();

            foreach (KeyCode key in ReleaseNextFrame)
            {
                if (Input.Held.Remove(key))
                    events.Add(KeyEvent(EventType.KeyUp, key));
            }
            ReleaseNextFrame.Clear();

            List<Queued> queued = Queue.ToList();
            Queue.Clear();
            foreach (Queued q in queued)
            {
                switch (q.Kind)
                {
                    case Kind.Tap:
                    case Kind.Hold:
                        if (q.Kind == Kind.Tap)
                            ReleaseNextFrame.Add(q.Key);
                        else
                            ReleaseNextFrame.Remove(q.Key);
                        if (Input.Held.Add(q.Key) || q.Kind == Kind.Tap)
                        {
                            Input.Down.Add(q.Key);
                            events.Add(KeyEvent(EventType.KeyDown, q.Key));
                        }
                        break;
                    case Kind.Release:
                        ReleaseNextFrame.Remove(q.Key);
                        if (Input.Held.Remove(q.Key))
                            events.Add(KeyEvent(EventType.KeyUp, q.Key));
                        break;
                    case Kind.MouseTo:
                        Input.MouseGui = q.Point;
                        break;
                    case Kind.Click:
                    {
                        Input.MouseGui = q.Point;
                        // The same click reaches uGUI: the button under the topmost raycast target, if any.
                        if (q.Button == 0)
                        {
                            Button hit = UiRaycast.ClickTarget(UiRaycast.Hit(q.Point));
                            if (hit != null)
                                uiClicks.Add(hit);
                        }
                        Input.MouseUp.Add(q.Button);
                        if (q.Button == 0)
                            LastMouseDown = q.Point;
                        Event down = NewEvent(EventType.MouseDown, q.Point);
                        down.button = q.Button;
                        Event up = NewEvent(EventType.MouseUp, q.Point);
                        up.button = q.Button;
                        events.Add(down);
                        events.Add(up);
                        break;
                    }
                }
            }
            return events;
        }

        private static Event KeyEvent(EventType type, KeyCode key)
        {
            Event e = NewEvent(type, Input.MouseGui);
            e.keyCode = key;
            return e;
        }

        // OnGUI: each input event, then a Repaint, each preceded by a Layout. Input goes to the behaviours drawn on
        // top first (lowest GUI.depth of their last OnGUI); Repaint paints back to front.
        private static void RunGui(List<Event> input)
        {
            var recorded = new List<DrawnItem>();
            var sequence = new List<Event>();
            foreach (Event e in input)
            {
                sequence.Add(NewEvent(EventType.Layout, Input.MouseGui));
                sequence.Add(e);
            }
            sequence.Add(NewEvent(EventType.Layout, Input.MouseGui));
            sequence.Add(NewEvent(EventType.Repaint, Input.MouseGui));

            foreach (Event e in sequence)
            {
                List<MonoBehaviour> guis = Snapshot().Where(m => m.started && Messages.Has(m, "OnGUI")).ToList();
                int Depth(MonoBehaviour m) => LastDepth.TryGetValue(m, out int d) ? d : 0;
                guis = e.type == EventType.Repaint
                    ? guis.OrderByDescending(Depth).ToList()
                    : guis.OrderBy(Depth).ToList();
                bool repaint = e.type == EventType.Repaint;
                if (repaint)
                    GUI.Recorded.Clear();
                foreach (MonoBehaviour mono in guis)
                {
                    if (!mono.isActiveAndEnabled)
                        continue;
                    Event.current = e;
                    GUI.BeginCall();
                    try
                    {
                        Messages.Send(mono, "OnGUI");
                    }
                    finally
                    {
                        LastDepth[mono] = GUI.depth;
                        GUI.EndCall();
                    }
                }
                if (repaint)
                    recorded.AddRange(GUI.Recorded);
            }
            foreach (MonoBehaviour gone in LastDepth.Keys.Where(m => m.destroyed).ToList())
                LastDepth.Remove(gone);
            // Back to front: higher depth painted first; a stable sort keeps the call order within a depth.
            drawn = recorded.Select((item, index) => (item, index))
                .OrderByDescending(p => p.item.Depth).ThenBy(p => p.index).Select(p => p.item).ToList();
            GUI.Recorded.Clear();
            Event.current = null;
        }
    }
}
