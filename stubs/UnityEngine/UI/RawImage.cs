// Stand-in for uGUI's RawImage: a texture drawn as is, through a UV rect.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Texture mainTexture => texture;
    }
}
