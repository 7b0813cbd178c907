/*
 * Converts text to and from booleans, integer IDs and decimals for two sides: the user side and
 * the ECR side, each with its own decimal separator and optional thousands separator. The internal
 * form always uses '.' as the decimal point and has no grouping. ConvertFromInternalNumber and
 * ConvertToInternalNumber translate between that form and either side, and UserStrToNum chains the
 * latter with IntStrToDecNum. Per-type levels given to the constructor decide whether a bad
 * boolean or an out-of-range ID or number returns an error code, a warning code or AllOk. In all
 * three cases the returned value is already clamped or replaced.
 */
using System;
using System.Text;

namespace Telbetec.RalriNex
{
    internal sealed class CIOConvNumTxt : IIOConvNumTxt
    {
        /// <summary>
        /// Defaults to '.'. In the thousands fields, '\0' means no grouping.
        /// </summary>
        private char m_UserInterfaceDecimalSeparator = '.';
        private eConvErrLevel m_StringErr;
        private eConvErrLevel m_NumberErr;
        private eConvErrLevel m_ID_Err;
        private eConvErrLevel m_BoolErr;
        private bool m_BoolProcessType;
        /// <summary>
        /// Defaults to '\0', meaning user numbers are neither grouped nor expected to contain
        /// grouping.
        /// </summary>
        private char m_UserInterfaceThousandSeparator;
        private char m_EcrInterfaceDecimalSeparator = '.';
        /// <summary>
        /// Used only when reading ECR numbers; ConvNumToEcr never inserts grouping.
        /// </summary>
        private char m_EcrInterfaceThousandSeparator;

        /// <summary>
        /// Restores only the user-side defaults; the ECR separators and error levels keep their
        /// values.
        /// </summary>
        public void ResetUserConfigValues()
        {
            m_UserInterfaceDecimalSeparator = '.';
            m_UserInterfaceThousandSeparator = '\0';
        }

        public eGRetVal SetUserInterfaceDecimalSeparator(char f_DecimalSeparator)
        {
            // The new value is checked against the current thousands separator, so call order
            // matters: with ',' as the thousands separator, setting ',' as the decimal separator
            // fails.
            if (f_DecimalSeparator == '\0')
                return eGRetVal.InvalidInputZeroData;
            if (m_UserInterfaceThousandSeparator == f_DecimalSeparator)
                return eGRetVal.InvalidInputDuplicateData;

            m_UserInterfaceDecimalSeparator = f_DecimalSeparator;
            return eGRetVal.AllOk;
        }

        public eGRetVal SetUserInterfaceThousandSeparator(char f_ThousandSeparator)
        {
            // '\0' is accepted and turns grouping off. With the default decimal '.', setting '.'
            // here fails until the decimal separator is changed.
            if (m_UserInterfaceDecimalSeparator == f_ThousandSeparator)
                return eGRetVal.InvalidInputDuplicateData;

            m_UserInterfaceThousandSeparator = f_ThousandSeparator;
            return eGRetVal.AllOk;
        }

        public char GetUserInterfaceDecimalSeparator()
        {
            return m_UserInterfaceDecimalSeparator;
        }

        public char GetUserInterfaceThousandSeparator()
        {
            return m_UserInterfaceThousandSeparator;
        }

        public eGRetVal SetUserInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator)
        {
            if (f_DecimalSeparator == '\0')
                return eGRetVal.InvalidInputZeroData;
                
            // The pair is checked against itself, not against the current fields. This lets ','
            // and '.' be swapped in one call, which the single setters reject. Nothing changes on
            // error.
            if (f_DecimalSeparator == f_ThousandSeparator)
                return eGRetVal.InvalidInputDuplicateData;
            m_UserInterfaceDecimalSeparator = f_DecimalSeparator;
            m_UserInterfaceThousandSeparator = f_ThousandSeparator;

            return eGRetVal.AllOk;
        }

