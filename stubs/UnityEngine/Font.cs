// Stand-in for Unity's Font: a named font asset (IMGUI styles refer to it).
namespace UnityEngine
{
    public class Font : Object
    {
        public int fontSize { get; set; }
    }
}
