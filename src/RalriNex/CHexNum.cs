using System.Text;

namespace Telbetec.RalriNex
{   
    /// <summary>
    /// Static class for functions used to convert hex numbers to ordinary numbers (or strings and so)
    /// </summary>
    internal static class CHexNum
    {        
        //******************************************************************************
        public static sbyte HexToDec(char f_HexChar)
        {
            // Returns -1 for any non-hex character, so callers test the sign before using the
            // digit.
            switch (f_HexChar)
            {
                case '0': return 0;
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
            }

            return -1;
        }

        //******************************************************************************
        /// <summary>
        /// Converts an hex number to an ordinary unsigned int number
        /// </summary>
        /// <param name="f_HexNum">The hex number like 0x1a2b or 1a2b</param>
        /// <param name="f_Number">The output unsigned int number</param>
        /// <returns>Error - value is set to 0, AllOk - value is set</returns>
        public static eGRetVal HexToNum(string f_HexNum, out uint f_Number)
        {
            int l_Start = 0;
            // The prefix is skipped only when more characters follow it, so "0x" alone fails on
            // 'x'. An empty string returns AllOk with 0.
            if (f_HexNum.Length > 2 && f_HexNum[0] == '0')
            {
                if (f_HexNum[1] == 'x' || f_HexNum[1] == 'X')
                    l_Start = 2;
            }

            f_Number = 0;
            for (; l_Start < f_HexNum.Length; l_Start++)
            {
                // Shift the value one hex digit left before adding the next one, e.g. "1a" gives
                // 1, then 16 + 10 = 26. More than 8 digits wrap silently and keep the low 32 bits.
                f_Number *= 16;
                sbyte lDig = HexToDec(f_HexNum[l_Start]);
                // On an invalid digit f_Number keeps the partial value, e.g. "1G" returns
                // InvalidValue with 16, so ignore it on error.
                if(lDig < 0)
                    return eGRetVal.InvalidValue;
                f_Number += (byte)lDig;
            }
            return eGRetVal.AllOk;
        }

        //******************************************************************************            
        /// <summary>
        /// Converts an unsigned int hex number to it's hex string representation with custom length.
        /// </summary>
        /// <param name="f_Number">The number to be converted</param>
        /// <param name="f_DigitsCount">How many hex-digits to have in the output - 0 to allow auto calculation of used digits</param> 
        /// <returns>The hex representation string of the unsigned int number like 0x1a2b</returns>
        public static string NumToHex(uint f_Number, byte f_DigitsCount)
        {
            StringBuilder l_Buffer = new StringBuilder(18);
            // Counts the "0x" prefix so the padding loop can compare against the buffer length.
            // Values of 254 or 255 wrap to 0 or 1 and give no padding.
            f_DigitsCount += 2;
            l_Buffer.Append("0x");
            // A do-while so that 0 still yields "0x0". Each digit is inserted right after the
            // prefix, lowest first, so the digits end in order.
            do
            {
                l_Buffer.Insert(2, "0123456789ABCDEF"[(int)(f_Number % 16)]);
                f_Number /= 16;
            } while (f_Number > 0);
            
            // Pads only and never truncates, e.g. 0x1A2B with 6 digits gives "0x001A2B", and with
            // 2 digits still gives "0x1A2B".
            while(f_DigitsCount > l_Buffer.Length)
                l_Buffer.Insert(2, '0');
            
            return l_Buffer.ToString();
        }

        //******************************************************************************    
        /// <summary>
        /// Converts an unsigned int hex number to it's hex string representation. Number of digits in the string are auto-calculated
        /// </summary>
        /// <param name="f_Number">The number to be converted</param>
        /// <returns>The hex representation string of the unsigned int number like 0x1a2b</returns>
        public static string NumToHex(uint f_Number)
        {
            return NumToHex(f_Number, 0);
        }

        //******************************************************************************
        public static byte[] DecodeHexArrayToBin(string f_Data)
        {
            // An odd-length string gets an extra byte: "ABC" gives {0xAB, 0xC0}. An empty string
            // gives an empty array.
            byte[] lRawData = new byte[(f_Data.Length + 1) / 2];
            int lLen = f_Data.Length / 2;
            int lStrIndex = 0;
            int lByteIndex;
            sbyte lDig;

            for (lByteIndex = 0; lByteIndex < lLen; lByteIndex++)
            {
                lDig = HexToDec(f_Data[lStrIndex++]);
                // Invalid characters count as a zero nibble rather than failing.
                if (lDig >= 0)
                    lRawData[lByteIndex] = (byte)(lDig * 16);
                else
                    lRawData[lByteIndex] = 0;
                lDig = HexToDec(f_Data[lStrIndex++]);
                if (lDig >= 0)
                    lRawData[lByteIndex] |= (byte)lDig;
            }
            // True only for odd lengths; the last character becomes the high nibble of the final
            // byte.
            if (lByteIndex + 1 == lRawData.Length && lStrIndex + 1 == f_Data.Length)
            {
                lDig = HexToDec(f_Data[lStrIndex]);
                if (lDig >= 0)
                    lRawData[lByteIndex] = (byte)(byte)(lDig * 16);
                else
                    lRawData[lByteIndex] = 0;
            }
            return lRawData;            
        }

        //******************************************************************************
        public static StringBuilder EncodeBinToHex(byte[] f_InData)
        {
            // Null input gives null, not an empty builder.
            if (f_InData == null)
                return null;

            StringBuilder lTmp = new StringBuilder(f_InData.Length * 2);
            const string lHexBase = "0123456789ABCDEF";

            foreach (byte b in f_InData)
            {
                // Uppercase, high nibble first, two characters per byte, e.g. {0x0F, 0xA0} gives
                // "0FA0".
                lTmp.Append(lHexBase[b >> 4]);
                lTmp.Append(lHexBase[b & 0x0f]);
            }
            return lTmp;
        }
    }
}
