/*
 * Checks and reformats short text: a control-character test, HTML entity escaping, letter-set
 * tests, lookup in "left=right" rule tables, and dotted IPv4 parsing and formatting. SplitIPv4 is
 * the one IPv4 parser: IsValidIPv4 only tests its result for null, and GetIPv4str(string) feeds
 * its bytes to GetIPv4str(byte[]), so any malformed address gives null. The four-argument
 * Substitue wraps the out form and drops its found flag.
 */
using System;
using System.Text;

namespace Telbetec.RalriNex
{
    #region Conversion buiseness logics (external interface)

    /// <summary>Conversion blocks (external interface), standard ASCII characters: values 32 - 127 </summary>
    internal static class TextConvert
    {
        /// <summary> Test for invalid characters </summary>
        /// <param name="f_InputString">String to test</param>
        /// <returns>true if characters are different to normal (standard ANSI) characters </returns>
        public static bool IsInvalidCharacter(string f_InputString)
        {
            // Only characters below 32 count as invalid, so characters above 127 pass; a null
            // string throws rather than returning a value.
            foreach (var c in f_InputString)
            {   if(c < 32) return true;
            }
            return false;
        }

        public static string TextToHtml(string f_InputText)
        {   var strb = new StringBuilder(f_InputText);
            // The ampersand must be escaped first, or the ampersands that later entities add would
            // be escaped again, for example "<" would end up as "&amp;lt;".
            strb.Replace("&", "&amp;");
            // Space pairs are replaced left to right without overlap, so four spaces become "
            // &nbsp; &nbsp;" and three become " &nbsp; ".
            strb.Replace("  ", " &nbsp;");
            strb.Replace("<", "&lt;");
            strb.Replace(">", "&gt;");
            strb.Replace("\"", "&quot;");
            strb.Replace("£", "&pound;");
            strb.Replace("¥", "&yen;");
            strb.Replace("€", "&euro;");
            strb.Replace("§", "&sect;");
            strb.Replace("©", "&copy;");
            strb.Replace("®", "&reg;");
            strb.Replace("\'", "&apos;");
            return strb.ToString();
        }

        /// <summary> Check string if all characters are in lower a-z or '_' character set</summary>
        /// <param name="f_Text">Text to check</param>
        /// <param name="f_bEmptyStringReturn">Return value in case input text is "null" or "empty"</param>
        /// <returns>Return true if text contains only characters between 'a' and 'z' or '_', or if checked text is empty or null and returned value corresponds to f_bEmptyStringReturn</returns>
        public static bool IsAlphaLowStr(string f_Text, bool f_bEmptyStringReturn)
        {   if (string.IsNullOrEmpty(f_Text)) return f_bEmptyStringReturn;
            // Digits and upper-case letters fail the test; the underscore is the only character
            // accepted outside 'a' to 'z'.
            foreach (char ch in f_Text)
            {   if (ch < 'a' || ch > 'z')
                {   if (ch != '_') return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike IsAlphaLowStr, the underscore is not accepted here.
        /// </summary>
        public static bool IsAlphaUpStr(string f_Text, bool f_bEmptyStringReturn)
        {   if (string.IsNullOrEmpty(f_Text)) return f_bEmptyStringReturn;
            foreach (char ch in f_Text)
            {   if (ch < 'A' || ch > 'Z') return false;
            }
            return true;
        }

        public static string Substitue(string f_InputText, string[] f_SubstituteRules, bool f_LeftToRight, int f_MaxLen)
        {   Substitue(f_InputText, f_SubstituteRules, f_LeftToRight, f_MaxLen, out var outText);
            return outText;
        }
        /// <summary>
        /// The direction picks which side of a rule is compared with the whole input (ignoring
        /// case) and which side is returned, and the first matching rule wins; with rule "Y=yes",
        /// input "y" left to right gives "yes" and true.
        /// </summary>
        public static bool Substitue(string f_InputText, string[] f_SubstituteRules, bool f_LeftToRight, int f_MaxLen, out string f_OutputText)
        {   if (f_InputText == null) { f_OutputText = f_InputText; return false; }
                if (f_SubstituteRules != null)
            {   int j, k;
                if (f_LeftToRight) { j = 0; k = 1; }
                else { j = 1; k = 0; }
                foreach (string rule in f_SubstituteRules)
                {   if (string.IsNullOrEmpty(rule)) continue;
                    // A rule with no '=' or more than one is skipped, because Split must give
                    // exactly two parts.
                    var strs = rule.Split(new char[] { '=' });
                    if (strs.Length == 2 && f_InputText.Equals(strs[j], StringComparison.OrdinalIgnoreCase))
                    {   f_OutputText = strs[k];
                        return true;
                    }
                }
            }
            // Without a match, only the right-to-left direction cuts the text to f_MaxLen, so
            // "abcdef" with a limit of 3 gives "abc".
            if (!f_LeftToRight && f_MaxLen < f_InputText.Length)
                f_OutputText = f_InputText.Substring(0, f_MaxLen);
            else f_OutputText = f_InputText;
            return false;
        }

        public static bool IsValidIPv4(string f_IPv4address)
        {   return SplitIPv4(f_IPv4address) != null;
        }

        public static byte[] SplitIPv4(string f_IPv4address)
        {   if (string.IsNullOrEmpty(f_IPv4address)) return null;
            string[] nums = f_IPv4address.Split(new char[] { '.' });
            if (nums.Length != 4) return null;
            byte[] ipAddress = new byte[4];
            try
            {   ipAddress[0] = byte.Parse(nums[0]);
                ipAddress[1] = byte.Parse(nums[1]);
                ipAddress[2] = byte.Parse(nums[2]);
                ipAddress[3] = byte.Parse(nums[3]);
                return ipAddress;
            }
            catch { return null; }
        }

        public static string GetIPv4str(string f_IPv4)
        {   return GetIPv4str(SplitIPv4(f_IPv4));
        }
        public static string GetIPv4str(byte[] f_IPv4)
        {   if (f_IPv4 == null || f_IPv4.Length != 4) return null;
            var sb = new StringBuilder(15);
            sb.Append(f_IPv4[0]);
            sb.Append('.');
            sb.Append(f_IPv4[1]);
            sb.Append('.');
            sb.Append(f_IPv4[2]);
            sb.Append('.');
            sb.Append(f_IPv4[3]);
            return sb.ToString();
        }
    }
    #endregion
}
