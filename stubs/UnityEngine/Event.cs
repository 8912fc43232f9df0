// Stand-in for Unity's IMGUI Event: the event OnGUI is handling (Layout, Repaint, mouse, key).
// For the events the frame loop sends, mousePosition is in GUI units: the screen point through the inverse
// of GUI.matrix, minus the offsets of the open groups.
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
        Used = 12,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21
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

        public static Event current { get; set; }

        public EventType type { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }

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

        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove
            || type == EventType.MouseDrag || type == EventType.ContextClick || type == EventType.MouseEnterWindow || type == EventType.MouseLeaveWindow;

        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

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

        public override string ToString() => "Event:" + type + (isKey ? " " + keyCode : isMouse ? " " + mousePosition : "");
    }
}
