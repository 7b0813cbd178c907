/*
 * Classifies text as binary when it contains a control character other than tab.
 */
using System;
using System.Windows.Forms;

using bool_t                             = System.Boolean;
using uint8_t                            = System.Byte;
using uint16_t                           = System.UInt16;
using uint32_t                           = System.UInt32;
using int8_t                             = System.SByte;
using int16_t                            = System.Int16;
using int32_t                            = System.Int32;
using BYTE                               = System.Byte;
using DWORD                              = System.UInt32;

using Telbetec.RalriNex;
namespace Telbetec.Utils
{
    internal static class SupportUtil
    {
        public static bool IsTextBinary(string f_Text)
        {
            if (f_Text == null) return false;
            foreach (char l_Char in f_Text)
            {
                // Any character below 32 except tab counts, so CR and LF do too. "a\tb" gives
                // false, "a\nb" gives true, and null or empty text gives false.
                if (l_Char < 32 && l_Char != '\t') return true;
            }
            return false;
        }
    }
}
