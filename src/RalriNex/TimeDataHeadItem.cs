using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <remarks>
    /// * See also T_Text_Data_HH renamed to GetLineS / getline command
    /// * See also T__text_data__Time renamed to GetLineS / getline command
    /// </remarks>
    [DebuggerDisplay("Time{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
    internal sealed class TimeDataHeadItem : DataHeadItem
    {
        private readonly int m_InternalLength;
        private readonly String m_StringSeparator;

        /// <remarks>"Len"</remarks>
        public TimeDataHeadItem(String f_StringSeparator, String f_CfgString)
        {
            m_StringSeparator = f_StringSeparator;
            // A missing "Len" key means times are sent to the ECR as 6 digits (HHMMSS).
            if (TableInfo.SplitDataCfg(f_CfgString, "Len", out m_InternalLength) != eGRetVal.AllOk)
            {
                m_InternalLength = 6;
            }
        }



        /// <summary>
        ///  Verifica daca timpul este in formatul valid
        /// </summary>
        /// <returns>True if the time is in a valid format</returns>
        public static eGRetVal TestValidTime(int f_Hour, int f_Min, int f_Sec)
        {
            // The hour must be 0–23, and minutes and seconds must be 0–59. Callers without seconds
            // pass 0.
            if (f_Hour < 0 || f_Hour > 23) return eGRetVal.InvalidInputDataValue;	// The hours are not correct
            if (f_Min < 0 || f_Min > 59) return eGRetVal.InvalidInputDataValue;		// The minutes are not correct
            if (f_Sec < 0 || f_Sec > 59) return eGRetVal.InvalidInputDataValue;	// The seconds are not correct
            return eGRetVal.AllOk;
        }




        /// <summary>Convert time to internal format removing separators</summary>
        /// <param name="f_Time">Input data ex: 17:31</param>
        /// <param name="f_TimeSeparator">The caracter used as a separator in time(more exactly the caracter that separate the internal bytes of the time)</param>
        /// <returns>the input time now in internal format 1731 without separators (default separator is ':')</returns>
        public static String RemoveTimeSeparator(String f_Time, char f_TimeSeparator)
        {
            // Null or empty input is returned as is. Every other rejection returns null.
            if (String.IsNullOrEmpty(f_Time)) return f_Time;

            String[] f_Segments = f_Time.Split(new char[] { f_TimeSeparator });
            String convtime;

            int segments = f_Segments.Length;
            // Only HH:MM or HH:MM:SS shapes are accepted, with every part 1 or 2 characters long.
            // Digits are not checked here.
            if (segments == 2)
            {
                if (f_Segments[0].Length > 2 || f_Segments[1].Length > 2) return null;
                if (f_Segments[0].Length < 1 || f_Segments[1].Length < 1) return null;
            }
            else if (segments == 3)
            {
                if (f_Segments[0].Length > 2 || f_Segments[1].Length > 2 || f_Segments[2].Length > 2)
                    return null;
                if (f_Segments[0].Length < 1 || f_Segments[1].Length < 1 || f_Segments[2].Length < 1)
                    return null;
            }
            else
            {
                return null;
            }
            // Single-digit parts are zero-padded. For example, "7:5" becomes "0705" and "17:31:5"
            // becomes "173105".
            if (f_Segments[0].Length == 1) convtime = "0" + f_Segments[0];
            else convtime = f_Segments[0];

            if (f_Segments[1].Length == 1) convtime += "0" + f_Segments[1];
            else convtime += f_Segments[1];

            if (f_Segments.Length == 3)
            {
                if (f_Segments[2].Length == 1) convtime += "0" + f_Segments[2];
                else convtime += f_Segments[2];
            }
            return convtime;
        }


        /// <summary>Add separators for a time if there are no separators</summary>
        /// <param name="f_Time">Input data ex: 1711</param>
        /// <param name="f_TimeSeparator">The caracter used as a separator in time(more exactly the caracter that separate the internal bytes of the time)</param>
        /// <returns>the input time now with time separators ex:17:11</returns>
        public static String AddTimeSeparator(String f_Time, String f_TimeSeparator)
        {
            // Only 4- or 6-character values get separators. For example, "1711" becomes "17:11"
            // and "171130" becomes "17:11:30". Other lengths and a null separator return the input
            // unchanged.
            if (f_Time == null || f_Time.Length < 4 || f_TimeSeparator == null) return f_Time;

            if (f_Time.Length == 4)
                return f_Time.Substring(0, 2) + f_TimeSeparator + f_Time.Substring(2);

            if (f_Time.Length != 6) return f_Time;

            return f_Time.Substring(0, 2) + f_TimeSeparator + f_Time.Substring(2, 2) + f_TimeSeparator + f_Time.Substring(4);
        }


        public override eGRetVal SetDataFromUser(String f_UserValue)
        {
            if (ReadOnly) return SetErrorReadOnly();

            // The stored value is cleared first, so any rejected input leaves m_DataValue null.
            m_DataValue = null;

            // f_UserValue is read before any null check, so it must not be null. Only HHMM or
            // HHMMSS without separators is accepted.
            if (f_UserValue.Length != 6 && f_UserValue.Length != 4) return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            eGRetVal retVal = InOutConvNumTxt.TestBarcode(f_UserValue, 6);
            if (retVal != eGRetVal.AllOk) return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            // A non-numeric pair makes int.Parse throw. The catch turns that into
            // InvalidInputDataValue.
            try
            {
                int f_Hour = int.Parse(f_UserValue.Substring(0, 2));
                int f_Min = int.Parse(f_UserValue.Substring(2, 2));
                // With 4 characters, seconds default to 0. For example, "1731" is checked as
                // 17:31:00.
                int f_Sec = f_UserValue.Length == 6 ? int.Parse(f_UserValue.Substring(4, 2)) : 0;
                retVal = TestValidTime(f_Hour, f_Min, f_Sec);
                if (retVal == eGRetVal.AllOk)
                {
                    // The value is stored exactly as entered, as 4 or 6 digits. Conversion to the
                    // configured length happens in GetDataForEcr.
                    m_DataValue = f_UserValue;
                    m_AdvancedErrorMessage = null;
                    return eGRetVal.AllOk;
                }
            }
            catch
            {
                retVal = eGRetVal.InvalidInputDataValue;
            }
            m_DataValue = null;
            return SetErrorTextInvalidData(retVal, f_UserValue);
        }

        public override string GetDataForUser()
        {
            // The stored digits are returned without time separators, and are only wrapped by the
            // string separator.
            if (String.IsNullOrEmpty(m_StringSeparator)) return m_DataValue;
            return m_StringSeparator + m_DataValue + m_StringSeparator;
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            if (String.IsNullOrEmpty(m_StringSeparator))
            {
                f_OutputSting.Append(m_DataValue);
            }
            else
            {
                f_OutputSting.Append(m_StringSeparator);
                f_OutputSting.Append(m_DataValue);
                f_OutputSting.Append(m_StringSeparator);
            }
        }

        public override string GetDataForEcr()
        {
            // The stored value is matched to the configured length. With Len 4, "173105" becomes
            // "1731". With Len 6, "1731" becomes "173100". Other combinations pass through
            // unchanged.
            if (m_InternalLength == 4 && m_DataValue.Length == 6) return m_DataValue.Substring(0, 4);
            if (m_InternalLength == 6 && m_DataValue.Length == 4) return m_DataValue + "00";
            return m_DataValue;
        }
    }
}
