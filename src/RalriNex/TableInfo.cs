/*
 * Loads a line-based table file through ConfigFile into a string array, then answers lookups on
 * it. Lines are "Name|Value" properties, "Name|Type|Cfg" item lines, or "Src=Dst" name mappings
 * without '|'. A Cfg part is a comma list of Key=Value pairs whose values may be numeric formulas
 * or conditions with '$' variables resolved through IGetValueByType. The Load methods choose the
 * Tables, Reports or Sale folder and share LoadDataFile, which skips reloading the current file.
 * GetFirst and GetNext walk the item lines using a cursor stored on the instance.
 */
using System;
using Telbetec.Utils;
using System.Diagnostics;

namespace Telbetec.RalriNex {

    [DebuggerDisplay("TableInfo: Table = {CurrentDataFileName}, Transform = {!DisableTransformHead}")]
    sealed class TableInfo : IDisposable {
        readonly ConfigFile m_ConfigFile;
        /// <summary>
        /// Null means no table is loaded; IsOpen, Count and every lookup check it.
        /// </summary>
        string[] m_TableInfo;
        readonly string m_DefaultPath;
        /// <summary>
        /// Relative path of the loaded file, used by LoadDataFile to skip reopening the same file;
        /// the merging constructor stores both names joined with " &amp; ".
        /// </summary>
        public string CurrentDataFileName { get; private set; }
        /// <summary>
        /// 1-based position of the last line visited by GetNextTableValueCfg; it is shared by all
        /// iterations on this instance.
        /// </summary>
        int m_CurrentPosition;

        public TableInfo(string f_DefaultPath) {
            m_TableInfo = null;
            m_ConfigFile = new ConfigFile();
            m_DefaultPath = f_DefaultPath;
            CurrentDataFileName = null;
        }

        /// <summary>
        /// Funkcia sa pouziva pre spojenie dvoch TableInfo do jedneho.
        /// Tato funkcia sluzi ak dokument najprv inicializuje tlaciaren
        /// (naplni jej tabulku svojimi inicializacnymi datami) a potom
        /// takto pripravenu tabulku TableInfo (obsahujucu spojene tabulky
        /// dokumentu a tlaciarni) pouzije pre korektny zapis bloku.
        /// </summary>
        /// <param name="table1">Prva TableInfo</param>
        /// <param name="table2">Druha TableInfo</param>
        public TableInfo(TableInfo table1, TableInfo table2) {
            m_ConfigFile = new ConfigFile();
            m_DefaultPath = table1.m_DefaultPath;
            // The merged table skips mapping only when both sources skip it.
            DisableTransformHead = table1.DisableTransformHead && table2.DisableTransformHead;
            CurrentDataFileName = table1.CurrentDataFileName + " & " + table2.CurrentDataFileName;
            // Both tables must already be loaded, because their arrays are read directly. Two
            // extra slots hold the "; File:" marker lines, e.g. 3 + 4 lines give 9 entries.
            int Count = table1.m_TableInfo.Length + table2.m_TableInfo.Length;
            m_TableInfo = new string[Count + 2];
            int i = 0;
            // Marker lines contain no '|', so the item iteration treats them as UnknownVariable
            // and skips them.
            m_TableInfo[i++] = "; File: " + table1.CurrentDataFileName;
            for (int j = 0; j < table1.m_TableInfo.Length; j++) {
                m_TableInfo[i++] = table1.m_TableInfo[j];
            }
            m_TableInfo[i++] = "; File: " + table2.CurrentDataFileName;
            for (int j = 0; j < table2.m_TableInfo.Length; j++) {
                m_TableInfo[i++] = table2.m_TableInfo[j];
            }
        }

