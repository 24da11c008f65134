/*
 * Three ways to order strings so that their digit runs compare by numeric value. NumStrCmp
 * compares the first number in each string and then the text after it. NaturalStringComparer
 * splits strings into digit and non-digit runs and compares them pair by pair. LogicalSort either
 * zero-pads every number to one width before a plain sort, or walks two strings character by
 * character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ICanAnimate2
{
    public class NumStrCmp : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Only the first digit run and the non-digits directly after it count, and text before
            // it is skipped. For "a10b" against "a9c", 10 is compared with 9, giving a positive
            // result. A string with no digits leaves the group empty, and Int32.Parse then throws,
            // as it does for a run above Int32.MaxValue.
            Regex sr = new Regex(@"(?<NumPart>\d+)(?<StrPart>\D*)", RegexOptions.Compiled);
            Match m1 = sr.Match(x);
            Match m2 = sr.Match(y);
            int result = Int32.Parse(m1.Groups["NumPart"].Value).CompareTo(Int32.Parse(m2.Groups["NumPart"].Value));
            if (0 != result)
                return result;
            // The trailing text is compared with the current culture's ordering.
            return (m1.Groups["StrPart"].Value.CompareTo(m2.Groups["StrPart"].Value));
        }
    }

    public class NaturalStringComparer : IComparer<string>
    {
        /// <summary>
        /// The pattern matches the empty position between a digit and a non-digit, so Split cuts
        /// "file10b" into "file", "10" and "b".
        /// </summary>
        private static readonly Regex _re = new Regex(@"(?<=\D)(?=\d)|(?<=\d)(?=\D)", RegexOptions.Compiled);
        private readonly CultureInfo culture;

        public NaturalStringComparer(CultureInfo culture)
        {
            this.culture = culture;
        }

        public int Compare(string x, string y)
        {
            // Lowercasing with the given culture makes the whole comparison ignore case.
            x = x.ToLower(culture);
            y = y.ToLower(culture);

            // optimization: when one string is a prefix of the other, the shorter one sorts first
            if (0 == string.Compare(x, 0, y, 0, Math.Min(x.Length, y.Length)))
            {
                // For example, "img" against "img2" matches over three characters and returns -1
                // without splitting.
                if (x.Length == y.Length) return 0;
                return (x.Length < y.Length) ? -1 : 1;
            }

            var xParts = _re.Split(x);
            var yParts = _re.Split(y);
            int i = 0;

            while (i < xParts.Length && i < yParts.Length)
            {
                // Runs at the same index are compared, and the first difference decides the
                // result.
                int r = PartCompare(xParts[i], yParts[i]);
                if (0 != r) return r;
                i++;
            }

            // This is reached when all shared runs are equal. For "a01" against "a1", 01 and 1
            // parse as equal numbers, so this culture comparison decides and returns a negative
            // result.
            return x.CompareTo(y);
        }

        private static int PartCompare(string x, string y)
        {
            int nx, ny;
            // Both runs must parse as int to compare as numbers. Otherwise, including a run beyond
            // int range, they compare as text, so "10" against "b" is a text comparison.
            if (int.TryParse(x, out nx) && int.TryParse(y, out ny))
                return nx.CompareTo(ny);

            return x.CompareTo(y);
        }
    }


    public static class LogicalSort
    {
        public static IEnumerable<T> OrderByAlphaNumeric<T>(
              this IEnumerable<T> source,
              Func<T, string> selector)
        {
            // max is the length of the longest digit run in any item, or 0 when no item has
            // digits, because Max over no nullable values gives null.
            int max = source
              .SelectMany(i => Regex.Matches(selector(i), @"\d+").Cast<Match>().Select(m => (int?)m.Value.Length))
              .Max() ?? 0;

            // Every digit run is left-padded with zeros to that width, so with max 2, "x9" and
            // "x10" become "x09" and "x10" and sort numerically as plain strings. max is computed
            // at the call, but the ordering is deferred until enumeration.
            return source.OrderBy(i => Regex.Replace(
                                                     selector(i),
                                                     @"\d+",
                                                     m => m.Value.PadLeft(max, '0')));
        }

        public static int CompareNumeric(this string s, string other)
        {
            // Null input, or input that is empty once spaces are removed, counts as equal to
            // anything.
            if (s == null || other == null)
                return 0;

            s = s.Replace(" ", string.Empty);
            other = other.Replace(" ", string.Empty);

            if (s.Length <= 0 || other.Length <= 0)
                return 0;

            int i = 0, j = 0;
            while (i < s.Length)
            {
                // s still has characters but other is used up, so s sorts after.
                if (j >= other.Length)
                    return 1;

                if (Char.IsDigit(s[i]))
                {
                    // A digit sorts before a non-digit at the same position.
                    if (!Char.IsDigit(other[j]))
                        return -1;

                    var sb1 = new StringBuilder();
                    while (i < s.Length && Char.IsDigit(s[i]))
                        sb1.Append(s[i++]);

                    var sb2 = new StringBuilder();
                    while (j < other.Length && Char.IsDigit(other[j]))
                        sb2.Append(other[j++]);

                    // Runs beyond Int64 range are clamped to Int64.MaxValue, so two such runs
                    // compare equal. Leading zeros vanish, so "07" and "7" are equal and the walk
                    // continues.
                    long n1 = 0, n2 = 0;
                    try { n1 = Convert.ToInt64(sb1.ToString()); } catch (OverflowException) { n1 = Int64.MaxValue; }
                    try { n2 = Convert.ToInt64(sb2.ToString()); } catch (OverflowException) { n2 = Int64.MaxValue; }

                    if (n1 < n2) return -1;
                    if (n1 > n2) return 1;
                }
                else
                {
                    // A non-digit sorts after a digit at the same position.
                    if (Char.IsDigit(other[j]))
                        return 1;

                    // Single characters compare case-insensitively under invariant culture rules.
                    int r = String.Compare(s[i].ToString(), other[j].ToString(), StringComparison.InvariantCultureIgnoreCase);
                    if (r > 0) return 1;
                    if (r < 0) return -1;

                    i++;
                    j++;
                }
            }

            // other has characters left after s is used up, so s sorts first. In "a2" against
            // "a10", 'a' matches and then 2 < 10 gives -1 earlier.
            if (j < other.Length)
                return -1;

            return 0;
        }
    }
}
