// Stand-in for Unity's IMGUI Event: the event OnGUI is handling (Layout, Repaint, mouse, key, scroll wheel).
// For the events the frame loop sends, mousePosition is in GUI units: the screen point through the inverse
// of GUI.matrix, minus the offsets of the open groups.
using System;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        DragExited = 15,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21
    }

    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        Numeric = 16,
        CapsLock = 32,
        FunctionKey = 64
    }

    public sealed class Event
    {
        private Vector2 plainMouse;

        // Where the mouse was on the screen (GUI pixels, top-left origin) when the frame loop made this event.
        internal Vector2 screenMouse;
        internal bool live;

        public Event()
        {
        }

        public Event(Event other)
        {
            if (other == null)
                throw new ArgumentException("Event to copy from is null.");
            type = other.type;
            rawType = other.rawType;
            plainMouse = other.mousePosition;
            delta = other.delta;
            button = other.button;
            keyCode = other.keyCode;
            character = other.character;
            modifiers = other.modifiers;
            clickCount = other.clickCount;
        }

        public static Event current { get; set; }

        public EventType type { get; set; }
        public EventType rawType { get; internal set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }
        public string commandName { get; set; } = "";

        public Vector2 mousePosition
        {
            get => live ? GUI.ScreenToLocal(screenMouse) : plainMouse;
            set
            {
                if (live)
                    screenMouse = GUI.LocalToScreen(value);
                else
                    plainMouse = value;
            }
        }

        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;
        public bool capsLock => (modifiers & EventModifiers.CapsLock) != 0;
        public bool numeric => (modifiers & EventModifiers.Numeric) != 0;
        public bool functionKey => (modifiers & EventModifiers.FunctionKey) != 0;

        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove
            || type == EventType.MouseDrag || type == EventType.ContextClick || type == EventType.MouseEnterWindow || type == EventType.MouseLeaveWindow;

        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

        public bool isScrollWheel => type == EventType.ScrollWheel;

        public EventType GetTypeForControl(int controlID) => type;

        // Marks the event as handled: later OnGUI code sees it as Used.
        public void Use()
        {
            if (type == EventType.Repaint || type == EventType.Layout)
            {
                Debug.LogWarning("Event.Use() should not be called for events of type " + type);
                return;
            }
            type = EventType.Used;
        }

        public static Event KeyboardEvent(string key)
        {
            var e = new Event { type = EventType.KeyDown };
            if (!string.IsNullOrEmpty(key) && Enum.TryParse(key, true, out KeyCode code))
                e.keyCode = code;
            return e;
        }

        public override string ToString() => "Event:" + type + (isKey ? " " + keyCode : isMouse ? " " + mousePosition : "");
    }
}
