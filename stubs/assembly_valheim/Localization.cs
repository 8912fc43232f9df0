// Stand-in for the game's Localization: turns "$token" words into the player's language. The stand-in knows no
// translations, so a token is shown as its key text without the "$".
using System.Text;

public class Localization
{
    private static Localization s_instance;

    public static Localization instance => s_instance ??= new Localization();

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text;
        var result = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (c != '$')
            {
                result.Append(c);
                i++;
                continue;
            }
            int end = i + 1;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) end++;
            string word = text.Substring(i + 1, end - i - 1);
            result.Append(word);
            i = end;
        }
        return result.ToString();
    }
}
