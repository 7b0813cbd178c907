/*
 * Provides the shared base for protocols that talk to a cash register: it tracks the session state
 * as bit flags in m_CommunicationState, sends configuration, device-info and table-info queries
 * either to local objects or on to the link, and declares the table, record, receipt and report
 * operations that derived classes implement. Public methods open with EnterFunction and return
 * through a LeaveFunction overload, which logs the call when its level allows and records any
 * non-AllOk result in a bounded error history. Derived operations are meant to use
 * TryEnterEcrMode/EnterEcrMode before work, IsEcrMode to check the mode, and LeaveEcrMode to leave
 * it. StartCommunication/EndCommunication bracket device traffic so that IsCommunication can wait
 * for an Abort to finish.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Telbetec.RalriNex.LinkComm;
using Telbetec.Utils;

namespace Telbetec.RalriNex
{
    internal abstract class ApplicationProtocol : IDisposable
    {
        #region Constants, enums
        /// <summary>
        /// Verbosity levels for the call log. A call is written only when its level is at or below
        /// m_FunctionLevel, so External calls are logged at every setting and Debug only at the
        /// Debug setting.
        /// </summary>
        protected enum FunctionLevel
        {
            External = 0,
            Internal1 = 1,
            Debug = 2,
        }

        /// <summary>
        /// Number of slots in the mode array filled by SplitReportType: period, report kind, mode
        /// letter and print target.
        /// </summary>
        protected const byte c_ReportTypesCount = 4;
        /// <summary>
        /// Capacity of the error history; SetLastError drops the oldest entry once this many are
        /// stored.
        /// </summary>
        protected const int c_ErrorCount = 15;
        #endregion

        #region protected fields

        #region current link communication status data 
        /// <summary>
        /// Bit flags combining Connected, Communication, Abort and one of the open-mode values; the
        /// open-mode part is read with the OpenAny mask.
        /// </summary>
        protected AppCommStates m_CommunicationState;
        protected string m_CurrentDataTable;
        #endregion

        #region unique ecr objects
        protected ILinkStrComm m_Link;
        protected IDeviceInfo m_DeviceInfo;
        #endregion

        #region common table properties
        /// <summary>
        /// Checked by GetTableInfo before any per-record lookup, so a read-only table reports 0
        /// programmable records without calling GetMaxRecordID or IsIndexReadOnly.
        /// </summary>
        protected bool m_IsTableReadOnly;                                           // current table has not programmable records

        /// <summary>
        /// Created once in the constructor by the derived CreateTableInfo, and answers the table
        /// properties in GetTableInfo.
        /// </summary>
        protected readonly TableInfo m_TableInfo;
        #endregion

        /// <summary>
        /// Checked first by GetDeviceInfo, before the connected device's own info.
        /// </summary>
        protected ICashRegList m_EcrTypesList;

        protected ITextBinConvert m_TextDataConvert;

        /// <summary>
        /// Receives SetLastError as a callback in the constructor, so its parse errors land in this
        /// object's error history.
        /// </summary>
        protected readonly HeaderDataList m_HeaderData;
        protected readonly InOutConvNumTxt m_NumTxt;

        /// <summary>
        /// Created or reset by a thread waiting in IsCommunication and signalled by
        /// EndCommunication; every access goes through m_AbortEventLock.
        /// </summary>
        protected AutoResetEvent m_AbortEndCommEvent;
        /// <summary>
        /// Time in milliseconds that IsCommunication waits for EndCommunication after an abort.
        /// </summary>
        protected int m_AbortTimeOut;
        private readonly object m_AbortEventLock = new object();

        private IAppCallLog m_AppCallLog;
        protected readonly FunctionLevel m_FunctionLevel;

        /// <summary>
        /// Reset on every EnterFunction call, so it only holds for the operation that is currently
        /// running.
        /// </summary>
        protected bool m_LastRequestSearchDevInfHeader;

        #region error list
        /// <summary>
        /// Parallel to m_ErrorTextList; entries 0 to m_ErrorCount - 1 are valid, and the newest
        /// sits at m_ErrorCount - 1.
        /// </summary>
        protected eGRetVal[] m_ErrorCodesList;
        protected string[] m_ErrorTextList;
        protected int m_ErrorCount;
        #endregion
        #endregion

        #region properties
        public string CountryCode
        {
            get;
        }
        #endregion

        #region constructor, destructor

        /// <summary>
        /// CreateTableInfo is virtual and runs here, before the derived constructor body, so an
        /// override must not depend on fields that the derived constructor sets.
        /// </summary>
        protected ApplicationProtocol(string f_Country)
        {
            // A null or empty country throws, because CountryCode picks the localized texts in
            // MakeWarningMessage and MakeErrorMessage.
            if (string.IsNullOrEmpty(f_Country))
            {
                throw new ArgumentNullException("f_Country");
            }
            CountryCode = f_Country;

            m_TableInfo = CreateTableInfo();

            m_NumTxt = new InOutConvNumTxt();
            m_HeaderData = new HeaderDataList(m_NumTxt, SetLastError);
        }

        public virtual void Dispose()
        {
        }
        #endregion

        #region protected log methods

        /// <summary>
        /// Passing null turns logging off; every log helper checks for null before it writes.
        /// </summary>
        public void SetAppCallLog(IAppCallLog f_AppCallLog)
        {
            m_AppCallLog = f_AppCallLog;
        }

        /// <summary>
        /// Clears m_LastRequestSearchDevInfHeader on every call, even when nothing is logged, so
        /// the flag never carries over from an earlier operation.
        /// </summary>
        protected void EnterFunction(FunctionLevel f_FunctionLevel, string f_FunctionName, params string[] f_Params)
	    {
            m_LastRequestSearchDevInfHeader = false;
            if (m_AppCallLog != null && f_FunctionLevel <= m_FunctionLevel)
            {
                m_AppCallLog.EnterFunction(f_FunctionName, f_Params);
            }
	    }
	    
	    /// <summary>
	    /// Returns the error it was given, so callers can write "return LeaveFunction(...)".
	    /// SetLastError ignores AllOk, so a successful call never adds to the error history.
	    /// </summary>
	    protected eGRetVal LeaveFunction(FunctionLevel f_FunctionLevel, eGRetVal f_GlobalErrorType, params string[] f_Params)
        {
            if (m_AppCallLog != null && f_FunctionLevel <= m_FunctionLevel)
            {
                m_AppCallLog.LeaveFunction(f_GlobalErrorType, f_Params);
            }
            return SetLastError(f_GlobalErrorType);
        }

        /// <summary>
        /// Logs the boolean result but records f_GlobalErrorType, so a false return can still leave
        /// AllOk as the last error, as when IsTableSupported finds no table entry.
        /// </summary>
        protected bool LeaveFunction(FunctionLevel f_FunctionLevel, bool f_ReturnValue, eGRetVal f_GlobalErrorType, params string[] f_Params)
        {
            if (m_AppCallLog != null && f_FunctionLevel <= m_FunctionLevel)
            {
                m_AppCallLog.LeaveFunction(f_ReturnValue, f_Params);
            }
            SetLastError(f_GlobalErrorType);
            return f_ReturnValue;
        }

        protected int LeaveFunction(FunctionLevel f_FunctionLevel, int f_ReturnValue, eGRetVal f_GlobalErrorType, params string[] f_Params)
        {
            if (m_AppCallLog != null && f_FunctionLevel <= m_FunctionLevel)
            {
                m_AppCallLog.LeaveFunction(f_ReturnValue, f_Params);
            }
            SetLastError(f_GlobalErrorType);
            return f_ReturnValue;
        }

        protected void ReceivedData(FunctionLevel f_FunctionLevel, string f_ReceivedData)
        {
            if (m_AppCallLog != null && f_FunctionLevel <= m_FunctionLevel)
            {
                m_AppCallLog.ReceivedData(f_ReceivedData);
            }
        }

        /// <summary>
        /// Goes to the same log sink as ReceivedData and is filtered by the same level.
        /// </summary>
        protected void ReceivedError(FunctionLevel f_FunctionLevel, string f_ReceivedError)
        {
            if (m_AppCallLog != null && f_FunctionLevel <= m_FunctionLevel)
            {
                m_AppCallLog.ReceivedData(f_ReceivedError);
            }
        }
        #endregion
        
        #region public methods
        /// <summary>
        /// Signals the link first and then sets the Abort flag without clearing the other flags.
        /// From then on GetState reports Abort, TryEnterEcrMode and IsEcrMode fail with
        /// NotConnected, and LeaveEcrMode clears open modes without checking them.
        /// </summary>
        public virtual eGRetVal Abort()
        {
            EnterFunction(FunctionLevel.External, "Abort");

            if (m_Link != null)
            {
                m_Link.Abort();
            }

            m_CommunicationState |= AppCommStates.Abort;

            return LeaveFunction(FunctionLevel.External, eGRetVal.CommandAccepted);
        }

        /// <summary>
        /// Application communication level state
        /// </summary>
        /// <returns></returns>
        public virtual EcrState GetState()
        {
            // The checks run in order: not connected, then exactly Connected with no other flag,
            // then Abort. Only after these is the open-mode part mapped, and any combination other
            // than a single table or receipt mode gives UnknownState.
            if (!IsConnected())
            {
                return EcrState.NotConnected;
            }

            if (m_CommunicationState == AppCommStates.Connected)
            {
                return EcrState.Connected;
            }
            else if (IsAborted())
            {
                return EcrState.Abort;
            }

            switch (m_CommunicationState & AppCommStates.OpenAny)
            {
                case AppCommStates.OpenTable:
                    return EcrState.TableOpen;

                case AppCommStates.OpenReceipt:
                    return EcrState.ReceiptOpen;

                default:
                    return EcrState.UnknownState;
            }
        }

        protected virtual bool IsConnected()
        {
            return ((m_CommunicationState & AppCommStates.Connected) == AppCommStates.Connected);
        }

        protected virtual bool IsAborted()
        {
            return ((m_CommunicationState & AppCommStates.Abort) == AppCommStates.Abort);
        }

        public abstract eGRetVal Connect(
            string f_Name,
            string f_Password);

        public abstract eGRetVal Disconnect();

        public abstract eGRetVal ReceiveDeviceInfo(
            string f_Header,
            out string f_ReceivedData);

        public virtual eGRetVal GetDeviceInfo(
            string f_PropertyName,
            out string f_PropertyValue)
        {
            EnterFunction(FunctionLevel.External, "GetDeviceInfo", f_PropertyName);

            f_PropertyValue = null;
            // Without the register type list the call fails with EcrNotInitialised before any
            // device lookup, even when a device is connected.
            if (m_EcrTypesList == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.EcrNotInitialised);
            }

            // internal variables
            eGRetVal oRetVal = m_EcrTypesList.GetValue(f_PropertyName, out f_PropertyValue);
            // Values found in the register type list win over any device value with the same name.
            if (oRetVal == eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, oRetVal, f_PropertyValue);
            }

            // device info
            if (m_DeviceInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotConnected);
            }

            // These three names are computed from typed device properties. For is_fiscal, a device
            // with fiscal memory gives "1".
            if (f_PropertyName == "is_fiscal")
            {
                f_PropertyValue = m_DeviceInfo.IsFiscalMemory ? "1" : "0";
                oRetVal = eGRetVal.AllOk;
            }
            else if (f_PropertyName == "sw_version")
            {
                f_PropertyValue = m_DeviceInfo.FirmwareVersion.ToString();
                oRetVal = eGRetVal.AllOk;
            }
            else if (f_PropertyName == "protocol_version")
            {
                f_PropertyValue = m_DeviceInfo.ProtocolVersion.ToString();
                oRetVal = eGRetVal.AllOk;
            }
            else
            {
                // Any failure from the device lookup is reported as UnknownVariable, whatever code
                // the device info returned.
                oRetVal = m_DeviceInfo.GetValue(f_PropertyName, out f_PropertyValue);
                if (oRetVal != eGRetVal.AllOk)
                {
                    oRetVal = eGRetVal.UnknownVariable;
                }
            }

            return LeaveFunction(FunctionLevel.External, oRetVal, f_PropertyValue);
        }

        public virtual bool IsTableSupported(
            string f_TableName)
        {
            EnterFunction(FunctionLevel.External, "IsTableSupported", f_TableName);

            if (m_DeviceInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.EcrNotInitialised);
            }

            if (string.IsNullOrEmpty(f_TableName))
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.InvalidInputZeroData);
            }

            string sTableInfo;
            // The key is "Table_" plus the name in upper case, so "items" looks up "Table_ITEMS".
            // When the value is empty, the lookup's own result is returned with false.
            eGRetVal eRetVal = m_DeviceInfo.GetValue("Table_" + f_TableName.ToUpper(), out sTableInfo);
            if (string.IsNullOrEmpty(sTableInfo))
            {
                return LeaveFunction(FunctionLevel.External, false, eRetVal);
            }

            // configure table information from system device info
            if (sTableInfo.IndexOf('|') > 0)
            {
                sTableInfo = sTableInfo.Split('|')[1];
            }

            // The check loads into a new TableInfo from CreateTableInfo, so the open table's
            // m_TableInfo is not changed.
            eRetVal = CreateTableInfo().LoadTable(sTableInfo, m_DeviceInfo);
            if (eRetVal == eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, true, eRetVal);
            }

            return LeaveFunction(FunctionLevel.External, false, eRetVal);
        }

        public virtual eGRetVal GetTableInfo(
            string f_PropertyName,
            out string f_PropertyValue)
        {
            EnterFunction(FunctionLevel.External, "GetTableInfo", f_PropertyName);

            f_PropertyValue = null;
            // The result narrows step by step: TableNotOpen with no open table,
            // InvalidInputZeroData for an empty name, TableNotOpen when m_TableInfo is null, and
            // otherwise the result of the TableInfo lookup.
            eGRetVal oRetVal = eGRetVal.TableNotOpen;
            if (!string.IsNullOrEmpty(m_CurrentDataTable) && IsTableOpen())
            {
                oRetVal = eGRetVal.InvalidInputZeroData;
                if (!string.IsNullOrEmpty(f_PropertyName))
                {
                    oRetVal = eGRetVal.TableNotOpen;
                    if (m_TableInfo != null)
                    {
                        f_PropertyName = f_PropertyName.ToLower();
                        oRetVal = m_TableInfo.GetTableProperty(
                            f_PropertyName, out f_PropertyValue);

                        // The fallbacks below run only for names the TableInfo did not answer. Any
                        // other name keeps the failure code that GetTableProperty returned.
                        if (oRetVal != eGRetVal.AllOk)
                        {
                            string sIndexTxt = null;
                            // A name such as "programmable:3" is split into "programmable:" (the
                            // colon is kept so that it matches its own case below) and the index
                            // text "3". A colon at position 0 does not split.
                            int nIndexPos = f_PropertyName.IndexOf(':');
                            if (nIndexPos > 0)
                            {
                                sIndexTxt = f_PropertyName.Remove(0, nIndexPos + 1);
                                f_PropertyName = f_PropertyName.Substring(0, nIndexPos + 1);
                            }

                            switch (f_PropertyName)
                            {
                                case "record_id_is_ean":
                                    oRetVal = eGRetVal.AllOk;
                                    f_PropertyValue = "0";
                                    break;

                                case "programmable":
                                    if (m_IsTableReadOnly)
                                    {
                                        oRetVal = eGRetVal.AllOk;
                                        f_PropertyValue = "0";
                                    }
                                    else
                                    {
                                        // Counts the writable records from GetMaxRecordID down to
                                        // 1. With a maximum of 5 and records 2 and 4 read-only,
                                        // the result is "3". A maximum of 0 or less gives "0".
                                        int nMaxRecordId = GetMaxRecordID(),
                                            nProgrammabeRecCount = 0;
                                        for (int i = nMaxRecordId; i > 0; i--)
                                        {
                                            if (!IsIndexReadOnly(i))
                                            {
                                                nProgrammabeRecCount++;
                                            }
                                        }
                                        oRetVal = eGRetVal.AllOk;
                                        f_PropertyValue = nProgrammabeRecCount.ToString();
                                    }
                                    break;

                                case "programmable:":
                                    f_PropertyValue = "0";
                                    if (m_IsTableReadOnly)
                                    {
                                        oRetVal = eGRetVal.AllOk;
                                    }
                                    else if (string.IsNullOrEmpty(sIndexTxt))
                                    {
                                        oRetVal = eGRetVal.InvalidInputMissingData;
                                    }
                                    else
                                    {
                                        oRetVal = eGRetVal.InvalidInputDataMismatch;
                                        // If parsing fails, nIndexPos is expected to end below 1,
                                        // leaving InvalidInputDataMismatch. An index above
                                        // GetMaxRecordID gives InvalidInputRecordIndexOutOfRange.
                                        // A valid index returns "1" when the record can be written
                                        // and "0" when it is read-only.
                                        NumberUtilities.TryParsePositive(sIndexTxt, out nIndexPos);
                                        if (nIndexPos >= 1)
                                        {
                                            oRetVal = eGRetVal.InvalidInputRecordIndexOutOfRange;
                                            if (nIndexPos <= GetMaxRecordID())
                                            {
                                                f_PropertyValue = IsIndexReadOnly(nIndexPos) ? "0" : "1";
                                                oRetVal = eGRetVal.AllOk;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            return LeaveFunction(FunctionLevel.External, oRetVal, f_PropertyValue);
        }

        public virtual eGRetVal GetConfigValue(
            string f_Name,
            out string f_Value)
        {
            EnterFunction(FunctionLevel.External, "CAppProt" + ".GetConfigValue", f_Name);

            eGRetVal oRetVal;
            // The separator keys and app_log are answered locally; any other name is left as
            // UnknownVariable for the link to try.
            switch (f_Name)
            {
                case "app_log":
                    if (m_AppCallLog != null)
                    {
                        f_Value = m_AppCallLog.GetCurrentConfig();
                    }
                    else
                    {
                        f_Value = "";
                    }
                    oRetVal = eGRetVal.AllOk;
                    break;
                case "item_sep":
                    f_Value = m_HeaderData.GetUserItemSeparator().ToString();
                    oRetVal = eGRetVal.AllOk;
                    break;
                case "str_sep":
                    f_Value = m_HeaderData.GetStringSeparator().ToString();
                    oRetVal = eGRetVal.AllOk;
                    break;
                case "dec_sep":
                    f_Value = m_NumTxt.GetUserInterfaceDecimalSeparator().ToString();
                    oRetVal = eGRetVal.AllOk;
                    break;
                case "th_sep":
                    f_Value = m_NumTxt.GetUserInterfaceThousandSeparator().ToString();
                    oRetVal = eGRetVal.AllOk;
                    break;

                default:
                    f_Value = null;
                    oRetVal = eGRetVal.UnknownVariable;
                    break;
            }

            // A link answer is returned with its own code and logged with "(Link)". Without a link
            // the caller gets UnknownVariable and f_Value stays null.
            if (oRetVal == eGRetVal.UnknownVariable && m_Link != null)
            {
                oRetVal = m_Link.GetConfigValue(f_Name, out f_Value);
                return LeaveFunction(FunctionLevel.External, oRetVal, f_Value, "(Link)");
            }
            else
            {
                return LeaveFunction(FunctionLevel.External, oRetVal);
            }
        }

        public virtual eGRetVal ResetConfigValues()
        {
            EnterFunction(FunctionLevel.External, "ResetConfigValues");

            // Only a fully disconnected session can be reset. The link is disconnected and
            // dropped, so a later "port" setting must create it again through CreateLinkProtocol.
            if (m_CommunicationState != AppCommStates.Disconnected)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.CanNotApplyCommand_DisconnectFirst);
            }

            if (m_Link != null)
            {
                m_Link.Disconnect();
            }
            m_Link = null;

            if (m_HeaderData != null)
            {
                m_HeaderData.ResetUserConfigValues();
            }

            if (m_NumTxt != null)
            {
                m_NumTxt.ResetUserConfigValues();
            }

            return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
        }

        public virtual eGRetVal SetConfigValue(
            string f_Name,
            string f_Value)
        {
            EnterFunction(FunctionLevel.External, "CAppProt" + ".SetConfigValue", f_Name, f_Value);

            // Every setting, including those forwarded to the link, is refused unless the state is
            // exactly Disconnected.
            if (m_CommunicationState != AppCommStates.Disconnected)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.CanNotApplyCommand_DisconnectFirst);
            }

            eGRetVal oRetVal;
            switch (f_Name)
            {
                case "port":
                    // The value is passed as it is to the derived CreateLinkProtocol, which builds
                    // m_Link; link-specific settings need that link to exist first.
                    return LeaveFunction(FunctionLevel.External, CreateLinkProtocol(f_Value));

                case "app_log":
                    // Only "con" (in any case) turns on console logging. EnterFunction is called
                    // again so the new log also records this call before it is left. Any other
                    // value turns logging off: empty succeeds and non-empty gives
                    // NotSupportedValue.
                    if (string.Equals(f_Value, "con", StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_AppCallLog = new ConsoleLog();
                        EnterFunction(FunctionLevel.External, "CAppProt" + ".SetConfigValue", f_Name, f_Value);
                        return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
                    }
                    else
                    {
                        m_AppCallLog = null;
                        return LeaveFunction(FunctionLevel.External,
                            string.IsNullOrEmpty(f_Value) ? eGRetVal.AllOk : eGRetVal.NotSupportedValue);
                    }

                case "item_sep":
                    // The item and decimal separators must be exactly one character, while for the
                    // string and thousands separators an empty value passes '\0' on to their
                    // setters.
                    if (string.IsNullOrEmpty(f_Value))
                    {
                        oRetVal = eGRetVal.InvalidInputZeroData;
                    }
                    else if (f_Value.Length != 1)
                    {
                        oRetVal = eGRetVal.InvalidInputDataMismatch;
                    }
                    else
                    {
                        oRetVal = m_HeaderData.SetUserItemSeparator(f_Value[0]);
                    }
                    break;
                case "str_sep":
                    if (string.IsNullOrEmpty(f_Value))
                    {
                        oRetVal = m_HeaderData.SetStringSeparator('\0');
                    }
                    else if (f_Value.Length != 1)
                    {
                        oRetVal = eGRetVal.InvalidInputDataMismatch;
                    }
                    else
                    {
                        oRetVal = m_HeaderData.SetStringSeparator(f_Value[0]);
                    }
                    break;
                case "dec_sep":
                    if (string.IsNullOrEmpty(f_Value))
                    {
                        oRetVal = eGRetVal.InvalidInputZeroData;
                    }
                    else if (f_Value.Length != 1)
                    {
                        oRetVal = eGRetVal.InvalidInputDataMismatch;
                    }
                    else
                    {
                        oRetVal = m_NumTxt.SetUserInterfaceDecimalSeparator(f_Value[0]);
                    }
                    break;
                case "th_sep":
                    if (string.IsNullOrEmpty(f_Value))
                    {
                        oRetVal = m_NumTxt.SetUserInterfaceThousandSeparator('\0');
                    }
                    else if (f_Value.Length != 1)
                    {
                        oRetVal = eGRetVal.InvalidInputDataMismatch;
                    }
                    else
                    {
                        oRetVal = m_NumTxt.SetUserInterfaceThousandSeparator(f_Value[0]);
                    }
                    break;

                default:
                    // Unknown names go to the link when one exists and return its result logged
                    // with "(Link)". Otherwise the result is UnknownVariable.
                    if (m_Link == null)
                    {
                        oRetVal = eGRetVal.UnknownVariable;
                    }
                    else
                    {
                        oRetVal = m_Link.SetConfigValue(f_Name, f_Value);
                        return LeaveFunction(FunctionLevel.External, oRetVal, f_Value, "(Link)");
                    }
                    break;
            }

            return LeaveFunction(FunctionLevel.External, oRetVal);
        }
        #endregion

        #region public table actions abstract methods
        /// <summary>
        /// Called from the constructor to fill m_TableInfo and again by IsTableSupported for each
        /// check, so each call should return a new object.
        /// </summary>
        protected abstract TableInfo CreateTableInfo();

        public abstract eGRetVal OpenTable(
            string f_TableName);

        public abstract eGRetVal SetTableParam(
            string f_Name,
            string f_Value);

        public abstract eGRetVal CloseTable();

        public abstract eGRetVal FlushRecords();

        /// <summary>
        /// Combined with a non-empty m_CurrentDataTable to gate GetTableInfo.
        /// </summary>
        protected abstract bool IsTableOpen();
        #endregion

        #region public data actions abstract methods
        public abstract eGRetVal ClearTable(
            string f_TableName);

        #region work with header
        public abstract eGRetVal GetHeader(
            out string f_Header);

        public abstract eGRetVal SetHeader(
            string f_Header);
        #endregion

        #region clear records from table
        public abstract eGRetVal ClearRecords(
            string f_LowerRecordIndex,
            string f_UpperRecordIndex,
            eClearRecord f_DeleteMode);
        #endregion

        #region work with records
        public abstract int GetRecordCount();

        public abstract eGRetVal SetFilter(
            string f_LowerIndex,
            string f_UpperIndex,
            bool f_NonZeroSale);

        public abstract eGRetVal GetFirstRecord(
            out string f_RecordIndex,
            out string f_RecordData);

        public abstract eGRetVal GetNextRecord(
            out string f_RecordIndex,
            out string f_RecordData);

        public abstract eGRetVal GetRecord(
            string f_RecordIndex,
            out string f_RecordData);

        public abstract eGRetVal SetRecord(
            string f_RecordIndex,
            string f_RecordData);

        /// <summary>
        /// Called by GetTableInfo with indexes from 1 up to GetMaxRecordID.
        /// </summary>
        protected abstract bool IsIndexReadOnly(
            int nRecordIndex);

        protected abstract int GetMaxRecordID();
        #endregion
        #endregion

        #region link level methods
        /// <summary>
        /// Builds m_Link from the "port" setting given to SetConfigValue.
        /// </summary>
        protected abstract eGRetVal CreateLinkProtocol(
            string f_LinkProtocolSettings);
        #endregion

        #region public report actions abstract methods
        public abstract eGRetVal MakeReport(
            string f_ReportName,
            string f_Mode,
            string f_RangeMin,
            string f_RangeMax);
        #endregion

        #region public receipt actions abstract methods
        public abstract eGRetVal OpenReceipt(
            string f_ReceiptMode,
            string f_ReceiptType);

        public abstract eGRetVal GetReceiptHeader(
            string f_Command,
            out string f_Header);

        public abstract eGRetVal ReceiptCommand(
            string f_Command,
            string f_Parameters);

        public abstract eGRetVal CloseReceipt();
        #endregion

        #region public methods
        public abstract eGRetVal SetDateTime();

        public abstract bool SupportFunction(
            string f_FnctName);

        public abstract bool SupportReport(
            string f_ReportName,
            string f_Mode,
            string f_RangeMin,
            string f_RangeMax);

        public abstract eGRetVal ReceiveGrLogo(
            string f_LogoType,
            string f_FileName);

        public abstract eGRetVal SendGrLogo(
            string f_LogoType,
            string f_FileName);
        #endregion

        #region protected helper methods
        /// <summary>
        /// Maps the upper-cased mode words of a report request into f_ModeSplit, one letter per
        /// group. For example, DAY, Z_REPORT, MODE_T and PRINT_BOTH give D, Z, T and B. A
        /// caller-supplied array can preset groups, and a preset letter A–Z counts as already
        /// chosen.
        /// </summary>
        protected virtual eGRetVal SplitReportType(string f_ModeText, ref char[] f_ModeSplit, out bool f_UnknownSettings)
        {
            // Builds a readable copy of the incoming array for the log: control characters and
            // blanks are wrapped in "(#" and ")".
            string sModeSymbol = "";
            if (f_ModeSplit != null)
            {
                foreach (char cTmp in f_ModeSplit)
                {
                    if (cTmp > ' ')
                    {
                        sModeSymbol += cTmp;
                    }
                    else
                    {
                        sModeSymbol += "(#" + cTmp.ToString() + ")";
                    }
                }
            }
            // The mode text is logged in place of a function name, with the incoming slots as its
            // parameter.
            EnterFunction(FunctionLevel.Internal1, f_ModeText, sModeSymbol);

            f_UnknownSettings = false;
            if (string.IsNullOrEmpty(f_ModeText))
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }
            int nIndex;
            if (f_ModeSplit == null)
            {
                // A new array starts as all '\0', so every group is still unset until a word fills
                // it.
                f_ModeSplit = new char[c_ReportTypesCount];
            }

            #region split mode string
            f_ModeText = f_ModeText.ToUpper();
            string[] oModeList;
            // Splitting uses the separators configured in m_HeaderData, so the mode words must be
            // separated with the user's item separator.
            eGRetVal oRetVal = m_HeaderData.SplitUserInput(f_ModeText, out oModeList, false);
            if (oRetVal != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.Internal1, oRetVal);
            }

            #region group mode string values
            foreach (string sModeItem in oModeList)
            {
                char cModeSplit = '\0';
                nIndex = -1;
                switch (sModeItem)
                {
                    case "DAY":
                    case "MONTH":
                    case "YEAR":
                        nIndex = 0;
                        // Most words keep their first letter. MODE_ words keep the letter at index
                        // 5 (MODE_R gives R), and PRINT_ target words keep index 6 (PRINT_JOURNAL
                        // gives J). So NO_PRINT and PRINT give N and P in the same print slot.
                        cModeSplit = sModeItem[0];
                        break;

                    case "Z_REPORT":
                    case "X_REPORT":
                        nIndex = 1;
                        cModeSplit = sModeItem[0];
                        break;

                    case "MODE_R":
                    case "MODE_T":
                        nIndex = 2;
                        cModeSplit = sModeItem[5];
                        break;

                    case "NO_PRINT":
                    case "PRINT":
                        nIndex = 3;
                        cModeSplit = sModeItem[0];
                        break;
                    case "PRINT_JOURNAL":
                    case "PRINT_RECEIPT":
                    case "PRINT_BOTH":
                        nIndex = 3;
                        cModeSplit = sModeItem[6];
                        break;
                }
                if (nIndex < 0)
                {
                    // Unknown words do not stop the parse; they only set f_UnknownSettings, and
                    // the caller decides what to do with them.
                    f_UnknownSettings = true;
                }
                else
                {
                    // A second word for a group already holding a letter stops the loop with
                    // InvalidInputDuplicateData, so later words are not read.
                    if (f_ModeSplit[nIndex] >= 'A' && f_ModeSplit[nIndex] <= 'Z')
                    {
                        oRetVal = eGRetVal.InvalidInputDuplicateData;
                        break;
                    }
                    else
                    {
                        f_ModeSplit[nIndex] = cModeSplit;
                    }
                }
            }
            #endregion

            sModeSymbol = "";
            // Any group still holding a character at or below ' ' turns the result into
            // InvalidInputMissingData, even after an earlier error. Leaving out the print word,
            // for example, fails here.
            foreach (char cTmp in f_ModeSplit)
            {
                if (cTmp > ' ')
                {
                    sModeSymbol += cTmp;
                }
                else
                {
                    sModeSymbol += "(#" + cTmp.ToString() + ")";
                    oRetVal = eGRetVal.InvalidInputMissingData;
                }
            }
            #endregion

            return LeaveFunction(FunctionLevel.Internal1, oRetVal, sModeSymbol);
        }

        /// <summary>
        /// Returns false when no exchange is running. Otherwise it returns true, unless the caller
        /// asked to wait after an abort and EndCommunication signalled before m_AbortTimeOut ran
        /// out, in which case it returns false.
        /// </summary>
        protected virtual bool IsCommunication(bool f_WaitForAbort)
        {
            if ((m_CommunicationState & AppCommStates.Communication) != AppCommStates.Communication)
            {
                return false;
            }

            if (IsAborted())
            {
                if (f_WaitForAbort)
                {
                    AutoResetEvent oAbortEvent;
                    // Under the lock a waiter either creates the event or resets the one already
                    // there, then waits on its local copy outside the lock so that
                    // EndCommunication can take the lock and signal it.
                    lock (m_AbortEventLock)
                    {
                        if (m_AbortEndCommEvent == null)
                        {
                            m_AbortEndCommEvent = new AutoResetEvent(false);
                        }
                        else
                        {
                            m_AbortEndCommEvent.Reset();
                        }
                        oAbortEvent = m_AbortEndCommEvent;
                    }

                    // WaitOne returns true when signalled, so a timeout means the exchange is
                    // still running and the caller carries on.
                    bool bCarryOnFunction = !oAbortEvent.WaitOne(m_AbortTimeOut, false);
                    // The event is closed after the wait and the field is cleared only if it still
                    // holds this event, so a newer event stored by another waiter is left alone.
                    lock (m_AbortEventLock)
                    {
                        oAbortEvent.Close();
                        if (m_AbortEndCommEvent == oAbortEvent)
                        {
                            m_AbortEndCommEvent = null;
                        }
                    }

                    return bCarryOnFunction;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Must be paired with EndCommunication; while the flag is set, LeaveEcrMode refuses with
        /// CommunicationInProgress.
        /// </summary>
        protected virtual void StartCommunication()
        {
            m_CommunicationState |= AppCommStates.Communication;
        }

        protected virtual void EndCommunication()
        {
            // The flag is cleared before the signal, so a waiter that wakes sees the exchange as
            // already finished.
            m_CommunicationState &= ~AppCommStates.Communication;
            lock (m_AbortEventLock)
            {
                if (m_AbortEndCommEvent != null)
                {
                    m_AbortEndCommEvent.Set();
                }
            }
        }

        /// <summary>
        /// Checks whether a new open mode can be entered, but does not change any state. It
        /// succeeds only when connected, not aborted, with no open-mode bit set and a single open
        /// mode requested. An open table or receipt returns TableIsOpen or ReceiptIsOpen, and any
        /// other mix returns UnknownError.
        /// </summary>
        protected virtual eGRetVal TryEnterEcrMode(AppCommStates f_NewState)
        {
            EnterFunction(FunctionLevel.Internal1, "TryEnterEcrMode", m_CommunicationState.ToString(), f_NewState.ToString());

            if (!IsConnected())
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotConnected);
            }

            if (IsAborted())
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotConnected);
            }

            switch (m_CommunicationState & AppCommStates.OpenAny)
            {
                case AppCommStates.OpenTable:
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.TableIsOpen);

                case AppCommStates.OpenReceipt:
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptIsOpen);

                // The open-mode bits masked with OpenAny are compared to Disconnected, which
                // stands for no mode being open.
                case AppCommStates.Disconnected:
                    switch (f_NewState)
                    {
                        case AppCommStates.OpenTable:
                        case AppCommStates.OpenFunction:
                        case AppCommStates.OpenReceipt:
                        case AppCommStates.OpenOther:
                            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk, m_CommunicationState.ToString());

                        default:
                            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.UnknownError);
                    }

                case AppCommStates.OpenFunction:
                case AppCommStates.OpenOther:
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.UnknownError, m_CommunicationState.ToString());

                default:
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.UnknownError, m_CommunicationState.ToString());
            }
        }

        /// <summary>
        /// ORs the mode into the state only after TryEnterEcrMode succeeds, so a failed attempt
        /// leaves m_CommunicationState unchanged.
        /// </summary>
        protected virtual eGRetVal EnterEcrMode(AppCommStates f_NewState)
        {
            EnterFunction(FunctionLevel.Internal1, "EnterEcrMode", m_CommunicationState.ToString(), f_NewState.ToString());
            eGRetVal oRetVal = TryEnterEcrMode(f_NewState);
            if (oRetVal == eGRetVal.AllOk)
            {
                m_CommunicationState |= f_NewState;
            }
            return LeaveFunction(FunctionLevel.Internal1, oRetVal);
        }

        /// <summary>
        /// Returns AllOk only when the open mode is exactly the requested one. Otherwise the error
        /// names what is open instead: TableIsOpen, ReceiptIsOpen or IncorrectEcrState. When
        /// nothing is open, it returns TableNotOpen, ReceiptIsNotOpen or IncorrectEcrState
        /// depending on the request. A request that is not a single open mode gives UnknownError.
        /// </summary>
        protected virtual eGRetVal IsEcrMode(AppCommStates f_RequestedState)
        {
            EnterFunction(FunctionLevel.Internal1, "IsEcrMode", m_CommunicationState.ToString(), f_RequestedState.ToString());

            if (!IsConnected())
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotConnected);
            }

            if (IsAborted())
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotConnected);
            }

            switch (f_RequestedState)
            {
                case AppCommStates.OpenTable:
                case AppCommStates.OpenFunction:
                case AppCommStates.OpenReceipt:
                case AppCommStates.OpenOther:
                    if ((m_CommunicationState & AppCommStates.OpenAny) == f_RequestedState)
                    {
                        return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
                    }
                    break;

                default:
                    return LeaveFunction(
                        FunctionLevel.Internal1, eGRetVal.UnknownError,
                        f_RequestedState.ToString());
            }

            switch (m_CommunicationState & AppCommStates.OpenAny)
            {
                case AppCommStates.OpenTable:
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.TableIsOpen);

                case AppCommStates.OpenReceipt:
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptIsOpen);

                case AppCommStates.OpenFunction:
                case AppCommStates.OpenOther:
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.IncorrectEcrState);

                default:
                    switch (f_RequestedState)
                    {
                        case AppCommStates.OpenTable:
                            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.TableNotOpen);

                        case AppCommStates.OpenReceipt:
                            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptIsNotOpen);

                        case AppCommStates.OpenFunction:
                        case AppCommStates.OpenOther:
                            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.IncorrectEcrState, f_RequestedState.ToString());

                        default:
                            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.UnknownError);
                    }
            }
        }

        /// <summary>
        /// Refused while an exchange is running. After an abort only the open-mode bits of
        /// f_CurrentState are cleared, and no check is made, so an aborted session can always close
        /// its mode. Otherwise the mode must match through IsEcrMode before all of its bits are
        /// removed.
        /// </summary>
        protected virtual eGRetVal LeaveEcrMode(AppCommStates f_CurrentState)
        {
            EnterFunction(FunctionLevel.Internal1, "LeaveEcrMode", m_CommunicationState.ToString(), f_CurrentState.ToString());

            if ((m_CommunicationState & AppCommStates.Communication) == AppCommStates.Communication)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.CommunicationInProgress);
            }

            if ((m_CommunicationState & AppCommStates.Abort) == AppCommStates.Abort)
            {
                m_CommunicationState &= ~(f_CurrentState & AppCommStates.OpenAny);
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
            }

            eGRetVal oRetVal = IsEcrMode(f_CurrentState);
            if (oRetVal == eGRetVal.AllOk)
            {
                m_CommunicationState &= ~f_CurrentState;
            }

            return LeaveFunction(FunctionLevel.Internal1, oRetVal);
        }
        #endregion

        #region error list methods
        /// <summary>
        /// Replaces both arrays with new ones of c_ErrorCount entries and empties the history;
        /// texts start as null.
        /// </summary>
        protected void ClearErrors()
        {
            m_ErrorCodesList = new eGRetVal[c_ErrorCount];
            m_ErrorTextList = new string[c_ErrorCount];
            m_ErrorCount = 0;
        }

        /// <summary>
        /// Changes the newest entry only when it holds f_OldError; otherwise it returns false and
        /// leaves the history as it is.
        /// </summary>
        protected virtual bool ReplaceLastError(eGRetVal f_OldError, eGRetVal f_NewError)
        {
            if (m_ErrorCount == 0 || m_ErrorCodesList == null)
            {
                return false;
            }

            if (m_ErrorCodesList[m_ErrorCount - 1] != f_OldError)
            {
                return false;
            }

            return ReplaceLastError(f_NewError);
        }

        protected virtual bool ReplaceLastError(eGRetVal f_NewError)
        {
            if (m_ErrorCount == 0 || m_ErrorCodesList == null)
            {
                return false;
            }

            int nLastIndex = m_ErrorCount - 1;
            // Replacing with AllOk removes the newest entry, so GetLastError then returns the
            // entry before it. Any other code overwrites the entry and clears its text.
            if (f_NewError == eGRetVal.AllOk)
            {
                m_ErrorCount = nLastIndex;
            }
            else
            {
                m_ErrorCodesList[nLastIndex] = f_NewError;
                m_ErrorTextList[nLastIndex] = null;
            }
            return true;
        }

        protected virtual eGRetVal SetLastError(eGRetVal f_Error, string f_AddDescription)
        {
            if (f_Error == eGRetVal.AllOk)
            {
                return eGRetVal.AllOk;
            }

            // The arrays are created on first use, so the first error also starts an empty
            // history.
            if (m_ErrorCount == 0 || m_ErrorCodesList == null)
            {
                ClearErrors();
            }

            // Repeating the newest error without text adds no entry. For example, three
            // NotConnected results in a row leave a single entry, while a repeat with text is
            // stored as a new entry.
            if (f_Error == GetLastError() && string.IsNullOrEmpty(f_AddDescription))
            {
                return f_Error;
            }

            if (m_ErrorCount < m_ErrorCodesList.Length)
            {
                m_ErrorCount++;
            }
            else
            {
                // list is full - drop the oldest entry
                Array.Copy(m_ErrorCodesList, 1, m_ErrorCodesList, 0, m_ErrorCount - 1);
                Array.Copy(m_ErrorTextList, 1, m_ErrorTextList, 0, m_ErrorCount - 1);
            }

            m_ErrorCodesList[m_ErrorCount - 1] = f_Error;
            m_ErrorTextList[m_ErrorCount - 1] = f_AddDescription;
            return f_Error;
        }

        protected virtual eGRetVal SetLastError(eGRetVal f_Error)
        {
            return SetLastError(f_Error, null);
        }

        /// <summary>
        /// Depth 0 is the newest entry and depth 1 the one before it. A depth at or beyond the
        /// count returns AllOk; the code does not check for a negative depth.
        /// </summary>
        protected virtual eGRetVal GetLastError(int f_Depth)
        {
            if (m_ErrorCount == 0 || m_ErrorCodesList == null || f_Depth >= m_ErrorCount)
            {
                return eGRetVal.AllOk;
            }

            return m_ErrorCodesList[m_ErrorCount - 1 - f_Depth];
        }

        protected virtual eGRetVal GetLastError()
        {
            return GetLastError(0);
        }

        protected virtual string MakeWarningMessage(Exception f_Exception, string f_CommandName, string f_ErrorValue)
        {
            string sWarningText;
            // Falls back to the English word when no text exists for CountryCode.
            if (Language.GetText(CountryCode, InternalTexts.Warning, out sWarningText) != eGRetVal.AllOk)
            {
                sWarningText = "Warning";
            }
            return MakeResultMessage(f_Exception, f_CommandName, f_ErrorValue, sWarningText);
        }

        protected virtual string MakeWarningMessage(string f_CommandName, string f_ErrorValue)
        {
            return MakeWarningMessage(null, f_CommandName, f_ErrorValue);
        }

        protected virtual string MakeErrorMessage(Exception f_Exception, string f_CommandName, string f_ErrorValue)
        {
            string sErrorText;
            if (Language.GetText(CountryCode, InternalTexts.Error, out sErrorText) != eGRetVal.AllOk)
            {
                sErrorText = "Error";
            }
            return MakeResultMessage(f_Exception, f_CommandName, f_ErrorValue, sErrorText);
        }

        protected virtual string MakeErrorMessage(string f_CommandName, string f_ErrorValue)
        {
            return MakeErrorMessage(null, f_CommandName, f_ErrorValue);
        }

        /// <summary>
        /// Joins the non-empty parts in order. With command "SetRecord", text "Error", value "5"
        /// and an exception message "busy", the result is "SetRecord: Error == 5 (E : busy)".
        /// Without a text, a value alone gives ":= 5", and with a command it gives "SetRecord ==
        /// 5".
        /// </summary>
        protected virtual string MakeResultMessage(Exception f_Exception, string f_CommandName, string f_ErrorValue, string f_AdvDescText)
        {
            StringBuilder oMessage = new StringBuilder(160);
            if (f_CommandName != null)
            {
                oMessage.Append(f_CommandName);
            }

            if (!string.IsNullOrEmpty(f_AdvDescText))
            {
                if (oMessage.Length > 0)
                {
                    oMessage.Append(": ");
                }
                oMessage.Append(f_AdvDescText);
                // With a description, a value is added even when it is empty, because this test
                // checks only for null.
                if (f_ErrorValue != null)
                {
                    oMessage.Append(" == ").Append(f_ErrorValue);
                }
            }
            else if (!string.IsNullOrEmpty(f_ErrorValue))
            {
                oMessage.Append(oMessage.Length > 0 ? " == " : ":= ");
                oMessage.Append(f_ErrorValue);
            }

            if (f_Exception != null)
            {
                if (oMessage.Length > 0)
                {
                    oMessage.Append(' ');
                }
                oMessage.Append("(E : ").Append(f_Exception.Message).Append(')');
            }

            return oMessage.ToString();
        }

        /// <summary>
        /// Searches from newest to oldest and stops at the first entry with this code, so a newer
        /// entry without text hides older text for the same code. It returns true only when that
        /// entry has text.
        /// </summary>
        public virtual bool GetLastErrorMsg(eGRetVal f_Error, out string f_AddErrorMsg)
        {
            for (int i = m_ErrorCount - 1; i >= 0; i--)
            {
                if (m_ErrorCodesList[i] == f_Error)
                {
                    f_AddErrorMsg = m_ErrorTextList[i];
                    return !string.IsNullOrEmpty(f_AddErrorMsg);
                }
            }

            f_AddErrorMsg = null;
            return false;
        }
        #endregion
    }
}