        public eGRetVal LoadTable(string f_TableName, IDeviceInfo f_DeviceInfo) {
            // A table named "empty" is refused before any disk access; null and empty names get a
            // different code.
            if (String.Equals("empty", f_TableName)) {
                return eGRetVal.NotSupportedTable;
            } else if (String.IsNullOrEmpty(f_TableName)) {
                return eGRetVal.InvalidInputZeroData;
            }
            eGRetVal retVal;
            if (String.IsNullOrEmpty(m_DefaultPath)) {
                // The default path is joined to the name with no separator added, e.g. default
                // "A\" and name "T" give "Tables\A\T".
                retVal = LoadDataFile("Tables\\" + f_TableName, f_DeviceInfo);
            } else {
                retVal = LoadDataFile("Tables\\" + m_DefaultPath + f_TableName, f_DeviceInfo);
            }
            // A missing or unreadable file comes back as NotSupportedOperationParam and is
            // reported here as an unsupported table.
            if (retVal == eGRetVal.NotSupportedOperationParam) {
                return eGRetVal.NotSupportedTable;
            }
            return retVal;
        }

        eGRetVal LoadDataFile(string f_DataName, IDeviceInfo f_DeviceInfo) {
            // Asking again for the loaded path returns AllOk without reopening, so neither the
            // file nor VersionFix is applied again until Close clears the name.
            if (f_DataName.Equals(CurrentDataFileName)) { //nacitany rovnaky subor
                return eGRetVal.AllOk;
            }

            eGRetVal retVal = m_ConfigFile.OpenFile(f_DataName);
            // An open failure is mapped to a generic code that each Load method turns into its own
            // code. Other failures return at once and leave the previously loaded table in place.
            if (retVal == eGRetVal.ErrorOpeningFile) {
                return eGRetVal.NotSupportedOperationParam;
            }

            if (retVal != eGRetVal.AllOk) {
                return retVal;
            }

            // The name is set before reading; each failure path below resets it to null.
            CurrentDataFileName = f_DataName;

            if (m_ConfigFile.ReadWholeArray(out m_TableInfo)) {
                // A file holding one blank line counts as no table. The result is
                // NotSupportedTable, which the callers pass through unchanged.
                if (m_TableInfo?.Length == 1) {
                    if (String.IsNullOrEmpty(m_TableInfo[0]?.Trim())) {
                        m_TableInfo = null;
                        CurrentDataFileName = null;
                        return eGRetVal.NotSupportedTable;
                    }
                }

                if (f_DeviceInfo != null) {
                    // The loaded lines are passed to VersionFix only when device info is given.
                    CashRegCapabilities.VersionFix(m_TableInfo, f_DeviceInfo);
                }

                return eGRetVal.AllOk;
            } else {
                // A failed read clears the state, so IsOpen becomes false.
                m_TableInfo = null;
                CurrentDataFileName = null;
                return eGRetVal.NotSupportedOperationParam;
            }
        }

        public eGRetVal LoadReport(string f_ReportName, IDeviceInfo f_DeviceInfo) {
            if (String.IsNullOrEmpty(f_ReportName)) {
                return eGRetVal.InvalidInputZeroData;
            }
            eGRetVal retVal;
            if (String.IsNullOrEmpty(m_DefaultPath)) {
                retVal = LoadDataFile("Reports\\" + f_ReportName, f_DeviceInfo);
            } else {
                retVal = LoadDataFile("Reports\\" + m_DefaultPath + f_ReportName, f_DeviceInfo);
            }
            if (retVal == eGRetVal.NotSupportedOperationParam) {
                // Same loading as LoadTable, under Reports, but without the "empty" check; a
                // missing file becomes ReportNotSupported.
                return eGRetVal.ReportNotSupported;
            }
            return retVal;
        }

        public eGRetVal LoadSaleMode(string f_ReportName, IDeviceInfo f_DeviceInfo) {
            if (String.IsNullOrEmpty(f_ReportName)) {
                return eGRetVal.InvalidInputZeroData;
            }
            eGRetVal retVal;
            if (String.IsNullOrEmpty(m_DefaultPath)) {
                retVal = LoadDataFile("Sale\\" + f_ReportName, f_DeviceInfo);
            } else {
                retVal = LoadDataFile("Sale\\" + m_DefaultPath + f_ReportName, f_DeviceInfo);
            }
            if (retVal == eGRetVal.NotSupportedOperationParam) {
                // Loads from the Sale folder; a missing file becomes ReceiptNotSupported.
                return eGRetVal.ReceiptNotSupported;
            }
            return retVal;
        }

