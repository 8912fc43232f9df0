// Stand-in for Jotunn's GUIManager: a plug-in showing a window blocks the player's game input while it
// is open. BlockInput records in IsInputBlocked whether input is blocked now.
namespace Jotunn.Managers
{
    public static class GUIManager
    {
        public static bool IsInputBlocked { get; private set; }

        public static void BlockInput(bool state)
        {
            IsInputBlocked = state;
        }
    }
}
