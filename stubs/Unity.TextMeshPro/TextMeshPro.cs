// Stand-in for TextMeshPro (assembly Unity.TextMeshPro), the game's text package: font assets made
// from a font, and text components that carry a font asset. Nothing is rendered.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            return new TMP_FontAsset { name = font.name + " SDF" };
        }
    }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_FontAsset font { get; set; }

        public string text { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
