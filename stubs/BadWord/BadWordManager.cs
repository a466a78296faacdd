// Stand-in for Crosstales Bad Word Filter (Crosstales.BadWord.BadWordManager): a real filter over a
// short word list. Text is lower-cased and common look-alike characters are read as letters
// ("5h1t" reads "shit"), then every listed word is searched for inside it, so joined names
// ("xxshitxx") are caught too.
using System.Text;

namespace Crosstales.BadWord
{
    public static class BadWordManager
    {
        // Short and unambiguous words only: substrings such as "ass" would also catch "class".
        private static readonly string[] BAD_WORDS =
        {
            "fuck", "shit", "bitch", "bastard", "cunt", "dick", "cock", "pussy", "wank", "twat",
            "slut", "whore", "piss", "arsehole", "asshole", "bollock", "tits", "porn", "nazi", "rape"
        };

        public static bool Contains(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            string normalised = Normalise(text);
            foreach (string word in BAD_WORDS)
            {
                if (normalised.Contains(word)) return true;
            }
            return false;
        }

        private static string Normalise(string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (char c in text.ToLowerInvariant())
            {
                switch (c)
                {
                    case '0': builder.Append('o'); break;
                    case '1': case '!': case '|': builder.Append('i'); break;
                    case '3': builder.Append('e'); break;
                    case '4': case '@': builder.Append('a'); break;
                    case '5': case '$': builder.Append('s'); break;
                    case '7': case '+': builder.Append('t'); break;
                    default:
                        if (char.IsLetter(c)) builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }
    }
}
