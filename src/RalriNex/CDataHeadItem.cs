/*
 * Turns table header items into typed objects that convert one data value between the text a user
 * edits and the form stored for the ECR. CreateHeaderItemClass resolves the user and ECR header
 * names through the table mapping and reads the item's value configuration. CreateItemClass then
 * picks a subclass by data type and applies the shared configuration keys (an "RO" prefix, Empty,
 * Default, DefaultEmpty, Fixed). Each subclass checks input in SetDataFromUser and stores the
 * result in the shared m_DataValue, which GetDataForUser and GetDataForEcr render. A rejected
 * input records the header and the offending value in m_AdvancedErrorMessage. ConvertDataValue
 * builds a temporary item from a definition string for a single conversion.
 */
using System;
using System.Text;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Diagnostics;

namespace Telbetec.RalriNex
{
  /// <summary>
  /// Base of all header items. ReadOnly, IsFixed, Type, the header names and the empty/default
  /// settings have protected setters, so they are filled only by the static factories below; an
  /// item built any other way keeps their default values.
  /// </summary>
  [DebuggerDisplay("HeaderItem{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
  internal abstract class CDataHeadItem
  {
    // item header value
    protected string m_DataValue;
    /// <summary>
    /// Debugger-only helpers that add " RO" and " Fix" markers to the DebuggerDisplay text.
    /// </summary>
    private string DispROflg { get { if (ReadOnly) return " RO"; else return ""; } } // for debugger
    private string DispFixFlg { get { if (IsFixed) return " Fix"; else return ""; } } // for debugger

    /// <summary>
    /// Create the appropriate class for a header item according to it's header and table configuration.
    /// </summary>
    /// <param name="f_Header">The active header - may be the EDF or user header.</param>
    /// <param name="f_TableInfo">The XML with all values of the table itself.</param>
    /// <param name="f_HeaderFromUser">Is the active header the user header?</param>
    /// <param name="f_NumConv">Converting numbers and texts class interface.</param>
    /// <param name="f_StringSeparator">The text character string contour.</param>
    /// <param name="f_RefValues">Referencing other values interface.</param>
    /// <param name="f_DataHeadItemClass">Out - the created class.</param>
    /// <returns>Error code.</returns>
    public static eGRetVal CreateHeaderItemClass(string f_Header, CTableInfo f_TableInfo, bool f_HeaderFromUser, IIOConvNumTxt f_NumConv, string f_StringSeparator, IGetValueByType f_RefValues, out CDataHeadItem f_DataHeadItemClass)
    {
      // RetVal is overwritten by several calls in turn, so only the last assignment on each path
      // decides what the caller gets back.
      eGRetVal RetVal;
      string ValueCfg;
      string UserHeader;
      string EcrHeader;
      eDataTypes DataType; // I know this is no big deal, but lets show what we are doing

      // The caller passed the user label, so the ECR header must be found through the table
      // mapping before the value configuration can be read.
      if (f_HeaderFromUser)
      { // the active header is the user header
        UserHeader = f_Header;
        RetVal = f_TableInfo.GetMapping(f_Header, out EcrHeader, f_HeaderFromUser);
        if (EcrHeader == null)
        { // the user header is not mapped.
          RetVal = f_TableInfo.GetMapping(f_Header, out EcrHeader, f_HeaderFromUser);
          if (EcrHeader != null)
            EcrHeader = null;
          else
            EcrHeader = f_Header;
        }
      }
      else
      {
        // The caller passed the ECR header. The mapping supplies the matching user label, and when
        // there is none the ECR name doubles as the label shown to the user.
        EcrHeader = f_Header;
        RetVal = f_TableInfo.GetMapping(f_Header, out UserHeader, f_HeaderFromUser);
        if (UserHeader == null)
          UserHeader = f_Header;
      }

      // The configuration is always looked up by the ECR header name. The result of the mapping
      // calls above is discarded here, so this lookup alone decides which branch follows.
      RetVal = f_TableInfo.GetTableValueCfg(EcrHeader, out ValueCfg, out DataType);

      if (RetVal != eGRetVal.AllOk)
      { // empty header
        // Fallback when the header has no configuration. The item accepts any text, is writable,
        // not fixed, cannot be emptied and has an empty default. The error code from the
        // configuration lookup is still returned to the caller.
        f_DataHeadItemClass = new CUnknownDataHeadItem();
        f_DataHeadItemClass.Type = DataType;
        f_DataHeadItemClass.ReadOnly = false;
        f_DataHeadItemClass.m_CanBeEmpty = false;
        f_DataHeadItemClass.m_EmptyDefault = false;
        f_DataHeadItemClass.IsFixed = false;
        f_DataHeadItemClass.m_DefaultValue = "";
      }
      else
      { // defined header
        // The "Condition" key is read with f_RefValues, so the condition can depend on other
        // values in the table.
        bool IsConditional;
        RetVal = CTableInfo.SplitDataCfg(ValueCfg, "Condition", out IsConditional, f_RefValues);
        if ((RetVal == eGRetVal.AllOk)&&(!IsConditional)) 
          DataType = eDataTypes.Unknown;
        // do not use else - it is not the same
        RetVal = CreateItemClass(DataType, ValueCfg, f_NumConv, f_StringSeparator, f_RefValues, out f_DataHeadItemClass, f_TableInfo);
      }

      // The header names are assigned after both branches because no item constructor receives
      // them, and the protected setters can only be reached from inside this class.
      f_DataHeadItemClass.UserHeader = UserHeader;
      f_DataHeadItemClass.EcrHeader = EcrHeader;
      return RetVal;
    } // CreateHeaderItemClass

    /// <summary>
    /// Create the appropriate class for a header item according to it's data type and configuration.
    /// </summary>
    /// <param name="DataType">The data type of the item.</param>
    /// <param name="Values">The configuration string of the item.</param>
    /// <param name="f_NumConv">Converting numbers and texts class interface.</param>
    /// <param name="f_StringSeparator">The text character string contour.</param>
    /// <param name="f_RefValues">Referencing other values interface.</param>
    /// <param name="f_DataHeadItemClass">Out - the created class.</param>
    /// <param name="f_TableInfo">The XML with all values of the table itself.</param>
    /// <returns>Error code.</returns>
    public static eGRetVal CreateItemClass(eDataTypes DataType, string Values, IIOConvNumTxt f_NumConv, string f_StringSeparator, IGetValueByType f_RefValues, out CDataHeadItem f_DataHeadItemClass, CTableInfo f_TableInfo)
    {
      // Each data type gets its own subclass, and each constructor reads only the configuration
      // keys it needs. f_RefValues, f_StringSeparator and f_TableInfo may be null when the call
      // comes from ConvertDataValue.
      switch (DataType)
      {
        case eDataTypes.BarCode: f_DataHeadItemClass = new CBarCodeDataHeadItem(f_RefValues, f_StringSeparator, Values); break;
        case eDataTypes.Date: f_DataHeadItemClass = new CDateDataHeadItem(f_StringSeparator, Values); break;
        case eDataTypes.Time: f_DataHeadItemClass = new CTimeDataHeadItem(f_StringSeparator, Values); break;
        case eDataTypes.Bool: f_DataHeadItemClass = new CBoolDataHeadItem(f_NumConv, Values); break;
        case eDataTypes.String: f_DataHeadItemClass = new CStringDataHeadItem(f_RefValues, f_StringSeparator, Values); break;
        case eDataTypes.ID: f_DataHeadItemClass = new CIndexDataHeadItem(f_RefValues, f_NumConv, Values); break;
        case eDataTypes.Number: f_DataHeadItemClass = new CNumberDataHeadItem(f_NumConv, f_StringSeparator, Values); break;
        case eDataTypes.SubstituteTexts: f_DataHeadItemClass = new CSubstDataHeadItem(f_StringSeparator, Values); break;
        case eDataTypes.ItemList: f_DataHeadItemClass = new CListDataHeadItem(f_StringSeparator, Values); break;
        case eDataTypes.ListID: f_DataHeadItemClass = new CIdListDataHeadItem(f_RefValues, f_StringSeparator, Values); break;
        case eDataTypes.IP: f_DataHeadItemClass = new CIP_DataHeadItem(f_StringSeparator, Values); break;
        case eDataTypes.ProgKeyNumber: f_DataHeadItemClass = new CProgKeyNumber(f_StringSeparator, Values, f_TableInfo); break;
        case eDataTypes.Stock: f_DataHeadItemClass = new CStockOperation(f_NumConv, f_StringSeparator, Values); break;
        // Unknown and any unlisted type fall back to the pass-through item, and the method then
        // returns UnknownHeaderItem for it.
        case eDataTypes.Unknown:
        default: f_DataHeadItemClass = new CUnknownDataHeadItem(); break;
      }
      // Read-only is marked by the configuration string starting with "RO", not by a named key.
      // Values must be non-null here.
      f_DataHeadItemClass.ReadOnly = Values.StartsWith("RO");
      f_DataHeadItemClass.Type = DataType;

      string temp;
      // The return codes of these three splits are ignored, so the out fields keep whatever
      // SplitDataCfg writes when a key is missing.
      CTableInfo.SplitDataCfg(Values, "Empty", out f_DataHeadItemClass.m_CanBeEmpty);
      CTableInfo.SplitDataCfg(Values, "Default", out f_DataHeadItemClass.m_DefaultValue);
      // DefaultEmpty makes the ECR default value appear as an empty field to the user.
      // SetDataFromEcr and SetEmptyUserData use it together with m_DefaultValue.
      CTableInfo.SplitDataCfg(Values, "DefaultEmpty", out f_DataHeadItemClass.m_EmptyDefault);
      // A "Fixed" key sets the value right away and marks the item as unchangeable. This runs
      // after the subclass constructor, so the fixed value is not checked against that subclass's
      // limits.
      if (CTableInfo.SplitDataCfg(Values, "Fixed", out temp) == eGRetVal.AllOk)
      {
        f_DataHeadItemClass.m_DataValue = temp;
        f_DataHeadItemClass.IsFixed = true;
      }
      else
        f_DataHeadItemClass.IsFixed = false;

      // The item is still handed out through f_DataHeadItemClass even when the error code is
      // returned.
      if (f_DataHeadItemClass is CUnknownDataHeadItem)
        return eGRetVal.UnknownHeaderItem;
      else
        return eGRetVal.AllOk;
    } // CreateItemClass

    /// <summary>
    /// Convert a ECR/EDF value to a user readable text according to a data definition.
    /// </summary>
    /// <param name="definition">The data definition string.</param>
    /// <param name="num">The number conversion interface.</param>
    /// <param name="value">The value - in/out.</param>
    /// <param name="toECR">Convert from user readable text to ECR value.</param>
    /// <returns>Error code.</returns>
    public static eGRetVal ConvertDataValue(string definition, IIOConvNumTxt num, ref string value, bool toECR)
    {
      // Without a definition there is no data type to decode, so no item is created.
      if (string.IsNullOrEmpty(definition))
        return eGRetVal.InvalidInputMissingData;
      CDataHeadItem TempDataHeadItemClass;
      // The data type is decoded from the text before the first comma, and the whole definition
      // also serves as the configuration. No string separator, reference values or table are
      // given, so string-like results come back without border characters.
      eGRetVal RetVal = CreateItemClass(CTableInfo.DecodeDataType(definition.Split(',')[0]), definition, num, null, null, out TempDataHeadItemClass, null);
      if (RetVal != eGRetVal.AllOk)
        return RetVal;
      // User to ECR: the user text is checked first, then the stored form is read back. value is
      // replaced whatever SetDataFromUser returned, and the returned code carries that outcome.
      if (toECR)
      {
        RetVal = TempDataHeadItemClass.SetDataFromUser(value);
        value = TempDataHeadItemClass.GetDataForEcr();
      }
      else
      {
        // ECR to user: SetDataFromEcr returns no status, so this direction always reports the
        // AllOk from CreateItemClass.
        TempDataHeadItemClass.SetDataFromEcr(value);
        value = TempDataHeadItemClass.GetDataForUser();
      }
      return RetVal;
    } // ConvertDataValue

    /// <summary>
    /// Get the Header value.
    /// </summary>
    public string EcrHeader { get; protected set; }

    /// <summary>
    /// Get the header label for the user.
    /// </summary>
    public string UserHeader { get; protected set; }

    /// <summary>
    /// Get the type of the data inthis class.
    /// </summary>
    public eDataTypes Type { get; protected set; }

    /// <summary>
    /// Get, or Set the Read-Only flag. (SetFromEDF does not respect RO)
    /// </summary>
    public bool ReadOnly { get; protected set; }

    /// <summary>
    /// Is a fixed (=no changes) data item?
    /// </summary>
    public bool IsFixed { get; protected set; }

    /// <summary>
    /// Can have the "empty" value?
    /// </summary>
    public bool CanBeEmpty { get { return m_CanBeEmpty; } }
    protected bool m_CanBeEmpty;

    /// <summary>
    /// When the ECR value is equal to the default -> show as empty.
    /// </summary>
    protected bool m_EmptyDefault;

    /// <summary>
    /// The default value (ECR only).
    /// </summary>
    protected string m_DefaultValue;

    /// <summary>
    /// The base class treats EDF input like ECR input and does not check ReadOnly, as noted on the
    /// ReadOnly property.
    /// </summary>
    public virtual eGRetVal SetDataFromEDF(string f_UserValue) { SetDataFromEcr(f_UserValue); return eGRetVal.AllOk; }
    public abstract eGRetVal SetDataFromUser(string f_UserValue);
    public virtual void GetDataForUser(StringBuilder f_OutputSting) { f_OutputSting.Append(GetDataForUser()); }
    public abstract string GetDataForUser();
    /// <summary>
    /// When DefaultEmpty is set and the ECR sends exactly the default, the user sees an empty
    /// value. Example: default "0" with DefaultEmpty, ECR "0" gives "", ECR "5" gives "5".
    /// </summary>
    public virtual void SetDataFromEcr(string f_EcrValue) 
    {
      if (m_EmptyDefault && string.Equals(m_DefaultValue, f_EcrValue))
        m_DataValue = string.Empty;
      else
        m_DataValue = f_EcrValue;
    }
    /// <summary>
    /// The reverse of SetDataFromEcr. An empty user entry is refused (false) unless Empty is
    /// configured. With DefaultEmpty the default is stored, so with default "0" the ECR receives
    /// "0" again, and without it the empty string is stored.
    /// </summary>
    public virtual bool SetEmptyUserData() { if (!m_CanBeEmpty) return false; if (m_EmptyDefault) m_DataValue = m_DefaultValue; else m_DataValue = ""; return true; }
    /// <summary>
    /// Subclasses that keep m_DataValue in a different form than the ECR expects (see
    /// CNumberDataHeadItem) override this.
    /// </summary>
    public virtual string GetDataForEcr() { return m_DataValue; }
    public string GetAdvancedErrorMessage()
    {
      return m_AdvancedErrorMessage;
    }
    /// <summary>
    /// The message holds only the user label. Subclasses call this first in SetDataFromUser, so a
    /// read-only item keeps its value.
    /// </summary>
    public eGRetVal SetErrorReadOnly()
    {
      m_AdvancedErrorMessage = UserHeader;
      return eGRetVal.CanNotSetReadOnlyValue;
    } // SetErrorReadOnly
    /// <summary>
    /// Builds the text GetAdvancedErrorMessage returns and passes the error code through, so
    /// callers can return it directly. Example: header "Price", value "abc" gives "Price = abc",
    /// while zero data or an empty value gives just "Price".
    /// </summary>
    protected eGRetVal SetErrorTextInvalidData(eGRetVal f_ErrorType, string f_DataValue)
    {
      if ((f_ErrorType == eGRetVal.InvalidInputZeroData)||(string.IsNullOrEmpty(f_DataValue)))
        m_AdvancedErrorMessage = UserHeader;
      else
        m_AdvancedErrorMessage = UserHeader + " = " + f_DataValue;
      return f_ErrorType;
    } // SetErrorTextInvalidData
    /// <summary>
    /// Public form for outside callers. It reports the current displayed value under the generic
    /// AnyError code and discards the returned code.
    /// </summary>
    public void SetErrorTextInvalidData()
    {
      SetErrorTextInvalidData(eGRetVal.AnyError, GetDataForUser());
    } // SetErrorTextInvalidData
    /// <summary>
    /// Cleared by the subclasses after a successful SetDataFromUser and set by the error helpers
    /// above.
    /// </summary>
    protected string m_AdvancedErrorMessage;
    /// <summary>
    /// Base items cannot take new limits. Index and number items override this to check the current
    /// value against changed limits.
    /// </summary>
    public virtual eGRetVal ChangeConfigValues(string f_NewConfigValues, IGetValueByType f_RefValues)
    {
      return eGRetVal.NotSupportedOperation;
    } // ChangeConfigValues
  } // CDataHeadItem

  /// <summary>
  /// Holds a boolean as the decimal text of the byte that the converter produces.
  /// </summary>
  [DebuggerDisplay("Bool{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
  internal class CBoolDataHeadItem : CDataHeadItem
  {
    /// <summary>
    /// Conversion interface used to parse the user text.
    /// </summary>
    private IIOConvNumTxt m_NumConv;
    //===============================================================================
    // Construction & Destruction
    //===============================================================================
    public CBoolDataHeadItem(IIOConvNumTxt f_NumConv, string f_CfgString)
    {
      m_NumConv = f_NumConv;
    } // Constructor
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    { // Here comes only the 0 or 1 value from the user form 
      // Every writable subclass starts SetDataFromUser with this check, so a read-only item
      // refuses user input before any parsing.
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      byte TmpData;
      // The converter decides which texts count as true or false. On failure m_DataValue is left
      // unchanged.
      eGRetVal RetVal = m_NumConv.BoolStrToByte(f_UserValue, out TmpData);
      if (RetVal != eGRetVal.AllOk) return SetErrorTextInvalidData(RetVal, f_UserValue); // do not accept any invalid data
      // The stored value is the byte written as a number, so it is "0" or "1" when the converter
      // yields those bytes.
      m_DataValue = TmpData.ToString();
      return RetVal;
    } // SetDataFromUser
    /// <summary>
    /// Shown without border characters, unlike string-like items.
    /// </summary>
    public override string GetDataForUser()
    {
      return m_DataValue;
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      f_OutputSting.Append(m_DataValue);
    } // GetDataForUser
  } // CBoolDataHeadItem

  /// <summary>
  /// Free text with an optional length limit. Input is cut to length, not rejected.
  /// </summary>
  [DebuggerDisplay("String{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue} ({m_MaxLen}){DispFixFlg, nq}")]
  internal class CStringDataHeadItem : CDataHeadItem
  {
    //===============================================================================
    // Construction & Destruction
    //===============================================================================
    private string m_StringSeparator;
    /// <summary>
    /// Maximum length from the "Len" key; 0 means no limit. Protected so that bar-code items can
    /// pass it to their own check.
    /// </summary>
    protected int m_MaxLen;
    //-------------------------------------------------------------------------------
    public CStringDataHeadItem(IGetValueByType f_RefValues, string f_StringSeparator, string f_CfgString)
    {
      // initialize limits for string fields
      m_StringSeparator = f_StringSeparator;
      // Len may be resolved through f_RefValues, so the limit can come from another table value.
      if (CTableInfo.SplitDataCfg(f_CfgString, "Len", out m_MaxLen, f_RefValues) != eGRetVal.AllOk)
        m_MaxLen = 0; // no data limit
    } // Constructor
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      if (CTextConvert.IsInvalidCharacter(f_UserValue)) // test for invalid characters
        return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
      // Overlong input is cut, not rejected. Example: Len=5 and "abcdefg" stores "abcde".
      if ((f_UserValue.Length > m_MaxLen)&&(m_MaxLen > 0))
        m_DataValue = f_UserValue.Substring(0,m_MaxLen); // simple cut of the end
      else
        m_DataValue = f_UserValue;
      // A successful entry clears any error text left by an earlier failure.
      m_AdvancedErrorMessage = null;
      return eGRetVal.AllOk;
    } // SetDataFromUser
    /// <summary>
    /// The separator wraps the value on output only, so m_DataValue never holds it. Example:
    /// separator "\"" and value abc give "\"abc\"".
    /// </summary>
    public override string GetDataForUser()
    {
      if (string.IsNullOrEmpty(m_StringSeparator))
         return m_DataValue; // without the borders
      return m_StringSeparator + m_DataValue + m_StringSeparator; // with borders
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      if (string.IsNullOrEmpty(m_StringSeparator))
      { // without the borders
        f_OutputSting.Append(m_DataValue);
      }
      else
      { // with borders
        f_OutputSting.Append(m_StringSeparator);
        f_OutputSting.Append(m_DataValue);
        f_OutputSting.Append(m_StringSeparator);
      }
    } // GetDataForUser
  } // CStringDataHeadItem

  /// <summary>
  /// Bar-code variant of the string item. The length limit is applied by the bar-code check instead
  /// of by cutting the input.
  /// </summary>
  [DebuggerDisplay("Bar-code{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq} ({m_MaxLen}){DispFixFlg, nq}")]
  internal sealed class CBarCodeDataHeadItem : CStringDataHeadItem
  {
    public CBarCodeDataHeadItem(IGetValueByType f_RefValues, string f_StringSeparator, string f_CfgString)
     : base (f_RefValues, f_StringSeparator, f_CfgString)
    {
    } // Constructor
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      if (CTextConvert.IsInvalidCharacter(f_UserValue)) // test for invalid characters
        return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
      // The bar-code check gets the Len limit. A 0 limit is passed as is, and the check decides
      // what that means.
      eGRetVal RetVal = CIOConvNumTxt.TestBarcode(f_UserValue, m_MaxLen);
      m_AdvancedErrorMessage = null;
      // The old value is cleared before the result is tested, so a rejected bar code leaves the
      // item empty (null) rather than keeping the previous one.
      m_DataValue = null;
      if (RetVal != eGRetVal.AllOk)
        return SetErrorTextInvalidData(RetVal, f_UserValue);
      m_DataValue = f_UserValue;
      return RetVal;
    } // SetDataFromUser
  } // CBarCodeDataHeadItem

  /// <summary>
  /// Pass-through item for headers without a usable type. It accepts any text and ignores ReadOnly.
  /// Its debugger display shows the user label because the ECR header may be missing.
  /// </summary>
  [DebuggerDisplay("Unknown{DispROflg, nq}: {UserHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
  internal sealed class CUnknownDataHeadItem : CDataHeadItem
  {
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      // Stored exactly as given, with no character, length or read-only check.
      m_DataValue = f_UserValue; // no change
      m_AdvancedErrorMessage = null;
      return eGRetVal.AllOk;
    } // SetDataFromUser
    public override string GetDataForUser()
    {
      return m_DataValue;
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      f_OutputSting.Append(m_DataValue);
    } // GetDataForUser
  } // CUnknownDataHeadItem

  /// <summary>
  /// Whole-number identifier checked against Min/Max with a Def value. The converter does the
  /// parsing and range check.
  /// </summary>
  [DebuggerDisplay("Index{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq} ({m_MinID} ÷ {m_MaxID}){DispFixFlg, nq}")]
  internal sealed class CIndexDataHeadItem : CDataHeadItem
  {
    /// <summary>
    /// Limits and default read from the Max, Min and Def keys; each is 0 when its key is missing.
    /// </summary>
    private int m_MaxID;
    private int m_MinID;
    private int m_DefIdVal;
    private IIOConvNumTxt m_NumConv;
    //===============================================================================
    // Construction & Destruction
    //===============================================================================
    public CIndexDataHeadItem(IGetValueByType f_RefValues, IIOConvNumTxt f_NumConv, string f_CfgString)
    { // initialize ID with default values
      m_NumConv = f_NumConv;
      // The limits may be resolved through f_RefValues, so they can follow other table values.
      if (CTableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxID, f_RefValues) != eGRetVal.AllOk)
        m_MaxID = 0; // no data limit
      if (CTableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinID, f_RefValues) != eGRetVal.AllOk)
        m_MinID = 0; // no data limit
      if (CTableInfo.SplitDataCfg(f_CfgString, "Def", out m_DefIdVal, f_RefValues) != eGRetVal.AllOk)
        m_DefIdVal = 0; // no default value
    } // Constructor
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      int TmpData;
      // StrToID applies the range and the default. Its last argument is false in every call in
      // this class.
      eGRetVal RetVal = m_NumConv.StrToID(f_UserValue, out TmpData, m_MinID, m_MaxID, m_DefIdVal, false);
      if (RetVal != eGRetVal.AllOk)
      {
        // The int-specific range error is reported under the general DataValueOutOfRange code,
        // which is also used by ChangeConfigValues.
        if (RetVal == eGRetVal.IntValueOutOfRange)
          RetVal = eGRetVal.DataValueOutOfRange;
        m_DataValue = null;
        return SetErrorTextInvalidData(RetVal, f_UserValue);
      }
      m_DataValue = TmpData.ToString();
      m_AdvancedErrorMessage = null;
      return eGRetVal.AllOk;
    } // SetDataFromUser
    public override string GetDataForUser()
    {
      return m_DataValue;
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      f_OutputSting.Append(m_DataValue);
    } // GetDataForUser
    /// <summary>
    /// Reads the new Max/Min/Def, keeping the current limit for any key that is missing, and checks
    /// the stored value against them. The m_MinID, m_MaxID and m_DefIdVal fields keep their values;
    /// the method only reports whether the current value fits.
    /// </summary>
    public override eGRetVal ChangeConfigValues(string f_NewConfigValues, IGetValueByType f_RefValues)
    {
      int TmpMax;
      eGRetVal RetVal;
      // Each key is optional. Example: new config with only Max=10 checks the value against the
      // current Min and Def and a maximum of 10.
      RetVal = CTableInfo.SplitDataCfg(f_NewConfigValues, "Max", out TmpMax, f_RefValues);
      if (RetVal != eGRetVal.AllOk)
        TmpMax = m_MaxID;

      int TmpMin;
      RetVal = CTableInfo.SplitDataCfg(f_NewConfigValues, "Min", out TmpMin, f_RefValues);
      if (RetVal != eGRetVal.AllOk)
        TmpMin = m_MinID;

      int TmpDef;
      RetVal = CTableInfo.SplitDataCfg(f_NewConfigValues, "Def", out TmpDef, f_RefValues);
      if (RetVal != eGRetVal.AllOk)
        TmpDef = m_DefIdVal;

      int Value;
      // The value is read in displayed form, which for this class is the stored string itself.
      string ValueStr = GetDataForUser();

      // The parsed number is not stored. Only the return code matters, and on failure the error
      // text names the current value.
      RetVal = m_NumConv.StrToID(ValueStr, out Value, TmpMin, TmpMax, TmpDef, false);
      if (RetVal == eGRetVal.IntValueOutOfRange)
        RetVal = eGRetVal.DataValueOutOfRange;
      if (RetVal != eGRetVal.AllOk)
        return SetErrorTextInvalidData(RetVal, ValueStr);
      m_AdvancedErrorMessage = null;
      return RetVal;
    } // ChangeConfigValues
  } // CIndexDataHeadItem