        public void Close() {
            // Clearing the name also makes the next Load of the same file read it from disk again.
            m_TableInfo = null;
            CurrentDataFileName = null;
        }

        /// <summary>
        /// When true, GetMapping returns its input unchanged without checking the table.
        /// </summary>
        public bool DisableTransformHead { get; set; }

        //----- Basic Funcions -----

        public eGRetVal GetItemByName(string f_Name, out string f_Value) {
            // Returns the whole first line that begins with "Name|", e.g. "Tax" matches "Tax|5"
            // but not "TaxRate|5". A name containing '|' is refused because it could match the
            // wrong line.
            f_Value = null;
            if (String.IsNullOrEmpty(f_Name)) {
                return eGRetVal.InvalidInputZeroData;
            }
            if (m_TableInfo == null) {
                return eGRetVal.InternalErrorTableInfo;
            }
            // | character is delimiter
            if (f_Name.IndexOf('|') >= 0) {
                return eGRetVal.UnknownVariable;
            }
            f_Name = f_Name + "|";
            foreach (string it in m_TableInfo) {
                if (String.IsNullOrEmpty(it)) {
                    continue;
                }
                if (it.StartsWith(f_Name)) {
                    f_Value = it;
                    return eGRetVal.AllOk;
                }
            }
            return eGRetVal.UnknownVariable;
        }

        public eGRetVal GetMapping(string f_SrcName, out string f_DstName, bool f_FromUser) {
            // Taken before any validation, so even a null name or an unloaded table yields AllOk
            // here.
            if (DisableTransformHead) {
                f_DstName = f_SrcName;
                return eGRetVal.AllOk;
            }

            f_DstName = null;
            if (f_SrcName == null) {
                return eGRetVal.InvalidInputZeroData;
            }
            if (m_TableInfo == null) {
                return eGRetVal.InternalErrorTableInfo;
            }
            // | character is delimiter
            if (f_SrcName.IndexOf('|') >= 0) {
                return eGRetVal.UnknownVariable;
            }
            // Reverse lookup: among lines without '|', "Dst=Src" is matched by its "=Src" suffix,
            // e.g. "Price=Cena" maps "Cena" to "Price". The other branch matches the "Src=" prefix
            // and returns the rest, e.g. "Price" gives "Cena". Only the reverse branch skips lines
            // containing '|'.
            if (f_FromUser) {
                f_SrcName = "=" + f_SrcName;
                foreach (string it in m_TableInfo) {
                    if (String.IsNullOrEmpty(it)) {
                        continue;
                    }

                    // | character is delimiter
                    if (it.IndexOf('|') >= 0) {
                        continue;
                    }

                    if (it.EndsWith(f_SrcName)) {
                        f_DstName = it.Substring(0, it.Length - f_SrcName.Length);
                        return eGRetVal.AllOk;
                    }
                }
            } else {
                f_SrcName = f_SrcName + "=";
                foreach (string it in m_TableInfo) {
                    if (String.IsNullOrEmpty(it)) {
                        continue;
                    }

                    if (it.StartsWith(f_SrcName)) {
                        f_DstName = it.Substring(f_SrcName.Length);
                        return eGRetVal.AllOk;
                    }
                }
            }
            return eGRetVal.UnknownVariable;
        }

        public eGRetVal GetItemByPos(int f_ID, out string f_Value) {
            f_Value = null;
            if (m_TableInfo == null) {
                return eGRetVal.InternalErrorTableInfo;
            }
            // Positions are 1-based, so the valid range is 1 to Length.
            if (f_ID < 1 || f_ID > m_TableInfo.Length) {
                return eGRetVal.IntReqValueOutOfRange;
            }
            f_Value = m_TableInfo[f_ID - 1];
            return eGRetVal.AllOk;
        }

