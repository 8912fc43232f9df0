// Stand-in for TextMeshPro's TextMeshProUGUI: the TMP_Text drawn on a uGUI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
