using System;
using System.Globalization;
using System.Text;

namespace Telbetec.RalriNex
{
    #region Conversion buiseness logics (external interface)

    /// <summary> Rules for text and number conversions from and to transmition routines.
    ///   Text to number conversions:
    ///   All digits
    ///     "123456789" (min: 0, max: 1 073 741 823 ~ 2^30-1)
    ///     "007D00"    (set min/max to 1 - 32767; decimal number of terminal)
    ///   All digits with fractional part
    ///     "0.123456789" (fractional part non negative value max: .1111111111 ~ 2^30/1,000,000,000 = 1.073741823)
    ///     "1234567.89"
    ///     Number of digits after decimal separator (> 3), determined by "fractLen" input parameter, is not limited.
    ///   Negative values
    ///     "-1234567.89"
    ///   Exponencial number format
    ///     "12345E2" (must be non-negative whole number, max value = min/max = 1 073 741 823 ~ 2^30 -1)  
    ///   Boolean
    ///     "0" = false
    ///     "1" = true
    ///     "TRUE"/"true" = true
    ///     "FALSE"/"false" = false
    ///     All other numeric values for individual purpose only - IsTrue()
    /// </summary>
    internal sealed class InOutConvNumTxt
    {   private char m_UserInterfaceDecimalSeparator = '.';
        /// <summary>
        /// Only user separators are reset; ECR separators keep their values.
        /// </summary>
        public void ResetUserConfigValues()
        {   m_UserInterfaceDecimalSeparator = '.'; m_UserInterfaceThousandSeparator = (char)0;
        }

        /// <summary>
        /// None reports AllOk for bad values, Warning returns the Warning codes and Error the plain
        /// error codes.
        /// </summary>
        internal enum ConvErrLevel { None, Warning, Error }
        /// <summary>
        /// Both levels are readonly and set to Error in the constructor. m_ID_Err also drives
        /// UserStrToNum.
        /// </summary>
        private readonly ConvErrLevel m_ID_Err;
        private readonly ConvErrLevel m_BoolErr;

        public eGRetVal SetUserInterfaceDecimalSeparator(char f_DecimalSeparator)
        {   if (f_DecimalSeparator == 0) return eGRetVal.InvalidInputZeroData;
            // A decimal separator equal to the current thousand separator is refused. To swap the
            // two, use SetUserInterfaceSeparators, which checks the pair as a whole.
            if (m_UserInterfaceThousandSeparator == f_DecimalSeparator) return eGRetVal.InvalidInputDuplicateData;
            m_UserInterfaceDecimalSeparator = f_DecimalSeparator; return eGRetVal.AllOk;
        }

        private char m_UserInterfaceThousandSeparator;

        /// <summary>
        /// Zero is accepted here and means no grouping.
        /// </summary>
        public eGRetVal SetUserInterfaceThousandSeparator(char f_ThousandSeparator)
        {   if (m_UserInterfaceDecimalSeparator == f_ThousandSeparator) return eGRetVal.InvalidInputDuplicateData;
            m_UserInterfaceThousandSeparator = f_ThousandSeparator; return eGRetVal.AllOk;
        }

        public char GetUserInterfaceDecimalSeparator()
        {   return m_UserInterfaceDecimalSeparator;
        }
        public char GetUserInterfaceThousandSeparator()
        {   return m_UserInterfaceThousandSeparator;
        }
        public eGRetVal SetUserInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator)
        {   if (f_DecimalSeparator == 0) return eGRetVal.InvalidInputZeroData;
            if (f_DecimalSeparator == f_ThousandSeparator) return eGRetVal.InvalidInputDuplicateData;
            m_UserInterfaceDecimalSeparator = f_DecimalSeparator;
            m_UserInterfaceThousandSeparator = f_ThousandSeparator; return eGRetVal.AllOk;
        }

