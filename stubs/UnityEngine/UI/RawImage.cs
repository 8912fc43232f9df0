// Stand-in for uGUI's RawImage: a texture drawn as is.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
