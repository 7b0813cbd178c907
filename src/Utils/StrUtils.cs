using System;
using System.Collections.Generic;
using System.Text;

namespace Telbetec.Utils
{
    /// <summary>
    /// Utilities for strings
    /// </summary>
    internal static class StrUtils
    {
        private const char defaultSplitSeparator = '\t';
        /// <summary>
        /// Unlike the Split function, it splits a strings according only to the first occurrence of the separator and returns the residue..
        /// </summary>
        public static string SplitOnce(this string source, out string residue, char splitChar)
        {
            // Null or empty input is returned as is with residue null. Without a separator the
            // whole string comes back with residue null, and a trailing separator leaves residue
            // empty. For example, "a=b=c" split on '=' gives "a" with residue "b=c".
            if (String.IsNullOrEmpty(source)) { residue = null; return source; }
            int index = source.IndexOf(splitChar);
            if (index < 0) { residue = null; return source; }
            if (index + 1 < source.Length) residue = source.Substring(index + 1); else residue = String.Empty;
            return source.Remove(index);
        }

        /// <summary>
        /// Unlike the Split function, it splits a strings according only to the last occurrence of the separator and returns the residue..
        /// </summary>
        /// <param name="source">A string to Split</param>
        /// <param name="residue">Residual string</param>
        /// <param name="splitChar">The split character it will be removed from both results</param>
        /// <returns>The part after the split character</returns>
        public static string ReverseSplitOnce(string source, out string residue, char splitChar)
        {
            // Returns the part after the last separator, with residue holding the part before it:
            // "a.b.c" gives "c" with residue "a.b". With no separator the whole string is returned
            // and residue is null.
            if (String.IsNullOrEmpty(source)) { residue = null; return source; }
            int index = source.LastIndexOf(splitChar);
            if (index < 0) { residue = null; return source; }
            residue = source.Remove(index);
            if (index + 1 < source.Length) return source.Substring(index + 1);
            return String.Empty;
        }

        /// <summary>
        /// Combines multiple strings with the "tab separator".
        /// </summary>
        public static string Combine(string first, params string[] data)
        {
            return Combine(defaultSplitSeparator, first, data);
        }
        /// <summary>
        /// Combines multiple strings with the defined separator.
        /// </summary>
        public static string Combine(char separator, string first, params string[] data)
        {
            // With no further strings, first is returned unchanged, even when it is null. Null
            // items add nothing but still get a separator.
            if (data == null || data.Length == 0) return first;
            StringBuilder builder = new StringBuilder(256);
            builder.Append(first);
            foreach (string item in data)
            {
                builder.Append(separator).Append(item);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Combines multiple strings with the "tab separator".
        /// </summary>
        public static string Combine(this IEnumerable<string> source)
        {
            return Combine(source, defaultSplitSeparator);
        }

        /// <summary>
        /// Combines multiple strings with the defined separator.
        /// </summary>
        public static string Combine(this IEnumerable<string> source, char separator)
        {
            if (source == null) return null;
            StringBuilder builder = new StringBuilder(256);
            // A separator follows every value, and the last one is cut off, so {"a","b"} gives
            // "a\tb". An empty sequence gives "", while a null source gives null.
            foreach (string value in source) { builder.Append(value).Append(separator); }
            if (builder.Length > 0) builder.Length--;//removes last separator
            return builder.ToString();
        }

        /// <summary>
        /// Returns the last character of the string.
        /// </summary>
        public static char GetLast(this string source)
        {
            // An empty string throws IndexOutOfRangeException.
            return source[source.Length - 1];
        }

        /// <summary>
        /// Removes the last character of the string.
        /// </summary>
        public static string RemoveLast(this string source)
        {
            // An empty string throws ArgumentOutOfRangeException.
            return source.Remove(source.Length - 1);
        }
    }
}
