// Stand-in for Unity's Material: a named render material (TextMeshPro texts share one).
namespace UnityEngine
{
    public class Material : Object
    {
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Material(string name)
        {
            this.name = name;
        }

        public Color color { get; set; } = Color.white;
    }
}