        public eGRetVal SetEcrInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator)
        {
            if (f_DecimalSeparator == '\0')
                return eGRetVal.InvalidInputZeroData;

            // Same rules as the user pair: the decimal separator must be non-zero and differ from
            // the thousands separator.
            if (f_DecimalSeparator == f_ThousandSeparator)
                return eGRetVal.InvalidInputDuplicateData;

            m_EcrInterfaceDecimalSeparator = f_DecimalSeparator;
            m_EcrInterfaceThousandSeparator = f_ThousandSeparator;

            return eGRetVal.AllOk;
        }

        //*****************************************************************************
        public CIOConvNumTxt()
        {
            // By default strings are lenient, while numbers, IDs and booleans are strict. Boolean
            // processing is also strict: only 1 counts as true.
            m_StringErr = eConvErrLevel.None;
            m_NumberErr = eConvErrLevel.Error;
            m_ID_Err = eConvErrLevel.Error;
            m_BoolErr = eConvErrLevel.Error;
            m_BoolProcessType = false;
        }

        //*****************************************************************************
        public CIOConvNumTxt(eConvErrLevel f_StringErr, eConvErrLevel f_NumberErr, eConvErrLevel f_ID_Err,
                             eConvErrLevel f_BoolErr, bool f_BoolProcessType)
        {
            m_StringErr = f_StringErr;
            m_NumberErr = f_NumberErr;
            m_ID_Err = f_ID_Err;
            m_BoolErr = f_BoolErr;
            m_BoolProcessType = f_BoolProcessType;
        }

        //*****************************************************************************		
        public bool StrToBool(string f_Input)
        {
            byte lVal;
            // Any code other than AllOk, warnings included, gives false. For example, with lenient
            // processing and the Warning level, "2" yields byte 1 with DataValueOutOfRangeWarning,
            // so the result is false.
            if (BoolStrToByte(f_Input, out lVal) != eGRetVal.AllOk)
                return false;
            return lVal != 0;
        }

        //*****************************************************************************		
        public static bool IsTrue(string f_Input)
        {
            // Ignores all instance settings: "true" in any case or any non-zero integer gives
            // true; "false", empty or non-numeric text gives false.
            if (string.IsNullOrEmpty(f_Input))
                return false;
            if (f_Input.Equals("true", StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                int l_Val = int.Parse(f_Input);
                return l_Val == 0 ? false : true;
            }
            catch { }
            return false;
        }

        //*****************************************************************************		
        public eGRetVal BoolStrToByte(string f_Input, out byte f_Output)
        {
            eGRetVal lRetVal = eGRetVal.AllOk;
            try
            {
                // Empty input returns InvalidInputZeroData at every error level.
                if (string.IsNullOrEmpty(f_Input))
                {
                    f_Output = 0;
                    return eGRetVal.InvalidInputZeroData;
                }

                switch (f_Input.ToLower())
                {
                    case "true":
                        f_Output = 1;
                        return eGRetVal.AllOk;
                    case "false":
                        f_Output = 0;
                        return eGRetVal.AllOk;
                }

                lRetVal = eGRetVal.AllOk;
                int l_Val = int.Parse(f_Input);
                // With m_BoolProcessType set, any non-zero value is true. Otherwise only exactly 1
                // is true, so "2" and "-1" both give 0.
                if (m_BoolProcessType)
                {
                    if (l_Val != 0)
                        f_Output = 1;
                    else
                        f_Output = 0;
                }
                else
                {
                    if (l_Val == 1)
                        f_Output = 1;
                    else
                        f_Output = 0;
                }

                // Only values above 1 are flagged; negative values are never reported. At level
                // None the code stays AllOk.
                switch (m_BoolErr)
                {
                    case eConvErrLevel.Warning:
                        if (l_Val > 1)
                            lRetVal = eGRetVal.DataValueOutOfRangeWarning;
                        break;
                    case eConvErrLevel.Error:
                        if (l_Val > 1)
                            lRetVal = eGRetVal.DataValueOutOfRange;
                        break;
                }
            }
            catch
            {
                // Non-numeric text or int overflow gives output 0, with the code set by the level;
                // None even returns AllOk. A level outside the three defined values leaves
                // InvalidValue.
                f_Output = 0;
                lRetVal = eGRetVal.InvalidValue;
                switch (m_BoolErr)
                {
                    case eConvErrLevel.Error:
                        lRetVal = eGRetVal.InvalidInputDataType;
                        break;
                    case eConvErrLevel.Warning:
                        lRetVal = eGRetVal.InvalidInputValueWarning;
                        break;
                    case eConvErrLevel.None:
                        lRetVal = eGRetVal.AllOk;
                        break;
                }
            }

            return lRetVal;
        }

        //*****************************************************************************		
        public static int GetID(string f_InputNum)
        {
            try
            {
                // Null, non-numeric, overflowing and negative input all give -1, so -1 is the only
                // failure marker.
                int l_Val = int.Parse(f_InputNum);
                if (l_Val < 0)
                    return -1;
                return l_Val;
            }
            catch
            {
                return -1;
            }
        }

        //*****************************************************************************		
        public eGRetVal StrToID(string f_StrNum, out int f_Number, int f_Min, int f_Max, int f_ErrorValue, bool f_SetMinMax)
        {
            if (string.IsNullOrEmpty(f_StrNum))
            {
                f_Number = 0;
                return eGRetVal.InvalidInputZeroData;
            }

            eGRetVal lRetVal;
            try
            {
                lRetVal = eGRetVal.AllOk;
                f_Number = int.Parse(f_StrNum);
                // Min and Max both 0 turn the range check off, so any parsed int is accepted.
                if (f_Min == 0 && f_Max == 0) // NoLimit
                    return eGRetVal.AllOk;

                // Out of range, f_SetMinMax clamps to the nearer bound; otherwise f_ErrorValue is
                // used. With Min 1 and Max 10, "15" becomes 10 or the error value.
                if (f_Number < f_Min)
                {
                    lRetVal = eGRetVal.IntValueOutOfRange;
                    if (f_SetMinMax)
                        f_Number = f_Min;
                    else
                        f_Number = f_ErrorValue;
                }
                else if (f_Number > f_Max)
                {
                    lRetVal = eGRetVal.IntValueOutOfRange;
                    if (f_SetMinMax)
                        f_Number = f_Max;
                    else
                        f_Number = f_ErrorValue;
                }
                else
                {
                    return eGRetVal.AllOk;
                }
                // Only the code depends on the level, since the value has already been replaced.
                // With level None, "15" above returns AllOk together with 10. The code preset
                // earlier survives only for a level outside the three defined values.
                switch (m_ID_Err)
                {
                    case eConvErrLevel.Error:
                        lRetVal = eGRetVal.IntValueOutOfRange;
                        break;

                    case eConvErrLevel.Warning:
                        lRetVal = eGRetVal.IntValueOutOfRangeWarning;
                        break;

                    case eConvErrLevel.None:
                        lRetVal = eGRetVal.AllOk;
                        break;
                }
            }
            catch
            {
                // A parse failure, including overflow, always returns InvalidInputDataType with
                // f_ErrorValue, whatever the level.
                lRetVal = eGRetVal.InvalidInputDataType;
                f_Number = f_ErrorValue;
            }

            return lRetVal;
        }

        //*****************************************************************************		
        public eGRetVal StrToID(string f_StrNum, out uint f_Number, uint f_Min, uint f_Max, uint f_ErrorValue, bool f_SetMinMax)
        {
            if (string.IsNullOrEmpty(f_StrNum))
            {
                f_Number = 0;
                return eGRetVal.InvalidInputZeroData;
            }

            eGRetVal lRetVal;
            try
            {
                // Negative input such as "-3" fails uint.Parse and is handled by the catch below.
                f_Number = uint.Parse(f_StrNum);
                if (f_Min == 0 && f_Max == 0) // NoLimit
                    return eGRetVal.AllOk;

                if (f_Number < f_Min)
                {
                    if (f_SetMinMax)
                        f_Number = f_Min;
                    else
                        f_Number = f_ErrorValue;
                }
                else if (f_Number > f_Max)
                {
                    if (f_SetMinMax)
                        f_Number = f_Max;
                    else
                        f_Number = f_ErrorValue;
                }
                else
                {
                    return eGRetVal.AllOk;
                }

                switch (m_ID_Err)
                {
                    case eConvErrLevel.Error:
                        lRetVal = eGRetVal.IntValueOutOfRange;
                        break;

                    case eConvErrLevel.Warning:
                        lRetVal = eGRetVal.IntValueOutOfRangeWarning;
                        break;

                    case eConvErrLevel.None:
                        lRetVal = eGRetVal.AllOk;
                        break;

                    // An undefined level is treated like Error.
                    default:
                        lRetVal = eGRetVal.IntValueOutOfRange;
                        break;
                }
            }
            catch
            {
                lRetVal = eGRetVal.InvalidInputDataType;
                f_Number = f_ErrorValue;
            }

            return lRetVal;
        }

        //*****************************************************************************		
        public static eGRetVal TestNumericCharacters(string f_InNumber)
        {
            // Accepts only ASCII '0' to '9'. An empty string passes, which matters for the empty
            // parts split off in IntStrToDecNum.
            string lTestStr = f_InNumber;
            for (int i = 0; i < lTestStr.Length; i++)
            {
                char l_Char = lTestStr[i];
                if (l_Char < '0' || l_Char > '9')
                    return eGRetVal.InvalidInputDataType;
            }

            return eGRetVal.AllOk;
        }

        //*******************************************************************		
        public static string ConvertFromInternalNumber(string f_InternalNumber, char f_DecimalSeparator, char f_ThousandSeparator)
        {
            if (string.IsNullOrEmpty(f_InternalNumber))
                return f_InternalNumber;
            // Without a thousands separator, every '.' is simply replaced by the decimal
            // separator.
            if (f_ThousandSeparator == '\0')
            {
                if (f_DecimalSeparator == '.')
                    return f_InternalNumber;
                return f_InternalNumber.Replace('.', f_DecimalSeparator);
            }

            StringBuilder lResult = new StringBuilder(f_InternalNumber);
            // Only the first '.' is replaced. Grouping counts leftward from it, or from the end
            // when there is no '.'.
            int l_Pos = f_InternalNumber.IndexOf('.');
            if (l_Pos < 0)
                l_Pos = f_InternalNumber.Length;
            else
                lResult[l_Pos] = f_DecimalSeparator;

            // Inserts a separator every three digits while more than three digits remain (four
            // with a leading '-'). Each insertion is to the left of l_Pos, so smaller positions
            // stay valid. For example, "-1234567.5" with ',' and ' ' becomes "-1234 567,5", then
            // "-1 234 567,5".
            while (l_Pos > (f_InternalNumber[0] == '-' ? 4 : 3))
            {
                l_Pos -= 3;
                lResult.Insert(l_Pos, f_ThousandSeparator);
            }
            return lResult.ToString();
        }

        //*******************************************************************		
        public static string ConvertToInternalNumber(string f_FormatNumber, char f_DecimalSeparator, char f_ThousandSeparator)
        {
            if (string.IsNullOrEmpty(f_FormatNumber))
                return f_FormatNumber;
            // Without a thousands separator, every occurrence of the decimal separator becomes
            // '.'.
            if (f_ThousandSeparator == '\0')
            {
                if (f_DecimalSeparator == '.')
                    return f_FormatNumber;
                return f_FormatNumber.Replace(f_DecimalSeparator, '.');
            }

            StringBuilder lResult = new StringBuilder(f_FormatNumber);
            int l_Pos = f_FormatNumber.IndexOf(f_DecimalSeparator);
            if (l_Pos < 0)
                l_Pos = f_FormatNumber.Length;
            else
                lResult[l_Pos] = '.';

            // Removes thousands separators only to the left of the decimal point. Scanning
            // downward keeps the indices still to be visited valid. For example, "1 234 567,89"
            // with ',' and ' ' becomes "1234567.89". Digits are not validated here.
            for (int l_Index = l_Pos - 1; l_Index >= 0; l_Index--)
            {
                if (lResult[l_Index] == f_ThousandSeparator)
                    lResult.Remove(l_Index, 1);
            }
            return lResult.ToString();
        }

        //*******************************************************************
        public string ConvNumToUser(string f_InternalNumber)
        {
            return ConvertFromInternalNumber(f_InternalNumber, m_UserInterfaceDecimalSeparator, m_UserInterfaceThousandSeparator);
        }

        //*******************************************************************
        public string ConvNumToEcr(string f_InternalNumber)
        {
            // Passing '\0' means ECR output is never grouped; only the decimal point is swapped.
            return ConvertFromInternalNumber(f_InternalNumber, m_EcrInterfaceDecimalSeparator, '\0');
        }

        //*******************************************************************
        public string ConvNumFromEcr(string f_EcrNumber)
        {
            return ConvertToInternalNumber(f_EcrNumber, m_EcrInterfaceDecimalSeparator, m_EcrInterfaceThousandSeparator);
        }

        //*******************************************************************
        public string NumToStr(decimal f_Number)
		{
			StringBuilder lRes = new StringBuilder(30);
			
			// The sign is written separately, and the digits come from the absolute value.
			if (f_Number < 0)
			{
				lRes.Append("-");
				f_Number = -f_Number;
			}

			decimal lInt = decimal.Truncate(f_Number);
			decimal lFraction = f_Number - lInt;

			lRes.Append(lInt);
			if (lFraction > decimal.Zero)
				lRes.Append('.');
			// Each pass multiplies the fraction by 10 and peels off one digit. For 12.305 this
			// writes "12", '.', then 3, 0 and 5. The decimal point is always '.', whatever the
			// separator settings.
			while (lFraction > decimal.Zero)
			{
				lFraction = decimal.Multiply(lFraction, 10);
				lInt = decimal.Truncate(lFraction);
				lFraction = lFraction - lInt;
				lRes.Append(lInt);
			}
			return lRes.ToString();
		}

        //*****************************************************************************
        /// <summary>
        /// Converts string decimal number representation to number.
        /// Format [\d*.]\d+ - dot as a decimal separator
        /// </summary>
        public static eGRetVal IntStrToDecNum(string f_StrNum, out decimal f_Number)
        {
            f_Number = 0;
            if (string.IsNullOrEmpty(f_StrNum))
                return eGRetVal.InvalidInputZeroData;
            // Only one leading '-' is stripped; "--5" then fails the digit check on "-5".
            bool lNegative = f_StrNum[0] == '-';
            if (lNegative)
                f_StrNum = f_StrNum.Substring(1);

            eGRetVal lRetVal;
            // Input with more than one '.' falls into the default branch and is rejected.
            string[] l_Parts = f_StrNum.Split('.');
            switch (l_Parts.Length)
            {
                case 0:
                    return eGRetVal.InvalidInputZeroData;
                case 1:
                    lRetVal = TestNumericCharacters(l_Parts[0]);
                    if (lRetVal != eGRetVal.AllOk)
                        return lRetVal;
                    break;
                case 2:
                    lRetVal = TestNumericCharacters(l_Parts[0]);
                    if (lRetVal != eGRetVal.AllOk)
                        return lRetVal;
                    lRetVal = TestNumericCharacters(l_Parts[1]);
                    if (lRetVal != eGRetVal.AllOk)
                        return lRetVal;
                    break;
                default:
                    return eGRetVal.InvalidInputDataType;
            }

            try
            {
                // An empty integer part, as in ".5" or "-", makes decimal.Parse throw and returns
                // InvalidInputDataType. "5." parses as 5.
                f_Number = decimal.Parse(l_Parts[0]);
                if (lNegative)
                    f_Number = -f_Number;
                if (l_Parts.Length == 1)
                    return eGRetVal.AllOk;

                // The fraction is added digit by digit with a step that carries the sign: "-1.25"
                // gives -1 - 0.2 - 0.05. Overflow is caught below.
                decimal lValue = lNegative ? -0.1M : 0.1M;
                for (int i = 0; i < l_Parts[1].Length; i++)
                {
                    byte l_Part = (byte)(l_Parts[1][i] - (byte)'0');
                    f_Number += l_Part * lValue;
                    lValue /= 10;
                }
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.InvalidInputDataType;
            }
        }

        //*****************************************************************************		
        public eGRetVal UserStrToNum(string f_StrNum, out decimal f_Number, decimal f_Min, decimal f_Max,
                                     decimal f_ErrorValue, bool f_SetMinMax)
        {
            eGRetVal lRetVal;
            try
            {
                // Converts from the user separators first: with ',' and ' ', "1 234,5" becomes
                // "1234.5", which parses as 1234.5.
                f_StrNum = ConvertToInternalNumber(f_StrNum, m_UserInterfaceDecimalSeparator, m_UserInterfaceThousandSeparator);
                lRetVal = IntStrToDecNum(f_StrNum, out f_Number);
                // On a parse failure, f_Number keeps the 0 set by IntStrToDecNum rather than
                // f_ErrorValue. Min and Max both 0 skip the range check.
                if ((f_Min == 0 && f_Max == 0) || lRetVal != eGRetVal.AllOk)
                    return lRetVal;

                if (f_Number < f_Min)
                {
                    if (f_SetMinMax)
                        f_Number = f_Min;
                    else
                        f_Number = f_ErrorValue;
                }
                else if (f_Number > f_Max)
                {
                    if (f_SetMinMax)
                        f_Number = f_Max;
                    else
                        f_Number = f_ErrorValue;
                }
                else
                {
                    return eGRetVal.AllOk;
                }

                // The severity comes from the same level as StrToID, but the codes are the
                // DataValueOutOfRange pair.
                switch (m_ID_Err)
                {
                    case eConvErrLevel.Error:
                        lRetVal = eGRetVal.DataValueOutOfRange;
                        break;

                    case eConvErrLevel.Warning:
                        lRetVal = eGRetVal.DataValueOutOfRangeWarning;
                        break;

                    case eConvErrLevel.None:
                        lRetVal = eGRetVal.AllOk;
                        break;

                    default:
                        lRetVal = eGRetVal.DataValueOutOfRange;
                        break;
                }
            }
            catch
            {
                // Only an exception leads to f_ErrorValue here.
                lRetVal = eGRetVal.InvalidInputDataType;
                f_Number = f_ErrorValue;
            }

            return lRetVal;
        }

        //*****************************************************************************		
        public static eGRetVal TestBarcode(string f_BarCode, int f_MaxLen)
        {
            // Characters are checked before length, so any non-digit gives InvalidInputDataType
            // even when the input is too long. An empty code passes.
            int i = 0;
            for (; i < f_BarCode.Length; i++)
            {
                if (f_BarCode[i] < '0' || f_BarCode[i] > '9')
                    return eGRetVal.InvalidInputDataType;
            }
            if (i > f_MaxLen)
                return eGRetVal.InvalidInputValueOutOfRange;

            return eGRetVal.AllOk;
        }

        //*****************************************************************************		
        internal enum eConvErrLevel
        {
            /// <summary>
            /// None reports out-of-range or invalid input as AllOk, Warning returns the Warning
            /// variants, and Error returns the error codes.
            /// </summary>
            None    = 0,
            Warning = 1,
            Error   = 2
        }		
    }
}