  /// <summary>
  /// Decimal number checked against Min/Max/Def. m_DataValue holds the converter's internal text,
  /// and the ECR and user forms are produced on demand.
  /// </summary>
  [DebuggerDisplay("Number{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
  internal class CNumberDataHeadItem : CDataHeadItem
  {
    /// <summary>
    /// Limits and default from the Max, Min and Def keys; each is 0 when its key is missing.
    /// </summary>
    private decimal m_MaxNum;
    private decimal m_MinNum;
    private decimal m_DefNumVal;
    private int m_MaxDecimalCount;
    IIOConvNumTxt m_NumConv;
    /// <summary>
    /// Text used in place of an empty user entry, from the "DefStr" key; null means an empty entry
    /// is refused.
    /// </summary>
    protected string m_Default;
    //===============================================================================
    // Construction & Destruction
    //===============================================================================
    public CNumberDataHeadItem(IIOConvNumTxt f_NumConv, string f_StringSeparator, string f_CfgString)
    {
      m_NumConv = f_NumConv;
      // initialize number with default values
      if (CTableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxNum) != eGRetVal.AllOk)
        m_MaxNum = 0; // no data limit
      if (CTableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinNum) != eGRetVal.AllOk)
        m_MinNum = 0; // no limit
      if (CTableInfo.SplitDataCfg(f_CfgString, "Def", out m_DefNumVal) != eGRetVal.AllOk)
        m_DefNumVal = 0; // no limit
      // Decimal-place count from "Dec", 4 when the key is missing.
      if (CTableInfo.SplitDataCfg(f_CfgString, "Dec", out m_MaxDecimalCount) != eGRetVal.AllOk)
        m_MaxDecimalCount = 4; 
      // A present but empty DefStr keeps an empty string, which differs from null: an empty entry
      // is then parsed as an empty number text rather than refused at once.
      if (CTableInfo.SplitDataCfg(f_CfgString, "DefStr", out m_Default) != eGRetVal.AllOk)
        m_Default = null;
    } // Constructor
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      string TmpStr = f_UserValue;
      // Empty input is replaced by DefStr before parsing. Without DefStr it fails with
      // InvalidInputZeroData and the old value is kept.
      if (string.IsNullOrEmpty(f_UserValue))
      { // If there is no default value -> do not change the value
        if (m_Default == null)
          return SetErrorTextInvalidData(eGRetVal.InvalidInputZeroData, null); 
        TmpStr = m_Default;
      }
      decimal TmpData;
      // UserStrToNum parses the user text and applies Min/Max/Def. NumToStr then gives the stored
      // form.
      eGRetVal Error = m_NumConv.UserStrToNum(TmpStr, out TmpData, m_MinNum, m_MaxNum, m_DefNumVal, false);
      // The old value is dropped before the result is checked, so a parse or range failure leaves
      // the item empty (null).
      m_DataValue = null;
      if (Error == eGRetVal.AllOk) m_DataValue = m_NumConv.NumToStr(TmpData);
      else 
      {
        // When the input was empty and DefStr failed to parse, the error is reported as zero data
        // with the label only, not with DefStr.
        if (string.IsNullOrEmpty(f_UserValue))
          return SetErrorTextInvalidData(eGRetVal.InvalidInputZeroData, null); 
        return SetErrorTextInvalidData(Error, f_UserValue);
      }
      m_AdvancedErrorMessage = null;
      return eGRetVal.AllOk;
    } // SetDataFromUser
    /// <summary>
    /// The stored internal text is changed into the user's number format each time it is read.
    /// </summary>
    public override string GetDataForUser()
    {
      return m_NumConv.ConvNumToUser(m_DataValue);
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      string TmpStr = m_NumConv.ConvNumToUser(m_DataValue);
      f_OutputSting.Append(TmpStr);
    } // GetDataForUser
    /// <summary>
    /// Same empty-default rule as the base class. Any other ECR text is changed into the internal
    /// form so that SetDataFromUser and this method store the same format.
    /// </summary>
    public override void SetDataFromEcr(string f_EcrValue)
    {
      if (m_EmptyDefault && string.Equals(m_DefaultValue, f_EcrValue))
        m_DataValue = string.Empty;
      else
        m_DataValue = m_NumConv.ConvNumFromEcr(f_EcrValue);
    } // SetDataFromEcr
    /// <summary>
    /// Changes the internal text into ECR form. An item emptied by the DefaultEmpty rule passes an
    /// empty string to the converter.
    /// </summary>
    public override string GetDataForEcr()
    {
      return m_NumConv.ConvNumToEcr(m_DataValue);
    } // GetDataForEcr
    /// <summary>
    /// Same approach as the index item: the new limits, or the current ones for missing keys, are
    /// used only to check the current value. The fields stay as they are, and Dec is read but not
    /// passed to the check.
    /// </summary>
    public override eGRetVal ChangeConfigValues(string f_NewConfigValues, IGetValueByType f_RefValues)
    {
      decimal TmpMax;
      eGRetVal RetVal;
      RetVal = CTableInfo.SplitDataCfg(f_NewConfigValues, "Max", out TmpMax);
      if (RetVal != eGRetVal.AllOk)
        TmpMax = m_MaxNum;

      decimal TmpMin;
      RetVal = CTableInfo.SplitDataCfg(f_NewConfigValues, "Min", out TmpMin);
      if (RetVal != eGRetVal.AllOk)
        TmpMin = m_MinNum;

      decimal TmpDef;
      RetVal = CTableInfo.SplitDataCfg(f_NewConfigValues, "Def", out TmpDef);
      if (RetVal != eGRetVal.AllOk)
        TmpDef = m_DefNumVal;

      int TmpDec;
      RetVal = CTableInfo.SplitDataCfg(f_NewConfigValues, "Dec", out TmpDec);
      if (RetVal != eGRetVal.AllOk)
        TmpDec = m_MaxDecimalCount;

      decimal Value;
      // The value is taken in user format because UserStrToNum expects user text.
      string ValueStr = GetDataForUser();

      RetVal = m_NumConv.UserStrToNum(ValueStr, out Value, TmpMin, TmpMax, TmpDef, false);
      if (RetVal != eGRetVal.AllOk)
        return SetErrorTextInvalidData(RetVal, ValueStr);
      m_AdvancedErrorMessage = null;
      return RetVal;
    } // ChangeConfigValues
  } // CNumberDataHeadItem

  /// <summary>
  /// IPv4 address item. The address text comes from the IPv4 helper, and the optional separator is
  /// added on output only.
  /// </summary>
  [DebuggerDisplay("IP{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
  internal sealed class CIP_DataHeadItem : CDataHeadItem
  {
    //===============================================================================
    // Construction & Destruction
    //===============================================================================
    private string m_StringSeparator;
    //-------------------------------------------------------------------------------
    public CIP_DataHeadItem(string f_StringSeparator, string f_CfgString)
    {
      m_StringSeparator = f_StringSeparator;
    } // Constructor
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      if (string.IsNullOrEmpty(f_UserValue))
        return SetErrorTextInvalidData(eGRetVal.InvalidInputZeroData, null);
 
      // GetIPv4str returns null for text it cannot read as an IPv4 address. In that case
      // m_DataValue is already overwritten with null before the error is returned.
      m_DataValue = CTextConvert.GetIPv4str(f_UserValue);
      if (m_DataValue == null)
        return SetErrorTextInvalidData(eGRetVal.InvalidInputDataType, f_UserValue);

      m_AdvancedErrorMessage = null;
      return eGRetVal.AllOk;
    } // SetDataFromUser
    /// <summary>
    /// Output wraps the stored address in the separator when one is configured, as the string item
    /// does.
    /// </summary>
    public override string GetDataForUser()
    {
      if (string.IsNullOrEmpty(m_StringSeparator))
         return m_DataValue; // without the borders
      return m_StringSeparator + m_DataValue + m_StringSeparator; // with borders
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      if (string.IsNullOrEmpty(m_StringSeparator))
      { // without the borders
        f_OutputSting.Append(m_DataValue);
      }
      else
      { // with borders
        f_OutputSting.Append(m_StringSeparator);
        f_OutputSting.Append(m_DataValue);
        f_OutputSting.Append(m_StringSeparator);
      }
    } // GetDataForUser
  } // CIP_DataHeadItem

  /// <summary>
  /// Choice from a fixed list of texts. The text itself is stored, in the spelling used in the
  /// list.
  /// </summary>
  [DebuggerDisplay("Text_List{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
  internal class CListDataHeadItem : CDataHeadItem
  {
    /// <summary>
    /// Entries from the "List" key split on ';'. The field stays null when the key is missing, and
    /// then every user value is refused.
    /// </summary>
    protected string[] m_ValuesList;
    protected string m_StringSeparator;
    //===============================================================================
    // Construction & Destruction
    //===============================================================================
    public CListDataHeadItem(string f_StringSeparator, string f_CfgString)
    {
      m_StringSeparator = f_StringSeparator;
      // initialize the list of values
      string TmpValueCfg; 
      // Example: List=A;B;C gives three entries with indexes 0, 1 and 2.
      if (CTableInfo.SplitDataCfg(f_CfgString, "List", out TmpValueCfg) == eGRetVal.AllOk)
      {
        m_ValuesList = TmpValueCfg.Split(';');
      }
    } // Constructor
    /// <summary>
    /// Returns the index of the first entry equal to the name, ignoring case, or -1 when the list
    /// or the name is null or nothing matches.
    /// </summary>
    protected int GetIDfromList(string f_ListName)
    {
      try
      {
        if ((m_ValuesList == null)||(f_ListName == null))
        {
          return -1;
        }
        for (int i = 0; i < m_ValuesList.Length; i++)
        {
          string TmpStr = m_ValuesList[i];
          // Ordinal case-insensitive comparison, so "b" matches "B" in A;B;C and returns 1.
          if ((TmpStr != null)&&(TmpStr.Equals(f_ListName, StringComparison.OrdinalIgnoreCase)))
          {
            return i;
          }
        }
      }
      catch
      {
      }
      return -1;
    } // GetIDfromList
    /// <summary>
    /// Reverse lookup from an index written as text to the entry text. Any text that cannot be
    /// mapped is returned unchanged.
    /// </summary>
    protected string GetTextFromList(string f_ListID)
    {
      try
      {
        if ((m_ValuesList == null) || (string.IsNullOrEmpty(f_ListID)))
        {
          return f_ListID;
        }
        // A non-numeric text makes Int32.Parse throw, and a negative index makes the array access
        // throw. Both land in the catch below and return the input unchanged.
        int i = Int32.Parse(f_ListID);
        // An index past the end of the list is shown as the number itself. Example: with A;B;C,
        // "7" gives "7".
        if (i >= m_ValuesList.Length)
        {
          return f_ListID;
        }
        return m_ValuesList[i];
      }
      catch
      {
      }
      return f_ListID;
    } // GetTextFromList
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      if (CTextConvert.IsInvalidCharacter(f_UserValue)) // test for invalid characters
        return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

      // Entries are matched in list order, so with duplicate entries the first one wins.
      int TmpData = GetIDfromList(f_UserValue);
      if (TmpData < 0) 
        return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
      // The list's own spelling is stored, not the user's. Example: "b" stores "B".
      m_DataValue = m_ValuesList[TmpData];
      m_AdvancedErrorMessage = null;
      return eGRetVal.AllOk;
    } // SetDataFromUser
    public override string GetDataForUser()
    {
      if (string.IsNullOrEmpty(m_StringSeparator))
         return m_DataValue; // without the borders
      return m_StringSeparator + m_DataValue + m_StringSeparator; // with borders
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      if (string.IsNullOrEmpty(m_StringSeparator))
      { // without the borders
        f_OutputSting.Append(m_DataValue);
      }
      else
      { // with borders
        f_OutputSting.Append(m_StringSeparator);
        f_OutputSting.Append(m_DataValue);
        f_OutputSting.Append(m_StringSeparator);
      }
    } // GetDataForUser
  } // CListDataHeadItem

  /// <summary>
  /// List choice stored as the index number rather than the text. With AllowID, plain numbers
  /// outside the list are accepted within Min/Max.
  /// </summary>
  [DebuggerDisplay("ID_List{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
  internal sealed class CIdListDataHeadItem : CListDataHeadItem
  {
    /// <summary>
    /// AllowID flag and numeric range used only when the user text matches no list entry.
    /// </summary>
    bool m_AllowID;
    int m_MaxID;
    int m_MinID;
    //===============================================================================
    // Construction & Destruction
    //===============================================================================
    public CIdListDataHeadItem(IGetValueByType f_RefValues, string f_StringSeparator, string f_CfgString)
      : base(f_StringSeparator, f_CfgString)
    {
      // The base constructor has already stored the separator, so this second assignment gives the
      // same value.
      m_StringSeparator = f_StringSeparator;
      m_AllowID = false;
      string TmpStr;
      if (CTableInfo.SplitDataCfg(f_CfgString, "AllowID", out TmpStr) == eGRetVal.AllOk)
      {
        m_AllowID = CIOConvNumTxt.IsTrue(TmpStr);
      }
      if (CTableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinID, f_RefValues) != eGRetVal.AllOk)
        m_MinID = 0; // no limit
      if (CTableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxID, f_RefValues) != eGRetVal.AllOk)
      { 
        // When Max is missing it defaults to Min plus the list length. Example: Min=1 and A;B;C
        // give Max=4; with no list and no Max it is 0.
        if (m_ValuesList != null)
          m_MaxID = m_MinID + m_ValuesList.Length;
        else
          m_MaxID = 0;
      }
    } // Constructor
    //===============================================================================
    // Public
    //===============================================================================
    public override eGRetVal SetDataFromUser(string f_UserValue)
    {
      if (ReadOnly) return SetErrorReadOnly(); // no read only flag -> no error
      if (CTextConvert.IsInvalidCharacter(f_UserValue)) // test for invalid characters
        return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);

      // A list match gives the 0-based list index, which is stored without the Min/Max check.
      int TmpData = GetIDfromList(f_UserValue);
      // Only when no entry matched and AllowID is set is the text read as a number. GetID decides
      // how it reads text that is not a number.
      if ((m_AllowID)&&(TmpData < 0))
      {
        TmpData = CIOConvNumTxt.GetID(f_UserValue);
        // The range applies only when Min or Max is above 0; with both at 0 any non-negative
        // number is accepted.
        if ((m_MinID > 0)||(m_MaxID > 0))
        {
          if ((TmpData < m_MinID)||(TmpData > m_MaxID))
            TmpData = -1;
        }
      }
      if (TmpData < 0)
        return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
      // Stored as the index number. Example: A;B;C with "c" stores "2", and "7" with AllowID,
      // Min=0, Max=10 stores "7".
      m_DataValue = TmpData.ToString();
      m_AdvancedErrorMessage = null;
      return eGRetVal.AllOk;
    } // SetDataFromUser
    public override string GetDataForUser()
    {
      // The stored number is mapped back to its list text, so "2" shows as "C", while numbers
      // outside the list show as they are.
      string Tmpstr = GetTextFromList(m_DataValue);
      if (string.IsNullOrEmpty(m_StringSeparator))
        return Tmpstr; // without the borders
      return m_StringSeparator + Tmpstr + m_StringSeparator; // with borders
    } // GetDataForUser
    public override void GetDataForUser(StringBuilder f_OutputSting)
    {
      if (string.IsNullOrEmpty(m_StringSeparator))
      { // without the borders
        f_OutputSting.Append(GetTextFromList(m_DataValue));
      }
      else
      { // with borders
        f_OutputSting.Append(m_StringSeparator);
        f_OutputSting.Append(GetTextFromList(m_DataValue));
        f_OutputSting.Append(m_StringSeparator);
      }
    } // GetDataForUser
  } // CIdListDataHeadItem
}