        public eGRetVal GetTableProperty(string f_Name, out string f_Value) {
            eGRetVal result;
            result = GetItemByName(f_Name, out f_Value);
            if (result != eGRetVal.AllOk) {
                return result;
            }
            //Rozdelim riadok v tvare "AAA|BBB" na "AAA" a "BBB"
            string[] arr = null;
            // | character is delimiter
            arr = f_Value.Split('|');
            f_Value = null;
            if (arr.Length != 2) {
                return eGRetVal.UnknownVariable;
            }
            f_Value = arr[1];
            return eGRetVal.AllOk;
        }

        public eGRetVal GetTableProperty(string f_Name, out int f_nValue) {
            string Value;
            f_nValue = 0;
            eGRetVal RetVal = GetTableProperty(f_Name, out Value);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            try {
                // Any parse exception, such as a formula text or an overflow, is reported as
                // InvalidValue.
                f_nValue = Int32.Parse(Value);
            } catch {
                return eGRetVal.InvalidValue;
            }
            return eGRetVal.AllOk;
        }

        public eGRetVal GetTableProperty(string f_Name, out int f_nValue, int f_nReferenceValue) {
            // Wraps the fixed number in GetIntValueExt and reuses the formula-aware overload.
            return GetTableProperty(f_Name, out f_nValue, new GetIntValueExt(f_nReferenceValue));
        }

        public eGRetVal GetTableProperty(string f_Name, out int f_nValue, IGetValueByType f_Reference) {
            string Value;
            eGRetVal RetVal = GetTableProperty(f_Name, out Value);
            if (RetVal != eGRetVal.AllOk) {
                f_nValue = 0;
                return RetVal;
            }
            // Accepts either a plain integer or a formula, since the whole text after '|', commas
            // included, reaches ProcessVariableValue.
            return ProcessVariableValue(Value, out f_nValue, f_Reference);
        }

        public eGRetVal GetTableProperty(string f_Name, out bool f_bValue) {
            f_bValue = false;
            string Value;
            eGRetVal RetVal = GetTableProperty(f_Name, out Value);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            try {
                // Exceptions from the boolean conversion are reported as InvalidValue.
                f_bValue = InOutConvNumTxt.IsTrue(Value);
            } catch {
                return eGRetVal.InvalidValue;
            }
            return eGRetVal.AllOk;
        }

        public eGRetVal GetTableProperty(string f_Name, out bool f_bValue, IGetValueByType f_Reference) {
            f_bValue = false;
            string Value;
            eGRetVal RetVal = GetTableProperty(f_Name, out Value);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            return ProcessVariableCondition(Value, out f_bValue, f_Reference);
        }

        public eGRetVal GetTableValueCfg(string f_ItemName, out string f_ValuesList, out DataTypes f_DataType) {
            string HeaderName;
            f_DataType = DataTypes.Unknown;
            eGRetVal RetVal = GetItemByName(f_ItemName, out f_ValuesList);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }

            // The line must have three '|' parts; the header is discarded and the Cfg list and
            // decoded type are returned.
            return SplitTableLineListToCfg(f_ValuesList, out HeaderName, out f_ValuesList, out f_DataType);
        }

        public eGRetVal GetTableValueCfg(string f_ItemName, string f_ValueType, out int f_Value) {
            DataTypes DataType;
            string Cfg;
            f_Value = 0;
            eGRetVal RetVal = GetTableValueCfg(f_ItemName, out Cfg, out DataType);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }

