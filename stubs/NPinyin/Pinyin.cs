// Plain stand-in for NPinyin's Pinyin (the package is not served for net48). It has no character
// dictionary, so it does not convert Chinese to pinyin: ASCII letters and digits pass through, and each
// CJK character (or any other non-ASCII one) stands for itself as its own syllable. A menu filter built
// on it matches typed Latin text and typed Chinese text, but not pinyin typed for Chinese names.
using System.Collections.Generic;
using System.Text;

namespace NPinyin
{
    public static class Pinyin
    {
        /// <summary>Syllables separated by a space: runs of ASCII letters/digits, and each other character alone.</summary>
        public static string GetPinyin(string str)
        {
            return string.Join(" ", Split(str));
        }

        /// <summary>The first character of every syllable of <see cref="GetPinyin"/>, upper case.</summary>
        public static string GetInitials(string str)
        {
            var sb = new StringBuilder();
            foreach (var word in Split(str))
                sb.Append(char.ToUpperInvariant(word[0]));
            return sb.ToString();
        }

        private static List<string> Split(string str)
        {
            var words = new List<string>();
            var run = new StringBuilder();
            foreach (var c in str ?? "")
            {
                if (c < 128 && char.IsLetterOrDigit(c))
                {
                    run.Append(c);
                    continue;
                }
                if (run.Length > 0) { words.Add(run.ToString()); run.Clear(); }
                if (c >= 128 && !char.IsWhiteSpace(c)) words.Add(c.ToString());
            }
            if (run.Length > 0) words.Add(run.ToString());
            return words;
        }
    }
}
