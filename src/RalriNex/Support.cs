/*
 * Holds small string helpers: one splits a string in place at the first separator, and two parse
 * whole numbers given either in decimal or with a 0x hex prefix.
 */
using System;
using System.Globalization;

namespace Telbetec.RalriNex
{
	internal static class Support
	{
		/// <summary>
		/// Returns the text before the first separator and leaves the rest in source. For example,
		/// "12=Hi" returns "12" and leaves "Hi", and "12=" leaves "". With no separator or empty
		/// input, both become null.
		/// </summary>
		public static string SplitOnce(ref string source, params char[] splitChar)
		{
			if (string.IsNullOrEmpty(source) || splitChar == null || splitChar.Length == 0)
			{
				source = null;
				return null;
			}

			int position = source.IndexOfAny(splitChar);
			if (position < 0)
			{
				source = null;
				return null;
			}

			if (position == 0)
			{
				source = source.Remove(0, 1);
				return string.Empty;
			}

			if (position == source.Length - 1)
			{
				string toReturn = source.Remove(position);
				source = string.Empty;
				return toReturn;
			}

			string res = source.Substring(0, position);
			source = source.Remove(0, position + 1);

			return res;
		}

		/// <summary>
		/// "0x1F" gives 31. The hex form allows no surrounding spaces while the decimal form does.
		/// Empty input throws ArgumentNullException, and bad text throws from uint.Parse.
		/// </summary>
		public static uint ParseUInt(string s)
		{
			if (string.IsNullOrEmpty(s))
				throw new ArgumentNullException(nameof(s));

			if (s.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
				return uint.Parse(s.Remove(0, 2), NumberStyles.HexNumber);

			return uint.Parse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite);
		}

		public static int ParseInt(string s)
		{
			if (string.IsNullOrEmpty(s))
				throw new ArgumentNullException(nameof(s));

			if (s.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
				return int.Parse(s.Remove(0, 2), NumberStyles.HexNumber);

			return int.Parse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite);
		}
	}
}