        private char m_EcrInterfaceDecimalSeparator = '.';
        /// <summary>
        /// Zero by default, so ECR numbers are read without grouping until
        /// SetEcrInterfaceSeparators sets one.
        /// </summary>
        private char m_EcrInterfaceThousandSeparator;
        public eGRetVal SetEcrInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator)
        {   if (f_DecimalSeparator == 0) return eGRetVal.InvalidInputZeroData;
            if (f_DecimalSeparator == f_ThousandSeparator) return eGRetVal.InvalidInputDuplicateData;
            m_EcrInterfaceDecimalSeparator = f_DecimalSeparator;
            m_EcrInterfaceThousandSeparator = f_ThousandSeparator; return eGRetVal.AllOk;
        }

        /// <summary> constructor: sets default rules, each call resets all interface rules (ie. after the SetMode() call)</summary>
        public InOutConvNumTxt()
        {   m_ID_Err = ConvErrLevel.Error;
            m_BoolErr = ConvErrLevel.Error;
            m_BoolProcessType = false;
        }


        /// <summary>Bool conversion</summary>
        /// <param name="f_Input">"TRUE|true" or "FALSE|false" and all numeric (if zero == false, else true)</param>
        /// <returns>false if the conversion fails, otherwise the converted value</returns>
        public bool StrToBool(string f_Input)
        {   if (BoolStrToByte(f_Input, out var result) != eGRetVal.AllOk) return false;
            return result != 0;
        }

        /// <summary> really necessary if f_Input is net "TRUE", "FALSE", number is: 0 == false != true </summary>
        public static bool IsTrue(string f_Input)
        {
            if (string.IsNullOrEmpty(f_Input)) return false;
            if (f_Input.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            // Unlike BoolStrToByte, any nonzero integer such as "2" or "-1" counts as true;
            // "false" and other text give false.
            return int.TryParse(f_Input, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) && result != 0;
        }


        private readonly bool m_BoolProcessType;

        /// <summary>Bool conversion.</summary>
        /// <param name="f_Input">Examples: "true"/"1" = true, "false"/"0" = false, else error</param>
        /// <returns>f_Input == null => return eGRetVal.InvalidInputZeroData; "true"/"false"/0/1 => return eGRetVal.AllOk <br /> number > 1 => return eGRetVal.DataValueOutOfRange, not a number => return eGRetVal.InvalidInputDataType </returns>
        public eGRetVal BoolStrToByte(string f_Input, out byte f_Output)
        {   try
            {   if (string.IsNullOrEmpty(f_Input)) { f_Output = 0; return eGRetVal.InvalidInputZeroData; }
                switch (f_Input.ToLower())
                {   case "true": f_Output = 1; return eGRetVal.AllOk;
                    case "false": f_Output = 0; return eGRetVal.AllOk;
                }
                var retVal = eGRetVal.AllOk;
                // Non-numeric or overflowing text throws here, and the catch maps it by m_BoolErr.
                var value = int.Parse(f_Input);
                // With m_BoolProcessType false, only 1 gives 1 and any other number gives 0.
                if (m_BoolProcessType) { f_Output = (byte)(value == 0 ? 0 : 1); }
                else { f_Output = (byte)(value == 1 ? 1 : 0); }
                // Only values above 1 are flagged, so a negative number yields 0 with AllOk.
                switch (m_BoolErr)
                {
                    case ConvErrLevel.Warning:
                        if (value > 1) retVal = eGRetVal.DataValueOutOfRangeWarning;
                        break;
                    case ConvErrLevel.Error:
                        if (value > 1) retVal = eGRetVal.DataValueOutOfRange;
                        break;
                }
                return retVal;
            }
            catch (Exception)
            {   f_Output = 0;
                switch (m_BoolErr)
                {   case ConvErrLevel.Error: return eGRetVal.InvalidInputDataType;
                    case ConvErrLevel.Warning: return eGRetVal.InvalidInputValueWarning;
                    case ConvErrLevel.None: return eGRetVal.AllOk;
                }
                return eGRetVal.InvalidValue;
            }
        }

        /// <summary>Conversion of numbers from string (int64) to ID type (int32).</summary>
        /// <param name="f_InputNum">Decimal number from hardware processor, no conversion of input number at this point </param>
        /// <returns>Return >= 0 => OK, -1 => error</returns>
        public static int GetID(string f_InputNum)
        {
            // -1 is the only error marker, so 0 is a valid ID. Null, non-numeric and overflowing
            // text all end in the catch.
            try
            {   int number = int.Parse(f_InputNum);
                if (number < 0) return -1;
                return number;
            }
            catch
            {   return -1;          // nothing else determines error with -1
            }
        }

        /// <summary>ID conversion of string decimal integer to int (preferred function for signed values, like number of signal, vendor ID, time series, unit ID </summary>
        /// <param name="f_StrNum">text to conversion</param>
        /// <param name="f_Number">converted number, if error occurs, returns f_ErrorValue</param>
        /// <param name="f_Min">minimum of accepted range</param>
        /// <param name="f_Max">maximum of accepted range</param>
        /// <param name="f_ErrorValue">Value returned in case of error</param>
        /// <param name="f_SetMinMax">if true then set number to closest reachable value, otherwise set number to f_ErrorValue; HAVE NOT MEANING IF f_ErrorValue = 0</param>
        /// <returns>conversion result</returns>
        public eGRetVal StrToID(string f_StrNum, out int f_Number, int f_Min, int f_Max, int f_ErrorValue, bool f_SetMinMax)
        {
            // Null or empty input yields 0, not f_ErrorValue.
            if (string.IsNullOrEmpty(f_StrNum)) { f_Number = 0; return eGRetVal.InvalidInputZeroData; } // default f_nID = 0
            var retVal = eGRetVal.AllOk;
            try
            {
                // int.Parse uses the current culture and allows surrounding white space and a
                // sign. Bad format or int overflow goes to the catch and yields f_ErrorValue.
                f_Number = int.Parse(f_StrNum);
                // Both limits 0 turns off range checking, so any parsed int is accepted.
                if (f_Min == 0 && f_Max == 0) return eGRetVal.AllOk;
                if (f_Number < f_Min)
                {   retVal = eGRetVal.IntValueOutOfRange;
                    f_Number = f_SetMinMax ? f_Min : f_ErrorValue;
                }
                else if (f_Number > f_Max)
                {   retVal = eGRetVal.IntValueOutOfRange;
                    f_Number = f_SetMinMax ? f_Max : f_ErrorValue;
                }
                else return eGRetVal.AllOk;

                // The final status comes from m_ID_Err and overwrites the one set above.
                switch (m_ID_Err)
                {   case ConvErrLevel.Error: retVal = eGRetVal.IntValueOutOfRange; break;
                    case ConvErrLevel.Warning: retVal = eGRetVal.IntValueOutOfRangeWarning; break;
                    case ConvErrLevel.None: retVal = eGRetVal.AllOk; break;
                }
            }
            catch
            {   retVal = eGRetVal.InvalidInputDataType;
                f_Number = f_ErrorValue;
            }
            return retVal;
        }

        /// <summary>ID conversion of string decimal integer to number (preferred function for unsigned values, like userID, spInterID, spConnID, etc) </summary>
        /// <param name="f_StrNum">text to conversion</param>
        /// <param name="f_Number">converted number, if error occurs, returns f_ErrorValue</param>
        /// <param name="f_Min">minimum of accepted range</param>
        /// <param name="f_Max">maximum of accepted range</param>
        /// <param name="f_ErrorValue">Value returned in case of error</param>
        /// <param name="f_SetMinMax">if true then set number to closest reachable value, otherwise set number to f_ErrorValue; HAVE NOT MEANING IF f_ErrorValue = 0</param>
        /// <returns>conversion result</returns>
        public eGRetVal StrToID(string f_StrNum, out uint f_Number, uint f_Min, uint f_Max, uint f_ErrorValue, bool f_SetMinMax)
        {
            if (string.IsNullOrEmpty(f_StrNum)) { f_Number = 0; return eGRetVal.InvalidInputZeroData; } // default f_nID = 0
            var retVal = eGRetVal.AllOk;
            try
            {
                // Negative text such as "-5" fails uint.Parse and is reported as
                // InvalidInputDataType, not as out of range.
                f_Number = uint.Parse(f_StrNum);
                if (f_Min == 0 && f_Max == 0) return eGRetVal.AllOk;
                if (f_Number < f_Min)
                {   f_Number = f_SetMinMax ? f_Min : f_ErrorValue;
                }
                else if (f_Number > f_Max)
                {   f_Number = f_SetMinMax ? f_Max : f_ErrorValue;
                }
                else return eGRetVal.AllOk;

                retVal = m_ID_Err switch
                {   ConvErrLevel.None => eGRetVal.AllOk,
                    ConvErrLevel.Warning => eGRetVal.IntValueOutOfRangeWarning,
                    _ => eGRetVal.IntValueOutOfRange
                };
            }
            catch {
                retVal = eGRetVal.InvalidInputDataType;
                f_Number = f_ErrorValue;
            }
            return retVal;
        }


        /// <summary>Test if string contains only numeric characters </summary>
        /// <param name="f_InNumber">Number in string format eg. "12345678901234567890"</param>
        public static eGRetVal TestNumericCharacters(string f_InNumber)
        {
            // Only ASCII '0'-'9' pass. An empty string also passes, so callers handle empty parts
            // themselves.
            foreach (var c in f_InNumber)
            {   if (c < '0' || c > '9') return eGRetVal.InvalidInputDataType;
            }
            return eGRetVal.AllOk;
        }


        public static string ConvertFromInternalNumber(string f_InternalNumber, char f_DecimalSeparator, char f_ThousandSeparator)
        {   if (string.IsNullOrEmpty(f_InternalNumber)) return f_InternalNumber;
            // A zero thousand separator means no grouping, so only '.' is swapped for the decimal
            // separator.
            if (f_ThousandSeparator == 0)
            {   if (f_DecimalSeparator == '.') return f_InternalNumber;
                return f_InternalNumber.Replace('.', f_DecimalSeparator);
            }
            var intSB = new StringBuilder(f_InternalNumber);

            int decimalIndex = f_InternalNumber.IndexOf('.');         // --> Decimals part (possible separator) ex: "2,000.0000"
            if (decimalIndex < 0) decimalIndex = f_InternalNumber.Length;                 // --> No decimals found, add at the end of the thousand separator.
            else intSB[decimalIndex] = f_DecimalSeparator;           // --> Decimal separator found, add a thousand separator before.
            // Separators are inserted from the decimal position leftwards, so each insert only
            // shifts characters already grouped and the next index stays valid. signLen keeps a
            // leading '-' out of the digit count. Example: "-1234567.89" with ',' and ' ' gives
            // "-1 234 567,89".
            int signLen = f_InternalNumber[0] == '-' ? 1 : 0;
            // Add thousand separator by intervals of precisely 3 numbers.
            while (decimalIndex - signLen > 3) { decimalIndex -= 3; intSB.Insert(decimalIndex, f_ThousandSeparator); }

            return intSB.ToString();
        }

        public static string ConvertToInternalNumber(string f_FormatNumber, char f_DecimalSeparator, char f_ThousandSeparator)
        {   if (string.IsNullOrEmpty(f_FormatNumber)) return f_FormatNumber;
            // Without a thousand separator, every occurrence of the decimal separator becomes '.'.
            if (f_ThousandSeparator == 0)
            {   if (f_DecimalSeparator == '.') return f_FormatNumber;
                return f_FormatNumber.Replace(f_DecimalSeparator, '.');
            }
            var intSB = new StringBuilder(f_FormatNumber);

            int decimalIndex = f_FormatNumber.IndexOf(f_DecimalSeparator); // --> Decimals part (possible separator) ex: "2,000.0000"
            if (decimalIndex < 0) decimalIndex = f_FormatNumber.Length;     // --> No decimals found, add at the end of the thousand separator.
            else intSB[decimalIndex] = '.';                              // --> Decimal separator found, add a thousand separator before.

            // Runs backwards so removing a character never shifts an index still to be visited.
            // Only the integer part is scanned, so thousand separators after the decimal separator
            // are kept. Example: "1 234 567,89" with ',' and ' ' gives "1234567.89".
            for (int i = decimalIndex - 1; i >= 0; i--) { if (intSB[i] == f_ThousandSeparator) intSB.Remove(i, 1); }

            return intSB.ToString();
        }
        public string ConvNumToUser(string f_InternalNumber)
        {   return ConvertFromInternalNumber(f_InternalNumber, m_UserInterfaceDecimalSeparator, m_UserInterfaceThousandSeparator);
        }
        /// <summary>
        /// Output to the ECR is never grouped, even when an ECR thousand separator is set; that
        /// separator is only stripped on input.
        /// </summary>
        public string ConvNumToEcr(string f_InternalNumber)
        {   return ConvertFromInternalNumber(f_InternalNumber, m_EcrInterfaceDecimalSeparator, (char)0);
        }
        public string ConvNumFromEcr(string f_EcrNumber)
        {   return ConvertToInternalNumber(f_EcrNumber, m_EcrInterfaceDecimalSeparator, m_EcrInterfaceThousandSeparator);
        }


        /// <summary> Convert number from binary to decempl = format for transfer thru UART (serial comm. line)</summary>
        /// <returns>string with number</returns>
        public string NumToStr(decimal f_Number)
        {   var sbNum = new StringBuilder(30);
            // The sign is written separately and only the magnitude is processed below. Decimal
            // negation is exact for every value.
            if (f_Number < 0)
            {   sbNum.Append('-');
                f_Number = -f_Number;
            }
            decimal integerDecPart = decimal.Truncate(f_Number);
            decimal fractDecPart = f_Number - integerDecPart;

            sbNum.Append(integerDecPart);
            if (fractDecPart > 0) sbNum.Append('.');
            // Each pass moves one fractional digit into the integer place, and the loop ends when
            // the remainder is exactly zero. No trailing zeros are written and '.' is always the
            // separator: 12.50m gives "12.5", -0.25m gives "-0.25".
            while (fractDecPart > 0)
            {   fractDecPart *= 10;
                integerDecPart = decimal.Truncate(fractDecPart);
                fractDecPart -= integerDecPart;
                sbNum.Append(integerDecPart);
            }
            return sbNum.ToString();
        }
        /// <summary>conversion of number from string to decempl, numbers of kind: integer "#########" or fractional "##########.#########"</summary>
        /// <param name="f_StrNum">Input data</param>
        /// <param name="f_Number">Output decimal variable (TELBETEC data format)</param>
        public static eGRetVal IntStrToDecNum(string f_StrNum, out decimal f_Number)
        {   f_Number = default;
            if (string.IsNullOrEmpty(f_StrNum)) return eGRetVal.InvalidInputZeroData;
            // Only one leading '-' is taken as the sign. It is removed before the split so both
            // parts can be digit-checked.
            bool negative = f_StrNum[0] == '-';
            if (negative) f_StrNum = f_StrNum.Substring(1);

            // At most one '.' is allowed, and each part may hold only ASCII digits, so '+', spaces
            // or a second '-' are rejected. An empty fraction passes, so "5." gives 5.
            var subStrs = f_StrNum.Split(new char[] { '.' });
            switch (subStrs.Length)
            {   case 0: return eGRetVal.InvalidInputZeroData;
                case 1:
                    var retVal = TestNumericCharacters(subStrs[0]);
                    if (retVal != eGRetVal.AllOk) return retVal;
                    break;
                case 2:
                    retVal = TestNumericCharacters(subStrs[0]);
                    if (retVal != eGRetVal.AllOk) return retVal;
                    retVal = TestNumericCharacters(subStrs[1]);
                    if (retVal != eGRetVal.AllOk) return retVal;
                    break;
                default: return eGRetVal.InvalidInputDataType;
            }
            // An empty integer part, as in ".5" or "-", makes decimal.Parse throw, as does a value
            // beyond decimal's range. Both end as InvalidInputDataType.
            try
            {   f_Number = decimal.Parse(subStrs[0]);
                if (negative) f_Number = -f_Number;
                if (subStrs.Length == 1) return eGRetVal.AllOk;
                // This is 0.1 carrying the sign of the input, so each fractional digit moves the
                // value away from zero: "-12.34" is -12 - 0.3 - 0.04 = -12.34. The '.' never
                // reaches decimal.Parse, so the current culture's separator plays no part.
                var decMul = new decimal(1, 0, 0, negative, 1);
                for (int i = 0; i < subStrs[1].Length; i++)
                {   byte insert = (byte)(subStrs[1][i] - '0');
                    f_Number += insert * decMul;
                    decMul /= 10;
                }
                return eGRetVal.AllOk;
            }
            catch
            {   return eGRetVal.InvalidInputDataType;
            }
        }
        /// <summary>Conversion of string without range limit </summary>
        /// <param name="f_StrNum">Text to conversion</param>
        /// <param name="f_Number">Converted number if no error, else returns f_ErrorValue</param>
        /// <param name="f_Min">minimum of accepted range</param>
        /// <param name="f_Max">Maximum of accepted range</param>
        /// <param name="f_ErrorValue">Value returned in case of error</param>
        /// <param name="f_SetMinMax">if true then set number to closest reachable value, otherwise set number to f_ErrorValue; HAVE NOT MEANING IF f_ErrorValue = 0</param>
        /// <returns>Status after conversion</returns>
        public eGRetVal UserStrToNum(string f_StrNum, out decimal f_Number, decimal f_Min, decimal f_Max, decimal f_ErrorValue, bool f_SetMinMax)
        {
            var retVal = eGRetVal.AllOk;
            try
            {
                // User separators are normalised first. A null or empty input passes through
                // unchanged and is rejected by IntStrToDecNum as InvalidInputZeroData.
                f_StrNum = ConvertToInternalNumber(f_StrNum, m_UserInterfaceDecimalSeparator, m_UserInterfaceThousandSeparator);
                retVal = IntStrToDecNum(f_StrNum, out f_Number);
                // The range check is skipped when both limits are 0, and also on any parse
                // failure. In that case the IntStrToDecNum status is returned with f_Number 0, not
                // f_ErrorValue.
                if (f_Min == 0 && f_Max == 0 || retVal != eGRetVal.AllOk) return retVal;
                if (f_Number < f_Min)
                {   f_Number = f_SetMinMax ? f_Min : f_ErrorValue;
                }
                else if (f_Number > f_Max)
                {   f_Number = f_SetMinMax ? f_Max : f_ErrorValue;
                }
                else return eGRetVal.AllOk;

                // Range errors use the ID error level, mapped to the DataValue codes rather than
                // the IntValue ones.
                retVal = m_ID_Err switch
                {   ConvErrLevel.Error => eGRetVal.DataValueOutOfRange,
                    ConvErrLevel.Warning => eGRetVal.DataValueOutOfRangeWarning,
                    ConvErrLevel.None => eGRetVal.AllOk,
                    _ => eGRetVal.DataValueOutOfRange
                };
            }
            catch {
                retVal = eGRetVal.InvalidInputDataType;
                f_Number = f_ErrorValue;
            }
            return retVal;
        }


        /// <summary>Conversion barcode for scanning (fundamentally org.mode)</summary>
        /// <param name="f_BarCode">Barcode in ASCII format</param>
        /// <param name="f_MaxLen">Maximum number of digits</param>
        /// <returns>Return 0 => OK, otherwise Negative = Error in Barcode </returns>
        public static eGRetVal TestBarcode(string f_BarCode, int f_MaxLen)
        {
            int i;
            for (i = 0; i < f_BarCode.Length; i++)
            {   if (f_BarCode[i] < '0' || f_BarCode[i] > '9') return eGRetVal.InvalidInputDataType;
            }
            // Characters are checked before length, so a too-long barcode with a non-digit reports
            // InvalidInputDataType. An empty barcode passes.
            if (i > f_MaxLen) return eGRetVal.InvalidInputValueOutOfRange;
            return eGRetVal.AllOk;
        }

    }
    #endregion
}
