using System;
using System.IO;
using System.Text;
using Telbetec.RalriNex.LinkComm;
using System.Threading;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Main class for communication with fiscal terminal.
    /// This is the base class.
    /// </summary>
    internal abstract class CAppProtocol : IDisposable
    {
        /// <summary>
        /// Application states
        /// </summary>
        protected eAppCommStates m_CommunicationState;

        /// <summary>
        /// Data file
        /// </summary>
        protected FileStream m_DataFile;

        /// <summary>
        /// Name of open table
        /// </summary>
        protected string m_CurrentDataTable;

        /// <summary>
        /// Reference to link object
        /// </summary>
        protected ILinkStrComm m_Link;

        /// <summary>
        /// Class holding the EcrName, Version and other general EcrInfo properties
        /// </summary>
        protected IDeviceInfo m_DeviceInfo;

        /// <summary>
        /// Read only state of open table
        /// </summary>
        protected bool m_IsTableReadOnly;

        /// <summary>
        /// Class holding properties for opened table. 
        /// Is initialised when the table is opened
        /// </summary>
        protected CTableInfo m_TableInfo;

        /// <summary>
        /// List of all ECRs
        /// </summary>
        protected ICashRegList m_EcrTypesList;

        /// <summary>
        /// Class with methods for conversion between text and data 
        /// </summary>
        protected ITextBinConvert m_TextDataConvert;

        /// <summary>
        /// Class with methods for parsing data with separators 
        /// </summary>
        protected CHeaderDataList m_HeaderData;

        /// <summary>
        /// Class with methods for conversion between number and text
        /// </summary>
        protected IIOConvNumTxt m_NumTxt;

        /// <summary>
        /// Event for aborting command. 
        /// This event is signaled when command is aborted. 
        /// Is used only in communication state (if must wait to end of communication).
        /// </summary>
        protected AutoResetEvent m_AbortEndCommEvent;
        /// <summary>
        /// Guards creation, reset, set and close of m_AbortEndCommEvent between the thread waiting
        /// in IsCommunication and the thread calling EndCommunication.
        /// </summary>
        private readonly object m_AbortEventLock = new object();

        /// <summary>
        /// Timeout for waiting of end of communucation (when abort).
        /// </summary>
        protected int m_AbortTimeOut;

        /// <summary>
        /// Class with methods for displaying ECR commands and answers in user interface.
        /// </summary>
        private IAppCallLog m_AppCallLog;

        /// <summary>
        /// Levels are compared numerically with m_FunctionLevel, and a call is logged when its
        /// level is at or below it. The field defaults to External (0), which logs only External
        /// entries; Debug logs all three.
        /// </summary>
        protected enum eFunctionLevel
        {
            External = 0,
            Internal1 = 1,
            Debug = 2
        }

        /// <summary>
        /// Allow writing in log file of function call.
        /// </summary>
        protected eFunctionLevel m_FunctionLevel;

        /// <summary>
        /// Request to read device info header must be done with search,
        /// because of some old ecr versions had unexpected answers and must calculate %age from recieved answer.
        /// </summary>
        protected bool m_LastRequestSearchDevInfHeader;


        /// <summary>
        /// Number of questioned report types
        /// </summary>
        protected const byte c_ReportTypesCount = 4;

        /// <summary>
        /// Max number of remembered errors
        /// </summary>
        protected const int c_ErrorCount = 15;

        /// <summary>
        /// List of error codes. Must be initiated to some size befor use.
        /// </summary>
        protected eGRetVal[] m_ErrorCodesList;

        /// <summary>
        /// List of descriptions for error contexts. 
        /// One element for each element of m_ErrorCodesList.
        /// Optional and can contain null elements.
        /// </summary>
        protected string[] m_ErrorTextList;

        /// <summary>
        /// Number of elements in m_ErrorCodesList.
        /// </summary>
        protected int m_ErrorCount;

        #region Interface functions

        public abstract eGRetVal Connect(string f_Name, string f_Password);

        public abstract eGRetVal Disconnect();

        public abstract eGRetVal ReceiveDeviceInfo(string f_Header, out string f_ReceivedData);

        #endregion

        #region Table

        /// <summary>
        /// Create instance of class CTableInfo
        /// </summary>
        /// <returns>CTableInfo instance</returns>
        protected abstract CTableInfo CreateTableInfo();

        /// <summary>
        /// Open table
        /// </summary>
        /// <param name="f_TableName">Name of table</param>
        /// <returns>Return code</returns>
        public abstract eGRetVal OpenTable(string f_TableName);

        /// <summary>
        /// Set value of table property
        /// </summary>
        /// <param name="f_Name">Name of property</param>
        /// <param name="f_Value">Value</param>
        /// <returns>Return code</returns>
        public abstract eGRetVal SetTableParam(string f_Name, string f_Value);

        /// <summary>
        /// Close table
        /// </summary>
        /// <returns>Return code</returns>
        public abstract eGRetVal CloseTable();

        /// <summary>
        /// If exist, flush records
        /// </summary>
        /// <returns>Return code</returns>
        public abstract eGRetVal FlushRecords();

        /// <summary>
        /// If exist, clear all records
        /// </summary>
        /// <param name="f_TableName">Name of table</param>
        /// <returns>Return code</returns>
        public abstract eGRetVal ClearTable(string f_TableName);

        /// <summary>
        /// Is record index read only?
        /// These records can not be changed (usually company records).
        /// This function does not chek aplications state (aplication must be open table).
        /// If table does not contain nRecordIndex, function return true.
        /// </summary>
        /// <param name="nRecordIndex">checked index</param>
        /// <returns>TRUE - index is read only. FALSE - is programmable (or not exists).</returns>
        protected abstract bool IsIndexReadOnly(int nRecordIndex);

        /// <summary>
        /// Get maximum indexes count in open table.
        /// </summary>
        /// <returns>Maximum index</returns>
        protected abstract int GetMaxRecorID();

        #region GetHeader / SetHeader

        /// <summary>
        /// Get header
        /// </summary>
        /// <param name="f_Header"></param>
        /// <returns></returns>
        public abstract eGRetVal GetHeader(out string f_Header);

        /// <summary>
        /// Set header
        /// </summary>
        /// <param name="f_Header"></param>
        /// <returns></returns>
        public abstract eGRetVal SetHeader(string f_Header);

        #endregion

        /// <summary>
        /// Cleat records from open table
        /// </summary>
        /// <param name="f_LowerRecordIndex">First record index</param>
        /// <param name="f_UpperRecordIndex">Last record index</param>
        /// <param name="f_DeleteMode">Mode</param>
        /// <returns>Return code</returns>
        public abstract eGRetVal ClearRecords(string f_LowerRecordIndex, string f_UpperRecordIndex, eClearRecord f_DeleteMode);

        /// <summary>
        /// Get number of records in open table
        /// </summary>
        /// <returns>NUmber of records</returns>
        public abstract int GetRecordCount();

        #region SetFilter / GetFirstRecord / GetNextRecord / GetRecord / SetRecord

        /// <summary>
        /// Set lower and upper index of reading records. 
        /// If not used (default) all records are read.
        /// </summary>
        /// <param name="f_LowerIndex"></param>
        /// <param name="f_UpperIndex"></param>
        /// <returns></returns>
        public abstract eGRetVal SetFilter(string f_LowerIndex, string f_UpperIndex, bool f_NonZeroSale);

        /// <summary>
        /// Get first record in open table (start of using filter)
        /// </summary>
        /// <param name="f_RecordIndex"></param>
        /// <param name="f_RecordData"></param>
        /// <returns></returns>
        public abstract eGRetVal GetFirstRecord(out string f_RecordIndex, out string f_RecordData);

        /// <summary>
        /// Get next record in opne table (using filter).
        /// Return error IncorrectEcrState if last record is read.
        /// When records is used, do not ask for new record (last record is empty) - call now
        /// - it can through error connection.
        /// </summary>
        /// <param name="f_RecordIndex"></param>
        /// <param name="f_RecordData"></param>
        /// <returns></returns>
        public abstract eGRetVal GetNextRecord(out string f_RecordIndex, out string f_RecordData);

        /// <summary>
        /// Get record by index from open table
        /// </summary>
        /// <param name="f_RecordIndex"></param>
        /// <param name="f_RecordData"></param>
        /// <returns></returns>
        public abstract eGRetVal GetRecord(string f_RecordIndex, out string f_RecordData);

        /// <summary>
        /// Set record by index to open table
        /// </summary>
        /// <param name="f_RecordIndex"></param>
        /// <param name="f_RecordData"></param>
        /// <returns></returns>
        public abstract eGRetVal SetRecord(string f_RecordIndex, string f_RecordData);

        #endregion

        #endregion

        #region Link

        /// <summary>
        /// Create link protocol
        /// </summary>
        /// <param name="f_LinkProtocolSettings">Parameters used for creation/settings of link protocol</param>
        /// <returns>Returned code</returns>
        protected abstract eGRetVal CreateLinkProtocol(string f_LinkProtocolSettings);

        #endregion

        #region Reports

        /// <summary>
        /// Make report from ECR
        /// </summary>
        /// <param name="f_ReportName">Name of report</param>
        /// <param name="f_Mode">Report mode/type</param>
        /// <param name="f_RangeMin">Lower boundery</param>
        /// <param name="f_RangeMax">Upper boundery</param>
        /// <returns>Returned code</returns>
        public abstract eGRetVal MakeReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax);

        #endregion

        #region Set DateTime

        /// <summary>
        /// Set DateTime from WIN32 system controll of changing calendar.
        /// Calendar can change data in open report. Data are sent only at the time of opening new table or report and
        /// at stating communication - when are not any open tables or reports.
        /// DateTime is automaticaly sent when first open table o report (aplication is disconnected).
        /// Function can be expnasive (using more CPU).
        /// </summary>
        /// <returns>Error code</returns>
        public abstract eGRetVal SetDateTime();

        #endregion

        #region IsSupported

        /// <summary>
        /// Is function supported by Ecr.
        /// </summary>
        /// <param name="f_FnctName">Name of tested function</param>
        /// <returns>Result after checking or not</returns>
        public abstract bool SupportFunction(string f_FnctName);

        /// <summary>
        /// Is report supported by ECR.
        /// </summary>
        /// <param name="f_ReportName">Name of report</param>
        /// <param name="f_Mode">Report mode/type</param>
        /// <param name="f_RangeMin">Lower boundery</param>
        /// <param name="f_RangeMax">Upper boundery</param>
        /// <returns>Support or not</returns>
        public abstract bool SupportReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax);

        #endregion

        #region GrLogo

        /// <summary>
        /// Recieve bitmap with grafic logo from ECR
        /// </summary>
        /// <param name="f_LogoType">Type of logo</param>
        /// <param name="f_FileName">Path to file where bitmap is saved</param>
        /// <returns>Return code</returns>
        public abstract eGRetVal ReceiveGrLogo(string f_LogoType, string f_FileName);

        /// <summary>
        /// Send bitmap with grafic logo to ECR
        /// </summary>
        /// <param name="f_LogoType">Type of logo</param>
        /// <param name="f_FileName">Path to file with bitmap</param>
        /// <returns>Return code</returns>
        public abstract eGRetVal SendGrLogo(string f_LogoType, string f_FileName);

        #endregion

        #region Receipts

        /// <summary>
        /// Check if table is open (if corect name)
        /// </summary>
        /// <returns>TRUE if table is ok</returns>
        protected abstract bool IsTableOpen();

        /// <summary>
        /// Open receipt of specified type
        /// </summary>
        /// <param name="f_ReceiptMode">Receipt mode</param>
        /// <param name="f_ReceiptType">Receipt type</param>
        /// <returns>Return code</returns>
        public abstract eGRetVal OpenReceipt(string f_ReceiptMode, string f_ReceiptType);

        /// <summary>
        /// Create, process and send/receive receipt command
        /// </summary>
        /// <param name="f_Command">Receipt command</param>
        /// <param name="f_Header">Header with data</param>
        /// <returns></returns>
        public abstract eGRetVal GetReceiptHeader(string f_Command, out string f_Header);

        /// <summary>
        /// Create, process and send/receive receipt command
        /// </summary>
        /// <param name="f_Command">Receipt command</param>
        /// <param name="f_Parameters">Parameters pack</param>
        /// <returns></returns>
        public abstract eGRetVal ReceiptCommand(string f_Command, string f_Parameters);

        /// <summary>
        /// Close receipt
        /// </summary>
        /// <returns>Return code</returns>
        public abstract eGRetVal CloseReceipt();

        #endregion

        #region Async

        /// <summary>
        /// Abort operation with ECR
        /// </summary>
        /// <returns></returns>
        public virtual eGRetVal Abort()
        {
            // The link is told to abort before the flag is set. CommandAccepted is returned
            // whether or not a link exists.
            EnterFunction(eFunctionLevel.External, "Abort");
            if (m_Link != null)
            {
                m_Link.Abort();
            }
            // This is the only place that adds the Abort bit, and nothing in this class removes
            // it. While it is set, TryEnterEcrMode and IsEcrMode report NotConnected and
            // LeaveEcrMode takes its forced path.
            m_CommunicationState |= eAppCommStates.Abort;
            return LeaveFunction(eFunctionLevel.External, eGRetVal.CommandAccepted);
        }

        #endregion

        #region GetState

        /// <summary>
        /// Get applicatioin state
        /// </summary>
        /// <returns>Value based on open table, abort and link state.</returns>
        public virtual eEcrState GetState()
        {
            if (!IsConnected())
            {
                return eEcrState.NotConnected;
            }

            // This is an exact comparison, so Connected combined with any other bit falls past
            // this test.
            if (m_CommunicationState == eAppCommStates.Connected)
            {
                return eEcrState.Connected;
            }

            // Abort takes precedence over any open table or receipt.
            if (IsAborted())
            {
                return eEcrState.Abort;
            }

            switch (m_CommunicationState & eAppCommStates.OpenAny)
            {
                case eAppCommStates.OpenTable:
                    return eEcrState.TableOpen;
                case eAppCommStates.OpenReceipt:
                    return eEcrState.ReceiptOpen;
                // OpenFunction, OpenOther or more than one open bit give UnknownState.
                default:
                    return eEcrState.UnknownState;
            }

        }

        /// <summary>
        /// Check if app is connected.
        /// </summary>
        /// <returns>TRUE if app is connected.</returns>
        protected virtual bool IsConnected()
        {
            return (m_CommunicationState & eAppCommStates.Connected) == eAppCommStates.Connected;
        }

        /// <summary>
        /// Check if command is aborted.
        /// </summary>
        /// <returns>TRUE if command is aborted.</returns>
        protected virtual bool IsAborted()
        {
            return (m_CommunicationState & eAppCommStates.Abort) == eAppCommStates.Abort;
        }

        #endregion

        #region Device info

        /// <summary>
        /// Return value of fiscal device info (configuation) field.
        /// Note that the function does not send command if the field is not a list from
        /// CInfoList class. For values in other fields function must be overloaded.
        /// When overloading use call base function (first).
        /// </summary>
        /// <param name="f_PropertyName">Property name (/Configuration/Info)</param>
        /// <param name="f_PropertyValue">String with value</param>
        /// <returns>Result of operation</returns>
        public virtual eGRetVal GetDeviceInfo(string f_PropertyName, out string f_PropertyValue)
        {
            EnterFunction(eFunctionLevel.External, "GetDeviceInfo", f_PropertyName);
            f_PropertyValue = null;

            #region Ckeck objects existance

            if (m_EcrTypesList == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.EcrNotInitialised);
            }
            // The type list is consulted first and answers even without a connection. Its values
            // take precedence over those reported by the device.
            eGRetVal ret = m_EcrTypesList.GetValue(f_PropertyName, out f_PropertyValue);
            if (ret == eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, ret, f_PropertyValue);
            }

            // Past this point the device must already have reported its info.
            if (m_DeviceInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotConnected);
            }

            #endregion

            switch (f_PropertyName)
            {
                //is_fiscal    <- @;
                case "is_fiscal":
                    // Reported as "1" or "0".
                    f_PropertyValue = m_DeviceInfo.IsFiscal ? "1" : "0";
                    ret = eGRetVal.AllOk;
                    break;

                //sw_version   <- @;         
                case "sw_version":
                    f_PropertyValue = m_DeviceInfo.FirmwareVersion.ToString();
                    ret = eGRetVal.AllOk;
                    break;

                //protocol_version <- @@;    
                case "protocol_version":
                    f_PropertyValue = m_DeviceInfo.ProtocolVersion.ToString();
                    ret = eGRetVal.AllOk;
                    break;

                default:
                    // Any failure from the device lookup is reported as UnknownVariable.
                    ret = m_DeviceInfo.GetValue(f_PropertyName, out f_PropertyValue);
                    if (ret != eGRetVal.AllOk)
                    {
                        ret = eGRetVal.UnknownVariable;
                    }
                    break;
            }

            return LeaveFunction(eFunctionLevel.External, ret, f_PropertyValue);
        }

        #endregion

        #region IsSupport

        /// <summary>
        /// Tests if table table is supported by this device
        /// </summary>
        /// <param name="f_TableName">Name of tested table</param>
        /// <returns>TRUE if is supported</returns>
        public virtual bool IsTableSupported(string f_TableName)
        {
            EnterFunction(eFunctionLevel.External, "IsTableSupported", f_TableName);
            if (m_DeviceInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, false, eGRetVal.EcrNotInitialised);
            }
            if (string.IsNullOrEmpty(f_TableName))
            {
                return LeaveFunction(eFunctionLevel.External, false, eGRetVal.InvalidInputZeroData);
            }
            eGRetVal ret;
            string localTableName;
            // The name is looked up upper-cased under a "Table_" prefix, so "abc" and "ABC" both
            // query "Table_ABC".
            ret = m_DeviceInfo.GetValue("Table_" + f_TableName.ToUpper(), out localTableName);

            // A missing or empty entry gives false with the lookup's own code.
            if (string.IsNullOrEmpty(localTableName))
            {
                return LeaveFunction(eFunctionLevel.External, false, ret);
            }
            // For "A|B|C" only "B" is used. A value starting with '|' is used whole.
            if (localTableName.IndexOf('|') > 0)
            {
                localTableName = localTableName.Split('|')[1];
            }
            // A fresh CTableInfo is loaded, so the m_TableInfo of an open table is left untouched.
            // The table counts as supported only if it loads without error.
            ret = CreateTableInfo().LoadTable(localTableName, m_DeviceInfo);
            if (ret == eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, true, ret);
            }
            return LeaveFunction(eFunctionLevel.External, false, ret);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get table info
        /// </summary>
        /// <param name="f_PropertyName"></param>
        /// <param name="f_PropertyValue"></param>
        /// <returns></returns>
        public virtual eGRetVal GetTableInfo(string f_PropertyName, out string f_PropertyValue)
        {
            EnterFunction(eFunctionLevel.External, "GetTableInfo", f_PropertyName);
            f_PropertyValue = null;
            eGRetVal ret = eGRetVal.TableNotOpen;
            // Each nested check sets ret before testing, so the returned code names the first
            // check that failed. The order is: no open table, empty property name, missing table
            // info, then the table's own lookup.
            if (!string.IsNullOrEmpty(m_CurrentDataTable) && IsTableOpen())
            {
                ret = eGRetVal.InvalidInputZeroData;
                if (!string.IsNullOrEmpty(f_PropertyName))
                {
                    ret = eGRetVal.TableNotOpen;
                    if (m_TableInfo != null)
                    {
                        // Names are matched in lower case, so callers may pass any case.
                        f_PropertyName = f_PropertyName.ToLower();
                        ret = m_TableInfo.GetTableProperty(f_PropertyName, out f_PropertyValue);
                        // The names below are answered only when the table info does not know them
                        // itself.
                        if (ret != eGRetVal.AllOk)
                        {
                            string fltr = null;
                            int _filter_p = f_PropertyName.IndexOf(':');
                            // A "name:filter" property is split with the colon kept in the name.
                            // For example, "programmable:12" becomes "programmable:" with filter
                            // "12". A colon at position 0 is not split.
                            if (_filter_p > 0)
                            {
                                fltr = f_PropertyName.Remove(0, _filter_p + 1);
                                f_PropertyName = f_PropertyName.Substring(0, _filter_p + 1);
                            }
                            switch (f_PropertyName)
                            {
                                // Always answered as "0".
                                case "record_id_is_ean":
                                    ret = eGRetVal.AllOk;
                                    f_PropertyValue = "0";
                                    break;
                                case "programmable":
                                    if (m_IsTableReadOnly)
                                    {
                                        ret = eGRetVal.AllOk;
                                        f_PropertyValue = "0";
                                    }
                                    else
                                    {
                                        // Counts writable indices from the maximum down to 1, so
                                        // index 0 is never counted. With a maximum of 10 and
                                        // indices 1 and 2 read-only, the value is "8".
                                        int max_index = GetMaxRecorID();
                                        int count = 0;
                                        for (int i = max_index; i > 0; i--)
                                        {
                                            if (!IsIndexReadOnly(i))
                                            {
                                                count++;
                                            }
                                        }
                                        ret = eGRetVal.AllOk;
                                        f_PropertyValue = count.ToString();
                                    }
                                    break;
                                case "programmable:":
                                    f_PropertyValue = "0";
                                    if (!m_IsTableReadOnly)
                                    {
                                        #region Read via filter

                                        if (string.IsNullOrEmpty(fltr))
                                        {
                                            ret = eGRetVal.InvalidInputMissingData;
                                            break;
                                        }
                                        ret = eGRetVal.InvalidInputDataMismatch;
                                        int index;
                                        try
                                        {
                                            // Non-numeric or overflowing filters fall back to 0.
                                            // They are then rejected as InvalidInputDataMismatch,
                                            // as are zero and negative values.
                                            index = Int32.Parse(fltr);
                                        }
                                        catch
                                        {
                                            index = 0;
                                        }

                                        if (index >= 1)
                                        {
                                            ret = eGRetVal.InvalidInputRecordIndexOutOfRange;
                                            // Indices above GetMaxRecorID keep
                                            // InvalidInputRecordIndexOutOfRange.
                                            if (index <= GetMaxRecorID())
                                            {
                                                if (IsIndexReadOnly(index))
                                                {
                                                    f_PropertyValue = "0";
                                                }
                                                else
                                                {
                                                    f_PropertyValue = "1";
                                                }
                                                ret = eGRetVal.AllOk;
                                            }
                                        }

                                        #endregion
                                    }
                                    else
                                    {
                                        // A read-only table answers "0" for any filter, even an
                                        // empty or invalid one.
                                        ret = eGRetVal.AllOk;
                                    }
                                    break;
                                // Unknown names keep the error and value returned by
                                // GetTableProperty.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            return LeaveFunction(eFunctionLevel.External, ret, f_PropertyValue);
        }

        /// <summary>
        /// Get config value
        /// </summary>
        /// <param name="f_Name">Name of property</param>
        /// <returns>Return value of property</returns>
        public virtual eGRetVal GetConfigValue(string f_Name, out string f_Value)
        {
            EnterFunction(eFunctionLevel.External, "CAppProt.GetConfigValue", f_Name);
            eGRetVal ret;
            // Reading is allowed in any state, unlike SetConfigValue.
            switch (f_Name)
            {
                case "app_log":
                    if (m_AppCallLog != null)
                    {
                        f_Value = m_AppCallLog.GetCurrentConfig();
                    }
                    else
                    {
                        // When no log is configured, the value reads as an empty string.
                        f_Value = "";
                    }
                    ret = eGRetVal.AllOk;
                    break;
                case "item_sep":
                    f_Value = m_HeaderData.GetUserItemSeparator().ToString();
                    ret = eGRetVal.AllOk;
                    break;
                case "str_sep":
                    f_Value = m_HeaderData.GetStringSeparator().ToString();
                    ret = eGRetVal.AllOk;
                    break;
                case "dec_sep":
                    f_Value = m_NumTxt.GetUserInterfaceDecimalSeparator().ToString();
                    ret = eGRetVal.AllOk;
                    break;
                case "th_sep":
                    f_Value = m_NumTxt.GetUserInterfaceThousandSeparator().ToString();
                    ret = eGRetVal.AllOk;
                    break;
                default:
                    f_Value = null;
                    ret = eGRetVal.UnknownVariable;
                    break;
            }
            // pass data to link if name not recognised to app
            if (ret == eGRetVal.UnknownVariable && m_Link != null)
            {
                // Names unknown here are forwarded to the link. Without a link, UnknownVariable is
                // returned.
                ret = m_Link.GetConfigValue(f_Name, out f_Value);
                return LeaveFunction(eFunctionLevel.External, ret, f_Value, "(Link)");
            }
            return LeaveFunction(eFunctionLevel.External, ret);
        }

        /// <summary>
        /// Restore all user settings to default.
        /// All task connected with settings are checked (can not removed 
        /// link protocol if app is connected to ecr).
        /// </summary>
        /// <returns></returns>
        public virtual eGRetVal ResetConfigValues()
        {
            EnterFunction(eFunctionLevel.External, "ResetConfigValues");
            // Same exact-Disconnected rule as SetConfigValue.
            if (m_CommunicationState != eAppCommStates.Disconnected)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.CanNotApplyCommand_DisconnectFirst);
            }
            if (m_Link != null)
            {
                m_Link.Disconnect();
            }
            // The link is dropped, so "port" has to be set again before connecting. The call log
            // is not reset.
            m_Link = null;

            if (m_HeaderData != null)
            {
                m_HeaderData.ResetUserConfigValues();
            }
            if (m_NumTxt != null)
            {
                m_NumTxt.ResetUserConfigValues();
            }
            return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
        }

        /// <summary>
        /// Set config value. This value is used always when it is possible.
        /// </summary>
        /// <param name="f_Name">Name of property</param>
        /// <param name="f_Value">String with value</param>
        public virtual eGRetVal SetConfigValue(string f_Name, string f_Value)
        {
            EnterFunction(eFunctionLevel.External, "CAppProt.SetConfigValue", f_Name, f_Value);
            // Settings can change only in exactly the Disconnected state; any other bit refuses
            // the call.
            if (m_CommunicationState != eAppCommStates.Disconnected)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.CanNotApplyCommand_DisconnectFirst);
            }
            eGRetVal ret;
            switch (f_Name)
            {
                case "port":
                    // "port" builds the link protocol from the value.
                    ret = CreateLinkProtocol(f_Value);
                    break;
                case "app_log":
                    // "con", in any case, switches to console logging. The entry is logged again
                    // so the new log records this call.
                    if ("con".Equals(f_Value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_AppCallLog = new CConsoleLog(true);
                        EnterFunction(eFunctionLevel.External, "CAppProt.SetConfigValue", f_Name, f_Value);
                        ret = eGRetVal.AllOk;
                        break;
                    }
                    // Any other value removes the current log first, so even an unsupported value
                    // leaves logging off.
                    m_AppCallLog = null;
                    if (f_Value == null || f_Value == "")
                    {
                        ret = eGRetVal.AllOk;
                        break;
                    }
                    ret = eGRetVal.NotSupportedValue;
                    break;
                case "item_sep":
                    // Item and decimal separators are mandatory: null gives InvalidInputZeroData
                    // and "" fails the length check.
                    if (f_Value == null)
                    {
                        ret = eGRetVal.InvalidInputZeroData;
                        break;
                    }
                    if (f_Value.Length != 1)
                    {
                        ret = eGRetVal.InvalidInputDataMismatch;
                        break;
                    }
                    ret = m_HeaderData.SetUserItemSeparator(f_Value[0]);
                    break;
                case "str_sep":
                    // String and thousand separators may be null or "", which passes '\x0' to the
                    // setter.
                    if (f_Value == null || f_Value == "")
                    {
                        ret = m_HeaderData.SetStringSeparator('\x0');
                        break;
                    }
                    if (f_Value.Length != 1)
                    {
                        ret = eGRetVal.InvalidInputDataMismatch;
                        break;
                    }
                    ret = m_HeaderData.SetStringSeparator(f_Value[0]);
                    break;
                case "dec_sep":
                    if (f_Value == null)
                    {
                        ret = eGRetVal.InvalidInputZeroData;
                        break;
                    }
                    if (f_Value.Length != 1)
                    {
                        ret = eGRetVal.InvalidInputDataMismatch;
                        break;
                    }
                    ret = m_NumTxt.SetUserInterfaceDecimalSeparator(f_Value[0]);
                    break;
                case "th_sep":
                    if (f_Value == null || f_Value == "")
                    {
                        ret = m_NumTxt.SetUserInterfaceThousandSeparator('\x0');
                        break;
                    }
                    if (f_Value.Length != 1)
                    {
                        ret = eGRetVal.InvalidInputDataMismatch;
                        break;
                    }
                    ret = m_NumTxt.SetUserInterfaceThousandSeparator(f_Value[0]);
                    break;
                default:
                    // Names not handled here go to the link, which exists only after "port" has
                    // created it.
                    if (m_Link == null)
                    {
                        ret = eGRetVal.UnknownVariable;
                    }
                    else
                    {
                        ret = m_Link.SetConfigValue(f_Name, f_Value);
                        return LeaveFunction(eFunctionLevel.External, ret, f_Value, "(Link)");
                    }
                    break;
            }
            return LeaveFunction(eFunctionLevel.External, ret);
        }

        #endregion

        #region Function helpers

        /// <summary>
        /// Split user input string with ',' separator into mode chars.
        /// </summary>
        /// <param name="f_ModeText">User string with settings</param>
        /// <param name="f_ModeSplit">mode settings array (at least 4 elements)</param>
        /// <param name="f_UnknownSettings">User setting does not exist</param>
        /// <returns></returns>
        protected virtual eGRetVal SplitReportType(string f_ModeText, ref char[] f_ModeSplit, out bool f_UnknownSettings)
        {
            #region Return to LeaveFunction old data from f_ModeSplit - testing

            // The log text shows the incoming array, with characters at or below ' ' wrapped in
            // "(#...)".
            string ln = "";
            if (f_ModeSplit != null)
            {
                foreach (char c in f_ModeSplit)
                {
                    if (c > ' ')
                    {
                        ln = ln + c;
                    }
                    else
                    {
                        ln = ln + "(#" + c + ")";
                    }
                }
            }

            #endregion

            EnterFunction(eFunctionLevel.Internal1, f_ModeText, ln);

            f_UnknownSettings = false;
            // Empty input fails before a null array is replaced, so f_ModeSplit can still be null
            // on return.
            if (String.IsNullOrEmpty(f_ModeText))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }

            if (f_ModeSplit == null)
            {
                // A null array becomes four blank slots: 0 period, 1 report type, 2 mode, 3 print.
                f_ModeSplit = new char[4];
            }

            // Period
            // YEAR | MONTH | DAY
            // Type
            // X_REPORT | Z_REPORT
            // Print
            // PRINT | NO_PRINT 
            // PRINT_BOTH | PRINT_JOURNAL | PRINT_RECEIPT
            // Mode
            // MODE_R | MODE_T

            #region Split f_ModeText to array

            f_ModeText = f_ModeText.ToUpper();
            // Tokens are upper-cased first, so matching is case-insensitive.
            string[] elementList;
            eGRetVal ret = m_HeaderData.SplitUserInput(f_ModeText, out elementList, false);
            if (ret != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.Internal1, ret);
            }

            #endregion

            // Each known token writes one letter to its slot. The tokens DAY, Z_REPORT, MODE_T and
            // PRINT_BOTH give { 'D', 'Z', 'T', 'B' }.
            foreach (string elm in elementList)
            {
                char elmChar = '\x0';
                int elmPosition = -1;

                switch (elm)
                {
                    case "YEAR":
                    case "MONTH":
                    case "DAY":
                        elmPosition = 0;
                        elmChar = elm[0];
                        break;
                    case "X_REPORT":
                    case "Z_REPORT":
                        elmPosition = 1;
                        elmChar = elm[0];
                        break;
                    case "PRINT":
                    case "NO_PRINT" :
                        elmPosition = 3;
                        elmChar = elm[0];
                        break;
                    case "PRINT_BOTH":
                    case "PRINT_JOURNAL":
                    case "PRINT_RECEIPT":
                        elmPosition = 3;
                        // Index 6 skips "PRINT_", giving 'B', 'J' or 'R'. Plain PRINT and NO_PRINT
                        // give 'P' and 'N' in the same slot 3, so any two print tokens collide.
                        elmChar = elm[6];
                        break;
                    case "MODE_R":
                    case "MODE_T":
                        elmPosition = 2;
                        // Index 5 skips "MODE_", giving 'R' or 'T'.
                        elmChar = elm[5];
                        break;
                    default:
                        break;
                }

                // Unknown tokens are flagged through f_UnknownSettings but do not fail the call.
                if (elmPosition < 0)
                {
                    f_UnknownSettings = true;
                    continue;
                }
                // A slot that already holds an upper-case letter makes the input a duplicate and
                // stops the scan. The letter may come from an earlier token or may have been
                // filled in by the caller. Slots meant to be filled must hold a character at or
                // below ' ', such as '\0'.
                if ((f_ModeSplit[elmPosition] >= 'A') && (f_ModeSplit[elmPosition] <= 'Z'))
                {
                    ret = eGRetVal.InvalidInputDuplicateData;
                    break;
                }
                f_ModeSplit[elmPosition] = elmChar;
            }

            #region Check if all elements in f_ModeSplit are set

            ln = "";
            // Any slot still at or below ' ' gives InvalidInputMissingData, which overrides an
            // earlier InvalidInputDuplicateData. Every element of an array longer than four is
            // checked as well.
            foreach (char c in f_ModeSplit)
            {
                if (c > ' ')
                {
                    ln = ln + c;
                }
                else
                {
                    ln = ln + "(#" + c + ")";
                    ret = eGRetVal.InvalidInputMissingData;
                }
            }

            #endregion

            return LeaveFunction(eFunctionLevel.Internal1, ret, ln);
        }

        /// <summary>
        /// Is application in communication with link
        /// </summary>
        /// <param name="f_WaitForAbort">Is wait for communication end if aborted</param>
        /// <returns>Return code</returns>
        protected virtual bool IsCommunication(bool f_WaitForAbort)
        {
            // Without the Communication bit the answer is false at once, whatever the Abort bit
            // says.
            if ((m_CommunicationState & eAppCommStates.Communication) != eAppCommStates.Communication)
            {
                return false;
            }
            if (IsAborted())
            {
                if (f_WaitForAbort)
                {
                    AutoResetEvent oAbortEvent;
                    // The event is reset or created under the same lock that EndCommunication
                    // takes. A Set left over from an earlier communication therefore cannot
                    // satisfy this wait, and a Set that arrives now is not lost.
                    lock (m_AbortEventLock)
                    {
                        if (m_AbortEndCommEvent != null)
                        {
                            m_AbortEndCommEvent.Reset();
                        }
                        else
                        {
                            m_AbortEndCommEvent = new AutoResetEvent(false);
                        }
                        oAbortEvent = m_AbortEndCommEvent;
                    }
                    // True means the wait timed out and communication still counts as running.
                    // False means EndCommunication signalled the event within m_AbortTimeOut
                    // milliseconds. A value of Timeout.Infinite (-1) makes WaitOne wait without
                    // limit.
                    bool ret = !oAbortEvent.WaitOne(m_AbortTimeOut, false);
                    // The field is cleared only while it still holds the instance waited on, so an
                    // event created after this one is left in place.
                    lock (m_AbortEventLock)
                    {
                        oAbortEvent.Close();
                        if (m_AbortEndCommEvent == oAbortEvent)
                        {
                            m_AbortEndCommEvent = null;
                        }
                    }
                    return ret;
                }
                else
                {
                    // Aborted but not asked to wait: still reported as communicating.
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Start communication state
        /// </summary>
        protected virtual void StartCommunication()
        {
            m_CommunicationState |= eAppCommStates.Communication;
        }

        /// <summary>
        /// End communication state
        /// </summary>
        protected virtual void EndCommunication()
        {
            // The Communication bit is cleared before the event is set, so a thread woken in
            // IsCommunication already sees communication as ended.
            m_CommunicationState &= ~eAppCommStates.Communication;
            lock (m_AbortEventLock)
            {
                if (m_AbortEndCommEvent != null)
                {
                    m_AbortEndCommEvent.Set();
                }
            }
        }

        /// <summary>
        /// Try to enter new state
        /// </summary>
        /// <param name="f_NewState">state</param>
        protected virtual eGRetVal TryEnterEcrMode(eAppCommStates f_NewState)
        {
            EnterFunction(eFunctionLevel.Internal1, "TryEnterEcrMode", m_CommunicationState.ToString(), f_NewState.ToString());
            if (!IsConnected())
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotConnected);
            }
            // Aborted is reported as NotConnected, so no new mode can start until the Abort bit is
            // cleared.
            if (IsAborted())
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotConnected);
            }

            // find current state
            switch (m_CommunicationState & eAppCommStates.OpenAny)
            {
                case eAppCommStates.OpenTable:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.TableIsOpen);
                case eAppCommStates.OpenReceipt:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptIsOpen);

                // open report or other commands   
                case eAppCommStates.OpenFunction:
                case eAppCommStates.OpenOther:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.UnknownError, m_CommunicationState.ToString());

                // none of above states, allowed to enter new state 
                case eAppCommStates.Disconnected:
                    // A new mode may be entered only when no open bit is set. The requested state
                    // must be exactly one of the four open states; a combination gives
                    // UnknownError.
                    switch (f_NewState)
                    {
                        case eAppCommStates.OpenTable:
                        case eAppCommStates.OpenFunction:
                        case eAppCommStates.OpenReceipt:
                        case eAppCommStates.OpenOther:
                            // This only checks; EnterEcrMode sets the bit.
                            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk, m_CommunicationState.ToString());
                        default:
                            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.UnknownError);
                    }
                default:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.UnknownError, m_CommunicationState.ToString());
            }
        }

        /// <summary>
        /// Enter new state
        /// </summary>
        /// <param name="f_NewState">state</param>
        protected virtual eGRetVal EnterEcrMode(eAppCommStates f_NewState)
        {
            EnterFunction(eFunctionLevel.Internal1, "EnterEcrMode", m_CommunicationState.ToString(), f_NewState.ToString());
            eGRetVal ret = TryEnterEcrMode(f_NewState);
            if (ret == eGRetVal.AllOk)
            {
                // The bit is added only after the check passes, so at most one open state is held
                // at a time.
                m_CommunicationState |= f_NewState;
            }
            return LeaveFunction(eFunctionLevel.Internal1, ret);
        }

        /// <summary>
        /// Check if is in requested state
        /// </summary>
        /// <param name="f_RequestedState">state</param>
        protected virtual eGRetVal IsEcrMode(eAppCommStates f_RequestedState)
        {
            EnterFunction(eFunctionLevel.Internal1, "IsEcrMode", m_CommunicationState.ToString(), f_RequestedState.ToString());
            if (!IsConnected())
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotConnected);
            }
            if (IsAborted())
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotConnected);
            }
            switch (f_RequestedState)
            {
                case eAppCommStates.OpenTable:
                case eAppCommStates.OpenFunction:
                case eAppCommStates.OpenReceipt:
                case eAppCommStates.OpenOther:
                    // The open bits must equal the requested state exactly.
                    if ((m_CommunicationState & eAppCommStates.OpenAny) == f_RequestedState)
                    {
                        return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
                    }
                    break;
                default:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.UnknownError, f_RequestedState.ToString());
            }

            // Otherwise the code names what is open instead, or, when nothing is open, what is
            // missing.
            switch (m_CommunicationState & eAppCommStates.OpenAny)
            {
                case eAppCommStates.OpenTable:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.TableIsOpen);
                case eAppCommStates.OpenReceipt:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptIsOpen);
                // open report or other commands    
                case eAppCommStates.OpenFunction:
                case eAppCommStates.OpenOther:
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.IncorrectEcrState);
                default:
                    switch (f_RequestedState)
                    {
                        case eAppCommStates.OpenTable:
                            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.TableNotOpen);
                        case eAppCommStates.OpenReceipt:
                            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptIsNotOpen);
                        // open report or other commands    
                        case eAppCommStates.OpenFunction:
                        case eAppCommStates.OpenOther:
                            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.IncorrectEcrState, f_RequestedState.ToString());
                        default:
                            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.UnknownError);
                    }
            }
        }

        /// <summary>
        /// Leave certain state
        /// </summary>
        /// <param name="f_CurrentState">state</param>
        protected virtual eGRetVal LeaveEcrMode(eAppCommStates f_CurrentState)
        {
            EnterFunction(eFunctionLevel.Internal1, "LeaveEcrMode", m_CommunicationState.ToString(), f_CurrentState.ToString());
            // A mode cannot be left while a command is still exchanging data with the link.
            if ((m_CommunicationState & eAppCommStates.Communication) == eAppCommStates.Communication)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.CommunicationInProgress);
            }
            // On the forced path the open bits of f_CurrentState are cleared and AllOk is
            // returned, without checking that the mode was open.
            if ((m_CommunicationState & eAppCommStates.Abort) == eAppCommStates.Abort)
            {
                // Aborted command probably does not send CLOSE command but is forced correctly close table (or receipt).
                // Clean internal data used to hold info that the table is open
                m_CommunicationState &= ~(f_CurrentState & eAppCommStates.OpenAny);
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
            }
            eGRetVal ret = IsEcrMode(f_CurrentState);
            if (ret == eGRetVal.AllOk)
            {
                // On the normal path the bit is cleared only after IsEcrMode confirms that exactly
                // this mode is open.
                m_CommunicationState &= ~f_CurrentState;
            }
            return LeaveFunction(eFunctionLevel.Internal1, ret);
        }

        #region Error code function

        /// <summary>
        /// Allocates c_ErrorCount slots for codes and texts and empties the history.
        /// </summary>
        protected void ClearErrors()
        {
            m_ErrorCodesList = new eGRetVal[c_ErrorCount];
            m_ErrorTextList = new string[c_ErrorCount];
            m_ErrorCount = 0;
        }

        /// <summary>
        /// Replace last error (if equal to f_OldError.)
        /// </summary>
        /// <param name="f_OldError">Error to be replaced</param>
        /// <param name="f_NewError">Error to replace with</param>
        /// <returns>True when replace was taken</returns>
        protected virtual bool ReplaceLastError(eGRetVal f_OldError, eGRetVal f_NewError)
        {
            if (m_ErrorCount == 0 || m_ErrorCodesList == null)
            {
                // no error, could not replace
                return false;
            }
            if (m_ErrorCodesList[m_ErrorCount-1] != f_OldError)
            {
                // not the error to be replaced
                return false;
            }
            // Replacing with AllOk only decrements the count. The slot keeps its old values until
            // the next SetLastError overwrites it.
            if (f_NewError == eGRetVal.AllOk)
            {
                // no error, remove it now
                m_ErrorCount--;
            }
            else
            {
                m_ErrorCodesList[m_ErrorCount-1] = f_NewError;
                // The old description belongs to the old code, so it is cleared together with it.
                m_ErrorTextList[m_ErrorCount-1] = null;
            }
            return true;
        }

        /// <summary>
        /// Replace last error.
        /// </summary>
        /// <param name="f_NewError">Error to replace with</param>
        /// <returns>True when replace was taken</returns>
        protected virtual bool ReplaceLastError(eGRetVal f_NewError)
        {
            if (m_ErrorCount == 0 || m_ErrorCodesList == null)
            {
                // no error, could not replace
                return false;
            }
            // Same removal rule as the two-argument overload, but without checking which code is
            // being replaced.
            if (f_NewError == eGRetVal.AllOk)
            {
                // no error, remove it now
                m_ErrorCount--;
            }
            else
            {
                m_ErrorCodesList[m_ErrorCount-1] = f_NewError;
                m_ErrorTextList[m_ErrorCount-1] = null;
            }
            return true;
        }

        /// <summary>
        /// Set last error - store to errors array.
        /// If there is no space in the array, cut off the first error.
        /// </summary>
        /// <param name="f_Error">Error to be set</param>
        /// <param name="f_AddDescription">Additional description</param>
        /// <returns>Return code = f_Error</returns>
        protected virtual eGRetVal SetLastError(eGRetVal f_Error, string f_AddDescription)
        {
            if (f_Error == eGRetVal.AllOk)
            {
                return eGRetVal.AllOk;
            }
            // The arrays are recreated whenever the count is zero, so slots left behind by a
            // ReplaceLastError decrement are discarded at that point.
            if (m_ErrorCount == 0 || m_ErrorCodesList == null)
            {
                // First use, init instance varaibles
                ClearErrors();
            }

            // Consecutive identical codes without text are stored once. For example, two
            // NotConnected results from LeaveFunction in a row leave a single entry.
            if (f_Error == GetLastError() 
                && string.IsNullOrEmpty(f_AddDescription))
            {
                // There is error like this without new text - do not add
                return f_Error;
            }
            // When the history is full, all entries shift one slot toward the start and the oldest
            // is dropped, while m_ErrorCount stays at c_ErrorCount. With 15 stored, the 16th error
            // goes into index 14 and the former index 0 is lost.
            if (m_ErrorCount == m_ErrorCodesList.Length)
            {
                for (int i = 1; i < m_ErrorCount; i++)
                {
                    m_ErrorCodesList[i-1] = m_ErrorCodesList[i];
                    m_ErrorTextList[i-1] = m_ErrorTextList[i];
                }
            }
            else
            {
                m_ErrorCount ++;
            }

            m_ErrorCodesList[m_ErrorCount - 1] = f_Error;
            m_ErrorTextList[m_ErrorCount - 1] = f_AddDescription;

            return f_Error;
        }


        /// <summary>
        /// Set last error - store to errors array.
        /// If there is no space in the array, cut off the first error.
        /// </summary>
        /// <param name="f_Error">Error to be set</param>
        /// <returns>Return code = f_Error</returns>
        protected virtual eGRetVal SetLastError(eGRetVal f_Error)
        {
            return SetLastError(f_Error, null);
        }

        /// <summary>
        /// Find last error - last stored code from errors array.
        /// Search down to f_Depth.
        /// </summary>
        /// <param name="f_Depth">Depth of search (where to end - 0 = last error in array)</param>
        /// <returns></returns>
        protected virtual eGRetVal GetLastError(int f_Depth)
        {
            if (m_ErrorCount == 0 || m_ErrorCodesList == null)
            {
                // Error array was not used - there is not any error
                return eGRetVal.AllOk;
            }
            if (f_Depth >= m_ErrorCount)
            {
                // f_Depth out of range - there is not any error
                return eGRetVal.AllOk;
            }
            // Depth counts back from the newest entry. With 5 errors stored, depth 0 reads index 4
            // and depth 2 reads index 2.
            f_Depth = m_ErrorCount -1 - f_Depth;
            return m_ErrorCodesList[f_Depth];
        }

        /// <summary>
        /// Find last error - last stored code from errors array.
        /// </summary>
        /// <returns></returns>
        protected virtual eGRetVal GetLastError()
        {
            return GetLastError(0);
        }

        #endregion

        #region Error messages

        /// <summary>
        /// Make warning message
        /// </summary>
        /// <param name="f_Exception">Exception to be added to the message</param>
        /// <param name="f_CommandName">Command name to be added to the message</param>
        /// <param name="f_ErrorValue">Error value to be added to the message</param>
        /// <returns>String with the message</returns>
        protected virtual string MakeWarningMessage(Exception f_Exception, string f_CommandName, string f_ErrorValue)
        {
            string warningTranslation;
            // Falls back to the English word when the translation lookup fails.
            if (CLanguage.GetText(eInternalTexts.Warning, out warningTranslation) != eGRetVal.AllOk)
            {
                warningTranslation = "Warning";
            }
            return MakeResultMessage(f_Exception, f_CommandName, f_ErrorValue, warningTranslation);
        }
        /// <summary>
        /// Make warning message - without exception
        /// </summary>
        /// <param name="f_CommandName">Command name to be added to the message</param>
        /// <param name="f_ErrorValue">Error value to be added to the message</param>
        /// <returns>String with the message</returns>
        protected virtual string MakeWarningMessage(string f_CommandName, string f_ErrorValue)
        {
            return MakeWarningMessage(null, f_CommandName, f_ErrorValue);
        }

        /// <summary>
        /// Make error message
        /// </summary>
        /// <param name="f_Exception">Exception to be added to the message</param>
        /// <param name="f_CommandName">Command name to be added to the message</param>
        /// <param name="f_ErrorValue">Error value to be added to the message</param>
        /// <returns>String with the message</returns>
        protected virtual string MakeErrorMessage(Exception f_Exception, string f_CommandName, string f_ErrorValue)
        {
            string errorTranslation;
            // Same fallback as for warnings.
            if (CLanguage.GetText(eInternalTexts.Error, out errorTranslation) != eGRetVal.AllOk)
            {
                errorTranslation = "Error";
            }
            return MakeResultMessage(f_Exception, f_CommandName, f_ErrorValue, errorTranslation);
        }
        /// <summary>
        /// Make error message - without exception
        /// </summary>
        /// <param name="f_CommandName">Command name to be added to the message</param>
        /// <param name="f_ErrorValue">Error value to be added to the message</param>
        /// <returns>String with the message</returns>
        protected virtual string MakeErrorMessage(string f_CommandName, string f_ErrorValue)
        {
            return MakeErrorMessage(null, f_CommandName, f_ErrorValue);
        }

        /// <summary>
        /// Make your own message.
        /// Template is f_CommandName: f_AdvDescText == f_ErrorValue (E : f_Exception)
        /// </summary>
        /// <param name="f_Exception">Exception to be added to the message</param>
        /// <param name="f_CommandName">Command name to be added to the message</param>
        /// <param name="f_ErrorValue">Error value to be added to the message</param>
        /// <param name="f_AdvDescText">Advanced description text</param>
        /// <returns>String with the message</returns>
        protected virtual string MakeResultMessage(Exception f_Exception, string f_CommandName, string f_ErrorValue, string f_AdvDescText)
        {
            // Produces, for example, "Open: Error == 5 (E : text)". Without a description it gives
            // "Open == 5", and with neither command nor description ":= 5".
            StringBuilder s = new StringBuilder(160);

            // command name
            if (f_CommandName != null)
            {
                s.Append(f_CommandName);
            }

            // description (add if any)
            if (!string.IsNullOrEmpty(f_AdvDescText))
            {
                if (s.Length > 0)
                {
                    s.Append(": ");
                }
                s.Append(f_AdvDescText);

                // error (exist)
                if (f_ErrorValue != null)
                {
                    // With a description, an empty value still appends " == "; only null skips it.
                    s.Append(" == ");
                    s.Append(f_ErrorValue);
                }
            }
            else if (!string.IsNullOrEmpty(f_ErrorValue))
            {
                if (s.Length > 0)
                {
                    s.Append(" == ");
                }
                else
                {
                    s.Append(":= ");
                }
                s.Append(f_ErrorValue);
                
            }

            // exception
            if (f_Exception != null)
            {
                if (s.Length > 0)
                {
                    s.Append(" ");
                }
                s.Append("(E : ");
                s.Append(f_Exception.Message);
                s.Append(")");
            }

            return s.ToString();
        }

        #endregion        

        #region Get error string (helpers)

        /// <summary>
        /// Return additional text description for return code.
        /// </summary>
        /// <param name="f_Error">Error return code</param>
        /// <param name="f_AddErrorMsg">Additional error message</param>
        /// <returns>True if 'additional error message' exists</returns>
        public virtual bool GetLastErrorMsg(eGRetVal f_Error, out string f_AddErrorMsg)
        {
            int i = m_ErrorCount;
            // Searches newest first and stops at the most recent entry with this code. The result
            // is true only when that entry carries non-empty text, even if an older entry with the
            // same code has text.
            while (i > 0)
            {
                i--;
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

        #endregion

        #region DataFile

        /// <summary>
        /// Constructor
        /// </summary>
        public CAppProtocol()
            : base()
        {
            // This is an abstract call made from the base constructor, so the override runs before
            // the derived constructor body. It can rely on derived field initializers but not on
            // anything the derived constructor sets.
            m_TableInfo = CreateTableInfo();
            m_NumTxt = new CIOConvNumTxt();
            // m_NumTxt must exist before the header list, which takes it. Errors raised by the
            // header list are stored through SetLastError into this instance's error history.
            m_HeaderData = new CHeaderDataList(m_NumTxt, new CHeaderDataList.SetLastErrorAddText(SetLastError));
        }

        // Return ITextBinConvert class
        internal ITextBinConvert GetDataConvert()
        {
            return m_TextDataConvert;
        }
    
        #endregion

        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Passing null turns logging off; every logging helper checks for it.
        /// </summary>
        public void SetAppCallLog(IAppCallLog f_AppCallLog)
        {
            this.m_AppCallLog = f_AppCallLog;
        }

        protected void EnterFunction(eFunctionLevel f_FunctionLevel, string f_FunctionName, params string[] f_Params)
        {
            // Every call clears this flag, even when it is not logged. A derived method must set
            // it after its own EnterFunction, and any helper called afterwards that calls
            // EnterFunction clears it again.
            this.m_LastRequestSearchDevInfHeader = false;
            if ((m_AppCallLog != null)
                && (f_FunctionLevel <= m_FunctionLevel))
            {
                m_AppCallLog.EnterFunction(f_FunctionName, f_Params);
            }
        }

        protected eGRetVal LeaveFunction(eFunctionLevel f_FunctionLevel, eGRetVal f_GlobalErrorType, params string[] f_Params)
        {
            if ((m_AppCallLog != null)
                && (f_FunctionLevel <= m_FunctionLevel))
            {
                m_AppCallLog.LeaveFunction((object)f_GlobalErrorType, f_Params);
            }
            // Every non-AllOk result passing through here lands in the error history even when
            // logging is off. AllOk leaves the history untouched.
            return SetLastError(f_GlobalErrorType);
        }

        /// <summary>
        /// Logs the boolean result instead of the code, but the code still goes into the error
        /// history.
        /// </summary>
        protected bool LeaveFunction(eFunctionLevel f_FunctionLevel, bool f_ReturnValue, eGRetVal f_GlobalErrorType, params string[] f_Params)
        {
            if (m_AppCallLog != null
                && (f_FunctionLevel <= m_FunctionLevel))
            {
                m_AppCallLog.LeaveFunction(f_ReturnValue, f_Params);
            }

            SetLastError(f_GlobalErrorType);
            return f_ReturnValue;
        }

        /// <summary>
        /// Same as the boolean overload, but for an integer result.
        /// </summary>
        protected int LeaveFunction(eFunctionLevel f_FunctionLevel, int f_ReturnValue, eGRetVal f_GlobalErrorType, params string[] f_Params)
        {
            if (m_AppCallLog != null
                && (f_FunctionLevel <= m_FunctionLevel))
            {
                m_AppCallLog.LeaveFunction(f_ReturnValue, f_Params);
            }

            SetLastError(f_GlobalErrorType);
            return f_ReturnValue;
        }

        protected void ReceivedData(eFunctionLevel f_FunctionLevel, string f_ReceivedData)
        {
            if (m_AppCallLog != null 
                && (f_FunctionLevel <= m_FunctionLevel))
            {
                m_AppCallLog.ReceivedData(f_ReceivedData);
            }
        }

        protected void ReceivedError(eFunctionLevel f_FunctionLevel, string f_ReceivedError)
        {
            if (m_AppCallLog != null 
                && (f_FunctionLevel <= m_FunctionLevel))
            {
                m_AppCallLog.ReceivedData(f_ReceivedError);
            }
        }

    }
}
