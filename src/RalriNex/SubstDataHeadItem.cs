/*
 * Holds a text field whose user-facing words are mapped to stored codes through a ';'-separated
 * substitution list taken from the config. SetDataFromUser maps in the forward direction and
 * GetDataForUser maps back, both through TextConvert.Substitue. The Type setting decides whether a
 * value that cannot be mapped is refused or kept.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <remarks>
    /// The substitution is before syntax control
    /// t__text_data__substitution = [Subst]Cfg:[ABC]AA;[bcd]BB;[СтрокаИ]1
    /// t__text_data__substitution = [Subst]Cfg:[ABC]AA;[bcd]BB&amp;[СтрокаИ];[Цена]PriceHand
    /// 
    /// ViewValuesForPrinter skipped so not checked
    /// </remarks>
    [DebuggerDisplay("Substitution{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
    internal sealed class SubstDataHeadItem : DataHeadItem
    {
        private readonly String m_StringSeparator;
        private readonly int m_MaxLen;
        /// <summary>
        /// Null when the config has no Subst: entry; the list is passed to Substitue as it is.
        /// </summary>
        private readonly String[] m_SubstituteList;
        /// <summary>
        /// When true, input must be mapped by the list. A Type of 1 or an absent Type gives true,
        /// and any other Type value gives false.
        /// </summary>
        private readonly bool m_OneOfList;

        /// <summary>
        /// Constructor only To the Registers 'Constants_and_Settings' ana 'Files_and_Formats' from Technology Map
        /// .t__text_data__substitution = [Subst]Constants_data:[Text_data]CD[Values]M/
        /// </summary>
        public SubstDataHeadItem(String f_StringSeparator, String f_CfgString)
        {
            m_StringSeparator = f_StringSeparator;

            // Zero when Len is absent. Only the forward substitution receives this value; the
            // reverse calls in this class pass 0.
            if (TableInfo.SplitDataCfg(f_CfgString, "Len", out m_MaxLen) != eGRetVal.AllOk) m_MaxLen = 0;
            if (TableInfo.SplitDataCfg(f_CfgString, "Subst:", out String tempvalue) == eGRetVal.AllOk)
            {
                m_SubstituteList = tempvalue.Split(new char[] { ';' });
            }

            if (TableInfo.SplitDataCfg(f_CfgString, "Type", out int stype) == eGRetVal.AllOk)
            {
                m_OneOfList = (stype == 1);
            }
            else
            {
                m_OneOfList = true;
            }
        }


        public override eGRetVal SetDataFromUser(String f_UserValue)
        {
            if (ReadOnly) return SetErrorReadOnly();

            if (TextConvert.IsInvalidCharacter(f_UserValue)) return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

            m_AdvancedErrorMessage = null;
            // m_DataValue receives Substitue's output even when it reports failure. With
            // m_OneOfList false, that output is kept and the call still returns AllOk.
            if (!TextConvert.Substitue(f_UserValue, m_SubstituteList, false, m_MaxLen, out m_DataValue))
            {
                if (m_OneOfList)
                {
                    return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
                }
            }
            return eGRetVal.AllOk;
        }

        public override string GetDataForUser()
        {
            // The true flag runs the list in reverse, turning the stored value back into its user
            // text before the optional wrapping with the separator.
            String back = TextConvert.Substitue(m_DataValue, m_SubstituteList, true, 0);
            if (String.IsNullOrEmpty(m_StringSeparator)) return back;
            return m_StringSeparator + back + m_StringSeparator;
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            if (String.IsNullOrEmpty(m_StringSeparator))
            {
                f_OutputSting.Append(TextConvert.Substitue(m_DataValue, m_SubstituteList, true, 0));
            }
            else
            {
                f_OutputSting.Append(m_StringSeparator);
                f_OutputSting.Append(TextConvert.Substitue(m_DataValue, m_SubstituteList, true, 0));
                f_OutputSting.Append(m_StringSeparator);
            }
        }
    }
}
