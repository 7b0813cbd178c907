/*
 * Loads one text table into memory as an array of lines and answers lookups on it. The table comes
 * from a Tables, Reports or Sale folder, optionally under a default path, and is read through a
 * config-file reader. Records are '|'-separated, as name|value or name|type|settings, and a
 * settings field is a comma-separated list of key=value pairs that the static SplitDataCfg
 * overloads extract and convert. Values and conditions may refer to variables through an
 * IGetValueByType, which ProcessVariableValue and ProcessVariableCondition resolve. A load must
 * succeed before any lookup, otherwise lookups return InternalErrorTableInfo.
 * GetFirstTableValueCfg and GetNextTableValueCfg share a cursor over the lines.
 */
using Telbetec.Utils;
using System;
using System.Diagnostics;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Shows the loaded name, and shows true while name mapping is active, which is when it is not
    /// disabled.
    /// </summary>
    [DebuggerDisplay("CTableInfo: Table = {CurrentDataFileName}, Transform = {!m_bDisableTransformation}")]
    internal sealed class CTableInfo : IDisposable
    {
        /// <summary>
        /// Reader that LoadDataFile uses to open a file and read all its lines; each instance
        /// creates its own.
        /// </summary>
        private CConfigFile m_ConfigFile;

        ///<summary>Table info for parsing.</summary>
        private string[] m_TableInfo;

        /// <summary>
        /// Inserted between the category folder and the name by plain concatenation, so it must
        /// carry its own trailing separator: "Abc\\" with "T1" gives "Tables\\Abc\\T1".
        /// </summary>
        private string m_DefaultPath = "";

        /// <summary>
        /// Relative path of the loaded file, such as "Tables\\T1", or null when nothing is loaded
        /// or the last read failed. LoadDataFile compares a request against it to skip reloading.
        /// </summary>
        public string CurrentDataFileName { get; private set; }

        ///<summary>Constructor that open nothing</summary>
        public CTableInfo(string f_DefaultPath)
        {
            m_TableInfo = null;
            m_ConfigFile = new CConfigFile();
            m_DefaultPath = f_DefaultPath;
            // Leaves IsOpen false and Count at -1 until a load succeeds.
            CurrentDataFileName = null;
        }

        /// <summary>
        /// Builds one table from two loaded tables: each source's lines, each block preceded by a
        /// "; File: name" line, so the length is the sum of both plus 2. Mapping stays enabled
        /// unless both sources disabled it. Both sources must already hold a table, because their
        /// line arrays are read directly. The default path is taken from the first source.
        /// </summary>
        public CTableInfo(CTableInfo table1, CTableInfo table2)
        {
            m_ConfigFile = new CConfigFile();
            m_DefaultPath = table1.m_DefaultPath;
            m_bDisableTransformation = table1.m_bDisableTransformation && table2.m_bDisableTransformation;

            // A composite label such as "Tables\\A & Tables\\B" rather than a real path, so a
            // later LoadDataFile of either source file will not match it and will read the file
            // again.
            CurrentDataFileName = string.Format("{0} & {1}", table1.CurrentDataFileName, table2.CurrentDataFileName);

            int lineCount = table1.m_TableInfo.Length + table2.m_TableInfo.Length;
            // The two extra slots hold the per-source header lines.
            m_TableInfo = new string[lineCount + 2];

            int itemId = 0;

            // The iterator skips this header because it lacks three '|' fields, as long as the
            // file name itself holds no '|'.
            m_TableInfo[itemId++] = string.Format("; File: {0}", table1.CurrentDataFileName);
            for (int lineIx = 0; lineIx < table1.m_TableInfo.Length; ++lineIx)
            {
                m_TableInfo[itemId++] = table1.m_TableInfo[lineIx];
            }

            m_TableInfo[itemId++] = string.Format("; File: {0}", table2.CurrentDataFileName);
            for (int lineIx = 0; lineIx < table2.m_TableInfo.Length; ++lineIx)
            {
                m_TableInfo[itemId++] = table2.m_TableInfo[lineIx];
            }


        }

        /// <summary>
        /// Loads from "Tables\\" plus the default path plus the name. A file that is missing or
        /// unreadable comes back from LoadDataFile as NotSupportedOperationParam and is reported
        /// here as NotSupportedTable; all other results pass through unchanged.
        /// </summary>
        public eGRetVal LoadTable(string f_TableName, IDeviceInfo f_DeviceInfo)
        {
            //====== We resolve "empty" because there is no "empty" table yet we use this table name. Empty means ----
            if (string.Equals("empty", f_TableName))
            {
                return eGRetVal.NotSupportedTable;
            }

            // Null and "" are refused here; the "empty" test above uses the static string.Equals,
            // which accepts null.
            if (string.IsNullOrEmpty(f_TableName))
            {
                return eGRetVal.InvalidInputZeroData;
            }


            eGRetVal retVal;
            if (string.IsNullOrEmpty(m_DefaultPath))
            {
                // With no default path, "T1" loads "Tables\\T1".
                retVal = LoadDataFile("Tables\\" + f_TableName, f_DeviceInfo);
            }
            else
            {
                retVal = LoadDataFile("Tables\\" + m_DefaultPath + f_TableName, f_DeviceInfo);
            }
            if (retVal == eGRetVal.NotSupportedOperationParam)
            {
                return eGRetVal.NotSupportedTable;
            }

            return retVal;
        }

        /// <summary>
        /// Reads a file into m_TableInfo, or returns AllOk at once when the same relative path is
        /// already current. When the open fails with ErrorOpeningFile, or the read fails, it
        /// returns NotSupportedOperationParam, which each public loader maps to its own
        /// not-supported code. Content consisting of one blank line gives NotSupportedTable. The
        /// read failure and the blank case clear the lines and the name; an open failure leaves the
        /// previous table and name as they were.
        /// </summary>
        private eGRetVal LoadDataFile(string f_DataName, IDeviceInfo f_DeviceInfo)
        {
            //====== If file is already open, everything is OK ----------------
            if (f_DataName.Equals(CurrentDataFileName))
            {
                return eGRetVal.AllOk;
            }
            //====== File is open =========================================
            eGRetVal retVal = m_ConfigFile.OpenFile(f_DataName);
            // Only ErrorOpeningFile is turned into the not-found code; other open errors are
            // returned as they are.
            if (retVal == eGRetVal.ErrorOpeningFile)
            {
                return eGRetVal.NotSupportedOperationParam;
            }

            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }

            // Set before the content check; both failure paths below reset it to null together
            // with the lines.
            CurrentDataFileName = f_DataName;
            //====== File is opened OK, let see what is inside ... -----------
            if (m_ConfigFile.ReadWholeArray(out m_TableInfo))
            {
                // Only a single empty or whitespace line counts as an empty file; several blank
                // lines are accepted.
                if (m_TableInfo?.Length == 1)
                {
                    if (string.IsNullOrEmpty(m_TableInfo[0]?.Trim()))
                    {
                        m_TableInfo = null;
                        CurrentDataFileName = null;
                        return eGRetVal.NotSupportedTable;
                    }
                }

                // The device-specific adjustment runs only when device info is given, and only on
                // content that passed the empty check.
                if (f_DeviceInfo != null)
                {
                    CCashRegCapabilities.VersionFix(m_TableInfo, f_DeviceInfo);
                }

                return eGRetVal.AllOk;
            }

            //====== Oooops we have failed -------------------
            m_TableInfo = null;
            CurrentDataFileName = null;
            return eGRetVal.NotSupportedOperationParam;
        }

        /// <summary>
        /// Same steps as LoadTable but for the Reports folder, with not-found mapped to
        /// ReportNotSupported; there is no "empty" special case here.
        /// </summary>
        public eGRetVal LoadReport(string f_ReportName, IDeviceInfo f_DeviceInfo)
        {
            if (string.IsNullOrEmpty(f_ReportName))
            {
                return eGRetVal.InvalidInputZeroData;
            }

            eGRetVal retVal;
            if (string.IsNullOrEmpty(m_DefaultPath))
            {
                retVal = LoadDataFile("Reports\\" + f_ReportName, f_DeviceInfo);
            }
            else
            {
                retVal = LoadDataFile("Reports\\" + m_DefaultPath + f_ReportName, f_DeviceInfo);
            }
            if (retVal == eGRetVal.NotSupportedOperationParam)
            {
                return eGRetVal.ReportNotSupported;
            }

            return retVal;
        }

        /// <summary>
        /// Same steps for the Sale folder; a missing or unreadable file maps to
        /// ReceiptNotSupported.
        /// </summary>
        public eGRetVal LoadSaleMode(string f_ReportName, IDeviceInfo f_DeviceInfo)
        {
            if (string.IsNullOrEmpty(f_ReportName))
            {
                return eGRetVal.InvalidInputZeroData;
            }

            eGRetVal retVal;
            if (string.IsNullOrEmpty(m_DefaultPath))
            {
                retVal = LoadDataFile("Sale\\" + f_ReportName, f_DeviceInfo);
            }
            else
            {
                retVal = LoadDataFile("Sale\\" + m_DefaultPath + f_ReportName, f_DeviceInfo);
            }
            if (retVal == eGRetVal.NotSupportedOperationParam)
            {
                return eGRetVal.ReceiptNotSupported;
            }

            return retVal;
        }

        /// <summary>
        /// Drops the lines and the name, so IsOpen turns false and the next load of the same file
        /// reads it again; the reader object is kept.
        /// </summary>
        public void Close()
        {
            m_TableInfo = null;
            CurrentDataFileName = null;
        }

        /// <summary>
        /// When true, GetMapping returns every name unchanged, even with no table loaded.
        /// </summary>
        public bool DisableTransformHead
        {
            get
            {
                return m_bDisableTransformation;
            }
            set
            {
                m_bDisableTransformation = value;
            }
        }

        /// <summary>
        /// Returns the whole first line that starts with the name followed by '|', so "Port" finds
        /// "Port|Num|Min=1" and returns all of it; an earlier line wins over a later duplicate. A
        /// name containing '|' gives UnknownVariable.
        /// </summary>
        public eGRetVal GetItemByName(string f_Name, out string f_Value)
        {
            f_Value = null;
            if (string.IsNullOrEmpty(f_Name))
            {
                return eGRetVal.InvalidInputZeroData;
            }
            if (m_TableInfo == null)
            {
                return eGRetVal.InternalErrorTableInfo;
            }
            if (f_Name.IndexOf('|') >= 0)
            {
                return eGRetVal.UnknownVariable;
            }

            // The appended separator stops "Port" from matching a line that starts with "PortB|".
            f_Name += "|";
            foreach (string line in m_TableInfo)
            {
                if (!string.IsNullOrEmpty(line) && line.StartsWith(f_Name))
                {
                    f_Value = line;
                    return eGRetVal.AllOk;
                }
            }

            return eGRetVal.UnknownVariable;
        }

        /// <summary>
        /// Backing field of DisableTransformHead; the merge constructor also sets it directly.
        /// </summary>
        private bool m_bDisableTransformation;

        /// <summary>
        /// Translates names through lines of the form internal=user. With f_FromUser true it scans
        /// only lines without '|' for one ending in "=name" and returns the text before it.
        /// Otherwise it takes the first line starting with "name=", with or without '|', and
        /// returns the rest. With the line "TAX=Vat", user "Vat" gives "TAX" and internal "TAX"
        /// gives "Vat". If nothing matches it returns UnknownVariable.
        /// </summary>
        public eGRetVal GetMapping(string f_SrcName, out string f_DstName, bool f_FromUser)
        {
            //====== We allow use of names without transformation -------------
            if (DisableTransformHead)
            {
                // Pass-through comes before any validation, so a null name comes back as null with
                // AllOk.
                f_DstName = f_SrcName;
                return eGRetVal.AllOk;
            }

            //====== We prepare data to be returned ---------------------------
            f_DstName = null;
            if (f_SrcName == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }

            if (m_TableInfo == null)
            {
                return eGRetVal.InternalErrorTableInfo;
            }

            if (f_SrcName.IndexOf('|') >= 0)
            {
                return eGRetVal.UnknownVariable;
            }

            //====== We prepare data for searching in reports -------------------
            if (f_FromUser)
            {
                f_SrcName = "=" + f_SrcName;
                foreach (string line in m_TableInfo)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (line.IndexOf('|') < 0)
                        {
                            if (line.EndsWith(f_SrcName))
                            {
                                // For "TAX=Vat" and the search text "=Vat": 7 - 4 = 3 characters,
                                // giving "TAX".
                                f_DstName = line.Substring(0, line.Length - f_SrcName.Length);
                                return eGRetVal.AllOk;
                            }
                        }
                    }
                }
            }
            else
            {
                f_SrcName = f_SrcName + "=";
                foreach (string line in m_TableInfo)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (line.StartsWith(f_SrcName))
                        {
                            // For "TAX=Vat" and the search text "TAX=", the text from index 4 is
                            // "Vat".
                            f_DstName = line.Substring(f_SrcName.Length);
                            return eGRetVal.AllOk;
                        }
                    }
                }
            }


            return eGRetVal.UnknownVariable;
        }

        /// <summary>
        /// Positions are 1-based: 1 gives the first line and Count the last. 0, negatives and
        /// anything above Count give IntReqValueOutOfRange.
        /// </summary>
        public eGRetVal GetItemByPos(int f_ID, out string f_Value)
        {
            f_Value = null;
            if (m_TableInfo == null)
            {
                return eGRetVal.InternalErrorTableInfo;
            }
            if ((f_ID < 1) || (f_ID > m_TableInfo.Length))
            {
                return eGRetVal.IntReqValueOutOfRange;
            }

            f_Value = m_TableInfo[f_ID - 1];
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Reads a two-field name|value record and returns its value, so "Lines|40" gives "40". A
        /// record with any other number of fields, such as name|type|settings, gives
        /// UnknownVariable with a null output.
        /// </summary>
        public eGRetVal GetTableProperty(string f_Name, out string f_Value)
        {
            eGRetVal retVal = GetItemByName(f_Name, out f_Value);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }

            string[] valuesStr = f_Value.Split('|');
            f_Value = null;
            if (valuesStr.Length != 2)
            {
                return eGRetVal.UnknownVariable;
            }

            f_Value = valuesStr[1];
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Parses the value with int.Parse; text it cannot parse gives InvalidValue with 0 as
        /// output.
        /// </summary>
        public eGRetVal GetTableProperty(string f_Name, out int f_nValue)
        {
            f_nValue = 0;
            eGRetVal retVal = GetTableProperty(f_Name, out string strVal);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }
            try
            {
                f_nValue = int.Parse(strVal);
            }
            catch
            {
                return eGRetVal.InvalidValue;
            }
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Wraps the reference number in CGetIntValueExt and hands it to the IGetValueByType
        /// overload.
        /// </summary>
        public eGRetVal GetTableProperty(string f_Name, out int f_nValue, int f_nReferenceValue)
        {
            return GetTableProperty(f_Name, out f_nValue, new CGetIntValueExt(f_nReferenceValue));
        }

        /// <summary>
        /// The value may be an expression for ProcessVariableValue; if the lookup fails, the output
        /// is 0 and the lookup's code is returned.
        /// </summary>
        public eGRetVal GetTableProperty(string f_Name, out int f_nValue, IGetValueByType f_Reference)
        {
            eGRetVal retVal = GetTableProperty(f_Name, out string strVal);
            if (retVal == eGRetVal.AllOk)
            {
                return ProcessVariableValue(strVal, out f_nValue, f_Reference);
            }
            f_nValue = 0;
            return retVal;
        }

        /// <summary>
        /// Converts with CIOConvNumTxt.IsTrue; an exception from it becomes InvalidValue.
        /// </summary>
        public eGRetVal GetTableProperty(string f_Name, out bool f_bValue)
        {
            f_bValue = false;
            eGRetVal retVal = GetTableProperty(f_Name, out string strVal);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }
            try
            {
                f_bValue = CIOConvNumTxt.IsTrue(strVal);
            }
            catch
            {
                return eGRetVal.InvalidValue;
            }
            return eGRetVal.AllOk;

        }

        /// <summary>
        /// The value may be a condition that ProcessVariableCondition evaluates against
        /// f_Reference.
        /// </summary>
        public eGRetVal GetTableProperty(string f_Name, out bool f_bValue, IGetValueByType f_Reference)
        {
            f_bValue = false;
            eGRetVal retVal = GetTableProperty(f_Name, out string strVal);
            if (retVal == eGRetVal.AllOk)
            {
                return ProcessVariableCondition(strVal, out f_bValue, f_Reference);
            }
            return retVal;
        }

        /// <summary>
        /// Looks up a three-field name|type|settings record and returns its settings field and
        /// decoded type, so "Port|Num|Min=1,Max=9" gives "Min=1,Max=9" and Number. A record with
        /// another number of fields gives UnknownVariable.
        /// </summary>
        public eGRetVal GetTableValueCfg(string f_ItemName, out string f_ValuesList, out eDataTypes f_DataType)
        {
            f_DataType = eDataTypes.Unknown;
            eGRetVal retVal = GetItemByName(f_ItemName, out f_ValuesList);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }
            // f_ValuesList first holds the whole line and is then overwritten with the settings
            // field alone.
            return SplitTableLineListToCfg(f_ValuesList, out _/*dummy*/, out f_ValuesList, out f_DataType);
        }

        /// <summary>
        /// Reads one key from a record's settings, so key "Max" from "Min=1,Max=9" gives 9.
        /// </summary>
        public eGRetVal GetTableValueCfg(string f_ItemName, string f_ValueType, out int f_Value)
        {
            f_Value = 0;
            eGRetVal retVal = GetTableValueCfg(f_ItemName, out string strVal, out _/*DataType*/);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }
            return SplitDataCfg(strVal, f_ValueType, out f_Value);
        }

        /// <summary>
        /// Like the overload above, but the key's value may be an expression resolved through
        /// f_Reference.
        /// </summary>
        public eGRetVal GetTableValueCfg(string f_ItemName, string f_ValueType, out int f_Value, IGetValueByType f_Reference)
        {
            f_Value = 0;
            eGRetVal retVal = GetTableValueCfg(f_ItemName, out string strVal, out _/*DataType*/);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }
            
            return SplitDataCfg(strVal, f_ValueType, out f_Value, f_Reference);
        }

        public eGRetVal GetTableValueCfg(string f_ItemName, string f_ValueType, out uint f_Value)
        {
            f_Value = 0;
            eGRetVal retVal = GetTableValueCfg(f_ItemName, out string strVal, out _/*DataType*/);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }
            return SplitDataCfg(strVal, f_ValueType, out f_Value);
        }

        /// <summary>
        /// Returns the text after key= in a comma-separated list. A key matches only at the start
        /// or right after a comma, so "Max" never matches inside "xMax=". The value runs to the
        /// next comma or to the end. Tracing ("Min=1,Max=9", "Max"): ",Max=" is found at 5, the
        /// text from 10 is "9", and there is no comma, so the result is "9". An empty value at the
        /// end returns "" with AllOk.
        /// </summary>
        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out string f_Value)
        {
            f_Value = null;
            if (string.IsNullOrEmpty(f_Cfg) || string.IsNullOrEmpty(f_ValueType))
            {
                return eGRetVal.InvalidInputZeroData;
            }

            f_ValueType += "=";

            int valPos;
            if (f_Cfg.StartsWith(f_ValueType))
            {
                valPos = 0;
            }
            else
            {
                f_ValueType = "," + f_ValueType;
                valPos = f_Cfg.IndexOf(f_ValueType);
            }

            if (valPos < 0)
            {
                return eGRetVal.InvalidValue;
            }

            f_Cfg = f_Cfg.Substring(valPos + f_ValueType.Length);
            valPos = f_Cfg.IndexOf(',');
            // A comma right after '=' means an empty value in mid-list, which is refused.
            if (valPos == 0)
            {
                return eGRetVal.InvalidValue;
            }
            if (valPos > 0)
            {
                f_Cfg = f_Cfg.Substring(0, valPos);
            }
            f_Value = f_Cfg;
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Text that int.Parse rejects gives InvalidValue with 0 as output.
        /// </summary>
        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out int f_Value)
        {
            f_Value = 0;
            eGRetVal retVal = SplitDataCfg(f_Cfg, f_ValueType, out string strVal);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }

            try
            {
                f_Value = int.Parse(strVal);
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.InvalidValue;
            }
        }

        /// <summary>
        /// The extracted value goes through ProcessVariableValue, so it can use '*', '$' names,
        /// limits and a +/- offset.
        /// </summary>
        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out int f_Value, IGetValueByType f_Reference)
        {
            eGRetVal retVal = SplitDataCfg(f_Cfg, f_ValueType, out string strVal);
            if (retVal == eGRetVal.AllOk)
            {
                return ProcessVariableValue(strVal, out f_Value, f_Reference);
            }
            f_Value = 0;
            return retVal;
        }

        /// <summary>
        /// Text that uint.Parse rejects, such as "-1", gives InvalidValue.
        /// </summary>
        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out uint f_Value)
        {

            f_Value = 0;
            eGRetVal retVal = SplitDataCfg(f_Cfg, f_ValueType, out string strVal);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }

            try
            {
                f_Value = uint.Parse(strVal);
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.InvalidValue;
            }
        }

        /// <summary>
        /// The conversion and its result code come from CIOConvNumTxt.IntStrToDecNum.
        /// </summary>
        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out decimal f_Value)
        {
            f_Value = 0m;
            eGRetVal retVal = SplitDataCfg(f_Cfg, f_ValueType, out string strVal);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }

            return CIOConvNumTxt.IntStrToDecNum(strVal, out f_Value);
        }

        /// <summary>
        /// Any value text reaching IsTrue gives AllOk; the result depends only on what IsTrue
        /// returns.
        /// </summary>
        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out bool f_Value)
        {
            f_Value = false;
            eGRetVal retVal = SplitDataCfg(f_Cfg, f_ValueType, out string strVal);
            if (retVal != eGRetVal.AllOk)
            {
                return retVal;
            }

            f_Value = CIOConvNumTxt.IsTrue(strVal);
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// The extracted value is evaluated as a condition by ProcessVariableCondition.
        /// </summary>
        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out bool f_Value, IGetValueByType f_Reference)
        {
            f_Value = false;
            eGRetVal retVal = SplitDataCfg(f_Cfg, f_ValueType, out string strVal);
            if (retVal == eGRetVal.AllOk)
            {
                return ProcessVariableCondition(strVal, out f_Value, f_Reference);
            }
            return retVal;
        }

        /// <summary>
        /// Evaluates "[min,]expr[,max]", where expr is "*", "$name", "N*", "N*$name" or a number,
        /// optionally followed by +N or -N. Trace "2,3*$Cols-1,40" with Cols = 10: min is 2, max is
        /// 40, 3 * 10 = 30, minus 1 gives 29, which lies inside the limits. Any exception,
        /// including one from a null input, ends as InvalidValue with 0.
        /// </summary>
        public static eGRetVal ProcessVariableValue(string StrValue, out int f_nValue, IGetValueByType f_Reference)
        {
            try
            {
                // Text without '*' or '$' is parsed whole, so limits such as "1,5" are honoured
                // only in expressions; "1,5" itself fails as InvalidValue.
                if (!StrValue.Contains("*") && !StrValue.Contains("$"))
                {
                    f_nValue = int.Parse(StrValue);
                    return eGRetVal.AllOk;
                }
                //====== Decode conditions --------------------------------
                string[] check = StrValue.Split(',');
                int minVal;
                int maxVal;
                // One part has no limits, two parts are min then expression, and three parts are
                // min, expression, max; more parts are invalid.
                switch (check.Length)
                {
                    case 1:
                        StrValue = check[0];
                        minVal = 0;
                        maxVal = 0;
                        break;
                    case 2:
                        StrValue = check[1];
                        minVal = int.Parse(check[0]);
                        maxVal = 0;
                        break;
                    case 3:
                        StrValue = check[1];
                        minVal = int.Parse(check[0]);
                        maxVal = int.Parse(check[2]);
                        break;
                    default:
                        f_nValue = 0;
                        return eGRetVal.InvalidValue;

                }
                if (StrValue.Length < 1)
                {
                    f_nValue = 0;
                    return eGRetVal.InvalidValue;
                }
                //====== Decode modifiers -------------------------------------     
                bool bAdding = StrValue.Contains("+");
                // Needs one or two non-empty-led parts, so a leading minus such as "-3*" is
                // refused; "+" anywhere selects adding, otherwise the second part is subtracted.
                check = StrValue.Split('+', '-');
                if ((check.Length < 1) || string.IsNullOrEmpty(check[0]) || (check.Length > 2))
                {
                    f_nValue = 0;
                    return eGRetVal.InvalidValue;
                }

                StrValue = check[0];
                //====== Decode value ------------------------------------
                if (StrValue == "*")
                {
                    // A bare "*" stands for the reference's default value.
                    f_nValue = f_Reference.GetValue();
                }
                else if (StrValue.StartsWith("$"))
                {
                    f_nValue = f_Reference.GetValue(StrValue.Substring(1));
                }
                else if (StrValue.Contains("*$"))
                {
                    // "3*$Cols" splits into "3" and "$Cols", and the '$' is dropped before the
                    // lookup.
                    string[] vals = StrValue.Split('*');
                    f_nValue = int.Parse(vals[0]) * f_Reference.GetValue(vals[1].Substring(1));
                }
                else if (StrValue.EndsWith("*"))
                {
                    // "4*" becomes "4", which is multiplied by the default value.
                    StrValue = StrValue.Remove(StrValue.Length - 1);
                    f_nValue = int.Parse(StrValue) * f_Reference.GetValue();
                }
                else
                {
                    f_nValue = int.Parse(StrValue);
                }

                // The sign is checked before the offset is applied, so "$A-5" may still end below
                // zero.
                if (f_nValue < 0)
                {
                    return eGRetVal.InvalidValue;
                }

                //************ Optional result modification ********************
                if (check.Length == 2)
                {
                    if (bAdding)
                    {
                        f_nValue = f_nValue + int.Parse(check[1]);
                    }
                    else
                    {
                        f_nValue = f_nValue - int.Parse(check[1]);
                    }
                }
                //************ Error condition checking *************************
                if ((maxVal > 0) && (f_nValue > maxVal)) f_nValue = maxVal;
                // Limits of 0 or less are ignored. Min is applied after max, so when min exceeds
                // max the result is min.
                if ((minVal > 0) && (f_nValue < minVal)) f_nValue = minVal;
                return eGRetVal.AllOk;
            }
            catch
            {
                f_nValue = 0;
                return eGRetVal.InvalidValue;
            }
        }

        /// <summary>
        /// Evaluates terms such as "$A&gt;=3&amp;$B&lt;10" or "$M=2|$M=5", where each operand is a
        /// $variable or an integer. Text without '$', or a null reference, is passed straight to
        /// IsTrue. With A = 5 and B = 12: 5&gt;=3 is true and seeds the result, then 12&lt;10 is
        /// false, so the AND result is false with AllOk.
        /// </summary>
        public static eGRetVal ProcessVariableCondition(string StrValue, out bool f_bValue, IGetValueByType f_Reference)
        {
            try
            {
                if ((string.IsNullOrEmpty(StrValue)) || !StrValue.Contains("$") || (f_Reference == null))
                {
                    f_bValue = CIOConvNumTxt.IsTrue(StrValue);
                    return eGRetVal.AllOk;
                }

                // Stays null while no term has been evaluated; if no term is usable, the result is
                // InvalidValue and false.
                bool? bValue = new bool?();

                //******* First we determine if command contains AND operation
                bool bAND = StrValue.Contains("&");

                // A condition may join its terms with '&' or with '|', never both; a single term
                // is treated as OR.
                if (StrValue.Contains("|") && bAND)
                {
                    f_bValue = false;
                    return eGRetVal.InvalidValue;
                }

                foreach (string check1 in StrValue.Split('|', '&'))
                {
                    if (string.IsNullOrEmpty(check1))
                    {
                        continue;
                    }

                    try
                    {
                        bool reqg = check1.Contains(">");
                        bool reql = check1.Contains("<");
                        bool reqe = check1.Contains("=");
                        // RemoveEmptyEntries makes "$A>=3" split into "$A" and "3" instead of
                        // three parts.
                        string[] valStr = check1.Split(new[] { '<', '>', '=' }, StringSplitOptions.RemoveEmptyEntries);
                        // A term without exactly two operands is skipped rather than failing the
                        // whole condition.
                        if (valStr.Length != 2)
                        {
                            continue;
                        }

                        valStr[0] = valStr[0].Trim();
                        valStr[1] = valStr[1].Trim();

                        //***** Determining of left side operad
                        int ref1;
                        if (valStr[0].StartsWith("$"))
                        {
                            ref1 = f_Reference.GetValue(valStr[0].Substring(1));
                        }
                        else
                        {
                            ref1 = int.Parse(valStr[0]);
                        }
                        //***** Determining right value
                        int ref2;
                        if (valStr[1].StartsWith("$"))
                        {
                            ref2 = f_Reference.GetValue(valStr[1].Substring(1));

                        }
                        else
                        {
                            ref2 = int.Parse(valStr[1]);
                        }
                        //***** We determine operand
                        bool add;
                        // '>' takes priority over '<' when both appear; '=' alone means equality.
                        if (reqg)
                        {
                            add = reqe ? (ref1 >= ref2) : (ref1 > ref2);
                        }
                        else
                        {
                            if (reql)
                            {
                                add = reqe ? (ref1 <= ref2) : (ref1 < ref2);
                            }
                            else
                            {
                                add = (ref1 == ref2);
                            }
                        }
                        //***** Now we make result of comparing
                        if (!bValue.HasValue)
                        {
                            // The first usable term sets the starting result, and later terms can
                            // only lower it under AND or raise it under OR.
                            bValue = add;
                            continue;
                        }
                        if (bAND)
                        {
                            if (!add)
                            {
                                bValue = false;
                            }
                        }
                        else
                        {
                            if (add)
                            {
                                bValue = true;
                            }
                        }
                    }
                    catch
                    {
                        // A term whose operand fails to parse is skipped.
                        continue;
                    }
                }

                if (bValue != null)
                {
                    f_bValue = bValue.Value;
                    return eGRetVal.AllOk;
                }

            }
            catch
            { }
            f_bValue = false;
            return eGRetVal.InvalidValue;
        }

        /// <summary>
        /// True after a successful load or a merge, and false after Close or a failed read.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return m_TableInfo != null;
            }
        }

        /// <summary>
        /// -1 when nothing is loaded; otherwise the line count, including any header lines added by
        /// merging.
        /// </summary>
        public int Count
        {
            get
            {
                if (m_TableInfo == null)
                {
                    return -1;
                }
                return m_TableInfo.Length;
            }
        }

        ///<summary>Current header info</summary>
        private int m_CurrentPosition = 0;

        /// <summary>
        /// Resets the cursor to the start and returns the first record that passes its Condition;
        /// later GetNextTableValueCfg calls continue from there.
        /// </summary>
        public bool GetFirstTableValueCfg(IGetValueByType f_RefValues, out string f_HeaderName, out string f_ValuesList, out eDataTypes f_DataType)
        {
            m_CurrentPosition = 0;
            return GetNextTableValueCfg(f_RefValues, out f_HeaderName, out f_ValuesList, out f_DataType);
        }

        /// <summary>
        /// Moves the shared cursor to the next three-field record and returns its name, settings
        /// and type, or false at the end. A record is returned when its Condition evaluates true or
        /// when it has no usable Condition key; a record whose Condition is false is skipped. Lines
        /// with another field count are skipped, and a null line ends the walk with false.
        /// </summary>
        public bool GetNextTableValueCfg(IGetValueByType f_RefValues, out string f_HeaderName, out string f_ValuesList, out eDataTypes f_DataType)
        {
            f_DataType = eDataTypes.Unknown;
            f_HeaderName = null;
            f_ValuesList = null;

            if (m_TableInfo == null)
            {
                return false;
            }

            while (m_CurrentPosition < m_TableInfo.Length)
            {
                // Incremented before the read because GetItemByPos is 1-based, so the cursor
                // equals the returned line's index and the next call resumes after it.
                m_CurrentPosition++;

                //*************** Get line *********************
                eGRetVal retVal = GetItemByPos(m_CurrentPosition, out f_ValuesList);
                if (retVal != eGRetVal.AllOk)
                {
                    return false;
                }

                //*************** Parsing line ********************
                retVal = SplitTableLineListToCfg(f_ValuesList, out f_HeaderName, out f_ValuesList, out f_DataType);
                switch (retVal)
                {
                    case eGRetVal.AllOk:
                        // For settings "Min=1,Condition=$Mode=2" the condition text is "$Mode=2";
                        // a condition therefore cannot contain a comma.
                        retVal = SplitDataCfg(f_ValuesList, "Condition", out bool f_bValues, f_RefValues);
                        if ((retVal != eGRetVal.AllOk) || f_bValues)
                        {
                            return true;
                        }
                        break;
                    case eGRetVal.UnknownVariable:
                        break;
                    default:
                        return false;
                }
            }

            return false;
        }


        /// <summary>
        /// Splits a record on '|' into name, type and settings. The name is filled in even when the
        /// field count is not three; that case returns UnknownVariable, which the iterator treats
        /// as a line to skip.
        /// </summary>
        private eGRetVal SplitTableLineListToCfg(string f_Line, out string f_HeaderName, out string f_CfgValueList, out eDataTypes f_DataType)
        {
            f_HeaderName = null;
            f_CfgValueList = null;
            f_DataType = eDataTypes.Unknown;

            if (f_Line == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }

            string[] lineVals = f_Line.Split('|');
            f_HeaderName = lineVals[0];
            f_CfgValueList = null;
            if (lineVals.Length != 3)
            {
                return eGRetVal.UnknownVariable;
            }
            f_CfgValueList = lineVals[2];

            //***************** Decoding DataType ************************
            f_DataType = DecodeDataType(lineVals[1]);
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Num" gives Number while "num" and null give
        /// Unknown.
        /// </summary>
        public static eDataTypes DecodeDataType(string f_DataTypeText)
        {
            switch (f_DataTypeText)
            {
                case "ID":
                    return eDataTypes.ID;
                case "IP":
                    return eDataTypes.IP;
                case "BC":
                    return eDataTypes.BarCode;
                case "Date":
                    return eDataTypes.Date;
                case "Time":
                    return eDataTypes.Time;
                case "Num":
                    return eDataTypes.Number;
                case "Str":
                    return eDataTypes.String;
                case "bool":
                    return eDataTypes.Bool;
                case "Subst":
                    return eDataTypes.SubstituteTexts;
                case "ListID":
                    return eDataTypes.ListID;
                case "List":
                    return eDataTypes.ItemList;
                case "KeyNum":
                    return eDataTypes.ProgKeyNumber;
                case "Stock":
                    return eDataTypes.Stock;
                default:
                    return eDataTypes.Unknown;
            }
        }

        /// <summary>
        /// Same effect as Close: it drops the loaded lines and the name.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
