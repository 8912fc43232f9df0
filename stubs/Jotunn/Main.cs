// Stand-in for Jotunn's Main: the Jotunn plug-in itself. The host loads it with the other plug-ins (the
// mod depends on ModGuid); each frame it lets the SynchronizationManager follow the game's network.
using BepInEx;

namespace Jotunn
{
    [BepInPlugin(ModGuid, ModName, Version)]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";
        public const string ModName = "Jotunn";
        public const string Version = "2.30.1";

        private void Update()
        {
            Managers.SynchronizationManager.Instance.Update();
        }
    }
}
