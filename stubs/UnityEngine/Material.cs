// Stand-in for Unity's Material: a named render material (TextMeshPro texts share one).
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
