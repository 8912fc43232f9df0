// Stand-in for TextMeshPro's TMP_FontAsset: a named font for TextMeshPro texts.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
    }
}
