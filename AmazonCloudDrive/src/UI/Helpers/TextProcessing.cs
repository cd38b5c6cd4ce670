using System;
using System.Linq;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class TextProcessing
    {
        /// <summary>
        /// Splits a text into its words: runs of letters or digits, empty ones dropped.
        /// </summary>
        public static string[] GetWords(string? text) =>
            (text ?? string.Empty).Split(text?.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray() ?? Array.Empty<char>(),
                StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// True when the case-insensitive edit distance between the two words is at most maxScore.
        /// </summary>
        public static bool IsFuzzyMatch(this string word, string other, int maxScore)
        {
            var a = word.ToLowerInvariant();
            var b = other.ToLowerInvariant();
            var row = Enumerable.Range(0, b.Length + 1).ToArray();
            for (var i = 1; i <= a.Length; i++)
            {
                var diagonal = row[0];
                row[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var above = row[j];
                    row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                    diagonal = above;
                }
            }
            return row[b.Length] <= maxScore;
        }
    }
}
