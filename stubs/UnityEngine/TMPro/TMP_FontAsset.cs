// Stand-in for TextMeshPro's TMP_FontAsset: a named font for TextMeshPro texts, with its material.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
        public Material material { get; set; }
    }
}
