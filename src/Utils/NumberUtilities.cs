/*
 * Parses integers using the invariant culture, either digits only or with an optional leading
 * sign.
 */
namespace Telbetec.Utils
{
    /// <summary>
    /// Utilities for numbers and strings
    /// </summary>
    internal static class NumberUtilities
    {
        /// <summary>
        /// NumberStyles.None rejects "-5", "+5" and " 5"; TryParse below accepts "-5" and "+5".
        /// </summary>
        public static bool TryParsePositive(string s, out int result)
        {
            return int.TryParse(s, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out result);
        }
        public static bool TryParse(string s, out int result)
        {
            return int.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out result);
        }

    }
}
