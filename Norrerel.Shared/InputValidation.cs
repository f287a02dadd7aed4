/*
 * Holds the length limits and regex shapes for account input, plus a trim that strips the same
 * characters as JavaScript's trim. The regexes end in \z rather than $, so a trailing newline does
 * not match.
 */
using System;
using System.Text.RegularExpressions;

namespace Norrerel.Shared
{
    /// <summary>
    /// Bounds and shapes for what a pilot may enter as account details.
    /// </summary>
    internal static class InputValidation
    {
        public const int NameMin = 2;
        public const int NameMax = 40;
        public const int EmailMax = 254;

        /// <summary>
        /// Trims what JavaScript's trim strips: Unicode whitespace and the byte order mark.
        /// </summary>
        public static string JsTrim(string s)
        {
            int start = 0;
            int end = s.Length;
            while (start < end && IsJsSpace(s[start]))
                start++;
            while (end > start && IsJsSpace(s[end - 1]))
                end--;
            if (start != 0 || end != s.Length)
                return s.Substring(start, end - start);
            return s;
        }

        private static bool IsJsSpace(char c)
        {
            // The byte order mark is not whitespace to char.IsWhiteSpace, so it is tested
            // separately.
            return char.IsWhiteSpace(c) || c == '\uFEFF';
        }

        /// <summary>
        /// A name must start with a letter, then may use letters, spaces, dots, straight or curly
        /// apostrophes and hyphens.
        /// </summary>
        public static readonly Regex NameShape = new Regex(@"^[\p{L}][\p{L} .'’-]*\z", RegexOptions.CultureInvariant);
        /// <summary>
        /// The domain needs at least one dot and no empty labels, so "a@b" and "a@b..c" both fail.
        /// </summary>
        public static readonly Regex EmailShape = new Regex(@"^[^\s@]+@[^\s@.]+(\.[^\s@.]+)+\z", RegexOptions.CultureInvariant);
        /// <summary>
        /// Removes whitespace, parentheses, dots, slashes and hyphens before PhoneShape checks for
        /// 7 to 15 digits.
        /// </summary>
        public static readonly Regex PhoneStrip = new Regex(@"[\s()./-]", RegexOptions.CultureInvariant);
        public static readonly Regex PhoneShape = new Regex(@"^\+?[0-9]{7,15}\z", RegexOptions.CultureInvariant);
        /// <summary>
        /// The three groups capture year, month and day but do not range-check them, so
        /// "2023-13-45" matches.
        /// </summary>
        public static readonly Regex DateShape = new Regex(@"^([0-9]{4})-([0-9]{2})-([0-9]{2})\z", RegexOptions.CultureInvariant);
    }
}
