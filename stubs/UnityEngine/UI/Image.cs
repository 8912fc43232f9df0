// Stand-in for uGUI's Image: a sprite drawn simple or sliced.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1
        }

        public Sprite sprite { get; set; }

        public Type type { get; set; } = Type.Simple;
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }
}