            // Picks one Key=Value entry out of the item's Cfg list and parses it as an int.
            return SplitDataCfg(Cfg, f_ValueType, out f_Value);
        }

        public eGRetVal GetTableValueCfg(string f_ItemName, string f_ValueType, out int f_Value, IGetValueByType f_Reference) {
            DataTypes DataType;
            string Cfg;
            f_Value = 0;
            eGRetVal RetVal = GetTableValueCfg(f_ItemName, out Cfg, out DataType);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }

            return SplitDataCfg(Cfg, f_ValueType, out f_Value, f_Reference);
        }

        public eGRetVal GetTableValueCfg(string f_ItemName, string f_ValueType, out uint f_Value) {
            DataTypes DataType;
            string Cfg;
            f_Value = 0;
            eGRetVal RetVal = GetTableValueCfg(f_ItemName, out Cfg, out DataType);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            return SplitDataCfg(Cfg, f_ValueType, out f_Value);
        }

        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out string f_Value) {
            f_Value = null;
            // Finds Key=Value in a comma list. For example, "Min=1,Max=9" with key "Max" gives
            // "9". The key must start the list or follow a comma, so "Max" does not match inside
            // "TMax=".
            if (String.IsNullOrEmpty(f_Cfg) || String.IsNullOrEmpty(f_ValueType)) {
                return eGRetVal.InvalidInputZeroData;
            }
            f_ValueType = f_ValueType + "=";
            int Index;
            if (f_Cfg.StartsWith(f_ValueType)) {
                Index = 0;
            } else {
                f_ValueType = "," + f_ValueType;
                Index = f_Cfg.IndexOf(f_ValueType);
            }
            if (Index < 0) {
                return eGRetVal.InvalidValue;
            }
            // A value runs to the next comma, so values taken from a Cfg list never contain commas
            // and never reach the min, formula, max form of ProcessVariableValue.
            f_Cfg = f_Cfg.Substring(Index + f_ValueType.Length);
            Index = f_Cfg.IndexOf(',');
            // "Max=,…" is an empty value and is refused, but a trailing "Max=" returns an empty
            // string with AllOk.
            if (Index == 0) {
                return eGRetVal.InvalidValue;
            }
            if (Index > 0) {
                f_Cfg = f_Cfg.Substring(0, Index);
            }
            f_Value = f_Cfg;
            return eGRetVal.AllOk;
        }

        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out int f_Value) {
            f_Value = 0;
            eGRetVal RetVal = SplitDataCfg(f_Cfg, f_ValueType, out string Value);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            try {
                f_Value = Int32.Parse(Value);
                return eGRetVal.AllOk;
            } catch {
                return eGRetVal.InvalidValue;
            }
        }

        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out int f_Value, IGetValueByType f_Reference) {
            eGRetVal RetVal = SplitDataCfg(f_Cfg, f_ValueType, out string Value);
            if (RetVal != eGRetVal.AllOk) {
                f_Value = 0;
                return RetVal;
            }
            return ProcessVariableValue(Value, out f_Value, f_Reference);
        }

        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out uint f_Value) {
            f_Value = 0;
            eGRetVal RetVal = SplitDataCfg(f_Cfg, f_ValueType, out string Value);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            try {
                f_Value = System.UInt32.Parse(Value);
                return eGRetVal.AllOk;
            } catch {
                return eGRetVal.InvalidValue;
            }
        }

        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out decimal f_Value) {
            f_Value = 0;
            eGRetVal RetVal = SplitDataCfg(f_Cfg, f_ValueType, out string Value);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            // The decimal result code comes straight from IntStrToDecNum.
            return InOutConvNumTxt.IntStrToDecNum(Value, out f_Value);
        }

        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out bool f_Value) {
            f_Value = false;
            eGRetVal RetVal = SplitDataCfg(f_Cfg, f_ValueType, out string Value);
            if (RetVal == eGRetVal.AllOk) {
                // The boolean is converted only when the lookup succeeded; otherwise it stays
                // false and the lookup code is returned.
                f_Value = InOutConvNumTxt.IsTrue(Value);
            }
            return RetVal;
        }

        public static eGRetVal SplitDataCfg(string f_Cfg, string f_ValueType, out bool f_Value, IGetValueByType f_Reference) {
            f_Value = false;
            eGRetVal RetVal = SplitDataCfg(f_Cfg, f_ValueType, out string Value);
            if (RetVal != eGRetVal.AllOk) {
                return RetVal;
            }
            // The value is evaluated as a comparison expression against the reference values.
            return ProcessVariableCondition(Value, out f_Value, f_Reference);
        }

        //$1,1*$MaxDoc+1,100       jedne 						ok
        //$1,99*$MaxDoc-1,100    	posledny +/-	 			ok
        //$1,1*$MaxDoc+1,100    	jedne 						ok
        //$1,0*$MaxDoc+1,100     	nuluje 						ok
        //$1,1*$MaxDoc+1,100 vsade 	spravny posledny +/-     	ok
        //pre oba
        public static eGRetVal ProcessVariableValue(string StrValue, out int f_nValue, IGetValueByType f_Reference) {
            try {
                // Text without '*' or '$' is a plain integer, so a literal "-5" is accepted here.
                if (StrValue.IndexOfAny(new[] { '*', '$' }) < 0) { //Ak je to normalne ciselne cislo
                    f_nValue = Int32.Parse(StrValue);
                    return eGRetVal.AllOk;
                }
                // Comma parts select the form: formula; min, formula; or min, formula, max. Other
                // counts are refused.
                string[] Param = StrValue.Split(new[] { ',' });
                int minValue;
                int maxValue;
                switch (Param.Length) {
                    case 1:// specified formula with no limitaions
                        StrValue = Param[0];
                        minValue = 0;
                        maxValue = 0;
                        break;
                    case 2:// specified minumum value + formula
                        StrValue = Param[1];
                        minValue = Int32.Parse(Param[0]);
                        maxValue = 0;
                        break;
                    case 3:// specified minimum value + formula + maximum value
                        StrValue = Param[1];
                        minValue = Int32.Parse(Param[0]);
                        maxValue = Int32.Parse(Param[2]);
                        break;
                    default:
                        f_nValue = 0;
                        return eGRetVal.InvalidValue;
                }

                if (StrValue.Length < 1) {
                    f_nValue = 0;
                    return eGRetVal.InvalidValue;
                }

                // '+' is noted before splitting on both signs. A single offset is added when '+'
                // appears and subtracted otherwise; "a+b-c" gives three parts and is refused.
                bool formHasPlus = StrValue.IndexOf('+') >= 0;
                Param = StrValue.Split(new[] { '+', '-' });
                // A leading sign leaves the first part empty, so "-5*" or "+$X" is refused.
                if (Param.Length < 1 || String.IsNullOrEmpty(Param[0])) {
                    f_nValue = 0;
                    return eGRetVal.InvalidValue;
                }
                if (Param.Length > 2) {
                    f_nValue = 0;
                    return eGRetVal.InvalidValue;
                }

                StrValue = Param[0];
                // The base term may be "*" (the reference's default value), "$Name", "N*$Name",
                // "N*" (N times the default) or a literal integer.
                if (StrValue == "*") {
                    f_nValue = f_Reference.GetValue();
                } else if (StrValue[0] == '$') {
                    f_nValue = f_Reference.GetValue(StrValue.Substring(1));
                } else if (StrValue.Contains("*$")) {
                    string[] SubParams = StrValue.Split(new[] { '*' });
                    f_nValue = (Int32.Parse(SubParams[0]) * f_Reference.GetValue(SubParams[1].Substring(1)));
                } else if (StrValue.EndsWith("*", StringComparison.Ordinal)) {
                    StrValue = StrValue.Remove(StrValue.Length - 1);
                    f_nValue = Int32.Parse(StrValue) * f_Reference.GetValue();
                } else {
                    f_nValue = Int32.Parse(StrValue);
                }

                // The sign check runs before the offset, so "$X-5" with X=3 yields -2 and is
                // accepted.
                if (f_nValue < 0) {
                    return eGRetVal.InvalidValue;
                }

                if (Param.Length == 2) {
                    if (formHasPlus) {
                        f_nValue += Int32.Parse(Param[1]);
                    } else {
                        f_nValue -= Int32.Parse(Param[1]);
                    }
                }

                // Zero or negative limits mean no limit; the max is applied first, so the min wins
                // when it is larger. For example, "1,2*$MaxDoc+1,100" with MaxDoc 60 gives 121,
                // which is clamped to 100.
                if (maxValue > 0 && f_nValue > maxValue) {
                    f_nValue = maxValue;
                }

                if (minValue > 0 && f_nValue < minValue) {
                    f_nValue = minValue;
                }
                return eGRetVal.AllOk;
            } catch {
                f_nValue = 0;
                return eGRetVal.InvalidValue;
            }
        }

        /// <summary>
        /// Without '$', or without a reference, the text is read as a plain boolean. Otherwise it
        /// is a list of comparisons joined only by '&amp;' or only by '|'.
        /// </summary>
        public static eGRetVal ProcessVariableCondition(string StrValue, out bool f_bValue, IGetValueByType f_Reference) {
            try {
                if (String.IsNullOrEmpty(StrValue) || StrValue.IndexOf('$') < 0 || f_Reference == null) {
                    f_bValue = InOutConvNumTxt.IsTrue(StrValue);
                    return eGRetVal.AllOk;
                }

                const char ANDOp = '&';
                const char OROp = '|';
                const char MoreThanOp = '>';
                const char LessThanOp = '<';
                var retVal = (bool?)null;

                bool usingAndOps = StrValue.IndexOf(ANDOp) >= 0;
                bool usingOrOps = StrValue.IndexOf(OROp) >= 0;
                // Mixing '&' and '|' is refused, because the fold below uses one operator for the
                // whole list.
                if (usingOrOps && usingAndOps) {//nemoze tam byt oboje.Na to je ocakavany iny algoritmus
                    f_bValue = false;
                    return eGRetVal.InvalidValue;
                }

                var conditionStrs = StrValue.Split(new[] { OROp, ANDOp });//"1<$MinDopl&2>$3|$4<=$5"  "$MaxDoc=1" 
                foreach (var cond in conditionStrs) {
                    if (String.IsNullOrEmpty(cond)) {
                        continue;
                    }
                    try {
                        bool moreThanOp = cond.IndexOf(MoreThanOp) >= 0;//>
                        bool lessThanOp = cond.IndexOf(LessThanOp) >= 0;//<
                        // '=' makes '>' and '<' inclusive; '=' alone means equality. Empty split
                        // parts are dropped, so "$MaxDoc>=5" gives two operands, and with MaxDoc 5
                        // it is true.
                        bool orEqualOp = cond.IndexOf('=') >= 0;//=
                        var condParams = cond.Split(new[] { LessThanOp, MoreThanOp, '=' }, StringSplitOptions.RemoveEmptyEntries);
                        // A comparison without exactly two operands is skipped; the inner catch
                        // also skips one that fails to parse, so neither affects the result.
                        if (condParams.Length != 2) {
                            continue;
                        }
                        condParams[0] = condParams[0].Trim();
                        condParams[1] = condParams[1].Trim();
                        int par1;
                        if (condParams[0].StartsWith("$", StringComparison.Ordinal)) {
                            par1 = f_Reference.GetValue(condParams[0].Substring(1));
                        } else {
                            par1 = Int32.Parse(condParams[0]);
                        }

                        int par2;
                        if (condParams[1].StartsWith("$", StringComparison.Ordinal)) {
                            par2 = f_Reference.GetValue(condParams[1].Substring(1));
                        } else {
                            par2 = Int32.Parse(condParams[1]);
                        }
                        bool oneResult;
                        if (moreThanOp) {
                            oneResult = orEqualOp ? par1 >= par2 : par1 > par2;
                        } else if (lessThanOp) {
                            oneResult = orEqualOp ? par1 <= par2 : par1 < par2;
                        } else {
                            oneResult = par1 == par2;
                        }

                        // The first evaluated comparison seeds the result; later ones are combined
                        // with AND or OR.
                        if (retVal == null) {
                            retVal = (oneResult);
                        } else {
                            retVal = usingAndOps ? (oneResult ? retVal : false) : (oneResult ? true : retVal);
                        }

                    } catch {}
                }
                // When no comparison could be evaluated, the result is InvalidValue with false.
                if (retVal != null) {
                    f_bValue = retVal.Value;
                    return eGRetVal.AllOk;
                }
            } catch {}
            f_bValue = false;
            return eGRetVal.InvalidValue;
        }

        public bool IsOpen {
            get { return m_TableInfo != null; }
        }

        public int Count {
            get {
                // -1 distinguishes "not loaded" from an empty table; the count includes blank and
                // marker lines.
                if (m_TableInfo == null) {
                    return -1;
                }
                return m_TableInfo.Length;
            }
        }

        public bool GetFirstTableValueCfg(IGetValueByType f_RefValues, out string f_HeaderName, out string f_ValuesList, out DataTypes f_DataType) {
            // Resets the shared cursor, so a new iteration on the same instance restarts any
            // iteration already in progress.
            m_CurrentPosition = 0;
            return GetNextTableValueCfg(f_RefValues, out f_HeaderName, out f_ValuesList, out f_DataType);
        }

        public bool GetNextTableValueCfg(IGetValueByType f_RefValues, out string f_HeaderName, out string f_ValuesList, out DataTypes f_DataType) {
            f_DataType = DataTypes.Unknown;
            f_HeaderName = null;
            f_ValuesList = null;

            if (m_TableInfo == null) {
                return false;
            }
            // Skips lines that are not three-part items, such as blanks, markers and properties,
            // and items whose Condition entry is false. An item with no Condition, or with one
            // that cannot be evaluated, is returned. A null line ends the iteration.
            while (m_CurrentPosition < m_TableInfo.Length) {
                m_CurrentPosition++;
                eGRetVal RetVal = GetItemByPos(m_CurrentPosition, out f_ValuesList);
                if (RetVal != eGRetVal.AllOk) {
                    return false;
                }

                RetVal = SplitTableLineListToCfg(f_ValuesList, out f_HeaderName, out f_ValuesList, out f_DataType);
                switch (RetVal) {
                    case eGRetVal.AllOk:
                        {
                            RetVal = SplitDataCfg(f_ValuesList, "Condition", out bool retBool, f_RefValues);
                            if (RetVal == eGRetVal.AllOk) {
                                if (retBool == false) {
                                    continue;
                                }
                            }
                            return true;
                        }
                    case eGRetVal.UnknownVariable:
                        continue;
                    default: return false;
                }
            }
            return false;
        }

        static eGRetVal SplitTableLineListToCfg(string f_Line, out string f_HeaderName, out string f_CfgValueList, out DataTypes f_DataType) {
            f_HeaderName = null;
            f_CfgValueList = null;
            f_DataType = DataTypes.Unknown;
            if (f_Line == null) {
                return eGRetVal.InvalidInputZeroData;
            }
            string[] arr;
            // | character is delimiter
            arr = f_Line.Split('|');
            // The header is set even when the line is not a three-part item.
            f_HeaderName = arr[0];
            f_CfgValueList = null;
            if (arr.Length != 3) {
                return eGRetVal.UnknownVariable;
            }
            f_CfgValueList = arr[2];
            f_DataType = DecodeDataType(arr[1]);
            return eGRetVal.AllOk;
        }

        public static DataTypes DecodeDataType(string f_DataTypeText) {
            // Matching is exact and case-sensitive; any other code gives Unknown.
            switch (f_DataTypeText) {
                case "ID": return DataTypes.ID;
                case "IP": return DataTypes.IP;
                case "BC": return DataTypes.BarCode;
                case "Date": return DataTypes.Date;
                case "Time": return DataTypes.Time;
                case "Num": return DataTypes.Number;
                case "Str": return DataTypes.String;
                case "bool": return DataTypes.Bool;
                case "Subst": return DataTypes.SubstituteTexts;
                case "ListID": return DataTypes.ListID;
                case "List": return DataTypes.ItemList;
                case "KeyNum": return DataTypes.ProgKeyNumber;
                case "Stock": return DataTypes.Stock;
            }
            return DataTypes.Unknown;
        }

        #region IDisposable Members

        public void Dispose() {
            // Only clears the loaded table, exactly as Close does.
            Close();
        }

        #endregion IDisposable Members
    }
}
