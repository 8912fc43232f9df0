// Stand-in for the storage mod's plug-in: binds its one setting (whether Hearts accept stores) and, each
// frame, answers the stores StationHandoverApi queued since the last frame.
using BepInEx;
using BepInEx.Configuration;

namespace Computer.Storage
{
    [BepInPlugin(Guid, "Computer Storage", "2.0.0")]
    public class StoragePlugin : BaseUnityPlugin
    {
        public const string Guid = "com.computer.storage";

        internal static StoragePlugin Instance;
        internal ConfigEntry<bool> AcceptStores;

        private void Awake()
        {
            AcceptStores = Config.Bind("General", "Accept stores", true,
                "Whether Hearts take items handed over by other mods.");
            Instance = this;
        }

        private void Update() => StationHandoverApi.AnswerQueued(Logger);

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
