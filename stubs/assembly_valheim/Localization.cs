// Stand-in for the game's Localization: turns "$token" words into the player's language. A token with a known
// translation is replaced by it; an unknown one is shown as its key text without the "$".
using System.Collections.Generic;
using System.Text;

public class Localization
{
    private static Localization s_instance;

    public static Localization instance => s_instance ??= new Localization();

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string value)
    {
        if (string.IsNullOrEmpty(key)) return;
        m_translations[key.TrimStart('$')] = value ?? "";
    }

    public bool TryTranslate(string word, out string translated) =>
        m_translations.TryGetValue((word ?? "").TrimStart('$'), out translated);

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
            result.Append(m_translations.TryGetValue(word, out string translated) ? translated : word);
            i = end;
        }
        return result.ToString();
    }
}
