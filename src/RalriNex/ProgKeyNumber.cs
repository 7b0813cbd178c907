using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// * m_ViewValuesForPrinter skipped so not checked
    /// </summary>
    [DebuggerDisplay("Prog. Key Number{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
    internal sealed class ProgKeyNumber : DataHeadItem
    {
        /// <summary>
        /// Written before and after the shown value; null or empty leaves the value bare.
        /// </summary>
        private readonly String m_StringSeparator;
        private readonly ConvertKey m_KeyDef;

        /// <summary>
        ///  .t__text_data__number = [Prog_key]KeyDef<Programming_keyboard_text_data>CD[Tab_Offset]<List>2
        /// </summary>
        public ProgKeyNumber(String f_StringSeparator, String f_CfgString, TableInfo f_TableInfo)
        {
            m_StringSeparator = f_StringSeparator;
            // KeyDef names a table property in the current data file; without it m_KeyDef stays
            // null, so a usable configuration must carry that part.
            if (TableInfo.SplitDataCfg(f_CfgString, "KeyDef", out String tempvalue) == eGRetVal.AllOk)
            {
                // Items with the same data file and definition name share one converter, see
                // Create.
                m_KeyDef = ConvertKey.Create(tempvalue, f_TableInfo);
            }
        }




        public override eGRetVal SetDataFromUser(String f_UserValue)
        {
            // Read-only is checked first, so a read-only item reports that error whatever text is
            // given.
            if (ReadOnly) return SetErrorReadOnly();

            // Text rejected by TextConvert fails before any conversion is tried.
            if (TextConvert.IsInvalidCharacter(f_UserValue)) return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            m_AdvancedErrorMessage = null;
            if (m_KeyDef.ToInternalForm(f_UserValue, out m_DataValue))
            {
                return eGRetVal.AllOk;
            }
            return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
        }

        public override string GetDataForUser()
        {
            m_KeyDef.ToExternalForm(m_DataValue, out String f_TempValue);
            // Example: separator ' and external form QuantityName22 give 'QuantityName22'.
            if (String.IsNullOrEmpty(m_StringSeparator)) return f_TempValue;
            return m_StringSeparator + f_TempValue + m_StringSeparator;
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            // Must produce the same text as the string overload above, appended instead of
            // returned.
            m_KeyDef.ToExternalForm(m_DataValue, out String f_TempValue);
            if (String.IsNullOrEmpty(m_StringSeparator))
            {
                f_OutputSting.Append(f_TempValue);
            }
            else
            {
                f_OutputSting.Append(m_StringSeparator);
                f_OutputSting.Append(f_TempValue);
                f_OutputSting.Append(m_StringSeparator);
            }
        }


        /// <summary>Encapsulated private class that handle the conversion tables</summary>
        /// <remarks>
        /// Tables of this type can have a simple conversion table ex:
        /// <programming_keyboard_text_data  Start="32" Name="OPER1" Text="Оператор1" />
        /// <programming_keyboard_text_data  Start="33" Name="OPER2" Text="Оператор2" />
        /// <programming_keyboard_text_data  Start="34" Name="ORAS"  Text="Город"     />
        /// (1-OPER1, 2-OPER2, 3=ORAS)
        /// Or a key list array with a definition separated by ';' and each entry with following syntax:
        /// (1-96;2-127;5-100;11-7;15-19;29-16;NumSesiuniParticipante-2;105-15;106-14;DepartmentsCount-114;ProductGroupsNames-113;EmployeeNamesUSB-132)
        /// where each entry has 2 or 3 segment separated by ':' 
        /// Name:StartingInternalCode:NumberOfCodes for example «DepartmentsCount:114:1» or
        /// StartingExternalKeyNumber:StartingInternalCode:NumberOfCodes for example «1:127:22» where NumberOfCodes is ended to 1 if missing
        /// 
        /// For simple conversion tables the conversion from internal to internal (ex:'ORAS') is not possible but aditional substitutions table can be uset 
        /// ex: "Table_ORAS:Subst:[ORAS]0;[Seara]1;[Noapte]2" note a lot of test was perform for more complicate variant see 
        /// «t__text_data__substitution = [Subst]Cfg:[ORAS]0;[Seara]1;[Noapte]2» for details
        /// </remarks>
        private sealed class ConvertKey
        {
            /// <summary>
            /// Holds one converter only; items that alternate between two definitions rebuild it on
            /// every switch.
            /// </summary>
            private static ConvertKey s_LastKeyTransform;

            private readonly String[] m_SubstituteList;
            private readonly KeyListEntry[] m_KeyListDefinition;

            public static ConvertKey Create(String f_DefinitionValue, TableInfo f_TableInfo)
            {
                String TableName = f_TableInfo.CurrentDataFileName;

                // The key joins data file name and definition name with a tab, as IdentStr does,
                // so one definition name in two data files gives two converters.
                if (null != s_LastKeyTransform && s_LastKeyTransform.IdentStr == (TableName + "\t" + f_DefinitionValue))
                {
                    return s_LastKeyTransform;
                }

                s_LastKeyTransform = new ConvertKey(f_DefinitionValue, f_TableInfo);
                return s_LastKeyTransform;
            }

            public String IdentStr { get; }

            private ConvertKey(String f_DefinitionName, TableInfo f_TableInfo)
            {
                this.IdentStr = (f_TableInfo.CurrentDataFileName + "\t" + f_DefinitionName);
                // The property may hold a Subst: part, a KeyList part, both or neither; a part for
                // which SplitDataCfg does not return AllOk leaves its field null.
                f_TableInfo.GetTableProperty(f_DefinitionName, out String sTable);
                if (TableInfo.SplitDataCfg(sTable, "Subst:", out String tempvalue) == eGRetVal.AllOk)
                {
                    m_SubstituteList = tempvalue.Split(new char[] { ';' });
                }

                if (TableInfo.SplitDataCfg(sTable, "KeyList", out tempvalue) == eGRetVal.AllOk)
                {
                    // A malformed entry throws inside KeyListEntry, and the exception leaves
                    // Create before s_LastKeyTransform is replaced.
                    m_KeyListDefinition = KeyListEntry.CreateList(tempvalue);
                }
            }


            /// <summary>
            /// convert a string to a internal code if the 'Tom:Subst:' are set then transform using this table else
            /// use the KeyListDefinition th identify the code and convert from External to a internal code
            /// </summary>
            public bool ToInternalForm(String f_InputExternalForm, out String f_OutInternalForm)
            {
                // Substitution is tried before the key list, so a match there wins. The false flag
                // is the only difference from the call in ToExternalForm.
                if (TextConvert.Substitue(f_InputExternalForm, m_SubstituteList, false, 0, out f_OutInternalForm))
                {
                    return true;
                }
                if (m_KeyListDefinition == null) return false;

                // Entries are tried in list order and the first match wins. Example: with
                // Key:10:20 listed before Key1:50:5, Key12 matches the first entry as number 12
                // and gives 12 - 1 + 10 = 21.
                foreach (KeyListEntry f_KeyItem in m_KeyListDefinition)
                {
                    if (f_KeyItem.GetKeyCode(f_InputExternalForm, out int f_InternalNum))
                    {
                        f_OutInternalForm = f_InternalNum.ToString();
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Try to convert a string to a internal code if the 'Tom:Subst:' are set then transform using this table else
            /// try to use the KeyListDefinition the identify the code and convert from External to a internal code
            /// </summary>
            public void ToExternalForm(String f_InputInternalForm, out String f_OutExternalForm)
            {
                // Unmapped input comes back unchanged in four cases: no substitution match, no key
                // list, text that is not a number, or no range holding the code.
                if (TextConvert.Substitue(f_InputInternalForm, m_SubstituteList, true, 0, out f_OutExternalForm))
                {
                    return;
                }
                f_OutExternalForm = f_InputInternalForm;
                if (m_KeyListDefinition == null) return;

                int f_InternalCode;
                // Int32.Parse throws on null, non-numeric or out-of-range text; each of these
                // returns the input unchanged.
                try
                {
                    f_InternalCode = Int32.Parse(f_InputInternalForm);
                }
                catch
                {
                    return;
                }

                foreach (KeyListEntry f_KeyItem in m_KeyListDefinition)
                {
                    if (f_KeyItem.GetKeyName(f_InternalCode, out f_OutExternalForm))
                    {
                        return;
                    }
                }
                // GetKeyName leaves null in the out value on a miss, so the input is put back
                // after the loop.
                f_OutExternalForm = f_InputInternalForm;
            }


            /// <summary>Helper class used to split and identify a 'KeyList' entry</summary>
            /// <remarks>
            /// With this class  the coverting for special value list is possible
            /// the special values are identified by a text name, starting key for this type of code and starting key number
            /// ex: "QuantityName1:1:15;QuantityName2:25:3;QuantityName3:35:4;QuantityName4:45:1"
            /// </remarks>
            [DebuggerDisplay("KeyRange: {KeyName,nq}({FirstKeyNumber}-{LastKeyNumber}) = {FirstKeyCode}-{LastKeyCode}")]
            private sealed class KeyListEntry
            {
                private readonly String KeyName;
                private readonly int FirstKeyNumber;
                private readonly int LastKeyNumber;
                private readonly int FirstKeyCode;
                private readonly int LastKeyCode;

                /// <summary>
                /// Split always yields at least one part, so an empty definition still builds one
                /// entry and fails in its constructor; each ';' part needs at least Name:Code.
                /// </summary>
                public static KeyListEntry[] CreateList(String f_ListDefinition)
                {
                    String[] sArray = f_ListDefinition.Split(new char[] { ';' });
                    KeyListEntry[] dArray = new KeyListEntry[sArray.Length];
                    for (int f_Index = 0; f_Index < sArray.Length; f_Index++)
                    {
                        dArray[f_Index] = new KeyListEntry(sArray[f_Index]);
                    }
                    return dArray;
                }

                public KeyListEntry(String f_KeyDefinition)
                {
                    // Segments are Name:FirstKeyCode[:Count]; a missing code, or a code or count
                    // that is not a number, throws here.
                    String[] f_KeyParam = f_KeyDefinition.Split(new char[] { ':' });

                    KeyName = f_KeyParam[0];
                    FirstKeyCode = Int32.Parse(f_KeyParam[1]);
                    // Count defaults to 1. Example: QuantityName2:25:3 gives numbers 1 to 3 and
                    // codes 25 to 27.
                    int f_Range = f_KeyParam.Length > 2 ? Int32.Parse(f_KeyParam[2]) : 1;
                    if (f_KeyParam.Length > 3)
                    {
                        FirstKeyNumber = Int32.Parse(f_KeyParam[1]);
                    }
                    else
                    {
                        FirstKeyNumber = 1;
                    }
                    // A count of zero or less puts Last below First, so the entry matches nothing.
                    LastKeyNumber = FirstKeyNumber + f_Range - 1;
                    LastKeyCode = FirstKeyCode + f_Range - 1;
                }

                public bool GetKeyCode(String f_KeyName, out int f_KeyCode)
                {
                    // Null input, a suffix that is empty or not a number, or one that overflows
                    // Int32 all land in the empty catch and count as a miss.
                    try
                    {
                        if (f_KeyName.StartsWith(KeyName))
                        {
                            int testkeynum = Int32.Parse(f_KeyName.Substring(KeyName.Length));
                            if (FirstKeyNumber <= testkeynum && testkeynum <= LastKeyNumber)
                            {
                                // Example with QuantityName2:25:3: QuantityName23 gives 3 - 1 + 25
                                // = 27; QuantityName24 is out of range.
                                f_KeyCode = testkeynum - FirstKeyNumber + FirstKeyCode;
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                    f_KeyCode = -1;
                    return false;
                }

                public bool GetKeyName(int f_KeyCode, out String f_KeyName)
                {
                    if (f_KeyCode >= FirstKeyCode && f_KeyCode <= LastKeyCode)
                    {
                        // Inverse of GetKeyCode: code 26 gives QuantityName2 followed by 26 - 25 +
                        // 1 = 2, that is QuantityName22.
                        f_KeyName = KeyName + (f_KeyCode - FirstKeyCode + FirstKeyNumber).ToString();
                        return true;
                    }
                    f_KeyName = null;
                    return false;
                }

                public override String ToString()
                {
                    return base.ToString() + ": " + KeyName +
                        "(" + FirstKeyNumber.ToString() + "-" + LastKeyNumber.ToString() + ") = " +
                        FirstKeyCode.ToString() + "-" + LastKeyCode.ToString();
                }

                public override Int32 GetHashCode()
                {
                    return this.ToString().GetHashCode();
                }

                public override Boolean Equals(Object obj)
                {
                    if (obj is KeyListEntry other)
                    {
                        if (other.KeyName.Equals(this.KeyName, StringComparison.InvariantCultureIgnoreCase) &&
                            other.FirstKeyCode == this.FirstKeyCode &&
                            other.FirstKeyNumber == this.FirstKeyNumber &&
                            other.LastKeyCode == this.LastKeyCode &&
                            other.LastKeyNumber == this.LastKeyNumber)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

    }
}
