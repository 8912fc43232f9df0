// Stand-in for uGUI's Image: a sprite drawn simple, sliced, tiled or filled.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        private Sprite overrideValue;

        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get => overrideValue ? overrideValue : sprite;
            set => overrideValue = value;
        }

        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get; set; } = 1f;
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public Texture mainTexture => overrideSprite ? overrideSprite.texture : null;

        public bool hasBorder => overrideSprite && overrideSprite.border != Vector4.zero;
    }
}
