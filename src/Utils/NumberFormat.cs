using System;
using System.Globalization;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Number display for an idler: below 100 000 the whole number with thousands groups
    /// ("12,345.5"), from there on a short form with a suffix ("123.45K", "1.5M", "2B", "7T", then
    /// "aa", "ab" ... for each further power of 1000). Digits past the shown ones are cut, not
    /// rounded, so a balance is never shown larger than it is.
    /// </summary>
    public static class NumberFormat
    {
        private const double ShortFormFrom = 100000;
        private const int ShortFormDecimals = 2;
        private static readonly string[] NamedSuffixes = {"", "K", "M", "B", "T"};

        /// <summary>
        /// Keeps sums and products of large amounts finite: an overflow to infinity becomes the
        /// largest double. Capital may reach it, and crowns are counted up to 10^308 (ScoreSystem).
        /// </summary>
        public static double ClampToMax(double value)
        {
            if (value > double.MaxValue)
            {
                return double.MaxValue;
            }

            if (value < -double.MaxValue)
            {
                return -double.MaxValue;
            }

            return value;
        }

        /// <summary>
        /// Whole numbers below the short form, two decimals in it: "12,345", "1.23M".
        /// </summary>
        public static string ToFormattedString(this double value)
        {
            return Format(value, '.', 0);
        }

        /// <summary>
        /// <paramref name="separator"/> is the decimal mark (thousands are then grouped with ',' or,
        /// when the mark is ',', with '.'). <paramref name="decimals"/> is the most decimals shown
        /// below the short form; the short form always shows up to two. Trailing zeros are dropped.
        /// </summary>
        public static string ToFormattedString(this double value, char separator, int decimals)
        {
            return Format(value, separator, decimals);
        }

        /// <summary>
        /// Drops pictographs that a name typed on the device keyboard may contain: every character
        /// outside the basic plane, the symbol and dingbat blocks, and the joiners and variation
        /// selectors that build emoji sequences.
        /// </summary>
        public static string RemoveEmoji(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (char.IsSurrogate(c) || IsEmojiPart(c))
                {
                    continue;
                }

                result.Append(c);
            }

            return result.ToString();
        }

        private static bool IsEmojiPart(char c)
        {
            return c == '\u200D'
                   || c == '\u20E3'
                   || (c >= '\uFE00' && c <= '\uFE0F')
                   || (c >= '\u2190' && c <= '\u21FF')
                   || (c >= '\u2300' && c <= '\u23FF')
                   || (c >= '\u2600' && c <= '\u27BF')
                   || (c >= '\u2B00' && c <= '\u2BFF');
        }

        private static string Format(double value, char separator, int decimals)
        {
            value = ClampToMax(value);
            if (double.IsNaN(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            var abs = Math.Abs(value);
            string text;
            if (abs < ShortFormFrom)
            {
                text = FormatPlain((decimal) abs, separator, decimals, true);
            }
            else
            {
                var tier = (int) Math.Floor(Math.Log10(abs) / 3);
                var mantissa = abs / Math.Pow(1000, tier);
                // Log10 and the division can land just beside a power of 1000.
                if (mantissa >= 1000)
                {
                    tier++;
                    mantissa /= 1000;
                }
                else if (mantissa < 1)
                {
                    tier--;
                    mantissa *= 1000;
                }

                text = FormatPlain((decimal) mantissa, separator, ShortFormDecimals, false) + GetSuffix(tier);
            }

            return value < 0 && text != "0" ? "-" + text : text;
        }

        /// <summary>
        /// The value goes through decimal, whose conversion keeps 15 significant digits, so 1.15
        /// stays 1.15 before the cut instead of 1.1499999.
        /// </summary>
        private static string FormatPlain(decimal value, char separator, int decimals, bool group)
        {
            decimals = Math.Min(Math.Max(decimals, 0), 15);
            var factor = 1m;
            for (var i = 0; i < decimals; i++)
            {
                factor *= 10;
            }

            value = Math.Truncate(value * factor) / factor;
            var whole = Math.Truncate(value);
            var wholeText = whole.ToString("0", CultureInfo.InvariantCulture);

            if (group)
            {
                var groupSeparator = separator == ',' ? '.' : ',';
                var grouped = new StringBuilder();
                for (var i = 0; i < wholeText.Length; i++)
                {
                    if (i > 0 && (wholeText.Length - i) % 3 == 0)
                    {
                        grouped.Append(groupSeparator);
                    }

                    grouped.Append(wholeText[i]);
                }

                wholeText = grouped.ToString();
            }

            var fraction = value - whole;
            if (fraction == 0)
            {
                return wholeText;
            }

            var fractionText = fraction.ToString(CultureInfo.InvariantCulture);
            fractionText = fractionText.Substring(fractionText.IndexOf('.') + 1).TrimEnd('0');
            return wholeText + separator + fractionText;
        }

        private static string GetSuffix(int tier)
        {
            if (tier < NamedSuffixes.Length)
            {
                return NamedSuffixes[tier];
            }

            var index = tier - NamedSuffixes.Length;
            return new string(new[] {(char) ('a' + index / 26), (char) ('a' + index % 26)});
        }
    }
}
