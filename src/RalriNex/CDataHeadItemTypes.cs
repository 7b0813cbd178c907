/*
 * Defines the typed fields of a data header table that carry values between the user-facing text
 * and the ECR side: dates, times, substituted text, programmable key numbers and stock quantities
 * with operators. Each type reads its settings in its constructor from a configuration string
 * through CTableInfo.SplitDataCfg and falls back to defaults when a key is missing.
 * SetDataFromUser validates input and stores it in m_DataValue or reports an error, while
 * SetDataFromEcr normalises device text into the same internal form. GetDataForUser and
 * GetDataForEcr render m_DataValue back out, and user output is wrapped in the optional string
 * separator. Dates are kept internally as DDMMYYYY and times as HHMM or HHMMSS, so the helpers
 * strip, reorder and re-insert separators around that layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Telbetec.RalriNex;
using Telbetec.Transandart;
using System.Net.Sockets;
using System.ComponentModel;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Date field held internally as eight digits DDMMYYYY. It converts to and from the ECR layout
    /// chosen by the Format, Sep and Len settings.
    /// </summary>
    [DebuggerDisplay("Date{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
    sealed class CDateDataHeadItem : CDataHeadItem
    {
        /// <summary>
        /// Inclusive upper bound for years accepted from the user, 2099 by default.
        /// </summary>
        int m_MaxYear;
        /// <summary>
        /// Inclusive lower bound for user years, 2000 by default. It is also the pivot that picks
        /// the century for two-digit ECR years.
        /// </summary>
        int m_MinYear;
        /// <summary>
        /// Length of the date sent to the ECR. When it is 6, GetDataForEcr drops the century
        /// digits; the default is 8.
        /// </summary>
        int m_InternalLength;
        /// <summary>
        /// Single-character separator used in ECR dates. Zero means ECR dates carry no separator,
        /// and both stripping and inserting are skipped.
        /// </summary>
        char m_EcrDateSeparator;
        /// <summary>
        /// Text placed before and after the value in user output; null or empty means the value is
        /// written bare.
        /// </summary>
        string m_StringSeparator;
        /// <summary>
        /// Field order on the ECR side, matched against the case labels in FixDate. Any other value
        /// leaves dates unchanged.
        /// </summary>
        string m_DateFormat;

        public CDateDataHeadItem(string f_StringSeparator, string f_CfgString)
        {
            m_StringSeparator = f_StringSeparator;
            if (CTableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxYear) != eGRetVal.AllOk)
                m_MaxYear = 2099;
            if (CTableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinYear) != eGRetVal.AllOk)
                m_MinYear = 2000;
            if (CTableInfo.SplitDataCfg(f_CfgString, "Len", out m_InternalLength) != eGRetVal.AllOk)
                m_InternalLength = 8;
            m_EcrDateSeparator = (char)0;
            // The parameter is reused as a scratch variable here. Only a one-character Sep value
            // is taken; anything longer leaves the separator at zero.
            if (CTableInfo.SplitDataCfg(f_CfgString, "Sep", out f_StringSeparator) == eGRetVal.AllOk)
            {
                if (f_StringSeparator != null && f_StringSeparator.Length == 1)
                    m_EcrDateSeparator = f_StringSeparator[0];
            }
            // An empty Format is treated like a missing one, so the order falls back to DMY.
            if (CTableInfo.SplitDataCfg(f_CfgString, "Format", out m_DateFormat) != eGRetVal.AllOk
                || string.IsNullOrEmpty(m_DateFormat))
                m_DateFormat = "DMY";
        }

        /// <summary>
        /// Checks a calendar date and returns AllOk or InvalidInputDataValue. Months outside 1..12
        /// fail in the default branch, and days are checked first against 1..31 and then against
        /// the month length.
        /// </summary>
        public static eGRetVal TestValidDate(int f_Day, int f_Month, int f_Year)
        {
            if (f_Day < 1 || f_Day > 31)
                return eGRetVal.InvalidInputDataValue;
            int MaxDaysInMonth = 0;
            switch (f_Month)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12:
                    MaxDaysInMonth = 31;
                    break;
                case 4:
                case 6:
                case 9:
                case 11:
                    MaxDaysInMonth = 30;
                    break;
                case 2:
                    MaxDaysInMonth = 28;
                    // Gregorian leap rule: 2024 gives 29, 1900 gives 28 because it is divisible by
                    // 100 but not 400, and 2000 gives 29.
                    if (f_Year % 4 == 0)
                    {
                        if (f_Year % 100 != 0)
                            MaxDaysInMonth = 29;
                        else if (f_Year % 400 != 0)
                            MaxDaysInMonth = 28;
                        else
                            MaxDaysInMonth = 29;
                    }
                    break;
                default:
                    return eGRetVal.InvalidInputDataValue;
            }
            if (f_Day > MaxDaysInMonth)
                return eGRetVal.InvalidInputDataValue;
            else
                return eGRetVal.AllOk;
        }

        /// <summary>
        /// Strips the separator and zero-pads day and month, for example "1.2.2024" with '.' gives
        /// "01022024". It returns null for any malformed shape; null or empty input is returned as
        /// it is.
        /// </summary>
        public static string RemoveDateSeparator(string f_Date, char f_DateSeparator)
        {
            if (string.IsNullOrEmpty(f_Date))
                return f_Date;
            string[] DateParts = f_Date.Split(f_DateSeparator);
            if (DateParts.Length != 3)
                return null;
            // Day and month may have one or two characters, the year up to four. Anything longer,
            // or an empty part, rejects the whole date.
            if (DateParts[0].Length > 2 || DateParts[1].Length > 2 || DateParts[2].Length > 4)
                return null;
            if (DateParts[0].Length < 1 || DateParts[1].Length < 1 || DateParts[2].Length < 1)
                return null;
            if (DateParts[0].Length == 1)
                f_Date = "0" + DateParts[0];
            else
                f_Date = DateParts[0];
            if (DateParts[1].Length == 1)
                f_Date += "0" + DateParts[1];
            else
                f_Date += DateParts[1];
            // Only two- or four-digit years are kept, so "1.2.202" gives null. The parts are not
            // checked for digits here.
            int YearLen = DateParts[2].Length;
            if (YearLen == 2 || YearLen == 4)
            {
                f_Date += DateParts[2];
                return f_Date;
            }
            else
                return null;
        }

        /// <summary>
        /// Inserts the separator after the first and second digit pairs and leaves the rest as the
        /// year, so "01022024" with '.' gives "01.02.2024". Strings shorter than six characters, or
        /// a zero separator, are returned unchanged.
        /// </summary>
        public static string AddDateSeparator(string f_Date, char f_DateSeparator)
        {
            if (f_Date == null || f_Date.Length < 6 || f_DateSeparator == 0)
                return f_Date;
            else
                return string.Format("{0}{3}{1}{3}{2}", f_Date.Substring(0, 2),
                    f_Date.Substring(2, 2), f_Date.Substring(4), f_DateSeparator);
        }

        /// <summary>
        /// Reorders fields between the internal DDMMYYYY form and m_DateFormat. toInternal is true
        /// for ECR-to-internal and false for internal-to-ECR. Input that matches no rule is
        /// returned unchanged.
        /// </summary>
        private string FixDate(string date, bool toInternal)
        {
            if (string.IsNullOrEmpty(date))
                return date;

            switch (m_DateFormat)
            {
                case "DMY":
                    return date;

                case "YMD":
                    // Incoming eight-digit YYYYMMDD is reversed by fields, so "20240201" gives
                    // "01022024".
                    if (toInternal && date.Length == 8)
                        return string.Format("{0}{1}{2}", date.Substring(6, 2), date.Substring(4, 2), date.Substring(0, 4));
                    // The first and last parts swap in both directions: outgoing "01022024" gives
                    // "20240201", and six-digit "240201" and "010224" map onto each other.
                    if (date.Length == 8 || date.Length == 6)
                        return string.Format("{2}{1}{0}", date.Substring(0, 2), date.Substring(2, 2), date.Substring(4));
                    break;

                // Swapping the first two pairs is its own inverse, so the same line serves both
                // directions: "02012024" and "01022024" map onto each other.
                case "MDY":
                    if (date.Length == 8 || date.Length == 6)
                        return string.Format("{1}{0}{2}", date.Substring(0, 2), date.Substring(2, 2), date.Substring(4));
                    break;

                // Only incoming dates are reordered: "2024.2.1" is split and padded to
                // "2024","02","01" and gives "01022024". Outgoing dates stay in DMY digit order.
                case "YYYY.MM.DD":
                    if (toInternal)
                    {
                        string[] parts = SplitDate(date);
                        if (parts != null && ((parts[0].Length == 4) || (parts[0].Length == 2)) &&
                            parts[1].Length == 2 && parts[2].Length == 2)
                            return string.Format("{0}{1}{2}", parts[2], parts[1], parts[0]);
                    }
                    break;

                // The parts are already in internal order and only need padding and joining, so
                // "1.2.2024" gives "01022024". If RemoveDateSeparator already ran, the string has
                // no separator left, SplitDate returns null and the date passes through unchanged.
                case "DD.MM.YYYY":
                    if (toInternal)
                    {
                        string[] parts = SplitDate(date);
                        if (parts != null)
                            if ((parts[2].Length == 4) || (parts[2].Length == 2))
                                if (parts[1].Length == 2 && parts[0].Length == 2)
                                    return string.Format("{0}{1}{2}", parts[0], parts[1], parts[2]);
                    }
                    break;
            }

            // Reached for DMY-free formats whose length or shape did not match, and for unknown
            // formats.
            return date;
        }

        /// <summary>
        /// Splits on the first of '.', '/' or '-' that occurs and needs exactly three all-digit
        /// parts. Single-character parts get a leading zero, so "1-2-5" gives "01","02","05". It
        /// returns null otherwise.
        /// </summary>
        private static string[] SplitDate(string date)
        {
            if (string.IsNullOrEmpty(date))
                return null;

            string[] parts;

            if (date.Contains("."))
                parts = date.Split('.');
            else if (date.Contains("/"))
                parts = date.Split('/');
            else if (date.Contains("-"))
                parts = date.Split('-');
            else
                return null;

            if (parts.Length != 3 || !IsNumber(parts[0]) || !IsNumber(parts[1]) || !IsNumber(parts[2]))
                return null;

            if (parts[0].Length < 2)
                parts[0] = "0" + parts[0];
            if (parts[1].Length < 2)
                parts[1] = "0" + parts[1];
            if (parts[2].Length < 2)
                parts[2] = "0" + parts[2];

            return parts;
        }

        /// <summary>
        /// Accepts only ASCII digits 0-9; null or empty is not a number.
        /// </summary>
        private static bool IsNumber(string number)
        {
            if (string.IsNullOrEmpty(number))
                return false;

            foreach (char c in number)
                if (c < '0' || c > '9')
                    return false;

            return true;
        }

        /// <summary>
        /// User dates must be exactly eight characters DDMMYYYY, pass CIOConvNumTxt.TestBarcode for
        /// length 8, fall inside the year bounds and be a real calendar date.
        /// </summary>
        public override eGRetVal SetDataFromUser(string f_UserValue)
        {
            if (ReadOnly)
                return SetErrorReadOnly();
            // The value is cleared before validation, so any failure leaves the field empty rather
            // than holding the old value.
            m_DataValue = null;
            if (f_UserValue.Length != 8)
                return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
            eGRetVal RetVal = CIOConvNumTxt.TestBarcode(f_UserValue, 8);
            if (RetVal != eGRetVal.AllOk)
                return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
            try
            {
                // Any parse exception is caught below and reported as InvalidInputDataValue.
                int Day = int.Parse(f_UserValue.Substring(0, 2));
                int Month = int.Parse(f_UserValue.Substring(2, 2));
                int Year = int.Parse(f_UserValue.Substring(4, 4));
                // The range check comes before the calendar check, so a year outside the bounds
                // reports InvalidInputValueOutOfRange even if the day and month are also wrong.
                if (Year > m_MaxYear || Year < m_MinYear)
                    RetVal = eGRetVal.InvalidInputValueOutOfRange;
                else
                    RetVal = TestValidDate(Day, Month, Year);
                if (RetVal == eGRetVal.AllOk)
                {
                    m_DataValue = f_UserValue;
                    m_AdvancedErrorMessage = null;
                    return eGRetVal.AllOk;
                }
            }
            catch
            {
                RetVal = eGRetVal.InvalidInputDataValue;
            }
            m_DataValue = null;
            return SetErrorTextInvalidData(RetVal, f_UserValue);
        }

        /// <summary>
        /// Returns the stored digits as they are, wrapped in m_StringSeparator when one is set.
        /// </summary>
        public override string GetDataForUser()
        {
            if (string.IsNullOrEmpty(m_StringSeparator))
                return m_DataValue;
            return m_StringSeparator + m_DataValue + m_StringSeparator;
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            if (string.IsNullOrEmpty(m_StringSeparator))
                f_OutputSting.Append(m_DataValue);
            else
            {
                f_OutputSting.Append(m_StringSeparator);
                f_OutputSting.Append(m_DataValue);
                f_OutputSting.Append(m_StringSeparator);
            }
        }

        /// <summary>
        /// Normalises an ECR date to DDMMYYYY. It strips the separator, reorders by format and
        /// widens six-digit dates to eight using the m_MinYear century pivot.
        /// </summary>
        public override void SetDataFromEcr(string f_EcrValue)
        {
            // If the device sends the configured default and m_EmptyDefault is set, the field is
            // stored as empty, not as that value.
            if (m_EmptyDefault && string.Equals(m_DefaultValue, f_EcrValue))
                m_DataValue = string.Empty;
            else
            {
                if (m_EcrDateSeparator != 0)
                    f_EcrValue = RemoveDateSeparator(f_EcrValue, m_EcrDateSeparator);
                // Null here means RemoveDateSeparator rejected the shape, so the field is cleared.
                if (f_EcrValue == null)
                    m_DataValue = null;
                else
                {
                    f_EcrValue = FixDate(f_EcrValue, true);
                    // An all-zero short date is widened explicitly. The century logic below would
                    // keep it at six characters, because its day-month part is zero.
                    if (f_EcrValue == "000000")
                        m_DataValue = "00000000";
                    else
                        if (f_EcrValue.Length == 6)
                        {
                            try
                            {
                                m_DataValue = f_EcrValue.Substring(0, 4);
                                int i = int.Parse(m_DataValue);
                                // For "010224": "0102" parses to 102, 102/100=1 and 102%100=2 are
                                // both positive, so the year 24 is widened. Leading zero day or
                                // month parts fail this test and the six digits are kept.
                                if (i / 100 > 0 && i % 100 > 0) //2-cifret month and day => 4-cifret dd/mm/yy year
                                {
                                    int YearOffset = int.Parse(f_EcrValue.Substring(4));
                                    // With m_MinYear 2000, 24 becomes 2024. With m_MinYear 1990,
                                    // 95 becomes 1995 and 24 (below 90) becomes 2024.
                                    if (YearOffset >= (m_MinYear % 100))
                                        YearOffset += ((m_MinYear / 100) * 100);
                                    else
                                        YearOffset += (((m_MinYear / 100) + 1) * 100);
                                    m_DataValue += YearOffset.ToString("D4");
                                }
                                else
                                    m_DataValue = f_EcrValue;
                            }
                            catch
                            {
                                // Non-numeric digits keep the six-character text as received.
                                m_DataValue = f_EcrValue;
                            }
                        }
                        else
                            m_DataValue = f_EcrValue;
                }
            }
        }

        /// <summary>
        /// Builds the ECR date from the internal value. With Len 6, "01022024" becomes "010224", is
        /// reordered by FixDate and gets the separator, for example "01.02.24".
        /// </summary>
        public override string GetDataForEcr()
        {
            string EcrDate;
            // Remove(4, 2) drops the century digits. The null check skips this step so a null
            // value reaches FixDate unchanged.
            if (m_InternalLength == 6 && m_DataValue != null)
                EcrDate = FixDate(m_DataValue.Remove(4, 2), false);
            else
                EcrDate = FixDate(m_DataValue, false);
            return AddDateSeparator(EcrDate, m_EcrDateSeparator);
        }
    }


    /// <summary>
    /// Time field held internally as HHMM or HHMMSS. Output length is adjusted to Len and the ECR
    /// separator is optional.
    /// </summary>
    [DebuggerDisplay("Time{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
    sealed class CTimeDataHeadItem : CDataHeadItem
    {
        /// <summary>
        /// Length of the time sent to the ECR, 4 or 6, with 6 as the default.
        /// </summary>
        int m_InternalLength;
        /// <summary>
        /// Separator used in ECR times; zero means none.
        /// </summary>
        char m_EcrTimeSeparator;
        string m_StringSeparator;

        public CTimeDataHeadItem(string f_StringSeparator, string f_CfgString)
        {
            m_StringSeparator = f_StringSeparator;
            if (CTableInfo.SplitDataCfg(f_CfgString, "Len", out m_InternalLength) != eGRetVal.AllOk)
                m_InternalLength = 6;
            m_EcrTimeSeparator = (char)0;
            // A one-character Sep is used directly. The two-character value ".." is mapped to a
            // colon, and any other value leaves no separator.
            if (CTableInfo.SplitDataCfg(f_CfgString, "Sep", out f_StringSeparator) == eGRetVal.AllOk)
            {
                if (f_StringSeparator != null && f_StringSeparator.Length == 1)
                    m_EcrTimeSeparator = f_StringSeparator[0];
                else if (f_StringSeparator == "..")
                    m_EcrTimeSeparator = ':';
            }
        }

        /// <summary>
        /// Accepts 00-23 hours and 00-59 minutes and seconds, so a leap second of 60 is rejected.
        /// </summary>
        public static eGRetVal TestValidTime(int f_Hour, int f_Min, int f_Sec)
        {
            if (f_Hour < 0 || f_Hour > 23)
                return eGRetVal.InvalidInputDataValue;
            if (f_Min < 0 || f_Min > 59)
                return eGRetVal.InvalidInputDataValue;
            if (f_Sec < 0 || f_Sec > 59)
                return eGRetVal.InvalidInputDataValue;
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Strips the separator and pads each part to two digits, so "9:5" gives "0905" and
        /// "12:30:7" gives "123007". It returns null for any other shape and passes null or empty
        /// through.
        /// </summary>
        public static string RemoveTimeSeparator(string f_Time, char f_TimeSeparator)
        {
            if (f_Time == null || f_Time == "")
                return f_Time;
            string[] TimeParts = f_Time.Split(f_TimeSeparator);
            // Two parts mean HH:MM and three mean HH:MM:SS with one- or two-character seconds. Any
            // other count rejects the string.
            switch (TimeParts.Length)
            {
                case 2:
                    break;
                case 3:
                    if (TimeParts[2].Length > 2 || TimeParts[2].Length < 1)
                        return null;
                    break;
                default:
                    return null;
            }
            if (TimeParts[0].Length > 2 || TimeParts[1].Length > 2)
                return null;
            if (TimeParts[0].Length < 1 || TimeParts[1].Length < 1)
                return null;
            if (TimeParts[0].Length == 1)
                f_Time = "0" + TimeParts[0];
            else
                f_Time = TimeParts[0];
            if (TimeParts[1].Length == 1)
                f_Time += "0" + TimeParts[1];
            else
                f_Time += TimeParts[1];
            if (TimeParts.Length == 3)
                if (TimeParts[2].Length == 1)
                    f_Time += "0" + TimeParts[2];
                else
                    f_Time += TimeParts[2];
            return f_Time;
        }

        /// <summary>
        /// Inserts the separator into four- or six-character times, so "1230" gives "12:30" and
        /// "123000" gives "12:30:00". Other lengths, or a null separator, are returned unchanged.
        /// </summary>
        public static string AddTimeSeparator(string f_Time, string f_TimeSeparator)
        {
            if (f_Time == null || f_Time.Length < 4 || f_TimeSeparator == null)
                return f_Time;
            if (f_Time.Length == 4)
                return f_Time.Substring(0, 2) + f_TimeSeparator + f_Time.Substring(2);
            if (f_Time.Length != 6)
                return f_Time;
            return f_Time.Substring(0, 2) + f_TimeSeparator + f_Time.Substring(2, 2) + f_TimeSeparator + f_Time.Substring(4);
        }

        /// <summary>
        /// User times may be HHMM or HHMMSS and must pass CIOConvNumTxt.TestBarcode for length 6. A
        /// missing seconds part is validated as 0, but the stored value keeps its original four
        /// characters.
        /// </summary>
        public override eGRetVal SetDataFromUser(string f_UserValue)
        {
            if (ReadOnly)
                return SetErrorReadOnly();
            m_DataValue = null;
            if (f_UserValue.Length != 6 && f_UserValue.Length != 4)
                return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
            eGRetVal RetVal = CIOConvNumTxt.TestBarcode(f_UserValue, 6);
            if (RetVal != eGRetVal.AllOk)
                return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
            try
            {
                int Hour = int.Parse(f_UserValue.Substring(0, 2));
                int Min = int.Parse(f_UserValue.Substring(2, 2));
                int Sec = f_UserValue.Length == 6 ? int.Parse(f_UserValue.Substring(4, 2)) : 0;
                RetVal = TestValidTime(Hour, Min, Sec);
                if (RetVal == eGRetVal.AllOk)
                {
                    m_DataValue = f_UserValue;
                    m_AdvancedErrorMessage = null;
                    return eGRetVal.AllOk;
                }
            }
            catch
            {
                RetVal = eGRetVal.InvalidInputDataValue;
            }
            m_DataValue = null;
            return SetErrorTextInvalidData(RetVal, f_UserValue);
        }

        public override string GetDataForUser()
        {
            if (string.IsNullOrEmpty(m_StringSeparator))
                return m_DataValue;
            return m_StringSeparator + m_DataValue + m_StringSeparator;
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            if (string.IsNullOrEmpty(m_StringSeparator))
                f_OutputSting.Append(m_DataValue);
            else
            {
                f_OutputSting.Append(m_StringSeparator);
                f_OutputSting.Append(m_DataValue);
                f_OutputSting.Append(m_StringSeparator);
            }
        }

        /// <summary>
        /// Only separator stripping is specific to times; storing is left to the base class, and a
        /// malformed time reaches it as null.
        /// </summary>
        public override void SetDataFromEcr(string f_EcrValue)
        {
            if (m_EcrTimeSeparator != 0)
                f_EcrValue = RemoveTimeSeparator(f_EcrValue, m_EcrTimeSeparator);
            base.SetDataFromEcr(f_EcrValue);
        }

        /// <summary>
        /// Pads or cuts the stored time to the configured length before adding the separator. With
        /// Len 6, "1230" becomes "123000", and with Len 4, "123045" becomes "1230".
        /// </summary>
        public override string GetDataForEcr()
        {
            string EcrTime = m_DataValue;
            if (m_InternalLength == 4 && m_DataValue.Length == 6)
                EcrTime = m_DataValue.Substring(0, 4);
            else if (m_InternalLength == 6 && m_DataValue.Length == 4)
                EcrTime = m_DataValue + "00";
            return m_EcrTimeSeparator == 0 ? EcrTime : AddTimeSeparator(EcrTime, m_EcrTimeSeparator.ToString());
        }
    }


    /// <summary>
    /// Text field whose values pass through a substitution list. It can either require a listed
    /// value or allow free text.
    /// </summary>
    [DebuggerDisplay("Substitution{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
    sealed class CSubstDataHeadItem : CDataHeadItem
    {
        /// <summary>
        /// Entries taken from the "Subst:" setting, split on ';'. The field is left null when the
        /// setting is missing.
        /// </summary>
        string[] m_SubstituteList;
        string m_StringSeparator;
        /// <summary>
        /// Maximum length passed to the substitution on input; 0 when Len is not configured.
        /// </summary>
        int m_MaxLen;
        /// <summary>
        /// True when input must match the list. It is true when Type is 1 or Type is missing, and
        /// false for any other Type.
        /// </summary>
        bool m_OneOfList;

        public CSubstDataHeadItem(string f_StringSeparator, string f_CfgString)
        {
            m_StringSeparator = f_StringSeparator;
            if (CTableInfo.SplitDataCfg(f_CfgString, "Len", out m_MaxLen) != eGRetVal.AllOk)
                m_MaxLen = 0;
            string s;
            if (CTableInfo.SplitDataCfg(f_CfgString, "Subst:", out s) == eGRetVal.AllOk)
                m_SubstituteList = s.Split(';');
            int t;
            if (CTableInfo.SplitDataCfg(f_CfgString, "Type", out t) == eGRetVal.AllOk)
                m_OneOfList = t == 1;
            else
                m_OneOfList = true;
        }

        /// <summary>
        /// Converts user text to its internal form through CTextConvert.Substitue. Input with
        /// invalid characters is rejected before any substitution.
        /// </summary>
        public override eGRetVal SetDataFromUser(string f_UserValue)
        {
            if (ReadOnly)
                return SetErrorReadOnly();
            if (CTextConvert.IsInvalidCharacter(f_UserValue))
                return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            m_AdvancedErrorMessage = null;
            // Substitue writes m_DataValue through its out parameter. When the list is not strict,
            // a failed match still returns AllOk with whatever was written there.
            if (!CTextConvert.Substitue(f_UserValue, m_SubstituteList, false, m_MaxLen, out m_DataValue))
                if (m_OneOfList)
                    return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
            return eGRetVal.AllOk;
        }

        public override string GetDataForUser()
        {
            // Output calls Substitue with true and input calls it with false, so the list is
            // applied in the opposite direction for display.
            string TextOut = CTextConvert.Substitue(m_DataValue, m_SubstituteList, true, 0);
            if (string.IsNullOrEmpty(m_StringSeparator))
                return TextOut;
            else
                return m_StringSeparator + TextOut + m_StringSeparator;
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            if (string.IsNullOrEmpty(m_StringSeparator))
                f_OutputSting.Append(CTextConvert.Substitue(m_DataValue, m_SubstituteList, true, 0));
            else
            {
                f_OutputSting.Append(m_StringSeparator);
                f_OutputSting.Append(CTextConvert.Substitue(m_DataValue, m_SubstituteList, true, 0));
                f_OutputSting.Append(m_StringSeparator);
            }
        }
    }


    /// <summary>
    /// Field storing a programmable key as a numeric code and showing it by name. It uses a shared
    /// key definition named by the KeyDef setting.
    /// </summary>
    [DebuggerDisplay("Prog. Key Number{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
    sealed class CProgKeyNumber : CDataHeadItem
    {
        string m_StringSeparator;
        /// <summary>
        /// Assigned only when the configuration contains KeyDef.
        /// </summary>
        CConvertKey m_KeyDef;

        public CProgKeyNumber(string f_StringSeparator, string f_CfgString, CTableInfo f_TableInfo)
        {
            m_StringSeparator = f_StringSeparator;
            string KeyDefName;
            if (CTableInfo.SplitDataCfg(f_CfgString, "KeyDef", out KeyDefName) == eGRetVal.AllOk)
            {
                m_KeyDef = CConvertKey.Create(KeyDefName, f_TableInfo);
            }
        }

        /// <summary>
        /// User text is accepted if the key definition can map it, through substitution or a key
        /// range, to an internal value.
        /// </summary>
        public override eGRetVal SetDataFromUser(string f_UserValue)
        {
            if (ReadOnly)
                return SetErrorReadOnly();
            if (CTextConvert.IsInvalidCharacter(f_UserValue))
                return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            m_AdvancedErrorMessage = null;
            if (m_KeyDef.ToInternalForm(f_UserValue, out m_DataValue))
                return eGRetVal.AllOk;

            return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
        }

        /// <summary>
        /// The success flag is ignored. On failure ToExternalForm gives back the internal value, so
        /// unmapped codes are shown as they are stored.
        /// </summary>
        public override string GetDataForUser()
        {
            string TextOut;
            m_KeyDef.ToExternalForm(m_DataValue, out TextOut);
            if (string.IsNullOrEmpty(m_StringSeparator))
                return TextOut;
            else
                return m_StringSeparator + TextOut + m_StringSeparator;
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            string TextOut;
            m_KeyDef.ToExternalForm(m_DataValue, out TextOut);
            if (string.IsNullOrEmpty(m_StringSeparator))
                f_OutputSting.Append(TextOut);
            else
            {
                f_OutputSting.Append(m_StringSeparator);
                f_OutputSting.Append(TextOut);
                f_OutputSting.Append(m_StringSeparator);
            }
        }

        /// <summary>
        /// Two-way mapping between key names and key codes. It is read from a table property named
        /// by the definition and built from a substitution list and key ranges.
        /// </summary>
        sealed class CConvertKey
        {
            /// <summary>
            /// Caches only the most recently built definition, so consecutive fields that use the
            /// same definition in the same data file share one instance. Switching definitions
            /// rebuilds it.
            /// </summary>
            static CConvertKey s_LastKeyTransform = null;
            public string IdentStr { get; private set; }
            string[] m_SubstituteList;
            CKeyListEntry[] m_KeyListDefinition = null;

            public static CConvertKey Create(string f_DefinitionValue, CTableInfo f_TableInfo)
            {
                string CurrentFile = f_TableInfo.CurrentDataFileName;
                // The cache key joins the current data file name and the definition name with a
                // tab, the same string stored in IdentStr.
                if (s_LastKeyTransform != null && s_LastKeyTransform.IdentStr == CurrentFile + "\t" + f_DefinitionValue)
                    return s_LastKeyTransform;

                s_LastKeyTransform = new CConvertKey(f_DefinitionValue, f_TableInfo);
                return s_LastKeyTransform;
            }

            /// <summary>
            /// Loads the definition's configuration through GetTableProperty. Either part, "Subst:"
            /// or "KeyList", may be missing and then stays null.
            /// </summary>
            CConvertKey(string f_DefinitionName, CTableInfo f_TableInfo)
            {
                IdentStr = f_TableInfo.CurrentDataFileName + "\t" + f_DefinitionName;
                string CfgString;
                f_TableInfo.GetTableProperty(f_DefinitionName, out CfgString);
                string TextSubstitution;
                if (CTableInfo.SplitDataCfg(CfgString, "Subst:", out TextSubstitution) == eGRetVal.AllOk)
                    m_SubstituteList = TextSubstitution.Split(';');
                string KeyList;
                if (CTableInfo.SplitDataCfg(CfgString, "KeyList", out KeyList) == eGRetVal.AllOk)
                    m_KeyListDefinition = CKeyListEntry.CreateList(KeyList);
            }

            /// <summary>
            /// Explicit substitutions take priority. Otherwise the first key range whose name and
            /// number match supplies the code, so with range PLU:100:10 the name "PLU3" gives
            /// "102".
            /// </summary>
            public bool ToInternalForm(string f_InputExternalForm, out string f_OutInternalForm)
            {
                if (CTextConvert.Substitue(f_InputExternalForm, m_SubstituteList, false, 0, out f_OutInternalForm))
                    return true;
                if (m_KeyListDefinition == null)
                    return false;
                int KeyCode;
                foreach (CKeyListEntry KD in m_KeyListDefinition)
                    if (KD.GetKeyCode(f_InputExternalForm, out KeyCode))
                    {
                        f_OutInternalForm = KeyCode.ToString();
                        return true;
                    }
                return false;
            }

            /// <summary>
            /// Reverse of ToInternalForm: substitution first, then a numeric code is looked up in
            /// the key ranges. When nothing matches, the output is the input unchanged and the
            /// method returns false.
            /// </summary>
            public bool ToExternalForm(string f_InputInternalForm, out string f_OutExternalForm)
            {
                if (CTextConvert.Substitue(f_InputInternalForm, m_SubstituteList, true, 0, out f_OutExternalForm))
                    return true;
                f_OutExternalForm = f_InputInternalForm;
                if (m_KeyListDefinition == null)
                    return false;
                int KeyCode;
                // A non-numeric internal value cannot be a key code, so the method stops with the
                // input as output.
                try
                {
                    KeyCode = int.Parse(f_InputInternalForm);
                }
                catch
                {
                    return false;
                }
                foreach (CKeyListEntry KD in m_KeyListDefinition)
                    if (KD.GetKeyName(KeyCode, out f_OutExternalForm))
                        return true;
                f_OutExternalForm = f_InputInternalForm;
                return false;
            }

            /// <summary>
            /// One range of consecutive keys, defined as "Name:FirstCode[:Count[:FirstNumber]]".
            /// Count defaults to 1 and FirstNumber to 1.
            /// </summary>
            [DebuggerDisplay("KeyRange: {KeyName,nq}({FirstKeyNumber}-{LastKeyNumber}) = {FirstKeyCode}-{LastKeyCode}")]
            class CKeyListEntry
            {
                string KeyName;
                int FirstKeyNumber;
                int LastKeyNumber;
                int FirstKeyCode;
                int LastKeyCode;

                /// <summary>
                /// Builds one entry for each ';'-separated definition. A malformed entry throws
                /// from the constructor.
                /// </summary>
                public static CKeyListEntry[] CreateList(string f_ListDefinition)
                {
                    string[] Entry = f_ListDefinition.Split(';');
                    CKeyListEntry[] res = new CKeyListEntry[Entry.Length];
                    for (int i = 0; i < Entry.Length; i++)
                        res[i] = new CKeyListEntry(Entry[i]);
                    return res;
                }
                /// <summary>
                /// "PLU:100:10" covers PLU1 to PLU10 as codes 100 to 109. "PLU:100:10:5" covers
                /// PLU5 to PLU14 for the same codes.
                /// </summary>
                public CKeyListEntry(string f_KeyDefinition)
                {
                    string[] KeyDef = f_KeyDefinition.Split(':');
                    KeyName = KeyDef[0];
                    FirstKeyCode = int.Parse(KeyDef[1]);
                    int KeyCount = KeyDef.Length > 2 ? int.Parse(KeyDef[2]) : 1;
                    if (KeyDef.Length > 3)
                        FirstKeyNumber = int.Parse(KeyDef[3]);
                    else
                        FirstKeyNumber = 1;
                    LastKeyNumber = FirstKeyNumber + KeyCount - 1;
                    LastKeyCode = FirstKeyCode + KeyCount - 1;
                }

                /// <summary>
                /// The name must start with KeyName and be followed by a number inside the range.
                /// With range PLU:100:10:5, "PLU7" gives 7-5+100=102. A non-numeric suffix throws
                /// inside the try and counts as no match, with the code set to -1.
                /// </summary>
                public bool GetKeyCode(string f_KeyName, out int f_KeyCode)
                {
                    try
                    {
                        if (f_KeyName.StartsWith(KeyName))
                        {
                            int KeyNumber = int.Parse(f_KeyName.Substring(KeyName.Length));
                            if (FirstKeyNumber <= KeyNumber && KeyNumber <= LastKeyNumber)
                            {
                                f_KeyCode = KeyNumber - FirstKeyNumber + FirstKeyCode;
                                return true;
                            }
                        }
                    }
                    catch
                    { }
                    f_KeyCode = -1;
                    return false;
                }

                /// <summary>
                /// With range PLU:100:10:5, code 105 gives "PLU" + (105-100+5) = "PLU10". Codes
                /// outside FirstKeyCode..LastKeyCode give null and false.
                /// </summary>
                public bool GetKeyName(int f_KeyCode, out string f_KeyName)
                {
                    if (f_KeyCode >= FirstKeyCode && f_KeyCode <= LastKeyCode)
                    {
                        f_KeyName = KeyName + (f_KeyCode - FirstKeyCode + FirstKeyNumber).ToString();
                        return true;
                    }
                    f_KeyName = null;
                    return false;
                }

                public override string ToString()
                {
                    return base.ToString() + ": " +
                        KeyName + "(" + FirstKeyNumber.ToString() + "-" + LastKeyNumber.ToString() + ") = " +
                        FirstKeyCode.ToString() + "-" + LastKeyCode.ToString();
                }

                /// <summary>
                /// The hash is derived from the same text as ToString, so entries with equal names,
                /// numbers and codes hash alike.
                /// </summary>
                public override int GetHashCode()
                {
                    return ToString().GetHashCode();
                }

                /// <summary>
                /// Entries are equal when the name matches ignoring case and both the number range
                /// and the code range are identical.
                /// </summary>
                public override bool Equals(object obj)
                {
                    CKeyListEntry KLE = obj as CKeyListEntry;
                    if (KLE == null)
                        return false;
                    if (!KLE.KeyName.Equals(this.KeyName, StringComparison.InvariantCultureIgnoreCase))
                        return false;
                    if (KLE.FirstKeyCode != this.FirstKeyCode || KLE.FirstKeyNumber != this.FirstKeyNumber)
                        return false;
                    if (KLE.LastKeyCode != this.LastKeyCode || KLE.LastKeyNumber != this.LastKeyNumber)
                        return false;
                    return true;
                }
            }
        }
    }

    /// <summary>
    /// Number field that also stores a stock operation as a sign prefix or an operator suffix. The
    /// operator is stripped before the base number handling and added back on output.
    /// </summary>
    [DebuggerDisplay("Number{DispROflg, nq}: {EcrHeader, nq} = {GetDataForEcr(), nq}{DispFixFlg, nq}")]
    sealed class CStockOperation : CNumberDataHeadItem
    {
        /// <summary>
        /// SetPositive and SetNegative set the stock to a value; AddToStock and RemoveFromStock
        /// change it by the value.
        /// </summary>
        enum eStockType
        {
            SetPositive,
            SetNegative,
            AddToStock,
            RemoveFromStock
        }

        /// <summary>
        /// Read from the AllowNeg setting, true when missing.
        /// </summary>
        bool m_bAllowNegative;
        /// <summary>
        /// Operation from the last parsed value. It persists between calls and decides which sign
        /// or operator the getters add.
        /// </summary>
        eStockType m_StockType;
        /// <summary>
        /// Wraps user output only when UseStrSep is set; otherwise it is null.
        /// </summary>
        string m_StringSeparator;

        public CStockOperation(IIOConvNumTxt f_NumConv, string f_StringSeparator, string f_CfgString)
            : base(f_NumConv, f_StringSeparator, f_CfgString)
        {
            if (CTableInfo.SplitDataCfg(f_CfgString, "AllowNeg", out m_bAllowNegative) != eGRetVal.AllOk)
                m_bAllowNegative = true;
            m_StockType = eStockType.SetPositive;
            bool UseStrSep;
            CTableInfo.SplitDataCfg(f_CfgString, "UseStrSep", out UseStrSep);
            if (UseStrSep)
                m_StringSeparator = f_StringSeparator;
            else
                m_StringSeparator = null;
        }

        /// <summary>
        /// Splits an operation into the bare number and m_StockType. "-5" sets SetNegative with
        /// "5", "5+" gives AddToStock, "5-" gives RemoveFromStock and "5=" stays SetPositive.
        /// m_StockType is updated even when the method then returns an error.
        /// </summary>
        private eGRetVal SetStokOperation(string f_StockValueOperation, out string f_NumValue)
        {
            f_NumValue = f_StockValueOperation;
            // An empty input counts as valid and leaves the operation unchanged.
            if (string.IsNullOrEmpty(f_StockValueOperation))
                return eGRetVal.AllOk;
            switch (f_NumValue[0])
            {
                case '+':
                    m_StockType = eStockType.SetPositive;
                    f_NumValue = f_NumValue.Remove(0, 1);
                    break;
                case '-':
                    m_StockType = eStockType.SetNegative;
                    f_NumValue = f_NumValue.Remove(0, 1);
                    break;
                default:
                    m_StockType = eStockType.SetPositive;
                    break;
            }

            // A lone "+" or "-" leaves no number and is rejected.
            if (string.IsNullOrEmpty(f_NumValue))
                return eGRetVal.InvalidInputDataType;
            // A trailing + or - is allowed only without a leading minus, so "-5+" returns
            // InvalidInputDataType. Any other last character is left as part of the number.
            switch (f_NumValue[f_NumValue.Length - 1])
            {
                case '+':
                    if (m_StockType != eStockType.SetPositive)
                        return eGRetVal.InvalidInputDataType;
                    m_StockType = eStockType.AddToStock;
                    f_NumValue = f_NumValue.Remove(f_NumValue.Length - 1);
                    break;
                case '-':
                    if (m_StockType != eStockType.SetPositive)
                        return eGRetVal.InvalidInputDataType;
                    m_StockType = eStockType.RemoveFromStock;
                    f_NumValue = f_NumValue.Remove(f_NumValue.Length - 1);
                    break;
                // "=" only marks an explicit set and is removed, so "-5=" keeps SetNegative with
                // "5".
                case '=':
                    f_NumValue = f_NumValue.Remove(f_NumValue.Length - 1);
                    break;
            }
            if (string.IsNullOrEmpty(f_NumValue))
                return eGRetVal.InvalidInputDataType;
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Empty user input falls back to m_Default when one is set. The operator is then split off
        /// and the number is validated by the base class.
        /// </summary>
        public override eGRetVal SetDataFromUser(string f_UserValue)
        {
            if (string.IsNullOrEmpty(f_UserValue) && (m_Default != null))
                f_UserValue = m_Default;

            string NumValue;
            eGRetVal RetVal = SetStokOperation(f_UserValue, out NumValue);
            if (RetVal != eGRetVal.AllOk)
                return SetErrorTextInvalidData(RetVal, f_UserValue);

            RetVal = base.SetDataFromUser(NumValue);
            if (RetVal == eGRetVal.AllOk)
                return eGRetVal.AllOk;
            // Errors are reported with the full user text, operator included, not the stripped
            // number.
            return SetErrorTextInvalidData(RetVal, f_UserValue);
        }

        /// <summary>
        /// The parse result is ignored, so a rejected operation still passes its partly stripped
        /// text to the base class.
        /// </summary>
        public override void SetDataFromEcr(string f_EcrValue)
        {
            string NumValue;
            SetStokOperation(f_EcrValue, out NumValue);
            base.SetDataFromEcr(NumValue);
        }

        /// <summary>
        /// Adds the stored operation back around the base value, so input "7+" is sent to the ECR
        /// as "7+" and "-7" as "-7".
        /// </summary>
        public override string GetDataForEcr()
        {
            switch (m_StockType)
            {
                case eStockType.AddToStock:
                    return base.GetDataForEcr() + "+";
                case eStockType.RemoveFromStock:
                    return base.GetDataForEcr() + "-";
                case eStockType.SetNegative:
                    return "-" + base.GetDataForEcr();
                case eStockType.SetPositive:
                default:
                    return base.GetDataForEcr();
            }
        }

        /// <summary>
        /// Adds the same sign or operator as GetDataForEcr; the separator, when used, encloses both
        /// the number and the operator.
        /// </summary>
        public override string GetDataForUser()
        {
            switch (m_StockType)
            {
                case eStockType.AddToStock:
                    if (string.IsNullOrEmpty(m_StringSeparator))
                        return base.GetDataForUser() + "+";
                    return m_StringSeparator + base.GetDataForUser() + "+" + m_StringSeparator;
                case eStockType.RemoveFromStock:
                    if (string.IsNullOrEmpty(m_StringSeparator))
                        return base.GetDataForUser() + "-";
                    return m_StringSeparator + base.GetDataForUser() + "-" + m_StringSeparator;
                case eStockType.SetNegative:
                    if (string.IsNullOrEmpty(m_StringSeparator))
                        return "-" + base.GetDataForUser();
                    return m_StringSeparator + "-" + base.GetDataForUser() + m_StringSeparator;
                case eStockType.SetPositive:
                default:
                    if (string.IsNullOrEmpty(m_StringSeparator))
                        return base.GetDataForUser();
                    return m_StringSeparator + base.GetDataForUser() + m_StringSeparator;
            }
        }

        /// <summary>
        /// Same output as GetDataForUser, written into the builder. The opening and closing
        /// separators are appended around the switch.
        /// </summary>
        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            if (!(string.IsNullOrEmpty(m_StringSeparator)))
                f_OutputSting.Append(m_StringSeparator);
            switch (m_StockType)
            {
                case eStockType.AddToStock:
                    f_OutputSting.Append(base.GetDataForUser());
                    f_OutputSting.Append('+');
                    break;
                case eStockType.RemoveFromStock:
                    f_OutputSting.Append(base.GetDataForUser());
                    f_OutputSting.Append('-');
                    break;
                case eStockType.SetNegative:
                    f_OutputSting.Append('-');
                    f_OutputSting.Append(base.GetDataForUser());
                    break;
                case eStockType.SetPositive:
                default:
                    f_OutputSting.Append(base.GetDataForUser());
                    break;
            }
            if (!(string.IsNullOrEmpty(m_StringSeparator)))
                f_OutputSting.Append(m_StringSeparator);
        }
    }
}
