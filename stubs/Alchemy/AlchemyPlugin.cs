// Stand-in for the alchemy mod's plug-in: binds the conversion settings AzothApi reads (whether conversion
// is available, the Azoth paid per item, the whole-batch size and the Alchemy XP per batch).
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace Computer.Alchemy
{
    [BepInPlugin(Guid, "Computer Alchemy", "0.0.55")]
    public class AlchemyPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.computer.alchemy";

        internal static AlchemyPlugin Instance;
        internal ConfigEntry<bool> Available;
        internal ConfigEntry<int> AzothPerItem, BatchSize;
        internal ConfigEntry<float> XpPerBatch;
        internal ManualLogSource Log => Logger;

        private void Awake()
        {
            Available = Config.Bind("General", "Conversion available", true, "Whether items can be turned into Azoth.");
            AzothPerItem = Config.Bind("General", "Azoth per item", 2, "Azoth paid for each item converted.");
            BatchSize = Config.Bind("General", "Batch size", 5, "Items convert only in whole batches of this many; the rest is left.");
            XpPerBatch = Config.Bind("General", "XP per batch", 0.5f, "Alchemy XP earned for each batch converted.");
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
