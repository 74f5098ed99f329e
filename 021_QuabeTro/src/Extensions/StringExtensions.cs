using System;

namespace QuabeTro.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Shortens a String to the specified maximum length.
        /// </summary>
        /// <param name="value">A string.</param>
        /// <param name="maxLength">The maximum length of the string.</param>
        /// <returns>The shortend string <paramref name="value" />.</returns>
        public static string Truncate(this string value, int maxLength)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Tests if a <see cref="string" /> contains another <see cref="string" />.
        /// </summary>
        /// <param name="source">The string to test.</param>
        /// <param name="toCheck">The string that is contained.</param>
        /// <param name="comp">One of the enumeration values that determines how the <paramref name="source" /> and <paramref name="toCheck" /> are compared.</param>
        /// <returns>
        ///   <c>true</c> if <paramref name="source" /> contains the <paramref name="toCheck" />.</returns>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // A null source gives false. A null toCheck makes IndexOf throw.
            return source != null && source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
