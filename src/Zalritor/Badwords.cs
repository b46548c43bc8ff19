/*
 * Filters profanity from text by stripping a few characters, then matching the Game.badWords
 * pattern against a normalized copy of the text. On a match, the normalized copy is returned with
 * Game.badWordsRemovePortion matches replaced. Otherwise the stripped text is returned.
 */
namespace Zalritor
{
    public static class Badwords
    {
        public static string CleanNickname(this string txt) 
        {
            // Nicknames also lose commas and both quote characters before the shared filter.
            txt = System.Text.RegularExpressions.Regex.Replace(txt, @"(~|,|""|'|\n|<|>)", string.Empty);
            return txt.Clean(string.Empty);
        }

        public static string Clean(this string txt, string replaceWith = "")
        {
            txt = System.Text.RegularExpressions.Regex.Replace(txt, @"(~|\n|<|>)", string.Empty);

            string origTxt = System.Text.RegularExpressions.Regex.Replace(txt, @"[^a-zA-Z0-9 ]", string.Empty);
            // Collapses each run of a repeated character to one, so "heeello" becomes "helo".
            origTxt = System.Text.RegularExpressions.Regex.Replace(origTxt, @"(.)(?<=\1\1)", "");
            // Maps digit look-alikes to letters so that "b1t3" is compared as "bite".
            origTxt = System.Text.RegularExpressions.Regex.Replace(origTxt, @"1", "i");
            origTxt = System.Text.RegularExpressions.Regex.Replace(origTxt, @"3", "e");
            origTxt = System.Text.RegularExpressions.Regex.Replace(origTxt, @" ", string.Empty);
            origTxt = System.Text.RegularExpressions.Regex.Replace(origTxt, @"\"".", string.Empty);

            var cleanedTxt = System.Text.RegularExpressions.Regex.Replace(origTxt, Game.badWords, string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // A shorter result means the pattern matched. The normalized copy is then returned
            // without spaces or punctuation.
            if (cleanedTxt.Length != origTxt.Length)
            {
                return System.Text.RegularExpressions.Regex.Replace(origTxt, Game.badWordsRemovePortion, " " + replaceWith + " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            return txt;
        }
    }
}
