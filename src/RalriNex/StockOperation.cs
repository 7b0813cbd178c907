/*
 * Wraps a numeric stock field so that a value can carry a stock operator: a leading '-' marks a
 * negative set, and a trailing '+' or '-' marks adding to or removing from stock. SetStokOperation
 * strips these characters and records the kind in m_StockType. The inherited number handling
 * parses what is left, and the Get methods put the same operator back around the base output.
 * m_StockType is shared between parsing and output, so output always reflects the operator of the
 * last value set.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <remarks>
    /// . for Constants (Prices)
    ///  = Value is to be used in the first operation, discarding the stock value (stock value = 0).
    ///  + Add Value to Stock.
    ///  - Subtract Value from Stock.
    /// . for For Departments, Fixed Programming Keys and Flexible Programming Keys
    ///  = Discarding the eventual stock value.
    ///  + Increment the stock value by 1.
    ///  - Decrement the stock value by 1.
    /// count to the end Technology Map
    /// ** GetPosition skipped because no register us configured like that
    /// </remarks>
    [DebuggerDisplay("Number{DispROflg, nq}: {EcrHeader, nq} = {GetDataForEcr(), nq}{DispFixFlg, nq}")]
    internal sealed class StockOperation : NumberDataHeadItem
    {
        /// <summary>
        /// These are the operator kinds. On output, SetNegative puts its sign in front, the two
        /// stock kinds put their sign behind, and SetPositive adds nothing.
        /// </summary>
        private enum StockType
        {
            SetPositive,
            SetNegative,
            AddToStock,
            RemoveFromStock
        }

        /// <summary>
        /// Written by SetStokOperation and read by every Get method. It is not readonly because
        /// each parse replaces it.
        /// </summary>
        private StockType m_StockType;
        private readonly String m_StringSeparator;

        /// <remarks>"Len","Prec","Sign"</remarks>
        public StockOperation(InOutConvNumTxt f_NumConv, String f_StringSeparator, String f_CfgString)
            : base(f_NumConv, f_CfgString)
        {
            // Until a value with an operator is parsed, output carries no operator.
            m_StockType = StockType.SetPositive;

            // The separator is kept only when the UseStrSep flag reads true; otherwise user output
            // is unwrapped even if a separator is passed in.
            TableInfo.SplitDataCfg(f_CfgString, "UseStrSep", out bool f_UseStrSep);

            if (f_UseStrSep == false)
            {
                m_StringSeparator = null;
            }
            else
            {
                m_StringSeparator = f_StringSeparator;
            }
        }




        /// <summary>Remove the opration character from the begining/end of string,
        ///  set also the correct Stock operation type</summary>
        /// <param name="f_StockValueOperation">Input number with the operation operator ex: 10+</param>
        /// <param name="f_NumValue">will contain the value in internal format withou the opratrion code ex: 10</param>
        private eGRetVal SetStokOperation(String f_StockValueOperation, out String f_NumValue)
        {
            f_NumValue = f_StockValueOperation;
            // Empty input passes with nothing stripped, and m_StockType is left as it was.
            if (String.IsNullOrEmpty(f_StockValueOperation)) return eGRetVal.AllOk;

            // A leading '+' or '-' is consumed first; any other first character leaves the string
            // as is and sets SetPositive.
            switch (f_NumValue[0])
            {
                case '+':
                    m_StockType = StockType.SetPositive;
                    f_NumValue = f_NumValue.Remove(0, 1);
                    break;
                case '-':
                    m_StockType = StockType.SetNegative;
                    f_NumValue = f_NumValue.Remove(0, 1);
                    break;
                default:
                    m_StockType = StockType.SetPositive;
                    break;
            }

            // A lone '+' or '-' leaves nothing to parse, so for example "-" fails here.
            if (String.IsNullOrEmpty(f_NumValue)) return eGRetVal.InvalidInputDataType;

            switch (f_NumValue[f_NumValue.Length - 1])
            {
                case '+':
                    // A trailing operator is allowed only after a positive or absent leading sign:
                    // "10+" becomes AddToStock with "10", and "+10-" becomes RemoveFromStock with
                    // "10", but "-10+" is rejected.
                    if (m_StockType != StockType.SetPositive) return eGRetVal.InvalidInputDataType;
                    m_StockType = StockType.AddToStock;
                    f_NumValue = f_NumValue.Remove(f_NumValue.Length - 1);
                    break;
                case '-':
                    if (m_StockType != StockType.SetPositive) return eGRetVal.InvalidInputDataType;
                    m_StockType = StockType.RemoveFromStock;
                    f_NumValue = f_NumValue.Remove(f_NumValue.Length - 1);
                    break;
                // A trailing '=' is removed without changing the kind, so "10=" ends as
                // SetPositive with "10", and the '=' is not written back on output.
                case '=':
                    f_NumValue = f_NumValue.Remove(f_NumValue.Length - 1);
                    break;
            }

            // Catches input such as "+=" or "--" where both ends were operators and no digits
            // remain.
            if (String.IsNullOrEmpty(f_NumValue)) return eGRetVal.InvalidInputDataType;
            return eGRetVal.AllOk;
        }


        public override eGRetVal SetDataFromUser(String f_UserValue)
        {
            if (String.IsNullOrEmpty(f_UserValue))
            {
                // An empty entry falls back to the configured default, which then goes through the
                // same operator parsing.
                if (m_Default != null)
                {
                    f_UserValue = m_Default;
                }
            }
            eGRetVal retVal = SetStokOperation(f_UserValue, out String f_NumValue); // remove the first and last '=', '-', '+' characters
            // Errors are reported against the original text including the operator, not the
            // stripped number.
            if (retVal != eGRetVal.AllOk)
                return SetErrorTextInvalidData(retVal, f_UserValue);

            retVal = base.SetDataFromUser(f_NumValue); // call again but for the number - operation characters removed
            if (retVal == eGRetVal.AllOk) return eGRetVal.AllOk;
            return SetErrorTextInvalidData(retVal, f_UserValue);
        }

        public override void SetDataFromEcr(String f_EcrValue)
        {
            // The result is not checked, so whatever text remains after stripping is handed to the
            // base parser.
            SetStokOperation(f_EcrValue, out String f_NumValue);
            base.SetDataFromEcr(f_NumValue);
        }

        public override string GetDataForEcr()
        {
            // Rebuilds the operator around the base number: with base "10", AddToStock yields
            // "10+", RemoveFromStock yields "10-", and SetNegative yields "-10".
            switch (m_StockType)
            {
                case StockType.AddToStock:
                    return base.GetDataForEcr() + "+";
                case StockType.RemoveFromStock:
                    return base.GetDataForEcr() + "-";
                case StockType.SetNegative:
                    return "-" + base.GetDataForEcr();
                case StockType.SetPositive:
                default:
                    return base.GetDataForEcr();
            }
        }

        public override string GetDataForUser()
        {
            // The separator wraps the whole value together with its operator; for example,
            // separator X with RemoveFromStock and base 10 gives X10-X.
            switch (m_StockType)
            {
                case StockType.AddToStock:
                    if (String.IsNullOrEmpty(m_StringSeparator)) return base.GetDataForUser() + "+";
                    return m_StringSeparator + base.GetDataForUser() + "+" + m_StringSeparator;
                case StockType.RemoveFromStock:
                    if (String.IsNullOrEmpty(m_StringSeparator)) return base.GetDataForUser() + "-";
                    return m_StringSeparator + base.GetDataForUser() + "-" + m_StringSeparator;
                case StockType.SetNegative:
                    if (String.IsNullOrEmpty(m_StringSeparator)) return "-" + base.GetDataForUser();
                    return m_StringSeparator + "-" + base.GetDataForUser() + m_StringSeparator;
                case StockType.SetPositive:
                default:
                    if (String.IsNullOrEmpty(m_StringSeparator)) return base.GetDataForUser();
                    return m_StringSeparator + base.GetDataForUser() + m_StringSeparator;
            }
        }

        public override void GetDataForUser(StringBuilder f_OutputSting)
        {
            // Same layout as the string overload: the separator is written once before and once
            // after the operator and number.
            if (!String.IsNullOrEmpty(m_StringSeparator)) f_OutputSting.Append(m_StringSeparator);
            switch (m_StockType)
            {
                case StockType.AddToStock:
                    f_OutputSting.Append(base.GetDataForUser());
                    f_OutputSting.Append('+');
                    break;
                case StockType.RemoveFromStock:
                    f_OutputSting.Append(base.GetDataForUser());
                    f_OutputSting.Append('-');
                    break;
                case StockType.SetNegative:
                    f_OutputSting.Append('-');
                    f_OutputSting.Append(base.GetDataForUser());
                    break;
                case StockType.SetPositive:
                default:
                    f_OutputSting.Append(base.GetDataForUser());
                    break;
            }
            if (!String.IsNullOrEmpty(m_StringSeparator)) f_OutputSting.Append(m_StringSeparator);
        }
    }
}
