using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <summary>
    ///  t__text_data__number = [Date]2:N1 2:N2 2:N3 2:N4 (Data fiscal fara sepator intre campuri DDMMYYYY)
    ///  t__text_data__number = [Date]2:Nm2 2:Nm1 2:N0 2:N1 (Data fiscal cu sepator intre campuri DD,MM,YYYY)
    /// </summary>
    [DebuggerDisplay("Date{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
    internal sealed class DateDataHeadItem : DataHeadItem
    {
        private readonly int m_MaxYear;
        private readonly int m_MinYear;
        private readonly int m_InternalLength;
        private readonly char m_EcrDateSeparator;
        private readonly String m_StringSeparator;
        private readonly String m_DateFormat;

        /// <remarks>"Len","Sep","Max","Min","Format"</remarks>
        public DateDataHeadItem(String f_StringSeparator, String f_CfgString)
        {
            m_StringSeparator = f_StringSeparator;
            // Default window 2000..2099; m_MinYear also sets the century pivot for six-digit dates
            // in SetDataFromEcr.
            if (TableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxYear) != eGRetVal.AllOk)
            {
                m_MaxYear = 2099;
            }
            if (TableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinYear) != eGRetVal.AllOk)
            {
                m_MinYear = 2000;
            }
            if (TableInfo.SplitDataCfg(f_CfgString, "Len", out m_InternalLength) != eGRetVal.AllOk)
            {
                m_InternalLength = 8;
            }
            m_EcrDateSeparator = '\0';
            // The parameter is reused as an out variable; m_StringSeparator was copied above, so
            // that copy must stay before this call.
            if (TableInfo.SplitDataCfg(f_CfgString, "Sep", out f_StringSeparator) == eGRetVal.AllOk &&
                f_StringSeparator?.Length == 1)
            {
                // Only a one-character Sep is used; otherwise '\0' means the device date has no
                // separators.
                m_EcrDateSeparator = f_StringSeparator[0];
            }
            if (TableInfo.SplitDataCfg(f_CfgString, "Format", out m_DateFormat) != eGRetVal.AllOk ||
                String.IsNullOrEmpty(m_DateFormat))
            {
                m_DateFormat = "DMY";
            }
        }


        /// <summary>
        /// Verify of the day in a month is valid according to Gregorian Calendar.
        /// </summary>
        /// <param name="f_Day">The day to check</param>
        /// <param name="f_Month">The month within the year to check</param>
        /// <param name="f_Year">The year to check</param>
        /// <returns>True if the Day in a Month is valid</returns>
        public static eGRetVal TestValidDate(int f_Day, int f_Month, int f_Year)
        {
            if (f_Day < 1 || f_Day > 31) return eGRetVal.InvalidInputDataValue;

            int LastDayInMonth = 0;
            switch (f_Month) // numarul maxim de zile este specific fiecarei luni
            {
                case 1:     //IAN
                case 3:     //MAR
                case 5:     //MAY
                case 7:     //JUL
                case 8:     //AUG
                case 10:    //OCT
                case 12:    //DEC
                    LastDayInMonth = 31;
                    break;
                case 4:     //APR
                case 6:     //JUN
                case 9:     //SEP
                case 11:    //NOV
                    LastDayInMonth = 30;
                    break;
                case 2: //FEB
                    LastDayInMonth = 28;
                    // Leap-year rule: 2000 gets 29 days, 2100 gets 28.
                    if ((f_Year % 4) == 0) // regula bisectilului
                    {
                        if (f_Year % 100 != 0 || f_Year % 400 == 0) LastDayInMonth = 29;
                        else LastDayInMonth = 28;
                    }
                    break;
                default:    // m40 encetenea acestei probleme, o data de 33.43.2045 nu exista
                    return eGRetVal.InvalidInputDataValue;
            }

            if (f_Day > LastDayInMonth) return eGRetVal.InvalidInputDataValue;
            return eGRetVal.AllOk;
        }


        /// <summary>Convert a date from a external format in the internal format</summary>
        /// <param name="f_Date">Input data ex: 15.31.2014</param>
        /// <param name="f_DateSeparator">The caracter used as a separator in date(more exactly the caracter that separate the internal bytes of the date)</param>
        /// <returns>the input date now in internal date with out date separators (default separator is '/')</returns>
        public static String RemoveDateSeparator(String f_Date, char f_DateSeparator)
        {
            if (String.IsNullOrEmpty(f_Date)) return f_Date;

            // Example: "1.2.2014" with '.' gives "01022014"; "1.2.14" gives "010214". A
            // three-digit year gives null.
            String[] f_Segments = f_Date.Split(new char[] { f_DateSeparator });
            if (f_Segments.Length != 3) return null;

            if (f_Segments[0].Length > 2 || f_Segments[1].Length > 2 || f_Segments[2].Length > 4) return null;
            if (f_Segments[0].Length < 1 || f_Segments[1].Length < 1 || f_Segments[2].Length < 1) return null;

            if (f_Segments[0].Length == 1) f_Date = "0" + f_Segments[0];
            else f_Date = f_Segments[0];

            if (f_Segments[1].Length == 1) f_Date += "0" + f_Segments[1];
            else f_Date += f_Segments[1];

            int F_YearLen = f_Segments[2].Length;
            if (F_YearLen == 2 || F_YearLen == 4) f_Date += (f_Segments[2]);
            else return null;

            return f_Date;
        }


        /// <summary>Add separators for a date if there are no separators</summary>
        /// <param name="f_Date">Input data ex: 01.11.2014</param>
        /// <param name="f_DateSeparator">The caracter used as a separator in date(more exactly the caracter that separate the internal bytes of the date)</param>
        /// <returns>the input date now with date separators (should be '/' according with the protocol)</returns>
        public static String AddDateSeparator(String f_Date, char f_DateSeparator)
        {
            // Example: "01112014" with '/' gives "01/11/2014". Substring(4) takes the rest, so a
            // two-digit year also works.
            if (f_Date == null || f_Date.Length < 6 || f_DateSeparator == 0) return f_Date;
            return String.Format(CultureInfo.InvariantCulture,
                "{0}{3}{1}{3}{2}", f_Date.Substring(0, 2), f_Date.Substring(2, 2), f_Date.Substring(4), f_DateSeparator);
        }




        /// <summary>
        /// The internal form is DDMMYYYY or DDMMYY; toInternal says which way to reorder for
        /// m_DateFormat.
        /// </summary>
        private String FixDate(String date, bool toInternal)
        {
            if (String.IsNullOrEmpty(date))
            {
                return date;
            }
            switch (m_DateFormat)
            {
                case "DMY":
                    break;
                case "YMD":
                    // An eight-character YMD value must be split as 4/2/2 ("20141101" to
                    // "01112014"); the generic swap below assumes a 2/2/rest layout.
                    if (toInternal && date.Length == 8)
                    {
                        return String.Format(CultureInfo.InvariantCulture,
                            "{0}{1}{2}", date.Substring(6, 2), date.Substring(4, 2), date.Substring(0, 4));
                    }
                    if (date.Length != 8 && date.Length != 6) break;
                    // Swaps the first and last fields: internal "01112014" gives "20141101",
                    // device "141101" gives "011114".
                    return String.Format(CultureInfo.InvariantCulture,
                        "{2}{1}{0}", date.Substring(0, 2), date.Substring(2, 2), date.Substring(4));
                case "MDY":
                    if (date.Length != 8 && date.Length != 6) break;
                    // Swapping day and month works both ways: "11012014" and "01112014" map to
                    // each other.
                    return String.Format(CultureInfo.InvariantCulture,
                        "{1}{0}{2}", date.Substring(0, 2), date.Substring(2, 2), date.Substring(4));
                case "YYYY.MM.DD":
                    if (!toInternal) break; // external the date will be handled by standard rules
                    String[] f_YMD = SplitDate(date);
                    if (f_YMD == null || ((f_YMD[0].Length != 4) && (f_YMD[0].Length != 2)) ||
                        f_YMD[1].Length != 2 || f_YMD[2].Length != 2) break;
                    // Example: "2014.11.1" gives "01112014", because SplitDate pads each field to
                    // two digits.
                    return f_YMD[2] + f_YMD[1] + f_YMD[0];
                case "DD.MM.YYYY":
                    if (!toInternal) break; // external the date will be handled by standard rules
                    String[] f_DMY = SplitDate(date);
                    if (f_DMY != null && ((f_DMY[2].Length == 4) || (f_DMY[2].Length == 2)) &&
                        f_DMY[1].Length == 2 && f_DMY[0].Length == 2)
                    {
                        return f_DMY[0] + f_DMY[1] + f_DMY[2];
                    }
                    break;
            }
            return date;
        }

        private static String[] SplitDate(String date)
        {
            if (String.IsNullOrEmpty(date)) return null;

            String[] f_YMD;
            // The first of '.', '/', '-' found in the string is the separator; mixed separators
            // leave non-digit fields and fail.
            if (date.IndexOf('.') >= 0) f_YMD = date.Split(new char[] { '.' });
            else if (date.IndexOf('/') >= 0) f_YMD = date.Split(new char[] { '/' });
            else if (date.IndexOf('-') >= 0) f_YMD = date.Split(new char[] { '-' });
            else return null;

            if (f_YMD.Length != 3 || !IsNumber(f_YMD[0]) || !IsNumber(f_YMD[1]) || !IsNumber(f_YMD[2])) return null;
            if (f_YMD[0].Length < 2) f_YMD[0] = "0" + f_YMD[0];
            if (f_YMD[1].Length < 2) f_YMD[1] = "0" + f_YMD[1];
            // A one-digit year is padded too, so "1.2.5" gives year "05".
            if (f_YMD[2].Length < 2) f_YMD[2] = "0" + f_YMD[2];
            return f_YMD;
        }

        private static bool IsNumber(String number)
        {
            if (String.IsNullOrEmpty(number)) return false;
            foreach (char ch in number)
                if (ch < '0' || ch > '9') return false;
            return true;
        }


        public override eGRetVal SetDataFromUser(String f_UserValue)
        {
            if (ReadOnly) return SetErrorReadOnly();
            m_DataValue = null;

            // User input must be exactly DDMMYYYY with no separators.
            if (f_UserValue.Length != 8) return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            eGRetVal retVal = InOutConvNumTxt.TestBarcode(f_UserValue, 8);
            if (retVal != eGRetVal.AllOk) return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            try
            {
                int f_Year = int.Parse(f_UserValue.Substring(4, 4)); // verify if the year is in a valid range
                // The year is checked before day and month, so an out-of-range year gives
                // InvalidInputValueOutOfRange even when the day is also wrong.
                if (f_Year > m_MaxYear || f_Year < m_MinYear) retVal = eGRetVal.InvalidInputValueOutOfRange;
                else
                {
                    int f_Day = int.Parse(f_UserValue.Substring(0, 2));
                    int f_Month = int.Parse(f_UserValue.Substring(2, 2));

                    retVal = TestValidDate(f_Day, f_Month, f_Year);
                }
                if (retVal == eGRetVal.AllOk) // am verificat sa nu fie o data invalida, m40 era 33.43.2045
                {
                    m_DataValue = f_UserValue;    // return the internal date (DDMMYYYY)
                    m_AdvancedErrorMessage = null;
                    return eGRetVal.AllOk;
                }
            }
            catch
            {
                // Any parse failure is reported as invalid data, and m_DataValue stays cleared.
                retVal = eGRetVal.InvalidInputDataValue;
            }
            m_DataValue = null;
            return SetErrorTextInvalidData(retVal, f_UserValue);
        }

        public override string GetDataForUser()
        {
            if (String.IsNullOrEmpty(m_StringSeparator)) return m_DataValue;
            // The value is wrapped on both sides by m_StringSeparator, e.g. quotes.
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

        public override void SetDataFromEcr(String f_EcrValue)
        {
            // The configured default is shown as empty when m_EmptyDefault is set.
            if (m_EmptyDefault && String.Equals(m_DefaultValue, f_EcrValue))
            {
                m_DataValue = String.Empty;
                return;
            }

            if (m_EcrDateSeparator != '\0') // nu sint caracteristici in tabel, verific totusi daca am separator , transformind in format intern
                f_EcrValue = RemoveDateSeparator(f_EcrValue, m_EcrDateSeparator);

            if (f_EcrValue == null)
            {
                // A date with a bad separator layout clears the stored value instead of keeping
                // the old one.
                m_DataValue = null; // un eventual format gresit al datei duce la stergerea pozitiei actuale;
                return;
            }

            f_EcrValue = FixDate(f_EcrValue, toInternal: true);

            if (f_EcrValue == "000000")
            {
                // An all-zero short date becomes an all-zero long date with no century added.
                m_DataValue = "00000000";
            }
            else if (f_EcrValue.Length == 6) // the date come in the 6 characters format, convert it to 8 for consistency
            {
                try
                {
                    m_DataValue = f_EcrValue.Substring(0, 4);
                    int x = Int32.Parse(m_DataValue); // test if the date is valid date
                    // Day and month fields must both be non-zero before the century is added;
                    // otherwise the six characters are kept unchanged.
                    if (x / 100 > 0 && x % 100 > 0) // "300111" => "3001" + "11"
                    {
                        int year = Int32.Parse(f_EcrValue.Substring(4));
                        // Pivot on m_MinYear: with Min 1990, "95" becomes 1995 and "05" becomes
                        // 2005; with the default 2000, "11" becomes 2011.
                        if (year >= m_MinYear % 100) year += (m_MinYear / 100) * 100;
                        else year += (m_MinYear / 100 + 1) * 100;
                        m_DataValue += year.ToString("D4"); // "3001" + "0011"
                    }
                    else
                    {
                        m_DataValue = f_EcrValue;
                    }
                }
                catch // the date is wrong this will be handled later
                {
                    m_DataValue = f_EcrValue;
                }
            }
            else
            {
                m_DataValue = f_EcrValue;
            }
        }

        public override string GetDataForEcr()
        {
            String f_Date;
            // Remove(4, 2) drops the century: "01112014" becomes "011114" before reordering.
            if (m_InternalLength == 6 && m_DataValue?.Length >= 6) f_Date = FixDate(m_DataValue.Remove(4, 2), false); // if asked = 6 the century must be removed
            else f_Date = FixDate(m_DataValue, false);
            // A null value passes through FixDate and AddDateSeparator and comes back null.
            return AddDateSeparator(f_Date, m_EcrDateSeparator);
        }
    }
}
