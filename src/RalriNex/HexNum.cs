using System;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <summary> HEX number text conversions. Not Unicode compatible, only 8-bit encoding!!! </summary>
    internal static class HexNum
    {
        /// <summary> Convert hex character to decimal number</summary>
        /// <param name="f_HexChar">Hex char '0' - '9', 'a' - 'f', 'A' - 'F'</param>
        /// <returns>Returns number value in range 0 .. 15, in case of error returns negative value.</returns>
        public static sbyte HexToDec(char f_HexChar)
        {   switch (f_HexChar)
            {   case '0': return 0;
                case '1': return 1;
                case '2': return 2;
                case '3': return 3;
                case '4': return 4;
                case '5': return 5;
                case '6': return 6;
                case '7': return 7;
                case '8': return 8;
                case '9': return 9;
                case 'a': return 10;
                case 'b': return 11;
                case 'c': return 12;
                case 'd': return 13;
                case 'e': return 14;
                case 'f': return 15;
                case 'A': return 10;
                case 'B': return 11;
                case 'C': return 12;
                case 'D': return 13;
                case 'E': return 14;
                case 'F': return 15;
                default: return -1;
            }
        }

        /// <summary>Convert string hex number to decimal number</summary>
        /// <param name="f_HexNum">Hex number  string</param>
        /// <param name="f_Number">returns number in range 0 .. 4 294 967 295 (0x00000000 .. 0xffffffff)</param>
        /// <returns>Conversion result status</returns>
        public static eGRetVal HexToNum(string f_HexNum, out uint f_Number)
        {   int i = 0;
            // The "0x" prefix is skipped only when digits follow it, so "0x" alone fails on the
            // 'x'. An empty string returns AllOk with 0.
            if (f_HexNum.Length > 2 && f_HexNum[0] == '0')
            {   if (f_HexNum[1] == 'x' || f_HexNum[1] == 'X') i = 2; // 0x header
            }
            f_Number = 0;
            for ( ; i < f_HexNum.Length; i++)
            {   f_Number *= 16;
                sbyte hexNum = HexToDec(f_HexNum[i]);
                // On an invalid character, f_Number keeps the value built from the digits before
                // it.
                if (hexNum < 0) return eGRetVal.InvalidValue;           // error occurs
                f_Number += (byte)hexNum;                           // no conversion error
            }
            return eGRetVal.AllOk;
        }

        /// <summary> Convert decimal number to string hex number </summary>
        /// <param name="f_Number">Number in range 0 .. 4 294 967 295 (0x00000000 .. 0xffffffff)</param>
        /// <param name="f_DigitsCount">Digits count in hex string excluding "Ox" header</param>
        /// <returns>Hex string for example: NumToHex(1030); returns "0x0406"</returns>
        public static string NumToHex(uint f_Number, byte f_DigitsCount)
        {   var sb = new StringBuilder(18);
            // The target count now includes the two-character "0x" prefix, so it can be compared
            // with sb.Length.
            f_DigitsCount += 2;
            sb.Append("0x");
            // do-while emits at least one digit, so 0 gives "0x0".
            do
            {   sb.Insert(2, "0123456789ABCDEF"[(int)(f_Number % 16)]);
                f_Number /= 16;
            } while (f_Number > 0);
            while (f_DigitsCount > sb.Length) sb.Insert(2, '0');
            return sb.ToString();
        }
        /// <summary>
        /// No padding: the result has the minimum number of digits, for example "0x406".
        /// </summary>
        public static string NumToHex(uint f_Number)
        {   return NumToHex(f_Number, 0);
        }

        /// <summary>
        /// Two characters make one byte, high nibble first. Invalid characters count as nibble 0
        /// and raise no error. For "ABC", an odd length, the last character becomes a high nibble:
        /// {0xAB, 0xC0}.
        /// </summary>
        public static byte[] DecodeHexArrayToBin(string f_Data)
        {   var retArray = new byte[(f_Data.Length + 1) / 2];
            int loopCount = f_Data.Length / 2;
            int j = 0;
            int i;
            for (i = 0; i < loopCount; i++)
            {   sbyte insHighLow = HexToDec(f_Data[j++]);
                if (insHighLow >= 0) retArray[i] = (byte)((byte)insHighLow * 16);
                else retArray[i] = 0;
                insHighLow = HexToDec(f_Data[j++]);
                if (insHighLow >= 0) retArray[i] |= (byte)insHighLow;
            }
            // True only for an odd-length input, where one character is left over.
            if (i + 1 == retArray.Length && j + 1 == f_Data.Length) // string of odd hex number of characters
            {   sbyte insHighLow = HexToDec(f_Data[j]);
                if (insHighLow >= 0) retArray[i] = (byte)((byte)insHighLow * 16);
                else retArray[i] = 0;  
            }
            return retArray;
        }
        /// <summary>
        /// Gives uppercase pairs with no prefix: {0x0F, 0xA0} gives "0FA0". A null input returns
        /// null.
        /// </summary>
        public static StringBuilder EncodeBinToHex(byte[] f_InData)
        {   if (f_InData == null) return null;
            var sb = new StringBuilder(f_InData.Length * 2);
            foreach (byte value in f_InData)
            {   sb.Append("0123456789ABCDEF"[value >> 4]);
                sb.Append("0123456789ABCDEF"[value & 15]);
            }
            return sb;
        }
    }
}
