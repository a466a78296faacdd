using System;
using System.Text.RegularExpressions;

namespace TORBENIA.GeneralExtensions
{
    public static class StringHelpers
    {
        /// <summary>
        /// Removes all special characters from a string using a regular expression.
        /// </summary>
        public static string RemoveSpecialCharacters(this string input)
        {
            // Drops every character that is not an ASCII letter or digit. It also drops an "s"
            // right after a quote, so "Bob's" becomes "Bob", not "Bobs".
            Regex r = new Regex("(?:[^a-z0-9]|(?<=['\"])s)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return r.Replace(input, String.Empty);
        }

        /// <summary>
        /// Case insensitive comparison of a string to another. 
        /// </summary>
        /// <returns><c>true</c>, if equal ignore case was ared, <c>false</c> otherwise.</returns>
        /// <param name="string1">String1.</param>
        /// <param name="string2">String2.</param>
        public static bool AreEqualIgnoreCase(this string string1, string string2)
        {
            // Uses current-culture casing. Two nulls compare equal, and null never equals a
            // non-null string.
            return String.Compare(string1, string2, true) == 0;
        }

    }
}
