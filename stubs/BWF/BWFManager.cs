// Stand-in for Crosstales Bad Word Filter's BWFManager: real replacing with a small word list kept
// in badwords.txt (embedded as "BWF.badwords.txt"), plus domain, capitalization and punctuation
// filters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Crosstales.BWF.Model;

namespace Crosstales.BWF
{
    /// <summary>
    /// Cleans text. Bad words (whole words, any case) and domains or e-mail addresses become '*'
    /// of the same length; words of more than 3 letters in capitals turn to lower case; runs of
    /// more than 3 identical punctuation marks are cut to 3. Each filter runs only when its flag
    /// is in the mask.
    /// </summary>
    public static class BWFManager
    {
        private const string WordListResource = "BWF.badwords.txt";
        private const char ReplaceChar = '*';
        private const int MaxRepeatedPunctuation = 3;
        private const int MaxCapitalLetters = 3;

        private static readonly Lazy<Regex> _badWords = new Lazy<Regex>(LoadBadWords);

        private static readonly Regex _domains = new Regex(
            @"[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(?:\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}" +
            @"|\b(?:https?|ftp)://\S+" +
            @"|\bwww\.[A-Za-z0-9-]+(?:\.[A-Za-z0-9-]+)*(?:/\S*)?" +
            @"|\b[A-Za-z0-9-]+(?:\.[A-Za-z0-9-]+)*\.(?:com|net|org|info|biz|edu|gov|io|co|me|tv|app|dev|xyz|online|site|top|ru|de|uk|fr|it|es|eu|us|ua|by|kz|pl|nl|br|cn|jp|in)\b(?:/\S*)?",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly Regex _words = new Regex(@"(?<!\p{L})\p{L}+(?!\p{L})");

        private static readonly Regex _repeatedPunctuation = new Regex(@"(\p{P})\1{" + MaxRepeatedPunctuation + ",}");

        /// <summary>True once the word list is loaded.</summary>
        public static bool isReady
        {
            get { return _badWords.Value != null; }
        }

        /// <summary>
        /// Applies the filters in the mask to the text. The sources name word lists; this stand-in
        /// has one list, used whatever the sources.
        /// </summary>
        public static string ReplaceAll(string text, ManagerMask mask, params string[] sources)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            string result = text;

            // Punctuation first, so that the '*' put in by the other filters stay as long as
            // what they replaced.
            if ((mask & ManagerMask.Punctuation) != 0)
            {
                result = _repeatedPunctuation.Replace(result, m => new string(m.Value[0], MaxRepeatedPunctuation));
            }

            if ((mask & ManagerMask.Capitalization) != 0)
            {
                result = _words.Replace(result, m => m.Length > MaxCapitalLetters && m.Value.All(char.IsUpper) ? m.Value.ToLowerInvariant() : m.Value);
            }

            if ((mask & ManagerMask.Domain) != 0)
            {
                result = _domains.Replace(result, Stars);
            }

            if ((mask & ManagerMask.BadWord) != 0 && _badWords.Value != null)
            {
                result = _badWords.Value.Replace(result, Stars);
            }

            return result;
        }

        private static string Stars(Match match)
        {
            return new string(ReplaceChar, match.Length);
        }

        /// <summary>The word list as one whole-word, case-insensitive pattern; null when it is missing.</summary>
        private static Regex LoadBadWords()
        {
            using (Stream stream = typeof(BWFManager).Assembly.GetManifestResourceStream(WordListResource))
            {
                if (stream == null)
                {
                    return null;
                }

                var words = new List<string>();
                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
                        {
                            words.Add(Regex.Escape(line));
                        }
                    }
                }

                // Longest first, so that "dumbass" is matched whole before "ass".
                string alternatives = string.Join("|", words.OrderByDescending(w => w.Length));
                return new Regex(@"(?<![\p{L}\p{N}])(?:" + alternatives + @")(?![\p{L}\p{N}])",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }
    }
}
