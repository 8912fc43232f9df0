// Stand-in for Unity's IMGUI enums: text anchoring, font style, clipping, texture scaling, focus.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextClipping
    {
        Overflow = 0
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleToFit = 2
    }

    public enum FocusType
    {
        Passive = 2
    }
}
