using System;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Extenstions for strings
    /// </summary>
    internal static class CTextConvert
    {
        #region IsXXX Section

        /// <summary>
        /// Check if input text is valid to send to cash register
        /// </summary>
        /// <param name="f_InputString">Input text to check</param>
        /// <returns>True if there are invalid characters in it</returns>
        public static Boolean
        IsInvalidCharacter(string f_InputString)
        {
            foreach (char c in f_InputString)
            {
                if (c < 0x20)
                {
                    return true;
                }
            }
            return false;
        }


        #endregion

        #region Format Section

        #region Text convershion for sending to cash register

        /// <summary>
        /// .NET based strings need a lot of conversion
        /// </summary>
        public static string
        TextToHtml(string f_InputText)
        {
            StringBuilder s = new StringBuilder(f_InputText);
            s.Replace("&", "&amp;");
            s.Replace("  ", " &nbsp;");
            s.Replace("<", "&lt;");
            s.Replace(">", "&gt;");
            s.Replace("\"", "&quot;");
            s.Replace("£", "&pound;");
            s.Replace("¥", "&yen;");
            s.Replace("€", "&euro;");
            s.Replace("§", "&sect;");
            s.Replace("©", "&copy;");
            s.Replace("®", "&reg;");
            s.Replace("'", "&apos;");

            return s.ToString();
        }


        #endregion

        #region Misc 

        /// <summary>
        /// Scanning text input for a-z
        /// </summary>
        /// <param name="f_Text">Input text</param>
        /// <param name="f_bEmptyStringReturn">Value what return if input text is empty.(normally return false)</param>
        /// <returns>True if all charangers are small latin letters.</returns>
        public static Boolean
        IsAlphaLowStr(string f_Text, Boolean f_bEmptyStringReturn)
        {
            if (String.IsNullOrEmpty(f_Text)) { return f_bEmptyStringReturn; }
            foreach (char c in f_Text)
            {
                if (c < (char)'a' || c > (char)'z') { return false; }
            }
            return true;
        }

        /// <summary>
        /// Scanning text input for A-Z
        /// </summary>
        /// <param name="f_Text">Input text</param>
        /// <param name="f_bEmptyStringReturn">Value what return if input text is empty.(normally return false)</param>
        /// <returns>True if all charangers are big latin letters.</returns>
        public static Boolean
        IsAlphaUpStr(string f_Text, Boolean f_bEmptyStringReturn)
        {
            if (String.IsNullOrEmpty(f_Text)) { return f_bEmptyStringReturn; }
            foreach (char c in f_Text)
            {
                if (c < (char)'A' || c > (char)'Z') { return false; }
            }
            return true;
        }

        #endregion 

        #region Rule extensions

        /// <summary>
        /// Substitue the input with string rules
        /// </summary>
        /// <param name="f_InputText">String to substitue.</param>
        /// <param name="f_SubstituteRules">Array of substitue rules.</param>
        /// <param name="f_LeftToRight">true - original=replace; false - replace=original</param>
        /// <param name="f_MaxLen">Max substitue lenght. -1 no limit.</param>
        /// <returns>Modified string.</returns>
        public static String Substitue(String f_InputText, String[] f_SubstituteRules, Boolean f_LeftToRight, Int32 f_MaxLen)
        {
            String s_Result;
            Substitue(f_InputText, f_SubstituteRules, f_LeftToRight, f_MaxLen, out s_Result);
            return s_Result;
        }


        /// <summary>
        /// Substitue the input with string rules
        /// </summary>
        /// <param name="f_InputText">String to substitue.</param>
        /// <param name="f_SubstituteRules">Array of substitue rules.</param>
        /// <param name="f_LeftToRight">true - original=replace; false - replace=original</param>
        /// <param name="f_MaxLen">Max substitue lenght. -1 no limit.</param>
        /// <param name="f_OutputText">Modified string.</param>
        /// <returns>true if substituted; otherwirse false.</returns>
        public static Boolean Substitue(String f_InputText, String[] f_SubstituteRules, Boolean f_LeftToRight, Int32 f_MaxLen, out String f_OutputText)
        {
            if (f_InputText == null)
            {
                f_OutputText = f_InputText;
                return false;
            }

            if (f_SubstituteRules != null)
            {
                Int32 i_extract, i_set;
                Boolean b_caseMatching = false;

                if (f_LeftToRight)
                { i_extract = 0; i_set = 1; }
                else
                { i_extract = 1; i_set = 0; }

                foreach (String s_rules in f_SubstituteRules)
                {
                    if (!String.IsNullOrEmpty(s_rules))
                    {
                        String[] s_Pair = s_rules.Split('=');
                        if (s_Pair.Length == 2)
                        {
                            if (b_caseMatching)
                            {
                                if (f_InputText == s_Pair[i_extract])
                                {
                                    f_OutputText = s_Pair[i_set];
                                    return true;
                                }
                            }
                            else
                            {
                                if (f_InputText.Equals(s_Pair[i_extract], StringComparison.OrdinalIgnoreCase))
                                {
                                    f_OutputText = s_Pair[i_set];
                                    return true;
                                }
                            }
                        }
                    }
                }

            }

            if (!f_LeftToRight && f_MaxLen >= 0 && f_MaxLen < f_InputText.Length)
            {
                f_OutputText = f_InputText.Substring(0, f_MaxLen);
            }
            else
            {
                f_OutputText = f_InputText;
            }
            return false;

        }
        #endregion

        #region Ipv4 Address

        public static Boolean IsValidIPv4(String f_IPv4address)
        {
            return SplitIPv4(f_IPv4address) != null;
        }

        public static Byte[] SplitIPv4(String f_IPv4address)
        {
            try
            {
                if (String.IsNullOrEmpty(f_IPv4address))
                { return null; }

                String[] s_IPv4Parts = f_IPv4address.Split('.');
                if (s_IPv4Parts.Length != 4)
                { return null; }

                Byte[] b_IPv4Parts = new byte[4];
                b_IPv4Parts[0] = Byte.Parse(s_IPv4Parts[0]);
                b_IPv4Parts[1] = Byte.Parse(s_IPv4Parts[1]);
                b_IPv4Parts[2] = Byte.Parse(s_IPv4Parts[2]);
                b_IPv4Parts[3] = Byte.Parse(s_IPv4Parts[3]);

                return b_IPv4Parts;
            }
            catch { return null; }
        }

        public static String GetIPv4str(String f_IPv4)
        {
            return GetIPv4str(CTextConvert.SplitIPv4(f_IPv4));
        }

        public static String GetIPv4str(Byte[] f_IPv4)
        {
            if (f_IPv4 == null || f_IPv4.Length != 4)
            { return null; }

            StringBuilder s_IPv4 = new StringBuilder(15);

            s_IPv4.Append(f_IPv4[0]);
            s_IPv4.Append('.');
            s_IPv4.Append(f_IPv4[1]);
            s_IPv4.Append('.');
            s_IPv4.Append(f_IPv4[2]);
            s_IPv4.Append('.');
            s_IPv4.Append(f_IPv4[3]);

            return s_IPv4.ToString();
        }
        #endregion

        #endregion
    }
}
