/*
 * Drives a cash register over a text request/response protocol. Each command goes out through
 * SendReceivePacket as "NAME\tREQ[\tdata]\n", and each reply must echo "NAME\tRSP\t" and start
 * with a numeric status that SplitDecodeErrorNumber turns into an eGRetVal. Connect opens the
 * link, sends CONNECT and GETDEVINFO, and builds the nested E50DeviceInfo; its capability
 * definition then supplies the command names, files and limits used by the table, report, logo and
 * receipt operations. Timeout settings form a stack: Connect, OpenTable and OpenReceipt push a
 * MyTimeOutCfg layer, and Disconnect, CloseTable and CloseReceipt pop it through Parent.
 * CGetMaxRecord caches record counts per table for configuration expressions, and SFilterIndex
 * holds the record range that GetFirstRecord and GetNextRecord walk.
 */
namespace Telbetec.RalriNex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using Telbetec.Utils;

    /// <summary>Implementace protokolu aplikacni vrstvy pro ECR EURO50</summary>
    internal class CE50AppProtocol : CAppProtocol
    {
        /// <summary>Tabulka byla změněna a změny ještě nebyly potvrzeny</summary>
        protected bool m_bChangedTable;
        /// <summary>Záznamy určené k vymazání</summary>
        protected bool[] m_RecordsToClear;
        /// <summary>Povolené verze protokolu</summary>
        protected string m_LimitProtocolVersion;
        /// <summary>Očekávaný typ pokladny</summary>
        protected readonly string m_EcrTypeName;
        /// <summary>Definice tabulky fiskálních informací</summary>
        protected CTableInfo m_ReceiptTableInfo;
        /// <summary>Načtená data fiskálních informací</summary>
        protected CHeaderDataList m_FiscalInfoData;
        /// <summary>Nastavení filtru</summary>
        protected SFilterIndex m_FilterSettings;
        /// <summary>Nastavení časových limitů</summary>
        private MyTimeOutCfg myTimeOut;
        /// <summary>Soubor pro ukládání surových dat</summary>
        protected IRawTxtJrnFile m_RawDataFile;
        /// <summary>Uživatelsky definované chybové kódy pokladny</summary>
        protected Dictionary<uint, eGRetVal> m_ECR_CustomErrors;
        /// <summary>Způsob rozdělení přijatých dat</summary>
        protected int m_SplitMode;
        /// <summary>Aktuální mód účtenky</summary>
        protected string m_ReceiptMode;
        /// <summary>Aktuální typ účtenky</summary>
        protected string m_ReceiptType;
        /// <summary>Počet binárních záznamů</summary>
        protected object m_nBinaryRecordCount;
        /// <summary>Pozice posledního zpracovaného binárního záznamu</summary>
        protected object m_nBinaryRecordPosition;

        /// <summary>
        /// Created in the constructor before any session exists. It is passed wherever table
        /// configuration evaluates record-count expressions, so "$NAME" values and the open table's
        /// highest id resolve against the live device. Connect and Disconnect call ClearAll.
        /// OpenTable, CloseTable and a device record count call ClearMaxId.
        /// </summary>
        private CGetMaxRecord GetMaxRecorClass { get; set; }

        /// <summary>Implementace protokolu aplikacni vrstvy pro ECR EURO50</summary>
        public CE50AppProtocol(string f_Country, string f_IdentName)
        {
            // Both arguments select the register definition in the capability list. Empty values
            // are rejected before anything is allocated.
            if (String.IsNullOrEmpty(f_Country))
            {
                throw new ArgumentNullException("f_Country");
            }
            if (String.IsNullOrEmpty(f_IdentName))
            {
                throw new ArgumentNullException("f_IdentName");
            }

            // This capability list supplies identification, encoding and separators here. Later,
            // E50DeviceInfo.LoadCapabilities uses it to find the definition for the connected
            // protocol version.
            m_EcrTypesList = new CCashRegCapabilities();

            // If the definition for this country and name cannot be opened, construction fails
            // with InvalidOperationException, so a built instance always has a usable list.
            eGRetVal result = m_EcrTypesList.OpenCashRegisterList(f_Country, f_IdentName);
            if (result != eGRetVal.AllOk)
            {
                throw new InvalidOperationException();
            }
            // The expected type name must have the same "type\tcountry" form as
            // E50DeviceInfo.TypeName, because Connect compares the two with plain string equality.
            // IdentString is used as given. Otherwise IdentName, or the passed name, gets a tab
            // and the country appended: name "X" with country "C" gives "X\tC".
            if (((ICapabilities)m_EcrTypesList).GetValue("IdentString", out m_EcrTypeName) != eGRetVal.AllOk)
            {
                if (((ICapabilities)m_EcrTypesList).GetValue("IdentName", out m_EcrTypeName) == eGRetVal.AllOk)
                {
                    m_EcrTypeName += "\t" + f_Country;
                }
                else
                {
                    m_EcrTypeName = f_IdentName + "\t" + f_Country;
                }
            }

            string ecrEncoding;
            // The same encoding later feeds the text converter, the raw journal file and
            // GetConfigValue("ecr_encoding"). Each of them falls back to Windows-1250 when the
            // capability is absent.
            if (((ICapabilities)m_EcrTypesList).GetValue("encoding", out ecrEncoding) != eGRetVal.AllOk)
            {
                ecrEncoding = "Windows-1250";
            }
            string separators;
            // Without a Separators capability, "." is used. One character sets only the first
            // separator and passes '\0' as the second. Two characters set both. Any other length
            // leaves m_NumTxt with the separators it already had.
            if (((ICapabilities)m_EcrTypesList).GetValue("Separators", out separators) != eGRetVal.AllOk)
            {
                separators = ".";
            }
            if (separators.Length == 1)
            {
                m_NumTxt.SetEcrInterfaceSeparators(separators[0], '\x0');
            }
            else if (separators.Length == 2)
            {
                m_NumTxt.SetEcrInterfaceSeparators(separators[0], separators[1]);
            }

            m_AbortTimeOut = 5000;
            // Clear sets GetCount to -2, which means "record count not read yet". SetFilter and
            // GetMaxRecorID test that marker.
            m_FilterSettings.Clear();

            GetMaxRecorClass = new CGetMaxRecord(this);
            // The packet text converter and the raw journal share one encoding. The journal also
            // uses "\n" line ends, so lines written by SplitReceivedRecord use the same character
            // set as the link.
            m_TextDataConvert = new CTextBinConvertE50(ecrEncoding);
            m_RawDataFile = new CTxtJrnFile(ecrEncoding, "\n");

            // This is the base layer of the timeout stack, read from the capability list. Connect
            // pushes a device layer on top of it, and Disconnect returns to this layer through
            // Parent.
            myTimeOut = new MyTimeOutCfg((ICapabilities)m_EcrTypesList);
        }
        ///<summary>Uvolneni pameti (alokovane objekty, jejich podobjekty atd.)</summary>
        ///<remarks>Mel by se volat po vsech ostatnich metodach</remarks>
        public override void Dispose()
        {
            // Teardown runs from the innermost state outward. A running exchange is aborted first,
            // so CloseTable and Disconnect are not refused with CommunicationInProgress or
            // CanNotDisconnect. Next the table is closed, which flushes pending changes, and last
            // the session is ended.
            if (IsCommunication(true))
            {
                Abort();
            }
            if (IsTableOpen())
            {
                CloseTable();
            }
            if (IsConnected())
            {
                Disconnect();
            }
            // Errors from disposing the link are swallowed so that base.Dispose always runs.
            try
            {
                if (m_Link != null)
                {
                    m_Link.Dispose();
                }
            }
            catch
            {
            }
            base.Dispose();
        }

        /// <summary>Naváže komunikaci s pokladní</summary>
        public override eGRetVal Connect(string f_Name, string f_Password)
        {
            // Only a mask of the password reaches the trace, never the value itself.
            EnterFunction(eFunctionLevel.External, "Connect", f_Name, f_Password == null ? null : "*****");
            if (m_Link == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.PortInitalisationError);
            }
            if (m_Link.IsConnected)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.AlreadyConnected);
            }
            // Per-device state from an earlier session is dropped. Custom error codes and cached
            // record counts are then reloaded for whichever register answers now.
            m_DeviceInfo = null;
            m_ECR_CustomErrors = null;
            GetMaxRecorClass.ClearAll();
            if (m_Link == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.EcrNotInitialised);
            }
            string rpck;
            // A failed link connect closes the link again and keeps the link's own error text as
            // the last error.
            eGRetVal comResult = m_Link.Connect();
            if (comResult != eGRetVal.AllOk)
            {
                string sErrMsg = m_Link.ErrorMessage;
                m_Link.Disconnect();
                SetLastError(comResult, sErrMsg);
                return LeaveFunction(eFunctionLevel.External, comResult, "LinkProtocolConnect()");
            }
            // CONNECT is tried at most twice, and only a RequestRejected answer to the first
            // attempt causes a second try. Example: the first reply decodes to RequestRejected,
            // nConnectTrys drops from 2 to 1, the exit test is false, and the loop repeats. A
            // second RequestRejected drops it to 0, so the link is closed with that result. A
            // timeout is reported as ConnectionTimeOut, so a silent device can be told apart from
            // a slow command.
            int nConnectTrys = 2;
            while (nConnectTrys > 0)
            {
                comResult = SendReceivePacket(s_ConnectString, null, out rpck, myTimeOut.Connect);
                if (comResult == eGRetVal.CommunicationTimeOut)
                {
                    comResult = eGRetVal.ConnectionTimeOut;
                }
                if (comResult == eGRetVal.AllOk)
                {
                    comResult = SplitDecodeErrorNumber(ref rpck, s_ConnectString);
                }
                nConnectTrys--;
                if (nConnectTrys <= 0 || comResult != eGRetVal.RequestRejected)
                {
                    if (comResult == eGRetVal.AllOk)
                    {
                        break;
                    }
                    string sErrMsg = m_Link.ErrorMessage;
                    m_Link.Disconnect();
                    SetLastError(comResult, sErrMsg);
                    return LeaveFunction(eFunctionLevel.External, comResult, s_ConnectString);
                }
            }
            // The session is flagged as connected before GETDEVINFO. Any failure after this point
            // is therefore undone through Disconnect, not by only closing the link.
            m_CommunicationState |= eAppCommStates.Connected;
            comResult = SendReceivePacket("GETDEVINFO", null, out rpck, myTimeOut.Connect);
            if (comResult == eGRetVal.AllOk)
            {
                comResult = SplitDecodeErrorNumber(ref rpck, "GETDEVINFO");
            }
            if (comResult == eGRetVal.AllOk)
            {
                // E50DeviceInfo parses the reply and loads the capability definition for its
                // protocol version. It is stored even when it fails, so Disconnect and the error
                // text can use it. An empty reply (InvalidInputZeroData) is reported as
                // IncorrectEcrReply.
                E50DeviceInfo e50Info = new E50DeviceInfo(rpck, this, out comResult);
                m_DeviceInfo = e50Info;
                if (comResult == eGRetVal.InvalidInputZeroData)
                {
                    comResult = eGRetVal.IncorrectEcrReply;
                }
                switch (comResult)
                {
                    case eGRetVal.AllOk:
                        // The device must report exactly the "type\tcountry" this instance was
                        // built for. Otherwise WrongEcrTypeConnected ends the session.
                        if (m_DeviceInfo.TypeName != m_EcrTypeName)
                        {
                            comResult = eGRetVal.WrongEcrTypeConnected;
                        }
                        else if (!String.IsNullOrEmpty(m_LimitProtocolVersion))
                        {
                            // When a protocol limit is configured, the string
                            // ProtocolVersion.ToString(1) followed by "F" or "NF" must appear as a
                            // substring of the upper-cased limit. For example, if that string is
                            // "2F", a limit "1NF,2F" accepts it and "2NF" rejects it.
                            string nProtStr = e50Info.ProtocolVersion.ToString(1) + (e50Info.IsFiscal ? "F" : "NF");
                            if (!m_LimitProtocolVersion.Contains(nProtStr))
                            {
                                comResult = SetLastError(eGRetVal.DisabledEcrProtocolVersion, e50Info.GetVersionStr());
                            }
                        }
                        break;
                    case eGRetVal.NotSupportedEcrProtocolVersion:
                        SetLastError(eGRetVal.NotSupportedEcrProtocolVersion, e50Info.GetVersionStr());
                        break;
                    default:
                        break;
                }
                // Every rejection disconnects again. The error detail is the first five GETDEVINFO
                // fields with tabs replaced by '_', or no detail when nothing was parsed.
                if (comResult != eGRetVal.AllOk)
                {
                    Disconnect();
                    if (e50Info == null || String.IsNullOrEmpty(e50Info.ShortInfoString))
                    {
                        SetLastError(comResult);
                    }
                    else
                    {
                        SetLastError(comResult, e50Info.ShortInfoString.Replace('\t', '_'));
                    }
                    return LeaveFunction(eFunctionLevel.Debug, comResult, "(ecr type)", m_EcrTypeName);
                }
                // Capability entries whose keys start with "$" seed the record-count cache, for
                // example "$X_DEF" becomes the fallback "X_DEF". Counts already present are not
                // overwritten.
                e50Info.SetValues("$", GetMaxRecorClass, false);
            }
            else
            {
                // A failed or rejected GETDEVINFO exchange ends the session again.
                Disconnect();
            }
            // This pushes the device-level timeout layer, built from the connected device's
            // capabilities. Disconnect pops it through Parent.
            myTimeOut = new MyTimeOutCfg((ICapabilities)m_DeviceInfo, myTimeOut);
            return LeaveFunction(eFunctionLevel.External, comResult);
        }
        /// <summary>Ukončení komunikace s pokladní</summary>
        public override eGRetVal Disconnect()
        {
            EnterFunction(eFunctionLevel.External, "Disconnect");

            if (m_Link == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotConnected);
            }
            eGRetVal f_Result;
            // An open table is closed first, which flushes pending writes. If that fails, the
            // session stays up so the caller can retry.
            if (IsTableOpen())
            {
                f_Result = CloseTable();
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }
            // With no session flagged, the link is still closed, which releases a half-open link
            // left by a failed Connect.
            if (!IsConnected())
            {
                m_Link.Disconnect();
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotConnected);
            }
            // A running exchange blocks disconnection; the caller must call Abort first.
            if (IsCommunication(true))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.CanNotDisconnect);
            }
            // The link's abort flag is cleared before DISCONNECT. An aborted state would make
            // SendReceivePacket return CommunicationAborted without sending anything.
            m_Link.RemoveAbortFlag();
            string f_CRResp;
            f_Result = SendReceivePacket(s_DisconnectString, null, out f_CRResp, myTimeOut.Disconnect);
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = SplitDecodeErrorNumber(ref f_CRResp, s_DisconnectString);
            }
            // The link-close result becomes the return value only when the device acknowledged
            // DISCONNECT. Otherwise the device error is returned, and the link is closed anyway.
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = m_Link.Disconnect();
                SetLastError(f_Result, m_Link.ErrorMessage);
            }
            else
            {
                m_Link.Disconnect();
            }
            // The state goes to Disconnected whatever the outcome. The record-count cache and the
            // timeout layer pushed by Connect are dropped with it.
            m_CommunicationState = eAppCommStates.Disconnected;

            GetMaxRecorClass.ClearAll();
            myTimeOut = myTimeOut.Parent;
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }
        /// <summary>Vrací výsledky vyhledávání typu podporovaného ECR pomocí metody ReceiveDeviceInfo</summary>
        /// <param name="f_Header">Šablona výstupu</param>
        /// <param name="f_ReceivedData">Výsledek vyhledávání</param>
        public override eGRetVal ReceiveDeviceInfo(string f_Header, out string f_ReceivedData)
        {
            EnterFunction(eFunctionLevel.External, "ReceiveDeviceInfo", f_Header);
            // A null header marks a search request. The kind of the previous call is remembered,
            // because after a search the cached device info is refreshed by a fresh connect.
            bool nLastRequestSearch = m_LastRequestSearchDevInfHeader;
            m_LastRequestSearchDevInfHeader = f_Header == null;
            eGRetVal retval;
            // While connected, the live device info answers directly. InitAdvDevTable first makes
            // sure the extended info table is loaded and its data fetched.
            if (IsConnected())
            {
                m_DeviceInfo.InitAdvDevTable();
                retval = m_DeviceInfo.GetDeviceInfo(f_Header, nLastRequestSearch, out f_ReceivedData);
                return LeaveFunction(eFunctionLevel.External, retval, f_ReceivedData);
            }

            retval = eGRetVal.AllOk;
            // Offline, a short Connect/Disconnect cycle refills m_DeviceInfo in three cases:
            // nothing is cached, no header was given, or the previous call was a search. In every
            // other case the info from the last session answers without touching the device.
            if (m_DeviceInfo == null || String.IsNullOrEmpty(f_Header) || nLastRequestSearch)
            {
                m_DeviceInfo = null;
                retval = Connect(null, null);
                if (retval == eGRetVal.AllOk)
                {
                    m_DeviceInfo.InitAdvDevTable();
                    Disconnect();
                }
                else
                {
                    // The error text is read before Disconnect, which may replace the last error,
                    // and is then restored.
                    string gErrStr;
                    GetLastErrorMsg(retval, out gErrStr);
                    Disconnect();
                    SetLastError(retval, gErrStr);
                }
            }
            // No device info at all is reported as NotConnected, unless Connect already returned a
            // more specific error.
            if (m_DeviceInfo == null)
            {
                if (retval == eGRetVal.AllOk)
                {
                    retval = eGRetVal.NotConnected;
                }
                f_ReceivedData = null;
                return LeaveFunction(eFunctionLevel.External, retval);
            }
            m_DeviceInfo.InitAdvDevTable();
            retval = m_DeviceInfo.GetDeviceInfo(f_Header, nLastRequestSearch, out f_ReceivedData);
            return LeaveFunction(eFunctionLevel.External, retval, f_ReceivedData);
        }

        /// <summary>Vrací hodnotu pro danou proměnou v połi DeviceInfo</summary>
        public override eGRetVal GetDeviceInfo(string f_PropertyName, out string f_PropertyValue)
        {
            // Names the base class knows are answered there. Only UnknownVariable falls through to
            // the fiscal-information lookup below.
            eGRetVal retval = base.GetDeviceInfo(f_PropertyName, out f_PropertyValue);
            if (retval != eGRetVal.UnknownVariable) return retval;
            EnterFunction(eFunctionLevel.External, "E50.GetDeviceInfo", f_PropertyName);

            // Names of the form "fiscalinfo\<name>", where the name passes
            // CTextConvert.IsAlphaLowStr, are read from the register's fiscal information.
            // "fiscalinfo\gethead" returns the list of available names instead of a value.
            if (f_PropertyName.StartsWith(s_FiscalInfoStartStr))
            {
                string f_idFiscalInfo = f_PropertyName.Substring(s_FiscalInfoStartStr.Length);
                if (CTextConvert.IsAlphaLowStr(f_idFiscalInfo, false))
                {
                    retval = GetFiscalInfoValue(f_idFiscalInfo, out f_PropertyValue);
                    if (!String.IsNullOrEmpty(f_PropertyValue) && f_idFiscalInfo != "gethead")
                    {
                        // Values other than the header list lose the last character of the text
                        // returned by GetFiscalInfoValue.
                        f_PropertyValue = f_PropertyValue.Substring(0, f_PropertyValue.Length - 1);
                    }
                }
            }
            return LeaveFunction(eFunctionLevel.External, retval, f_PropertyValue);
        }

        /// <summary>Vytvoří datový překladač</summary>
        protected override eGRetVal CreateLinkProtocol(string f_LinkProtocolSettings)
        {
            // The LinkProtocol factory builds the link from the settings string and shares
            // m_TextDataConvert with it. A null result means the settings name an unsupported link
            // type.
            EnterFunction(eFunctionLevel.Internal1, "CreateLinkProtocol", f_LinkProtocolSettings);
            if (String.IsNullOrEmpty(f_LinkProtocolSettings))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }
            m_Link = Telbetec.RalriNex.LinkComm.LinkProtocol.Create(f_LinkProtocolSettings, m_TextDataConvert);
            if (m_Link == null)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotSupportedLinkProctocolType);
            }
            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
        }

        /// <summary>Načtení parametrů objektů gec.</summary>
        /// <param name="f_Name">Název parametru</param>
        /// <param name="f_Value">Hodnota parametru</param>
        public override eGRetVal GetConfigValue(string f_Name, out string f_Value)
        {
            // The base class answers first. Only names it reports as UnknownVariable are handled
            // here.
            eGRetVal retval = base.GetConfigValue(f_Name, out f_Value);
            if (retval != eGRetVal.UnknownVariable) return retval;
            EnterFunction(eFunctionLevel.External, "CE50AppProt.GetConfigValue");

            switch (f_Name)
            {
                case "limit_protocol":
                    f_Value = m_LimitProtocolVersion;
                    retval = eGRetVal.AllOk;
                    break;
                case "ecr_encoding":
                    // If the capability is missing, "Windows-1250" is reported. That matches the
                    // fallback the constructor used for the converters.
                    retval = ((ICapabilities)m_EcrTypesList).GetValue("encoding", out f_Value);
                    if (retval != eGRetVal.AllOk)
                    {
                        f_Value = "Windows-1250";
                    }
                    break;
            }
            // "table_comm_name_<table>" returns the device command name for that table. It needs
            // device information, which only exists after a Connect has read GETDEVINFO.
            if (f_Name.StartsWith("table_comm_name_"))
            {
                if (m_DeviceInfo == null)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.NotConnected);
                }
                f_Value = GetTableCommName(f_Name.Remove(0, "table_comm_name_".Length));
                if (String.IsNullOrEmpty(f_Value))
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.UnknownVariable);
                }
                retval = eGRetVal.AllOk;
            }
            return LeaveFunction(eFunctionLevel.External, retval, f_Value);
        }

        /// <summary>Get command name to receive/write data to gived table (default value = table name)</summary>
        /// <param name="f_UserName">Table name, receipt command name or report name</param>
        /// <returns>command name or null</returns>
        protected string GetTableCommName(string f_UserName)
        {
            // Only the command name is kept; the definition file returned alongside it is
            // discarded.
            string f_CommName, f_IdentFile;
            GetTableParam(f_UserName, out f_CommName, out f_IdentFile);
            return f_CommName;
        }

        /// <summary>Get command name to receive/write data to gived table (default value = table name)</summary>
        /// <param name="f_UserName">Table name, receipt command name or report name</param>
        /// <param name="f_CommName">Command name except LINKID</param>
        /// <param name="f_IdentFile">File with that command name</param>
        protected eGRetVal GetTableParam(string f_UserName, out string f_CommName, out string f_IdentFile)
        {
            // Both outputs are null whenever the result is not AllOk, except when a "command|file"
            // entry has an empty side.
            if (String.IsNullOrEmpty(f_UserName))
            {
                f_CommName = null;
                f_IdentFile = null;
                return eGRetVal.InvalidInputZeroData;
            }
            f_UserName = f_UserName.ToUpper();
            string f_XMLProperty;
            // The capability "Table_<NAME>" holds either "file" or "command|file". A table "t"
            // with value "file" gives command "T". A value "CMD|file" gives command "CMD". An
            // empty value, or more than one '|', is a ConfigDataError.
            eGRetVal result = ((ICapabilities)m_DeviceInfo).GetValue("Table_" + f_UserName, out f_XMLProperty);
            if (String.IsNullOrEmpty(f_XMLProperty))
            {
                result = eGRetVal.ConfigDataError;
            }
            if (result == eGRetVal.AllOk)
            {
                string[] splittedValue = f_XMLProperty.Split('|');
                switch (splittedValue.Length)
                {
                    case 1:
                        f_CommName = f_UserName.ToUpper();
                        f_IdentFile = f_XMLProperty;
                        return result;
                    case 2:
                        f_CommName = splittedValue[0];
                        f_IdentFile = splittedValue[1];
                        // An empty side of the '|' is reported as ConfigDataError, but the split
                        // values are still returned to the caller.
                        if (String.IsNullOrEmpty(f_CommName) || String.IsNullOrEmpty(f_IdentFile))
                        {
                            result = eGRetVal.ConfigDataError;
                        }
                        f_CommName = f_CommName.ToUpper();
                        return result;
                }
                result = eGRetVal.ConfigDataError;
            }
            f_CommName = null;
            f_IdentFile = null;
            return result;
        }

        /// <summary>Vymazání parametrů objektů gec.</summary>
        public override eGRetVal ResetConfigValues()
        {
            // The base reset must succeed first. Then the protocol limit is removed and header
            // transformation is enabled again.
            eGRetVal retval = base.ResetConfigValues();
            if (retval != eGRetVal.AllOk) return retval;
            EnterFunction(eFunctionLevel.External, "CE50AppProt.ResetConfigValues");

            m_LimitProtocolVersion = null;
            if (m_HeaderData != null)
            {
                m_HeaderData.DisableTransformationState(false);
            }
            return LeaveFunction(eFunctionLevel.External, retval);
        }

        /// <summary>Nastavení konfigurací objektů gec.</summary>
        /// <param name="f_Name">Název parametru</param>
        /// <param name="f_Value">Hodnota parametru</param>
        public override eGRetVal SetConfigValue(string f_Name, string f_Value)
        {
            eGRetVal retval = base.SetConfigValue(f_Name, f_Value);
            if (retval != eGRetVal.UnknownVariable) return retval;
            EnterFunction(eFunctionLevel.External, "CE50AppProt.SetConfigValue");

            switch (f_Name)
            {
                case "limit_protocol":
                    if (!String.IsNullOrEmpty(f_Value))
                    {
                        // The limit is stored upper-cased, because Connect tests it against an
                        // upper-case "F"/"NF" version string.
                        m_LimitProtocolVersion = f_Value.ToUpper();
                    }
                    else
                    {
                        m_LimitProtocolVersion = null;
                    }
                    retval = eGRetVal.AllOk;
                    break;
                case "no_transformation":
                    // "no_transformation" takes any value CIOConvNumTxt.IsTrue accepts. It
                    // switches transformation in m_HeaderData directly, so it applies to the open
                    // table and to later ones.
                    retval = m_HeaderData.DisableTransformationState(CIOConvNumTxt.IsTrue(f_Value));
                    break;
            }
            return LeaveFunction(eFunctionLevel.External, retval);
        }

        /// <summary>Vrátí commandovou tabulku podle svého typu. Překrývající metoda potomka.</summary>
        protected override CTableInfo CreateTableInfo()
        {
            // Table definitions are loaded relative to the "E50\\" folder. Report, receipt, fiscal
            // and device-info tables all come from this factory.
            return new CTableInfo(defaultFilesPath);
        }

        /// <summary>Inicializaci komunikaci s vybranou tabulkou v ECR (otevře ji).</summary>
        public override eGRetVal OpenTable(string f_TableName)
        {
            // Counters from a previous logo transfer are forgotten. GetTableInfo then answers
            // InvalidCallOrder until a new transfer sets them.
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;
            EnterFunction(eFunctionLevel.External, "OpenTable", f_TableName);
            m_CurrentDataTable = null;

            if (String.IsNullOrEmpty(f_TableName))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.InvalidInputZeroData);
            }
            string f_CfgIdentFile = null;
            m_bChangedTable = false;
            // A name of the form "table:cfg" is split. The part after ':' goes to
            // m_HeaderData.OpenTable as its configuration identifier. A ':' in the first position
            // is not treated as a separator.
            int f_PrefixIdLen = f_TableName.IndexOf(':');
            if (f_PrefixIdLen > 0 && f_PrefixIdLen < f_TableName.Length)
            {
                f_CfgIdentFile = f_TableName.Substring(f_PrefixIdLen + 1);
                f_TableName = f_TableName.Substring(0, f_PrefixIdLen);
            }

            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsConnected())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotConnected);
            }
            if (IsCommunication(false))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.CommunicationInProgress);
            }
            // The mode check runs before any lookup. EnterEcrMode follows only after the table
            // definition has loaded.
            eGRetVal f_Result = TryEnterEcrMode(eAppCommStates.OpenTable);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            if (m_CurrentDataTable != null)
            {
                LeaveEcrMode(eAppCommStates.OpenTable);
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableIsOpen);
            }
            string f_TableIdentFile;
            // From here on the user's table name is replaced by the device command name. That name
            // is what m_CurrentDataTable holds and what GETHEAD, GETREC, SETREC and RESETREC send.
            f_Result = GetTableParam(f_TableName, out f_TableName, out f_TableIdentFile);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedTable);
            }
            f_Result = m_TableInfo.LoadTable(f_TableIdentFile, m_DeviceInfo);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedTable);
            }
            f_Result = EnterEcrMode(eAppCommStates.OpenTable);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            m_CurrentDataTable = f_TableName;
            m_FilterSettings.Clear();
            GetMaxRecorClass.ClearMaxId();    //pouze pri OpenTable, protoze muze byt nadalej ReadOnly
            m_TableInfo.GetTableProperty("RO", out f_PrefixIdLen, GetMaxRecorClass); // used as boolean
            m_IsTableReadOnly = (f_PrefixIdLen > 0);
            // This pushes a table-level timeout layer on the device layer. CloseTable pops it
            // through Parent.
            myTimeOut = new MyTimeOutCfg(m_TableInfo, GetMaxRecorClass, myTimeOut);
            // TableIsReadOnly from the header data makes the session read-only instead of failing.
            // Any other error is returned as it is.
            f_Result = m_HeaderData.OpenTable(m_TableInfo, f_CfgIdentFile);
            if (f_Result != eGRetVal.AllOk)
            {
                if (f_Result == eGRetVal.TableIsReadOnly)
                {
                    m_IsTableReadOnly = true;
                }
                else
                {
                    return f_Result;
                }
            }
            // Only SplitMode 0 (record text used as received) and 3 (timestamp prefix removed by
            // SplitData) are handled. Any other value rejects the configuration.
            m_TableInfo.GetTableProperty("SplitMode", out m_SplitMode);
            if (m_SplitMode != 0 && m_SplitMode != 3)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.ConfigFileVersionError_DataMismatch);
            }
            // Success comes back as one of two codes that tell the caller whether writes are
            // allowed.
            if (m_IsTableReadOnly)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableOpenReadOneWriteNone);
            }
            return LeaveFunction(eFunctionLevel.External, eGRetVal.TableOpenReadOneWriteOne);
        }

        /// <summary>Nastavení parametrů tabulek</summary>
        /// <param name="f_Name">Název parametru</param>
        /// <param name="f_Value">Hodnota parametru</param>
        public override eGRetVal SetTableParam(string f_Name, string f_Value)
        {
            // Counters from a previous logo transfer are forgotten, as in OpenTable.
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;
            EnterFunction(eFunctionLevel.External, f_Name, f_Value);

            if (String.IsNullOrEmpty(f_Name) || String.IsNullOrEmpty(f_Value))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.InvalidInputZeroData);
            }
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            f_Name = f_Name.ToLower();
            if (f_Name == "store_raw")
            {
                if (!IsTableOpen())
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
                }
                int nStoreMode;
                // "Store_raw_type" decides how the raw journal named by f_Value is used. Mode 1
                // creates the file now with argument true, and mode 3 with false. Modes 2 and 4
                // only remember the name; SplitReceivedRecord creates the file on the first
                // record, with true for 2 and false for 4 (rawType < 3). Mode 0, an unreadable
                // property, or any other number is refused.
                if (m_TableInfo.GetTableProperty("Store_raw_type", out nStoreMode, GetMaxRecorClass) != eGRetVal.AllOk || nStoreMode == 0)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedOperationParam);
                }
                m_RawDataFile.SetFileName(f_Value);
                switch (nStoreMode)
                {
                    case 0:
                        return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedOperationParam);
                    case 1:
                        return LeaveFunction(eFunctionLevel.External, m_RawDataFile.CreateFile(true));
                    case 2:
                    case 4:
                        return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
                    case 3:
                        return LeaveFunction(eFunctionLevel.External, m_RawDataFile.CreateFile(false));
                    default:
                        return LeaveFunction(eFunctionLevel.External, eGRetVal.ConfigDataError);
                }
            }
            // "store_raw" is the only table parameter handled here.
            return LeaveFunction(eFunctionLevel.External, eGRetVal.UnknownVariable);
        }

        /// <summary>Ukončí komunikaci s touto tabulkou.</summary>
        public override eGRetVal CloseTable()
        {
            EnterFunction(eFunctionLevel.External, "CloseTable");
            // With no table open this returns TableNotOpen, and none of the cleanup below runs.
            eGRetVal f_Result = eGRetVal.TableNotOpen;
            if (m_CurrentDataTable == null)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = eGRetVal.CommunicationInProgress;
            if (IsCommunication(true))
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // Pending deletions and changes are flushed with the on-close flag, so tables
            // configured with FlushOnClose send their FlushCMD now.
            f_Result = FlushRecords(true);
            m_RecordsToClear = null;
            m_CurrentDataTable = null;
            if (m_TableInfo != null)
            {
                m_TableInfo.Close();
            }
            m_FilterSettings.Clear();
            GetMaxRecorClass.ClearMaxId();
            if (m_HeaderData != null)
            {
                m_HeaderData.CloseData();
            }
            // This pops the table timeout layer pushed by OpenTable.
            myTimeOut = myTimeOut.Parent;
            // The first failure is kept as the result. Every later cleanup step still runs, so the
            // object always ends with no table open.
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = LeaveEcrMode(eAppCommStates.OpenTable);
            }
            else
            {
                LeaveEcrMode(eAppCommStates.OpenTable);
            }
            if (m_RawDataFile.IsOpen())
            {
                if (f_Result == eGRetVal.AllOk)
                {
                    f_Result = m_RawDataFile.Close();
                }
                else
                {
                    m_RawDataFile.Close();
                }
            }
            // Clearing the journal name disables raw storage until the next "store_raw" parameter.
            m_RawDataFile.SetFileName(null);
            m_SplitMode = 0;
            m_bChangedTable = false;
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>
        /// Pošle do pokladny úpravy provedené v otevřené tabulce a potvrdí uložení záznamu v aktuálním řádku.
        /// </summary>
        public override eGRetVal FlushRecords()
        {
            EnterFunction(eFunctionLevel.External, "FlushRecords");
            // The public flush never passes the on-close flag, so FlushOnClose tables only record
            // the request.
            return LeaveFunction(eFunctionLevel.External, FlushRecords(false));
        }
        /// <summary>
        /// Pošle do pokladny úpravy provedené v otevřené tabulce a potvrdí uložení záznamu v aktuálním řádku.
        /// </summary>
        protected virtual eGRetVal FlushRecords(bool f_bCloseTable)
        {
            EnterFunction(eFunctionLevel.Internal1, "FlushRecords", f_bCloseTable ? "OnClose" : "Default");

            // Nothing written since the last flush means there is nothing to send.
            if (!m_bChangedTable)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk, "flush - no change");
            }
            eGRetVal nResult;
            // Delayed deletions are sent first, as RESETREC ranges. A failure stops the flush
            // before the table's flush command.
            if (m_RecordsToClear != null)
            {
                nResult = FlushResetRecords();
                if (nResult != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, nResult);
                }
            }
            bool nOnClose;
            // Decide whether to flush data when table is being closed or not
            nResult = m_TableInfo.GetTableProperty("FlushOnClose", out nOnClose, GetMaxRecorClass);
            // FlushOnClose defers the flush command to CloseTable. A failure to read the property
            // also skips the command and reports success.
            if (nResult != eGRetVal.AllOk || nOnClose && !f_bCloseTable)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
            }
            string sFlushCommand;
            nResult = m_TableInfo.GetTableProperty("FlushCMD", out sFlushCommand);
            // Without a FlushCMD, only the pending deletions above are sent. The changed flag
            // stays set until a later clear or reset clears it.
            if (nResult != eGRetVal.AllOk || String.IsNullOrEmpty(sFlushCommand))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
            }
            int nTimeOut;
            // If FlushTime cannot be read, the flush command is skipped and AllOk is returned.
            nResult = m_TableInfo.GetTableProperty("FlushTime", out nTimeOut, GetMaxRecorClass);
            if (nResult != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
            }
            // The flush waits for the larger of FlushTime and the application timeout; values
            // 20000 and 5000 give 20000.
            nTimeOut = Math.Max(nTimeOut, myTimeOut.Application);
            // FlushCMD
            string rpck;
            // An ordinary flush command must be acknowledged before the changed flag is cleared.
            if (sFlushCommand != "RECONNECT")
            {
                nResult = SendReceivePacket(sFlushCommand, null, out rpck, nTimeOut);
                if (nResult == eGRetVal.AllOk)
                {
                    nResult = SplitDecodeErrorNumber(ref rpck, sFlushCommand);
                }
                if (nResult == eGRetVal.AllOk)
                {
                    m_bChangedTable = false;
                }
                return LeaveFunction(eFunctionLevel.External, nResult);
            }

            // Special command RECONNECT for command "FlushCMD = RECONNECT"
            nResult = SendReceivePacket(s_DisconnectString, null, out rpck, nTimeOut);
            // The replies to DISCONNECT and CONNECT are not decoded; only transport errors stop
            // the sequence.
            if (nResult != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, nResult);
            }
            nResult = SendReceivePacket(s_ConnectString, null, out rpck, nTimeOut);
            if (nResult != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, nResult);
            }
            // After the reconnect, the last header is sent again with SETHEAD so that following
            // reads keep the same columns.
            if (m_HeaderData != null && !String.IsNullOrEmpty(m_CurrentDataTable) && !String.IsNullOrEmpty(m_HeaderData.GetEcrHeader()))
            {
                nResult = SendCurrentHeader(out rpck);
            }
            // The changed flag is cleared whatever the header resend returned.
            m_bChangedTable = false;
            return LeaveFunction(eFunctionLevel.External, nResult);
        }

        /// <summary>Send current header data with current data table to EcrCommLib</summary>
        private eGRetVal SendCurrentHeader(out string response)
        {
            // Callers pass the raw SETHEAD reply to SplitDecodeErrorNumber themselves.
            if (m_HeaderData == null)
            {
                response = null;
                return eGRetVal.HeaderNotSet;
            }
            string ecrHeader = m_HeaderData.GetEcrHeader();
            if (String.IsNullOrEmpty(ecrHeader))
            {
                response = null;
                return eGRetVal.HeaderNotSet;
            }
            // With a non-zero filter active, the filter name replaces the table name as the first
            // field. Header "a\tb" on table "T" is sent as "T\ta\tb".
            if (m_FilterSettings.NonZero)
            {
                ecrHeader = String.Format("{0}\t{1}", m_FilterSettings.FilterName, ecrHeader);
            }
            else
            {
                ecrHeader = String.Format("{0}\t{1}", m_CurrentDataTable, ecrHeader);
            }
            return SendReceivePacket("SETHEAD", ecrHeader, out response);
        }

        /// <summary>Vymaže danou tabulku</summary>
        public override eGRetVal ClearTable(string f_TableName)
        {
            EnterFunction(eFunctionLevel.External, "ClearTable", f_TableName);
            // The lower-cased table name selects an entry inside the "ClearTable" capability. The
            // code found there becomes the CLEAR payload.
            f_TableName = f_TableName.ToLower();
            string f_ClearTableData;
            eGRetVal result = ((ICapabilities)m_DeviceInfo).GetValue("ClearTable", out f_ClearTableData);
            if (result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedOperation);
            }
            string f_CodeData;
            result = CTableInfo.SplitDataCfg(f_ClearTableData, f_TableName, out f_CodeData);
            if (result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedTable);
            }
            string rpck;
            int f_TimeOut;
            ((ICapabilities)m_DeviceInfo).GetValue("TimeOut_Clear_" + f_TableName, out f_TimeOut);
            // "TimeOut_Clear_<table>" yields 0 when it is missing, so at least the application
            // timeout is always used.
            result = SendReceivePacket("CLEAR", f_CodeData, out rpck, Math.Max(f_TimeOut, myTimeOut.Application));
            if (result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, result, rpck);
            }
            result = SplitDecodeErrorNumber(ref rpck, "CLEAR");
            // The changed flag is cleared once the CLEAR exchange succeeds, whatever the device
            // status.
            m_bChangedTable = false;
            return LeaveFunction(eFunctionLevel.External, result);
        }

        /// <summary>Vrátí vlastnosti otevřené tabulky</summary>
        /// <param name="f_PropertyName">Název vlastnosti</param>
        /// <param name="f_PropertyValue">Hodnota vlastnosti</param>
        public override eGRetVal GetTableInfo(string f_PropertyName, out string f_PropertyValue)
        {
            EnterFunction(eFunctionLevel.External, "GetHeader");
            if (!String.IsNullOrEmpty(f_PropertyName))
            {
                f_PropertyName = f_PropertyName.ToLower();
                switch (f_PropertyName)
                {
                    // Both binary counters are set only by ReceiveGrLogo and SendGrLogo, and are
                    // reset by table, receipt and fiscal-info calls. Reading one before any
                    // transfer gives InvalidCallOrder. Every other property name goes to the base
                    // class.
                    case "binary_record_count":
                        if (m_nBinaryRecordCount == null)
                        {
                            f_PropertyValue = null;
                            return LeaveFunction(eFunctionLevel.External, eGRetVal.InvalidCallOrder);
                        }
                        f_PropertyValue = m_nBinaryRecordCount.ToString();
                        return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
                    case "binary_record_position":
                        if (m_nBinaryRecordPosition == null)
                        {
                            f_PropertyValue = null;
                            return LeaveFunction(eFunctionLevel.External, eGRetVal.InvalidCallOrder);
                        }
                        f_PropertyValue = m_nBinaryRecordPosition.ToString();
                        return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
                }
            }

            return LeaveFunction(eFunctionLevel.External, base.GetTableInfo(f_PropertyName, out f_PropertyValue));
        }

        /// <summary>Vrátí (načte) hlavičku dat z otevřené tabulky.</summary>
        public override eGRetVal GetHeader(out string f_Header)
        {
            f_Header = null;
            EnterFunction(eFunctionLevel.External, "GetHeader");

            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            eGRetVal f_Result;
            // Pending deletions are sent before the header is read, so the device's view matches
            // what the caller set.
            if (m_RecordsToClear != null)
            {
                f_Result = FlushRecords(false);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result, f_Header);
                }
            }
            string f_LineRecord;
            f_Result = m_TableInfo.GetTableProperty("LineRecord", out f_LineRecord);
            // Line-record tables have no device header. Their header is built from the table
            // definition and only converted for the user.
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_LineRecord))
            {
                f_Result = CHeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, m_TableInfo, out f_Header);
                m_HeaderData.ConvertHeaderForUser(f_Header, out f_Header);
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // The reply to GETHEAD is the device's tab-separated column list for the open table.
            f_Result = SendReceivePacket("GETHEAD", m_CurrentDataTable, out f_Header);
            if (f_Result != eGRetVal.AllOk)
            {
                f_Header = null;
                return LeaveFunction(eFunctionLevel.External, f_Result, f_Header);
            }
            f_Result = SplitDecodeErrorNumber(ref f_Header, "GETHEAD");
            if (f_Result != eGRetVal.AllOk || f_Header == null)
            {
                string tmp = f_Header;
                f_Header = null;
                return LeaveFunction(eFunctionLevel.External, f_Result, tmp);
            }
            // The device header is lower-cased and split on tabs into m_HeaderData. The header
            // returned is the user form rebuilt from it.
            f_Result = m_HeaderData.SetNewHeader(f_Header.ToLower().Split('\t'), false, GetMaxRecorClass);
            f_Header = m_HeaderData.GetHeaderForUser();
            return LeaveFunction(eFunctionLevel.External, f_Result, f_Header);
        }

        /// <summary>Nastaví hlavičku dat pro práci s otevřenou tabulkou.</summary>
        /// <param name="f_Header">Hlavička dat</param>
        public override eGRetVal SetHeader(string f_Header)
        {
            EnterFunction(eFunctionLevel.External, "SetHeader", f_Header);
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            eGRetVal f_Result;
            if (m_RecordsToClear != null)
            {
                f_Result = FlushRecords(false);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }
            string f_LineRecord;
            f_Result = m_TableInfo.GetTableProperty("LineRecord", out f_LineRecord);
            // For line-record tables the header is only kept locally; GetLineRecord sends its own
            // fixed header.
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_LineRecord))
            {
                f_Result = m_HeaderData.SetUserHeader(f_Header, GetMaxRecorClass);
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = m_HeaderData.SetUserHeader(f_Header, GetMaxRecorClass);
            bool f_nUnknownResult;
            // UnknownSomeHeaderItems is a partial success: the known columns are still sent to the
            // device, and the warning is returned afterwards.
            switch (f_Result)
            {
                case eGRetVal.AllOk:
                    f_nUnknownResult = false;
                    break;
                case eGRetVal.UnknownSomeHeaderItems:
                    f_nUnknownResult = true;
                    break;
                default:
                    return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // SendCurrentHeader reuses f_Header for the raw reply, which is decoded next.
            f_Result = SendCurrentHeader(out f_Header);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = SplitDecodeErrorNumber(ref f_Header, "SETHEAD");
            // The warning replaces AllOk only when the device accepted the header.
            if (f_nUnknownResult && f_Result == eGRetVal.AllOk)
            {
                f_Result = eGRetVal.UnknownSomeHeaderItems;
            }
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Vymaže položky dat v definovaném rozsahu</summary>
        /// <param name="f_LowerRecordIndex">Spodní hranice rozsahu</param>
        /// <param name="f_UpperRecordIndex">Horní hranice rozsahu</param>
        /// <param name="f_DeleteMode">Způsob mazání</param>
        public override eGRetVal ClearRecords(string f_LowerRecordIndex, string f_UpperRecordIndex, eClearRecord f_DeleteMode)
        {
            EnterFunction(eFunctionLevel.External, "ClearRecords:" + f_DeleteMode.ToString(), f_LowerRecordIndex, f_UpperRecordIndex);
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            if (m_IsTableReadOnly)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableOpenedAsReadOnly);
            }
            // The table counts as changed as soon as a clear is requested, before the indexes are
            // validated.
            m_bChangedTable = true;
            bool f_BoolDeleteMode;
            eGRetVal retval = eGRetVal.InvalidCallOrder;
            // StandardMode and PrefferDelayed start out delayed. PrefferImmediately and
            // OrderImmediately reset at once. StandardMode is decided again further down.
            switch (f_DeleteMode)
            {
                case eClearRecord.StandardMode:
                case eClearRecord.PrefferDelayed:
                    f_BoolDeleteMode = false;
                    break;
                case eClearRecord.PrefferImmediately:
                case eClearRecord.OrderImmediately:
                    f_BoolDeleteMode = true;
                    break;
                // StartRequest and StartOrder send the delayed list now. With nothing pending they
                // return InvalidCallOrder.
                case eClearRecord.StartRequest:
                case eClearRecord.StartOrder:
                    if (m_RecordsToClear != null)
                    {
                        retval = FlushResetRecords();
                    }
                    return LeaveFunction(eFunctionLevel.External, retval);
                // DeleteItemsToClearList drops the delayed list without sending it. It returns
                // InvalidCallOrder when there was none.
                case eClearRecord.DeleteItemsToClearList:
                    if (m_RecordsToClear != null)
                    {
                        retval = eGRetVal.AllOk;
                    }
                    m_RecordsToClear = null;
                    return LeaveFunction(eFunctionLevel.External, retval);
                default:
                    retval = eGRetVal.NotSupportedOperationParam;
                    SetLastError(retval, "f_DeleteMode = " + f_DeleteMode.ToString());
                    return LeaveFunction(eFunctionLevel.External, retval);
            }
            retval = eGRetVal.InvalidInputZeroData;
            if (String.IsNullOrEmpty(f_LowerRecordIndex))
            {
                return LeaveFunction(eFunctionLevel.External, retval);
            }
            if (String.IsNullOrEmpty(f_UpperRecordIndex))
            {
                return LeaveFunction(eFunctionLevel.External, retval);
            }
            int f_LowerNumber;
            // Both bounds accept 0 and are checked against the table maximum but not against a
            // filter.
            retval = GetRecordIndex(f_LowerRecordIndex, out f_LowerNumber, true, false);
            if (retval != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, retval);
            }
            int f_UpperNumber;
            retval = GetRecordIndex(f_UpperRecordIndex, out f_UpperNumber, true, false);
            if (retval != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, retval);
            }
            // find max number to clear
            int f_ConfigMaxPossible;
            // "ClearToId" is the highest id that may be cleared. A missing value or one below 1
            // means the table cannot be cleared.
            retval = m_TableInfo.GetTableProperty("ClearToId", out f_ConfigMaxPossible, GetMaxRecorClass);
            if (retval != eGRetVal.AllOk || f_ConfigMaxPossible < 1)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableClearNotPossible);
            }
            // Special Clear function: 
            if (f_LowerNumber == 0 && f_UpperNumber == 0)
            {
                // Bounds 0..0 mean the whole table: a maximum id of 500 with ClearToId 300 gives
                // the range 1..300.
                f_LowerNumber = 1;
                f_UpperNumber = GetMaxRecorID();
                if (f_ConfigMaxPossible < f_UpperNumber)
                {
                    f_UpperNumber = f_ConfigMaxPossible;
                }
            }
            if (f_ConfigMaxPossible < f_UpperNumber)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableClearOutOfRange);
            }
            // In StandardMode a single record is reset at once and a range is delayed; for example
            // 7..7 resets immediately and 7..9 is queued.
            if (f_DeleteMode == eClearRecord.StandardMode)
            {
                f_BoolDeleteMode = (f_LowerNumber == f_UpperNumber);
            }

            if (f_LowerNumber > f_UpperNumber)
            {
                retval = eGRetVal.InvalidInputDataMismatch;
            }
            else if (f_BoolDeleteMode == false) //FLUSH
            {
                // Delayed clearing sets flags in m_RecordsToClear, where index i stands for record
                // i+1. The array is sized by the table maximum when first needed. Example: bounds
                // 3..5 set indexes 2, 3 and 4. CommandAccepted tells the caller that nothing has
                // been sent yet.
                int f_MaxRecorId = GetMaxRecorID();
                retval = eGRetVal.CommandAccepted;
                if (m_RecordsToClear == null)
                {
                    m_RecordsToClear = new bool[f_MaxRecorId];
                }
                f_LowerNumber = Math.Max(f_LowerNumber - 1, 0);
                while (f_LowerNumber < f_UpperNumber)
                {
                    m_RecordsToClear[f_LowerNumber++] = true;
                }
            }
            else //Reset records ImmidiatelyN
            {
                // An immediate reset covers both ends: bounds 3..5 give a count of 3.
                int f_Count = f_UpperNumber - f_LowerNumber + 1;
                retval = ResetRecords(f_LowerNumber, f_Count);
            }
            // Return value
            return LeaveFunction(eFunctionLevel.External, retval);
        }
        /// <summary>Do pokladny odesílá příkazy pro potvrzení vymazání záznamů</summary>
        protected virtual eGRetVal FlushResetRecords()
        {
            EnterFunction(eFunctionLevel.Internal1, "FlushResetRecords");

            if (m_RecordsToClear == null)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
            }
            // Pending deletions are not sent while another exchange is running.
            if (IsCommunication(false))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.CommunicationInProgress);
            }
            eGRetVal retval = eGRetVal.AllOk;
            int i, nLastI = 0;
            // The loop turns flag runs into RESETREC ranges. nLastI holds the 1-based first record
            // of the current run, or 0 when no run is open. For flags [F,T,T,F,T], index 1 opens a
            // run at record 2, and index 3 sends ResetRecords(2, 2). Index 4 opens record 5, and
            // after the loop ResetRecords(5, 5-5+1 = 1) closes it. The first failure stops further
            // ranges.
            for (i = 0; i < m_RecordsToClear.Length; i++)
            {
                if (m_RecordsToClear[i] && nLastI == 0)
                {
                    nLastI = i + 1;
                }
                if (!m_RecordsToClear[i] && nLastI > 0)
                {
                    retval = ResetRecords(nLastI, i - nLastI + 1);
                    nLastI = 0;
                    if (retval != eGRetVal.AllOk)
                    {
                        break;
                    }
                }
            }
            if (nLastI > 0)
            {
                retval = ResetRecords(nLastI, i - nLastI + 1);
            }
            // Only a complete flush drops the list and the changed flag. After a failure the
            // remaining flags stay for the next attempt.
            if (retval == eGRetVal.AllOk)
            {
                m_RecordsToClear = null;
                m_bChangedTable = false;
            }
            return LeaveFunction(eFunctionLevel.Internal1, retval);
        }

        /// <summary>Vrací celkový počet záznamů (řádků) otevřené tabulky.</summary>
        public override int GetRecordCount()
        {
            EnterFunction(eFunctionLevel.External, "GetRecordCount");
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, -2, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, -2, eGRetVal.TableNotOpen);
            }
            string f_LineRecord;
            eGRetVal f_Result = m_TableInfo.GetTableProperty("LineRecord", out f_LineRecord);
            // A line-record table always counts as one record.
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_LineRecord))
            {
                return LeaveFunction(eFunctionLevel.External, 1, f_Result);
            }
            int f_Record;
            // With a range set, the count comes from MinID..MaxID. Range 1..10 gives 9 + 1 = 10.
            // For the empty range 1..0 the unsigned difference wraps, the cast gives -1, and the
            // +1 brings it back to 0.
            if (m_FilterSettings.IsSet)
            {
                f_Record = (int)(m_FilterSettings.MaxID - m_FilterSettings.MinID);
                if (m_FilterSettings.MinID > 0)
                {
                    f_Record++;
                }
                f_Result = eGRetVal.AllOk;
            }
            else
            {
                // Without a range, the device is asked for the count, which is cached in GetCount.
                // The cached maximum id is cleared so that it is read again from the new count.
                f_Result = GetRecordCountComm(out f_Record, m_FilterSettings.FilterName);
                m_FilterSettings.GetCount = f_Record;
                GetMaxRecorClass.ClearMaxId();
            }
            return LeaveFunction(eFunctionLevel.External, f_Record, f_Result);
        }

        /// <summary>Nastaví rozsah záznamů (řádků) otevřené tabulky.</summary>
        /// <param name="f_LowerIndex">Spodní hranice rozsahu</param>
        /// <param name="f_UpperIndex">Horní hranice rozsahu</param>
        /// <param name="f_NonZeroSale">Filtr pro nenulové tržby.</param>
        public override eGRetVal SetFilter(string f_LowerIndex, string f_UpperIndex, bool f_NonZeroSale)
        {
            if (f_NonZeroSale) EnterFunction(eFunctionLevel.External, "SetFilterNZ", f_LowerIndex, f_UpperIndex);
            else EnterFunction(eFunctionLevel.External, "SetFilterAll", f_LowerIndex, f_UpperIndex);
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            // The previous range is discarded first. The non-zero selection, filter name and
            // cached count are kept.
            m_FilterSettings.CurrentID = 0;
            m_FilterSettings.IsSet = false;
            m_FilterSettings.MinID = 0;
            m_FilterSettings.MaxID = 0;
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }

            eGRetVal f_Result;

            uint f_nDefaultMin = 1,
                 f_nDefaultMax,
                 f_nLowerIndex,
                 f_nUpperIndex;

            bool f_Filtered = false;
            string f_FilterDisable;
            // "NoFilter" marks tables that cannot be filtered at all.
            f_Result = m_TableInfo.GetTableProperty("NoFilter", out f_FilterDisable);
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_FilterDisable))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.FilterNotSupported);
            }

            // A device-side filter is used only when both bounds are given and the table lists
            // "SupportFilter" entries.
            if (!String.IsNullOrEmpty(f_LowerIndex) && !String.IsNullOrEmpty(f_UpperIndex))
            {
                f_Result = m_TableInfo.GetTableProperty("SupportFilter", out f_FilterDisable);
                if (f_Result == eGRetVal.AllOk && !String.IsNullOrEmpty(f_FilterDisable))
                {
                    foreach (string f_OneFilter in f_FilterDisable.Split(';'))
                    {
                        if (String.IsNullOrEmpty(f_OneFilter)) continue;
                        // Each ';' entry is split on ':' and ' ' and must give 3 or 5 parts. Part
                        // 0 plus ':' is the prefix a bound must carry, part 1 is the column sent
                        // to the device, and part 2 is the data type used to convert the bound.
                        // Example: "n:COL t" with bounds "n:5" and "n:9" converts "5" and "9" as
                        // type t.
                        string[] f_ItemFilter = f_OneFilter.Split(':', ' ');
                        if (f_ItemFilter.Length != 3 && f_ItemFilter.Length != 5) continue;
                        f_ItemFilter[0] = f_ItemFilter[0] + ":";
                        // The prefix is checked on either bound but stripped from both by its
                        // length, so both bounds are expected to carry it.
                        if (f_LowerIndex.StartsWith(f_ItemFilter[0]) || f_UpperIndex.StartsWith(f_ItemFilter[0]))
                        {
                            f_LowerIndex = f_LowerIndex.Substring(f_ItemFilter[0].Length);
                            f_UpperIndex = f_UpperIndex.Substring(f_ItemFilter[0].Length);
                            f_Result = CDataHeadItem.ConvertDataValue(f_ItemFilter[2], m_NumTxt, ref f_LowerIndex, true);
                            if (f_Result != eGRetVal.AllOk)
                            {
                                return LeaveFunction(eFunctionLevel.External, f_Result, f_LowerIndex);
                            }
                            f_Result = CDataHeadItem.ConvertDataValue(f_ItemFilter[2], m_NumTxt, ref f_UpperIndex, true);
                            if (f_Result != eGRetVal.AllOk)
                            {
                                return LeaveFunction(eFunctionLevel.External, f_Result, f_UpperIndex);
                            }
                            // SETFILTER carries the table, the column and the two converted
                            // bounds.
                            string f_RequestData = String.Format("{0}\t{1}\t{2}\t{3}", m_CurrentDataTable, f_ItemFilter[1], f_LowerIndex, f_UpperIndex);
                            string f_ReceiveData;
                            f_Result = SendReceivePacket("SETFILTER", f_RequestData, out f_ReceiveData);
                            if (f_Result != eGRetVal.AllOk)
                            {
                                return LeaveFunction(eFunctionLevel.External, f_Result, f_ReceiveData);
                            }
                            f_Result = SplitDecodeErrorNumber(ref f_ReceiveData, "GETREC");
                            if (f_Result != eGRetVal.AllOk)
                            {
                                return LeaveFunction(eFunctionLevel.External, f_Result, f_ReceiveData);
                            }
                            // After a device-side filter, the local range falls back to the
                            // defaults, that is every record the device now returns.
                            f_LowerIndex = String.Empty;
                            f_UpperIndex = String.Empty;
                            break;
                        }
                    }
                }
            }
            // A non-zero sale request switches record reads to the table's "SaleFilterName"
            // filter. That name is sent as the first SETHEAD field, and GETCOUNT/GETREC address it
            // instead of the table. The local range is left unset, so the next GetFirstRecord
            // calls SetFilter without bounds and fixes 1..GetCount over the still-selected filter.
            if (f_NonZeroSale)
            {
                string f_RequestData;
                f_Result = m_TableInfo.GetTableProperty("SaleFilterName", out f_RequestData);
                if (f_Result == eGRetVal.AllOk && !String.IsNullOrEmpty(f_RequestData))
                {
                    f_NonZeroSale = false;
                    m_FilterSettings.NonZero = true;
                    m_FilterSettings.FilterName = f_RequestData;
                    SendCurrentHeader(out f_RequestData);
                    f_Filtered = true;
                }
            }
            // GetCount -2 means the count has not been read since OpenTable or the last reset. It
            // is fetched now for the filter when one is selected, otherwise for the table.
            if (m_FilterSettings.GetCount == -2)
            {
                f_Result = GetRecordCountComm(out m_FilterSettings.GetCount, m_FilterSettings.FilterName);
            }
            if (m_FilterSettings.GetCount < 0)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // Explicit bounds are parsed within 1..count. An empty lower bound becomes 1 and an
            // empty upper bound becomes the count. Out-of-range bounds are remembered as
            // FilterOutOfRange but the range is still set, while an invalid value fails at once.
            f_nDefaultMax = (uint)m_FilterSettings.GetCount;
            bool f_InputDataError = false;
            bool f_Diplomat = false;
            if (String.IsNullOrEmpty(f_LowerIndex))
            {
                f_nLowerIndex = f_nDefaultMin;
            }
            else
            {
                f_Result = m_NumTxt.StrToID(f_LowerIndex, out f_nLowerIndex, f_nDefaultMin, f_nDefaultMax, 0, true);
                switch (f_Result)
                {
                    case eGRetVal.IntValueOutOfRange:
                        f_InputDataError = true;
                        break;
                    case eGRetVal.InvalidValue:
                        return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                // f_Diplomat records that at least one explicit bound was given. The result codes
                // below depend on it.
                f_Diplomat = true;
            }

            if (String.IsNullOrEmpty(f_UpperIndex))
            {
                f_nUpperIndex = f_nDefaultMax;
            }
            else
            {
                f_Result = m_NumTxt.StrToID(f_UpperIndex, out f_nUpperIndex, f_nDefaultMin, f_nDefaultMax, 0, true);
                switch (f_Result)
                {
                    case eGRetVal.IntValueOutOfRange:
                        f_InputDataError = true;
                        break;
                    case eGRetVal.InvalidValue:
                        return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                f_Diplomat = true;
            }
            // A reversed range is rejected only when the table has records. For an empty table,
            // 1..0 is accepted, and GetFirstRecord then reports NoMoreDataToRead because MaxID is
            // 0.
            if (f_nLowerIndex > f_nUpperIndex && m_FilterSettings.GetCount > 0)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.InvalidInputDataMismatch);
            }
            // The range is set only when no non-zero filter was activated in this call.
            if (!f_Filtered)
            {
                m_FilterSettings.IsSet = true;
                m_FilterSettings.MinID = f_nLowerIndex;
                m_FilterSettings.MaxID = f_nUpperIndex;
            }
            // The first matching case wins. Explicit bounds with a non-zero filter give
            // FilterNotSupportRangeNZeroSale, and a non-zero request without a configured filter
            // gives FilterNotSupportNZeroSale.
            if (f_Diplomat && m_FilterSettings.NonZero)
            {
                f_Result = eGRetVal.FilterNotSupportRangeNZeroSale;
            }
            else if (f_Filtered && f_Diplomat)
            {
                f_Result = eGRetVal.FilterNotSupported;
            }
            else if (f_NonZeroSale && !f_Diplomat)
            {
                f_Result = eGRetVal.FilterNotSupportNZeroSale;
            }
            else if (f_Diplomat && f_NonZeroSale)
            {
                f_Result = eGRetVal.FilterNotSupportRangeNZeroSale;
            }
            else if (f_InputDataError)
            {
                f_Result = eGRetVal.FilterOutOfRange;
            }
            else
            {
                f_Result = eGRetVal.AllOk;
            }
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Pokusí se načíst první záznam (řádek) otevřené tabulky a vrací jeho
        /// pořadové číslo v rámci tabulky</summary>
        public override eGRetVal GetFirstRecord(out string f_RecordIndex, out string f_RecordData)
        {
            EnterFunction(eFunctionLevel.External, "GetFirstRecord");

            // Tabulka je otevřena ?
            if (m_TableInfo == null || !IsTableOpen())
            {
                f_RecordData = null;
                f_RecordIndex = null;
                if (m_TableInfo == null)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
                }
                else
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
                }
            }

            // flush all changed records
            eGRetVal f_Result;
            // Changes are flushed before reading, so the record read reflects what SetRecord and
            // ClearRecords sent.
            if (m_bChangedTable)
            {
                f_Result = FlushRecords();
                if (f_Result != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                    f_RecordIndex = null;
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }

            string f_LineRecord;
            f_Result = m_TableInfo.GetTableProperty("LineRecord", out f_LineRecord);
            // A line-record table has a single record, index "1", built by GetLineRecord.
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_LineRecord))
            {
                f_RecordIndex = "1";
                f_Result = GetRecord(f_RecordIndex, out f_RecordData);
                if (f_Result != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                }
                return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordIndex, f_RecordData);
            }

            // Reading without a prior SetFilter sets the full range first.
            if (!m_FilterSettings.IsSet)
            {
                f_Result = SetFilter(null, null, false);
                if (f_Result != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                    f_RecordIndex = null;
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }
            if (m_FilterSettings.MaxID == 0)
            {
                f_RecordData = null;
                f_RecordIndex = null;
                f_Result = eGRetVal.NoMoreDataToRead;
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // Iteration starts at MinID. GetNextRecord advances CurrentID until it reaches MaxID.
            m_FilterSettings.CurrentID = m_FilterSettings.MinID;
            if (m_FilterSettings.NonZero)
            {
                f_Result = GetNonZeroRecord(m_FilterSettings.CurrentID, out f_RecordIndex, out f_RecordData);
            }
            else
            {
                f_RecordIndex = m_FilterSettings.CurrentID.ToString();
                f_Result = GetRecord(f_RecordIndex, out f_RecordData);
            }
            return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordIndex, f_RecordData);
        }

        /// <summary>Pokusí se načíst následující záznam (řádek) otevřené tabulky a vrací jeho
        /// pořadové číslo v rámci tabulky.</summary>
        public override eGRetVal GetNextRecord(out string f_RecordIndex, out string f_RecordData)
        {
            EnterFunction(eFunctionLevel.External, "GetNextRecord");

            // Tabulka je otevřena ?
            if (m_TableInfo == null || !IsTableOpen())
            {
                f_RecordData = null;
                f_RecordIndex = null;
                if (m_TableInfo == null)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
                }
                else
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
                }
            }
            // The end of the range is detected before any flush or device call.
            if (m_FilterSettings.MaxID <= m_FilterSettings.CurrentID && m_FilterSettings.IsSet)
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NoMoreDataToRead);
            }

            string f_LineRecord;
            eGRetVal f_Result;

            // flush all changed records
            if (m_bChangedTable)
            {
                f_Result = FlushRecords();
                if (f_Result != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                    f_RecordIndex = null;
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }
            f_Result = m_TableInfo.GetTableProperty("LineRecord", out f_LineRecord);
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_LineRecord))
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NoMoreDataToRead);
            }
            // Without a range or with an empty one, GetFirstRecord has to run first.
            if (m_FilterSettings.MaxID == 0 || !m_FilterSettings.IsSet)
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return LeaveFunction(eFunctionLevel.External, eGRetVal.ReadNextBeforeReadFirst);
            }
            m_FilterSettings.CurrentID++;

            if (m_FilterSettings.NonZero)
            {
                f_Result = GetNonZeroRecord(m_FilterSettings.CurrentID, out f_RecordIndex, out f_RecordData);
            }
            else
            {
                f_RecordIndex = m_FilterSettings.CurrentID.ToString();
                f_Result = GetRecord(f_RecordIndex, out f_RecordData);
            }
            return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordIndex, f_RecordData);
        }

        /// <summary>Načte záznam (řádek) s daným pořadovým číslem.</summary>
        public override eGRetVal GetRecord(string f_RecordIndex, out string f_RecordData)
        {
            f_RecordData = null;
            EnterFunction(eFunctionLevel.External, "GetRecord", f_RecordIndex);
            int f_RecordMax;
            eGRetVal f_Result;

            // flush all changed records
            if (m_bChangedTable)
            {
                f_Result = FlushRecords();
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }
            // While a non-zero filter is active, records can only be reached through
            // GetFirstRecord and GetNextRecord, because the device numbers them within the filter.
            if (m_FilterSettings.NonZero)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotSupportedOperation, f_RecordData);
            }
            // The index must lie within the filter count when one is cached, otherwise within the
            // table maximum.
            f_Result = GetRecordIndex(f_RecordIndex, out f_RecordMax, false, true);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
            }
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            if (m_RecordsToClear != null)
            {
                f_Result = FlushRecords(false);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
                }
            }
            string f_LineRecord;
            f_Result = m_TableInfo.GetTableProperty("LineRecord", out f_LineRecord);
            // A line-record table accepts only index 1.
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_LineRecord))
            {
                if (f_RecordMax == 1)
                {
                    f_Result = GetLineRecord(out f_RecordData);
                    return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
                }
                else
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.ItemIndexValueOutOfRange);
                }
            }
            // The GETREC payload is "table\tindex", using the device command name stored by
            // OpenTable.
            string f_RequestData = String.Format("{0}\t{1}", m_CurrentDataTable, f_RecordIndex);
            f_Result = SendReceivePacket("GETREC", f_RequestData, out f_RecordData, myTimeOut.ReadRecord);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
            }
            f_Result = SplitDecodeErrorNumber(ref f_RecordData, "GETREC");
            // On a device error, any text that came with it is still converted into the user
            // format before returning.
            if (f_Result != eGRetVal.AllOk)
            {
                if (!String.IsNullOrEmpty(f_RecordData))
                {
                    SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
                }
                return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
            }
            f_Result = SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
            return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
        }

        /// <summary>Načte nenulový záznam (řádek) s daným pořadových číslem</summary>
        private eGRetVal GetNonZeroRecord(uint f_NonZeroIndex, out string f_RecordIndex, out string f_RecordData)
        {
            f_RecordData = null;
            f_RecordIndex = null;
            EnterFunction(eFunctionLevel.Internal1, "GetRecord", f_NonZeroIndex.ToString());
            int f_RecordMax;
            eGRetVal f_Result;

            // flush all changed records
            if (m_bChangedTable)
            {
                f_Result = FlushRecords();
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result);
                }
            }
            // Only valid while the non-zero filter chosen by SetFilter is active.
            if (!m_FilterSettings.NonZero)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotSupportedOperation, f_RecordData);
            }
            f_Result = GetRecordIndex(f_NonZeroIndex.ToString(), out f_RecordMax, false, true);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RecordData);
            }
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.TableNotOpen);
            }
            if (m_RecordsToClear != null)
            {
                f_Result = FlushRecords(false);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RecordData);
                }
            }

            string f_LineRecord;
            f_Result = m_TableInfo.GetTableProperty("LineRecord", out f_LineRecord);
            if (f_Result == eGRetVal.AllOk && CIOConvNumTxt.IsTrue(f_LineRecord))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotSupportedOperation, f_RecordData);
            }
            // The request names the filter instead of the table. The device answers
            // "realIndex\tdata", so the record index returned to the caller is the table's own
            // number, not f_NonZeroIndex.
            string f_RequestData = String.Format("{0}\t{1}", m_FilterSettings.FilterName, f_NonZeroIndex);
            f_Result = SendReceivePacket("GETREC", f_RequestData, out f_RecordData, myTimeOut.ReadRecord);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
            }
            f_Result = SplitDecodeErrorNumber(ref f_RecordData, "GETREC");
            if (String.IsNullOrEmpty(f_RecordData))
            {
                f_RecordIndex = String.Empty;
            }
            else
            {
                // StrUtils.SplitOnce returns the text before the first tab and puts the remainder
                // into f_RecordData.
                f_RecordIndex = StrUtils.SplitOnce(f_RecordData, out f_RecordData, '\t');
            }
            if (f_Result != eGRetVal.AllOk)
            {
                if (!String.IsNullOrEmpty(f_RecordData))
                {
                    SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
                }
                return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
            }
            f_Result = SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
            return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
        }

        /// <summary>Rozdělí přijatá data dle jejich definice v tabulce konfigurace</summary>
        private eGRetVal SplitReceivedRecord(string f_RecordIndex, ref string f_RecordData)
        {
            EnterFunction(eFunctionLevel.Internal1, "SplitReceivedRecord",
                f_RecordIndex, f_RecordData);
            // Both an index and data (which may be empty) are required.
            if (String.IsNullOrEmpty(f_RecordIndex) || f_RecordData == null)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }
            eGRetVal f_Result = eGRetVal.AllOk;
            string f_ResultDecode;
            // In SplitMode 3 the "date_time:" prefix is removed and passed to the raw journal as
            // its current date. A malformed prefix makes the reply an IncorrectEcrReply.
            if (m_SplitMode != 0)
            {
                string[] f_DecodedDatas = SplitData(f_RecordData);
                if (f_DecodedDatas == null)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, SetLastError(eGRetVal.IncorrectEcrReply, "\"" + f_RecordData + "\""));
                }
                f_RecordData = f_DecodedDatas[0];
                if (f_DecodedDatas.Length == 3)
                {
                    if (m_RawDataFile != null)
                    {
                        f_Result = m_RawDataFile.SetCurrentDate(f_DecodedDatas[1], f_DecodedDatas[2]);
                    }
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return LeaveFunction(eFunctionLevel.Internal1, SetLastError(f_Result, f_DecodedDatas[1] + " / " + f_DecodedDatas[2]),
                            f_DecodedDatas[1], f_DecodedDatas[2]);
                    }
                }
                else
                {
                    return LeaveFunction(eFunctionLevel.Internal1, SetLastError(eGRetVal.IncorrectEcrReply, "\"" + f_RecordData + "\""),
                        f_DecodedDatas.Length.ToString());
                }
            }
            // The raw journal receives the record exactly as the device sent it, without the
            // prefix and before any conversion.
            f_ResultDecode = f_RecordData;
            f_Result = m_HeaderData.SetDataFromEcr(f_RecordData);
            if (f_Result != eGRetVal.AllOk)
            {
                SetLastError(f_Result, f_RecordData);
            }
            // The user form is built even when conversion failed, so the caller still receives
            // whatever could be set.
            f_RecordData = m_HeaderData.GetDataForUser(f_RecordIndex);
            // The journal is written only for records that converted cleanly and only after
            // "store_raw" named a file. For modes 2 and 4 the file is created here with rawType <
            // 3 as the flag.
            if (f_Result == eGRetVal.AllOk && m_RawDataFile.IsEnabled())
            {
                if (!m_RawDataFile.IsOpen())
                {
                    int rawType;
                    f_Result = m_TableInfo.GetTableProperty("Store_raw_type", out rawType, GetMaxRecorClass);
                    if (f_Result != eGRetVal.AllOk || rawType == 0)
                    {
                        return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotSupportedOperationParam);
                    }
                    f_Result = m_RawDataFile.CreateFile(rawType < 3);
                }
                if (f_Result == eGRetVal.AllOk)
                {
                    f_Result = m_RawDataFile.WriteLine(f_ResultDecode);
                }
                else
                {
                    m_RawDataFile.WriteLine(f_ResultDecode);
                }
            }
            return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RecordData);
        }

        /// <summary>Změní vybrané položky otevřeného záznamu (řádky) tabulky v ECR.</summary>
        public override eGRetVal SetRecord(string f_RecordIndex, string f_RecordData)
        {
            EnterFunction(eFunctionLevel.External, "SetRecord", f_RecordIndex, f_RecordData);
            if (m_IsTableReadOnly)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableOpenedAsReadOnly);
            }
            eGRetVal f_Result;
            int nRecordIndex;
            // The index is checked against the table maximum only; 0 is refused.
            f_Result = GetRecordIndex(f_RecordIndex, out nRecordIndex, false, false);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            // Records listed under "RO" in the Record_ID definition cannot be written.
            if (IsIndexReadOnly(nRecordIndex))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableRecordIsReadOnly, f_RecordIndex);
            }
            f_Result = m_HeaderData.SetDataFromUser(f_RecordData);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // User text is converted into the device's column order and format before SETREC.
            f_RecordData = m_HeaderData.GetDataForEcr();
            string f_RequestData = m_CurrentDataTable + "\t" + f_RecordIndex + "\t" + f_RecordData;
            string f_ReceiveData;
            f_Result = SendReceivePacket("SETREC", f_RequestData, out f_ReceiveData, myTimeOut.SendRecord);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result, f_ReceiveData);
            }
            // The table is marked changed as soon as SETREC was exchanged, so the next read
            // flushes even if the device refused the record.
            m_bChangedTable = true;
            f_Result = SplitDecodeErrorNumber(ref f_ReceiveData, "SETREC");
            // A written record is taken off the delayed-clear list, so a later flush does not
            // erase it. Record n is index n-1.
            if (m_RecordsToClear != null && f_Result == eGRetVal.AllOk && m_RecordsToClear.Length >= nRecordIndex)
            {
                m_RecordsToClear[nRecordIndex - 1] = false;
            }
            return LeaveFunction(eFunctionLevel.External, f_Result, f_RecordData);
        }

        /// <summary>Spočítá a nastaví položky dat v línkovací tabulce.</summary>
        protected virtual eGRetVal GetLineRecord(out string f_RecordData)
        {
            EnterFunction(eFunctionLevel.Internal1, "GetLineRecord");

            int f_Record;
            // The device record count decides how many name/value lines are read.
            eGRetVal f_Result = GetRecordCountComm(out f_Record, null);
            if (f_Result != eGRetVal.AllOk)
            {
                f_RecordData = null;
                return LeaveFunction(eFunctionLevel.Internal1, f_Result);
            }
            // "RealHeader" is the fixed device header sent before the lines are read.
            f_Result = m_TableInfo.GetTableProperty("RealHeader", out f_RecordData);
            if (f_Result != eGRetVal.AllOk)
            {
                f_RecordData = null;
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ConfigDataError);
            }
            string f_ReceiveData;
            string f_TableName = m_CurrentDataTable + "\t" + f_RecordData;
            f_Result = SendReceivePacket("SETHEAD", f_TableName, out f_ReceiveData);
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = SplitDecodeErrorNumber(ref f_ReceiveData, "SETHEAD");
            }
            if (f_Result != eGRetVal.AllOk)
            {
                f_RecordData = null;
                return LeaveFunction(eFunctionLevel.Internal1, f_Result);
            }
            // Records 1..count are read in order. Each reply is "name\tvalue", and the name is
            // mapped through a table property of the same upper-cased name to a header column, or
            // used lower-cased when no property exists. The first failed exchange stops the loop,
            // and the data collected so far is still returned.
            int i = 0;
            while (i < f_Record)
            {
                i++;
                string f_Head = i.ToString();
                f_TableName = m_CurrentDataTable + "\t" + f_Head;
                f_Result = SendReceivePacket("GETREC", f_TableName, out f_RecordData, myTimeOut.ReadRecord);
                if (f_Result != eGRetVal.AllOk)
                {
                    break;
                }
                f_Result = SplitDecodeErrorNumber(ref f_RecordData, "GETREC:" + f_Head);
                if (f_Result != eGRetVal.AllOk)
                {
                    break;
                }
                string[] f_SplitDevRecord = f_RecordData.Split('\t');
                if (f_SplitDevRecord.Length == 2)
                {
                    if (m_TableInfo.GetTableProperty(f_SplitDevRecord[0].ToUpper(), out f_TableName) == eGRetVal.AllOk)
                    {
                        m_HeaderData.SetData(f_TableName, f_SplitDevRecord[1]);
                    }
                    else
                    {
                        m_HeaderData.SetData(f_SplitDevRecord[0].ToLower(), f_SplitDevRecord[1]);
                    }
                }
            }
            // All lines end up in a single user record.
            f_RecordData = m_HeaderData.GetDataForUser(null);
            return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RecordData);
        }

        /// <summary>Zjistí celkový počet záznamů (řádků) otevřené tabulky.</summary>
        /// <param name="f_NonZeroFilter">Pokud je null, vrací počet záznamů otevřené
        /// tabulky, jinak jméno filtru nenulových záznamů, pre které ch vrací respektive počet záznamů</param>
        protected virtual eGRetVal GetRecordCountComm(out int f_Record, string f_NonZeroFilter)
        {
            EnterFunction(eFunctionLevel.Internal1, "GetRecordCount");

            if (!IsTableOpen())
            {
                f_Record = -1;
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.TableNotOpen);
            }
            eGRetVal f_Result;
            // Pending deletions are sent first, so the count does not include records that are
            // about to be cleared.
            if (m_RecordsToClear != null)
            {
                f_Record = -1;
                f_Result = FlushRecords(false);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result);
                }
            }
            // Without a filter name the open table is counted; otherwise the filter's records are
            // counted.
            if (String.IsNullOrEmpty(f_NonZeroFilter))
            {
                f_Result = GetRecordCountComm(m_CurrentDataTable, out f_Record);
            }
            else
            {
                f_Result = GetRecordCountComm(f_NonZeroFilter, out f_Record);
            }
            return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_Record.ToString());
        }
        /// <summary>Zjistí celkový počet záznamů dané tabulky.</summary>
        protected virtual eGRetVal GetRecordCountComm(string f_TableName, out int f_Record)
        {
            EnterFunction(eFunctionLevel.Internal1, "GetRecordCount", f_TableName);
            string f_ResponseData;
            // GETCOUNT replies with a status followed by a decimal count.
            eGRetVal f_Result = SendReceivePacket("GETCOUNT", f_TableName, out f_ResponseData);
            if (f_Result != eGRetVal.AllOk)
            {
                f_Record = -1;
                return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_ResponseData);
            }
            f_Result = SplitDecodeErrorNumber(ref f_ResponseData, "GETCOUNT");
            try
            {
                if (f_Result != eGRetVal.AllOk)
                {
                    f_Record = -1;
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_ResponseData);
                }
                // A count that does not parse as int gives InvalidValue with f_Record -1.
                f_Record = int.Parse(f_ResponseData);
                return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_Record.ToString());
            }
            catch (Exception e)
            {
                f_Record = -1;
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.InvalidValue, e.Message);
            }
        }
        /// <summary>Zjistí počet záznamů tabulky jiné, než je otevřena, dle jména z tabulky informací</summary>
        /// <param name="f_TableName">Jméno tabulky z tabulky informací</param>
        protected virtual eGRetVal GetRecordCountExt(string f_TableName, out int f_Record)
        {
            // The user table name is first mapped to its device command name through the "Table_"
            // capability.
            f_TableName = GetTableCommName(f_TableName);
            if (!String.IsNullOrEmpty(f_TableName))
            {
                return GetRecordCountComm(f_TableName, out f_Record);
            }
            f_Record = 0;
            return eGRetVal.NotSupportedTable;
        }
        /// <summary>Vrací jménbo aktivni tabulky nebo null</summary>
        protected string CurrentTable
        {
            // CGetMaxRecord reads this to file the cached maximum under the open table's command
            // name.
            get
            {
                return m_CurrentDataTable;
            }
        }
        /// <summary>Vymaže daný počet záznamů počínaje zadaným záznamem jako odeslaný. 
        /// Pokud počet záznamů je 0 nebo f_Count+f_StartIndex větší než číslo posledního záznamu,
        ///  pak resetují jen do konce tabulky.</summary>
        /// <param name="f_StartIndex">Jssou řádkovací číslo počátečního záznamu.</param>
        /// <param name="f_Count">Je počet vymazávaných záznamů definovaný daným jménem.</param>
        protected virtual eGRetVal ResetRecords(int f_StartIndex, int f_Count)
        {
            // A start below 1 is rejected before anything is traced or sent.
            if (f_StartIndex < 1)
            {
                return eGRetVal.ItemIndexValueOutOfRange;
            }
            EnterFunction(eFunctionLevel.Internal1, "ResetRecords", m_CurrentDataTable,
                f_StartIndex.ToString(), f_Count.ToString());
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.TableNotOpen);
            }
            int f_TimeOut;
            eGRetVal f_Result;
            // CGetIntValueExt wraps f_Count and is the resolver for the timeout properties below.
            IGetValueByType getDefault = new CGetIntValueExt(f_Count);
            // Fewer than 1000 records use "TimeOut_Clear_3Digit" when present. Larger counts, or a
            // missing short variant, use "TimeOut_Clear", and the application timeout is the lower
            // bound either way.
            if (f_Count < 1000)
            {
                f_Result = m_TableInfo.GetTableProperty("TimeOut_Clear_3Digit", out f_TimeOut, getDefault);
                if (f_Result != eGRetVal.AllOk)
                {
                    m_TableInfo.GetTableProperty("TimeOut_Clear", out f_TimeOut, getDefault);
                }
            }
            else
            {
                m_TableInfo.GetTableProperty("TimeOut_Clear", out f_TimeOut, getDefault);
            }
            f_TimeOut = Math.Max(f_TimeOut, myTimeOut.Application);

            // The RESETREC payload is "table\tstart\tcount" with a 1-based start; 5 and 10 give
            // "T\t5\t10".
            string f_Data = String.Format("{0}\t{1}\t{2}", m_CurrentDataTable, f_StartIndex, f_Count);
            string f_ResponseData;
            EnterFunction(eFunctionLevel.Internal1, "ResetRecords", f_Data);
            f_Result = SendReceivePacket("RESETREC", f_Data, out f_ResponseData, f_TimeOut);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result, f_ResponseData);
            }
            f_Result = SplitDecodeErrorNumber(ref f_ResponseData, "RESETREC");
            // Matching delayed-clear flags are dropped, capped at the table maximum. Start 5 with
            // count 10 and maximum 8 becomes index 4 with count 4, which clears indexes 4..7, that
            // is records 5..8.
            if (m_RecordsToClear != null && f_Result == eGRetVal.AllOk)
            {
                f_StartIndex--;
                if (f_StartIndex + f_Count > GetMaxRecorID())
                {
                    f_Count = GetMaxRecorID() - f_StartIndex;
                }
                for (int i = 0; i < f_Count; i++)
                {
                    m_RecordsToClear[f_StartIndex + i] = false;
                }
            }
            LeaveFunction(eFunctionLevel.External, f_Result);
            return f_Result;
        }

        /// <summary>Vrací nejvyšší číslo záznamu otevřené tabulky</summary>
        protected override int GetMaxRecorID()
        {
            EnterFunction(eFunctionLevel.Debug, "GetMaxRecorID");
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.Debug, -2, eGRetVal.Disposed);
            }
            if (!IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.Debug, -2, eGRetVal.TableNotOpen);
            }
            // A record count cached by GetRecordCount or SetFilter is the maximum.
            if (m_FilterSettings.GetCount > 0)
            {
                return LeaveFunction(eFunctionLevel.Debug, m_FilterSettings.GetCount, eGRetVal.AllOk);
            }
            int nMaxId;
            // The restricted resolver answers -1 if the configuration asks it for the table
            // maximum, instead of calling GetMaxRecorID again. Any result other than InvalidValue
            // takes the configured number.
            eGRetVal f_Result = m_TableInfo.GetTableValueCfg("Record_ID", "Max", out nMaxId, GetMaxRecorClass.NoDefault);
            if (f_Result != eGRetVal.InvalidValue)
            {
                return LeaveFunction(eFunctionLevel.Debug, nMaxId, f_Result);
            }
            // Otherwise the record count is used, with error results (-2) mapped to 0.
            nMaxId = GetRecordCount();
            if (nMaxId < 0)
            {
                nMaxId = 0;
            }
            return LeaveFunction(eFunctionLevel.Debug, nMaxId, f_Result);
        }

        /// <summary>Převede textové číslo záznamu na číslo a ověří jeho rozsah</summary>
        /// <param name="f_sRecordIndex">Číslo záznamu jako text</param>
        /// <param name="f_nRecordIndex">Číslo záznamu</param>
        /// <param name="f_ZeroAllowed">Povolit hodnotu 0</param>
        /// <param name="f_FilterAllowed">Ověřit rozsah vůči filtru</param>
        protected virtual eGRetVal GetRecordIndex(string f_sRecordIndex, out int f_nRecordIndex, bool f_ZeroAllowed, bool f_FilterAllowed)
        {
            f_nRecordIndex = 0;
            if (String.IsNullOrEmpty(f_sRecordIndex))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }
            eGRetVal f_Result;
            try
            {
                f_nRecordIndex = int.Parse(f_sRecordIndex);
                // Zero passes only when the caller allows it. Otherwise the index must be at least
                // 1 and no larger than the cached filter count, when requested and known, or the
                // table maximum. Text that is not an int gives InvalidInputDataType.
                if (f_ZeroAllowed && f_nRecordIndex == 0)
                {
                    f_Result = eGRetVal.AllOk;
                }
                else if (f_nRecordIndex < 1)
                {
                    f_Result = eGRetVal.ItemIndexValueOutOfRange;
                }
                else if (f_FilterAllowed && m_FilterSettings.GetCount > 0)
                {
                    f_Result = (f_nRecordIndex > m_FilterSettings.GetCount) ? eGRetVal.ItemIndexValueOutOfRange : eGRetVal.AllOk;
                }
                else if (f_nRecordIndex > GetMaxRecorID())
                {
                    f_Result = eGRetVal.ItemIndexValueOutOfRange;
                }
                else
                {
                    f_Result = eGRetVal.AllOk;
                }
            }
            catch
            {
                f_Result = eGRetVal.InvalidInputDataType;
            }
            LeaveFunction(eFunctionLevel.Internal1, f_Result);
            return f_Result;
        }

        /// <summary>Zjistí, zda je záznam s daným číslem pouze pro čtení</summary>
        protected override bool IsIndexReadOnly(int nRecordIndex)
        {
            // Indexes below 1 are never writable.
            if (nRecordIndex < 1)
            {
                return true;
            }
            string f_RecordIdCfg;
            eDataTypes f_DataType;
            // Without a Record_ID definition or an "RO" entry, every record is writable.
            if (m_TableInfo.GetTableValueCfg("Record_ID", out f_RecordIdCfg, out f_DataType) != eGRetVal.AllOk)
            {
                return false;
            }
            string f_ReadOnlyList;
            if (CTableInfo.SplitDataCfg(f_RecordIdCfg, "RO", out f_ReadOnlyList) != eGRetVal.AllOk)
            {
                return false;
            }
            if (f_ReadOnlyList == null)
            {
                return false;
            }
            string f_IndexStr = nRecordIndex.ToString();
            // "RO" is a ';' list. A number marks that record; "$NAME" marks the record whose
            // number equals the cached or queried record count of table NAME. Example: "1;$X"
            // protects record 1 and, if X has 40 records, record 40.
            foreach (string f_Item in f_ReadOnlyList.Split(';'))
            {
                if (String.IsNullOrEmpty(f_Item)) continue;
                if (f_Item.StartsWith("$"))
                {
                    if (GetMaxRecorClass == null)
                    {
                        return true;
                    }
                    if (GetMaxRecorClass.GetValue(f_Item.Substring(1)) == nRecordIndex)
                    {
                        return true;
                    }
                }
                else if (f_Item == f_IndexStr)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Odešle požadavek do pokladny a přijme její odpověď</summary>
        /// <param name="f_SendPacketType">Příkaz</param>
        /// <param name="f_SendPacketData">Data příkazu nebo null</param>
        /// <param name="f_RcvPacketData">Data odpovědi</param>
        /// <param name="f_CurrentTimeOut">Časový limit odpovědi</param>
        protected eGRetVal SendReceivePacket(string f_SendPacketType, string f_SendPacketData, out string f_RcvPacketData, int f_CurrentTimeOut)
        {
            try
            {
                // EndCommunication runs in finally, so every path out of this method ends the
                // communication it started.
                StartCommunication();
                EnterFunction(eFunctionLevel.Internal1, "SendReceivePacket", f_SendPacketType, f_SendPacketData);
                f_RcvPacketData = null;
                // A pending abort stops the request before anything is sent.
                if (IsAborted())
                {
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.CommunicationAborted);
                }
                string f_Packet;
                // The request is "TYPE\tREQ\n", or "TYPE\tREQ\tdata\n" when data is given.
                // GETCOUNT for table "T" goes out as "GETCOUNT\tREQ\tT\n".
                if (f_SendPacketData == null)
                {
                    f_Packet = f_SendPacketType + "\tREQ\n";
                }
                else
                {
                    f_Packet = f_SendPacketType + "\tREQ\t" + f_SendPacketData + "\n";
                }
                byte[] f_BinData;
                eGRetVal f_Result = m_TextDataConvert.StrToBinArray(f_Packet, out f_BinData);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RcvPacketData, "(StrToBinArray)");
                }
                f_Result = m_Link.Send(f_BinData);
                if (f_Result != eGRetVal.AllOk)
                {
                    SetLastError(f_Result, m_Link.ErrorMessage);
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RcvPacketData, "(SendApplicationReqestPacket)");
                }
                // A link TimeOut is reported as CommunicationTimeOut, which Connect in turn maps
                // to ConnectionTimeOut.
                f_Result = m_Link.Receive(out f_BinData, f_CurrentTimeOut);
                if (f_Result == eGRetVal.TimeOut)
                {
                    f_Result = eGRetVal.CommunicationTimeOut;
                }
                if (f_Result != eGRetVal.AllOk)
                {
                    SetLastError(f_Result, m_Link.ErrorMessage);
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RcvPacketData, "(GetApplicationPacketData)");
                }
                f_Result = m_TextDataConvert.BinToStr(f_BinData, out f_RcvPacketData);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RcvPacketData, "(BinToStr)");
                }
                string f_ErrInfo = "(f_RcvPacketData = '" + f_RcvPacketData + "')";
                if (f_RcvPacketData != null)
                {
                    // The reply must begin with the command name and "\tRSP\t". That prefix and
                    // the last character are removed. "GETCOUNT\tRSP\t0\t12\n" leaves "0\t12",
                    // which SplitDecodeErrorNumber splits into status 0 and data "12". A reply for
                    // another command is an IncorrectEcrReply.
                    string f_RspPrefix = f_SendPacketType + "\tRSP\t";
                    if (f_RcvPacketData.StartsWith(f_RspPrefix))
                    {
                        f_RcvPacketData = f_RcvPacketData.Substring(f_RspPrefix.Length, f_RcvPacketData.Length - f_RspPrefix.Length - 1);
                        f_ErrInfo = null;
                    }
                    else
                    {
                        f_Result = eGRetVal.IncorrectEcrReply;
                    }
                }
                else
                {
                    f_Result = eGRetVal.IncorrectEcrReply;
                }
                return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_RcvPacketData, f_ErrInfo);
            }
            finally
            {
                EndCommunication();
            }
        }

        /// <summary>Odešle požadavek do pokladny s výchozím časovým limitem</summary>
        protected eGRetVal SendReceivePacket(string f_SendPacketType, string f_SendPacketData, out string f_RcvPacketData)
        {
            // Uses the application timeout of the current layer of the timeout stack.
            return SendReceivePacket(f_SendPacketType, f_SendPacketData, out f_RcvPacketData, myTimeOut.Application);
        }

        /// <summary>Odešle příkaz (případně více příkazů oddělených \n) z konfigurace</summary>
        /// <param name="f_CommandAndData">Příkaz a data oddělená tabulátorem</param>
        protected eGRetVal SendCmdPacket(string f_CommandAndData)
        {
            EnterFunction(eFunctionLevel.Internal1, "SendCmdPacket", f_CommandAndData);
            eGRetVal f_Result;
            // A literal backslash-n in configuration text separates several commands. They are
            // sent one by one, and the first failure stops the rest. A sequence found only at the
            // very start does not split.
            if (f_CommandAndData.IndexOf("\\n") > 0)
            {
                foreach (string f_OneCommand in f_CommandAndData.Replace("\\n", "\n").Split('\n'))
                {
                    f_Result = SendCmdPacket(f_OneCommand);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return LeaveFunction(eFunctionLevel.Internal1, f_Result);
                    }
                }
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
            }
            if (String.IsNullOrEmpty(f_CommandAndData))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ConfigDataError);
            }
            string f_Command = f_CommandAndData;
            string f_Data = null;
            int f_TabPos = f_Command.IndexOf('\t');
            // A leading tab or a tab as the last character is a configuration error. "CMD\tdata"
            // sends CMD with data, and "CMD" alone sends no data.
            if (f_TabPos == 0 || f_TabPos + 1 >= f_CommandAndData.Length)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ConfigDataError);
            }
            if (f_TabPos > 0)
            {
                f_Command = f_CommandAndData.Substring(0, f_TabPos);
                f_Data = f_CommandAndData.Substring(f_TabPos + 1);
            }
            string f_Response;
            f_Result = SendReceivePacket(f_Command, f_Data, out f_Response);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_Response);
            }
            // A device error is returned after being recorded by SplitDecodeErrorNumber.
            f_Result = SplitDecodeErrorNumber(ref f_Response, f_Command);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // Configured commands must be acknowledged with a bare status. Any extra reply data is
            // treated as an IncorrectEcrReply.
            if (String.IsNullOrEmpty(f_Response))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
            }
            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.IncorrectEcrReply, f_Response);
        }

        /// <summary>Zjistí, zda je otevřena tabulka</summary>
        protected override bool IsTableOpen()
        {
            // Both the current table name and the table mode are required.
            return m_CurrentDataTable != null && IsEcrMode(eAppCommStates.OpenTable) == eGRetVal.AllOk;
        }

        /// <summary>Oddělí z odpovědi pokladny chybový kód a převede ho na návratovou hodnotu</summary>
        /// <param name="f_RcvPacket">Odpověď pokladny, vrací zbytek odpovědi za chybovým kódem</param>
        /// <param name="f_CmdType">Příkaz, ke kterému odpověď patří</param>
        protected eGRetVal SplitDecodeErrorNumber(ref string f_RcvPacket, string f_CmdType)
        {
            // An empty reply has no status and counts as IncorrectEcrReply.
            if (String.IsNullOrEmpty(f_RcvPacket))
            {
                return eGRetVal.IncorrectEcrReply;
            }
            string f_ErrCode;
            // The status is the first tab-separated field and the remainder goes back to the
            // caller; without a tab the whole reply is the status and the remainder is null.
            int f_TabPos = f_RcvPacket.IndexOf('\t');
            if (f_TabPos > 0 && f_TabPos < f_RcvPacket.Length)
            {
                f_ErrCode = f_RcvPacket.Substring(0, f_TabPos);
                f_RcvPacket = f_RcvPacket.Substring(f_TabPos + 1);
            }
            else
            {
                f_ErrCode = f_RcvPacket;
                f_RcvPacket = null;
            }
            uint f_ErrNumber;
            // A negative decimal status is mapped to its 32-bit unsigned form by adding 2^32. "-1"
            // becomes 0xFFFFFFFF and is logged as "FFFFFFFF".
            if (f_ErrCode.StartsWith("-"))
            {
                try
                {
                    f_ErrNumber = (uint)(int.Parse(f_ErrCode) + 0x100000000L);
                    f_ErrCode = CHexNum.NumToHex(f_ErrNumber, 8);
                }
                catch (Exception e)
                {
                    return SetLastError(eGRetVal.IncorrectEcrReply, MakeErrorMessage(e, f_CmdType, f_ErrCode));
                }
            }
            else
            {
                try
                {
                    // A non-negative status is read as decimal first. Only if that fails is it
                    // read as hexadecimal, and if that fails too the reply gives UnknownError.
                    f_ErrNumber = uint.Parse(f_ErrCode);
                    f_ErrCode = CHexNum.NumToHex(f_ErrNumber, 8);
                }
                catch (Exception e)
                {
                    if (CHexNum.HexToNum(f_ErrCode, out f_ErrNumber) != eGRetVal.AllOk)
                    {
                        return SetLastError(eGRetVal.UnknownError, MakeErrorMessage(e, f_CmdType, f_ErrCode));
                    }
                    f_ErrCode = CHexNum.NumToHex(f_ErrNumber, 8);
                }
            }
            eGRetVal f_Result = DecodeCashRegisterError(f_ErrNumber);
            // Warnings and errors are stored as the last error with the command name and the
            // eight-digit hex code. AllOk leaves the last error untouched.
            if ((f_Result & eGRetVal.MainResultTypeMask) == eGRetVal.AnyWarning)
            {
                SetLastError(f_Result, MakeWarningMessage(f_CmdType, f_ErrCode));
            }
            else if ((f_Result & eGRetVal.MainResultTypeMask) != eGRetVal.AllOk)
            {
                SetLastError(f_Result, MakeErrorMessage(f_CmdType, f_ErrCode));
            }
            return f_Result;
        }

        /// <summary>Převede chybový kód pokladny na návratovou hodnotu</summary>
        protected eGRetVal DecodeCashRegisterError(uint nError)
        {
            // Custom codes are consulted only for non-zero status values. The table is loaded on
            // first use.
            if (nError > 0)
            {
                if (m_ECR_CustomErrors == null)
                {
                    LoadCustomErrors();
                }
                if (m_ECR_CustomErrors != null && m_ECR_CustomErrors.ContainsKey(nError))
                {
                    return m_ECR_CustomErrors[nError];
                }
            }
            eGRetVal f_Result;
            // The built-in reply list is searched next.
            if (SCErrorList.FindError(eErrorList.Euro50reply, nError, out f_Result))
            {
                return f_Result;
            }
            // An unlisted value below 0x80000000 is an unknown warning, and one at or above it is
            // an unknown error. A zero status not found in the list falls to UnknownError.
            if (nError < 0x80000000u && nError != 0)
            {
                return eGRetVal.UnknownWarning;
            }
            return eGRetVal.UnknownError;
        }

        /// <summary>Načte uživatelsky definované chybové kódy ze souborů uvedených v konfiguraci pokladny</summary>
        private void LoadCustomErrors()
        {
            // Without device info no dictionary is created, so loading is retried on the next
            // status decode.
            if (m_DeviceInfo == null)
            {
                return;
            }
            // Once device info exists, the dictionary is created even if no files are listed, so
            // the load is not repeated within the session.
            m_ECR_CustomErrors = new Dictionary<uint, eGRetVal>();
            string f_FileList;
            if (((ICapabilities)m_DeviceInfo).GetValue("CustomErrors", out f_FileList) != eGRetVal.AllOk)
            {
                return;
            }
            if (String.IsNullOrEmpty(f_FileList))
            {
                return;
            }
            // "CustomErrors" is a comma list of file names. Surrounding spaces and tabs of the
            // whole list are trimmed, but not those of each name.
            foreach (string f_FileName in f_FileList.Trim().Trim('\t').Split(','))
            {
                LoadCustomErrorFile(f_FileName);
            }
        }

        /// <summary>Načte chybové kódy z jednoho souboru</summary>
        private void LoadCustomErrorFile(string fileName)
        {
            using (CConfigFile f_ConfigFile = new CConfigFile())
            {
                // Files are looked up as "Errors\E50\<name>".
                fileName = String.Format("Errors\\{0}{1}", defaultFilesPath, fileName);
                if (f_ConfigFile.OpenFile(fileName) != eGRetVal.AllOk)
                {
                    return;
                }
                string[] f_Lines;
                if (f_ConfigFile.ReadWholeArray(out f_Lines))
                {
                    foreach (string f_Line in f_Lines)
                    {
                        ParseCustomErrorLine(f_Line);
                    }
                }
                f_ConfigFile.Close();
            }
        }

        /// <summary>Zpracuje řádek ve tvaru "kód=návratová hodnota"</summary>
        private void ParseCustomErrorLine(string customErrorLine)
        {
            try
            {
                if (String.IsNullOrEmpty(customErrorLine))
                {
                    return;
                }
                // Empty lines and lines starting with ';' or '#' are ignored.
                if (customErrorLine.StartsWith(";") || customErrorLine.StartsWith("#"))
                {
                    return;
                }
                // A line reads "code=Result". The result ends at a space, tab, ';' or '#', so
                // trailing comments are allowed.
                uint f_ErrNumber = Support.ParseUInt(Support.Split(ref customErrorLine, new char[] { '=' }));
                string f_ResultName = Support.Split(ref customErrorLine, new char[] { ' ', '\t', ';', '#' });
                if (String.IsNullOrEmpty(f_ResultName))
                {
                    return;
                }
                eGRetVal f_Result;
                // The result may be an eGRetVal member name or its numeric value.
                try
                {
                    f_Result = (eGRetVal)Enum.Parse(typeof(eGRetVal), f_ResultName);
                }
                catch
                {
                    f_Result = (eGRetVal)Support.ParseUInt(f_ResultName);
                }
                // A later line for the same code overwrites an earlier one. Any parse failure
                // skips only that line.
                m_ECR_CustomErrors[f_ErrNumber] = f_Result;
            }
            catch
            {
            }
        }

        /// <summary>Rozdělí záznam na data, datum a čas (pro SplitMode 3)</summary>
        protected string[] SplitData(string f_SourceData)
        {
            string[] f_Result = null;
            // SplitMode 3 records start with a 14-character prefix: eight characters, '_', four
            // characters and ':'. "AAAAAAAA_BBBB:rest" gives ["rest", "AAAAAAAA", "BBBB"]. The two
            // prefix parts must pass CIOConvNumTxt.TestBarcode with lengths 8 and 4, otherwise the
            // result is null. A record that is only the prefix leaves element 0 null.
            if (m_SplitMode == 3 && f_SourceData.Length >= 14 && f_SourceData[8] == '_' && f_SourceData[13] == ':')
            {
                f_Result = new string[3];
                if (f_SourceData.Length > 14)
                {
                    f_Result[0] = f_SourceData.Substring(14);
                }
                f_Result[1] = f_SourceData.Substring(0, 8);
                f_Result[2] = f_SourceData.Substring(9, 4);
                if (CIOConvNumTxt.TestBarcode(f_Result[1], 8) != eGRetVal.AllOk)
                {
                    f_Result = null;
                }
                else if (CIOConvNumTxt.TestBarcode(f_Result[2], 4) != eGRetVal.AllOk)
                {
                    f_Result = null;
                }
            }
            return f_Result;
        }

        /// <summary>Vytiskne uzávěrku (report) na pokladně</summary>
        public override eGRetVal MakeReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax)
        {
            EnterFunction(eFunctionLevel.External, "MakeReport", f_ReportName, f_Mode, f_RangeMin, f_RangeMax);
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            eGRetVal f_Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            // Reports are printed only from the plain connected state. An open table or receipt is
            // refused.
            switch (GetState())
            {
                case eEcrState.Connected:
                    break;
                case eEcrState.TableOpen:
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.TableIsOpen);
                case eEcrState.ReceiptOpen:
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.ReceiptIsOpen);
                default:
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.UnknownError);
            }
            // SplitReportType fills these characters from f_Mode and starts from these defaults.
            // The resulting string is the report key.
            char[] f_ReportType = new char[] { '\0', 'z', 'r', 'p' };
            bool f_ReportFlag;
            f_Result = SplitReportType(f_Mode, ref f_ReportType, out f_ReportFlag);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            string f_ReportKey = new string(f_ReportType);
            string f_ReportFile;
            // "Report_<NAME>" names the report definition file. Once it is loaded, the upper-cased
            // key may be an alias for another key in that file.
            f_Result = ((ICapabilities)m_DeviceInfo).GetValue("Report_" + f_ReportName.ToUpper(), out f_ReportFile);
            if (String.IsNullOrEmpty(f_ReportFile))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.ReportNotSupported);
            }
            f_Result = m_TableInfo.LoadReport(f_ReportFile, m_DeviceInfo);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.ReportNotSupported);
            }
            string f_ReportUpKey = f_ReportKey.ToUpper();
            f_Result = m_TableInfo.GetTableProperty(f_ReportUpKey, out f_ReportKey);
            if (f_Result == eGRetVal.UnknownVariable)
            {
                f_ReportKey = f_ReportUpKey;
            }
            string f_ReportCfg;
            eDataTypes f_DataType;
            f_Result = m_TableInfo.GetTableValueCfg(f_ReportKey, out f_ReportCfg, out f_DataType);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReportParams);
            }
            string f_ReportData;
            f_Result = CTableInfo.SplitDataCfg(f_ReportCfg, "Val", out f_ReportData);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReportParams);
            }
            int f_CfgMin, f_CfgMax;
            // "Val" is the report code sent to the device. When the definition has both "Min" and
            // "Max", a range is appended. Without Min, no range is sent at all.
            f_Result = CTableInfo.SplitDataCfg(f_ReportCfg, "Min", out f_CfgMin, GetMaxRecorClass);
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = CTableInfo.SplitDataCfg(f_ReportCfg, "Max", out f_CfgMax, GetMaxRecorClass);
            }
            else
            {
                f_CfgMax = 0;
            }
            if (f_Result == eGRetVal.AllOk)
            {
                int f_nRangeMin;
                try
                {
                    f_nRangeMin = int.Parse(f_RangeMin);
                }
                catch
                {
                    f_nRangeMin = 0;
                }
                int f_nRangeMax;
                try
                {
                    f_nRangeMax = int.Parse(f_RangeMax);
                }
                catch
                {
                    f_nRangeMax = 0;
                }
                // The requested range is forced into the configured one. With a configuration of
                // 1..100: empty or unparseable bounds become 1..100, 150..200 falls outside and is
                // replaced by 1..100, and 50..20 is swapped to 20..50.
                if (f_nRangeMin < f_CfgMin)
                {
                    f_RangeMin = f_CfgMin.ToString();
                    f_nRangeMin = f_CfgMin;
                }
                if (f_nRangeMax == 0 || f_nRangeMax > f_CfgMax)
                {
                    f_RangeMax = f_CfgMax.ToString();
                    f_nRangeMax = f_CfgMax;
                }
                if (f_nRangeMin > f_CfgMax || f_nRangeMax < f_CfgMin)
                {
                    f_RangeMin = f_CfgMin.ToString();
                    f_RangeMax = f_CfgMax.ToString();
                }
                else if (f_nRangeMin > f_nRangeMax)
                {
                    f_RangeMin = f_nRangeMax.ToString();
                    f_RangeMax = f_nRangeMin.ToString();
                }
                // The MAKEREPORT payload is "Val\tmin\tmax".
                f_ReportData = f_ReportData + "\t" + f_RangeMin + "\t" + f_RangeMax;
            }
            int f_TimeOut;
            // The report waits for the larger of the report file's "TimeOut" and the application
            // timeout.
            m_TableInfo.GetTableProperty("TimeOut", out f_TimeOut, GetMaxRecorClass);
            f_TimeOut = Math.Max(f_TimeOut, myTimeOut.Application);
            f_Result = SendReceivePacket("MAKEREPORT", f_ReportData, out f_ReportData, f_TimeOut);
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = SplitDecodeErrorNumber(ref f_ReportData, "MAKEREPORT");
            }
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Nastavení data a času není podporováno</summary>
        public override eGRetVal SetDateTime()
        {
            // Setting the clock always answers NotSupportedOperation.
            return eGRetVal.NotSupportedOperation;
        }

        /// <summary>Žádná další funkce není podporována</summary>
        public override bool SupportFunction(string f_FnctName)
        {
            // Every name is reported unsupported.
            IsConnected();
            return false;
        }

        /// <summary>Zjistí, zda pokladna podporuje daný report se zadanými parametry</summary>
        public override bool SupportReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax)
        {
            EnterFunction(eFunctionLevel.External, "MakeReport", f_ReportName, f_Mode, f_RangeMin, f_RangeMax);
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, false, eGRetVal.Disposed);
            }
            eGRetVal f_Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(eFunctionLevel.External, false, f_Result);
            }
            switch (GetState())
            {
                case eEcrState.Connected:
                    break;
                case eEcrState.TableOpen:
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.TableIsOpen);
                case eEcrState.ReceiptOpen:
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ReceiptIsOpen);
                default:
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.UnknownError);
            }
            // Unlike MakeReport, the mode characters start from zeros, so only what
            // SplitReportType sets is in the key.
            char[] f_ReportType = new char[4];
            bool f_ReportFlag;
            f_Result = SplitReportType(f_Mode, ref f_ReportType, out f_ReportFlag);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, false, f_Result);
            }
            string f_ReportKey = new string(f_ReportType);
            string f_ReportFile;
            f_Result = ((ICapabilities)m_DeviceInfo).GetValue("Report_" + f_ReportName.ToUpper(), out f_ReportFile);
            if (String.IsNullOrEmpty(f_ReportFile))
            {
                return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ReportNotSupported);
            }
            f_Result = m_TableInfo.LoadReport(f_ReportFile, m_DeviceInfo);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ReportNotSupported);
            }
            string f_ReportUpKey = f_ReportKey.ToUpper();
            f_Result = m_TableInfo.GetTableProperty(f_ReportUpKey, out f_ReportKey);
            if (f_Result == eGRetVal.UnknownVariable)
            {
                f_ReportKey = f_ReportUpKey;
            }
            string f_ReportCfg;
            eDataTypes f_DataType;
            f_Result = m_TableInfo.GetTableValueCfg(f_ReportKey, out f_ReportCfg, out f_DataType);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, false, eGRetVal.NotSupportedReportParams);
            }
            string f_ReportData;
            f_Result = CTableInfo.SplitDataCfg(f_ReportCfg, "Val", out f_ReportData);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, false, eGRetVal.NotSupportedReportParams);
            }
            int f_CfgMin, f_CfgMax;
            f_Result = CTableInfo.SplitDataCfg(f_ReportCfg, "Min", out f_CfgMin, GetMaxRecorClass);
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = CTableInfo.SplitDataCfg(f_ReportCfg, "Max", out f_CfgMax, GetMaxRecorClass);
            }
            else
            {
                f_CfgMax = 0;
            }
            if (f_Result == eGRetVal.AllOk)
            {
                int f_nRangeMin, f_nRangeMax;
                try
                {
                    // Empty bounds take the configured limits. Text that is not a number makes the
                    // answer false with InvalidInputDataType.
                    f_nRangeMin = String.IsNullOrEmpty(f_RangeMin) ? f_CfgMin : int.Parse(f_RangeMin);
                }
                catch
                {
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.InvalidInputDataType);
                }
                try
                {
                    f_nRangeMax = String.IsNullOrEmpty(f_RangeMax) ? f_CfgMax : int.Parse(f_RangeMax);
                }
                catch
                {
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.InvalidInputDataType);
                }
                // A range is supported only when it lies inside the configured limits as given.
                // Nothing is clamped or swapped.
                if (f_nRangeMin < f_CfgMin)
                {
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ItemIndexValueOutOfRange);
                }
                if (f_nRangeMax == 0 || f_nRangeMax > f_CfgMax)
                {
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ItemIndexValueOutOfRange);
                }
                if (f_nRangeMin > f_CfgMax || f_nRangeMax < f_CfgMin || f_nRangeMin > f_nRangeMax)
                {
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ItemIndexValueOutOfRange);
                }
            }
            else
            {
                // A report without a configured range accepts only empty bounds.
                if (!String.IsNullOrEmpty(f_RangeMin))
                {
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ItemIndexValueOutOfRange);
                }
                if (!String.IsNullOrEmpty(f_RangeMax))
                {
                    return LeaveFunction(eFunctionLevel.External, false, eGRetVal.ItemIndexValueOutOfRange);
                }
            }
            return LeaveFunction(eFunctionLevel.External, true, eGRetVal.AllOk);
        }

        /// <summary>Načte grafické logo z pokladny a uloží ho do souboru</summary>
        /// <param name="f_LogoType">Typ loga</param>
        /// <param name="f_FileName">Cílový soubor</param>
        public override eGRetVal ReceiveGrLogo(string f_LogoType, string f_FileName)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;
            EnterFunction(eFunctionLevel.External, "ReceiveGrLogo", f_LogoType, f_FileName);
            eGRetVal f_Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = eGRetVal.CommunicationInProgress;
            if (IsCommunication(false))
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = eGRetVal.TableIsOpen;
            if (IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            string f_LogoTable;
            // The logo type is a capability whose value is the device table holding that logo.
            f_Result = ((ICapabilities)m_DeviceInfo).GetValue(f_LogoType, out f_LogoTable);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedOperationParam);
            }
            bool f_DeleteFile = false;
            string f_Response;
            // The line count comes first. It becomes binary_record_count, and
            // binary_record_position tracks how many lines have been stored.
            f_Result = SendReceivePacket("GETCOUNT", f_LogoTable, out f_Response);
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = SplitDecodeErrorNumber(ref f_Response, "GETCOUNT");
            }
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            int f_LineCount;
            try
            {
                f_LineCount = int.Parse(f_Response);
            }
            catch
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.IncorrectEcrReply);
            }
            m_nBinaryRecordCount = f_LineCount;
            m_nBinaryRecordPosition = null;
            FileStream f_FileStream = null;
            BinaryWriter f_Writer = null;
            try
            {
                try
                {
                    // The target file is created or truncated before the device is read. The file
                    // is deleted afterwards if nothing usable was written.
                    f_FileStream = new FileStream(f_FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                    f_Writer = new BinaryWriter(f_FileStream);
                    f_FileStream.Position = 0;
                }
                catch
                {
                    f_DeleteFile = true;
                    if (f_Result == eGRetVal.AllOk)
                    {
                        return LeaveFunction(eFunctionLevel.External, eGRetVal.ErrorOpeningFile);
                    }
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                int f_Line = 0;
                StringBuilder f_Request = new StringBuilder(60);
                f_Request.Append(f_LogoTable);
                f_Request.Append('\t');
                int f_PrefixLen = f_Request.Length;
                StartCommunication();
                // GETHEAD returns the image header as hex text. It must start with a hex digit,
                // and it is written to the file first.
                f_Result = SendReceivePacket("GETHEAD", f_LogoTable, out f_Response);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                f_Result = SplitDecodeErrorNumber(ref f_Response, "GETHEAD");
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                // A bad header sets the line count to 0, so no lines are requested and the file is
                // deleted.
                if (String.IsNullOrEmpty(f_Response) || CHexNum.HexToDec(f_Response[0]) < 0)
                {
                    f_Result = eGRetVal.IncorrectEcrReply;
                    f_DeleteFile = true;
                    f_LineCount = 0;
                }
                else
                {
                    try
                    {
                        f_Writer.Write(CHexNum.DecodeHexArrayToBin(f_Response));
                    }
                    catch
                    {
                        f_DeleteFile = true;
                        f_Result = eGRetVal.FileSaveError;
                        f_LineCount = 0;
                    }
                }
                while (f_Line < f_LineCount)
                {
                    f_Line++;
                    f_Request.Length = f_PrefixLen;
                    f_Request.Append(f_Line);
                    f_Result = SendReceivePacket("GETREC", f_Request.ToString(), out f_Response);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        break;
                    }
                    f_Result = SplitDecodeErrorNumber(ref f_Response, "GETREC " + f_Line.ToString());
                    if (f_Result != eGRetVal.AllOk)
                    {
                        break;
                    }
                    if (String.IsNullOrEmpty(f_Response))
                    {
                        f_Result = eGRetVal.IncorrectEcrReply;
                        break;
                    }
                    try
                    {
                        f_Writer.Write(CHexNum.DecodeHexArrayToBin(f_Response));
                    }
                    catch
                    {
                        if (f_Line == 1)
                        {
                            f_DeleteFile = true;
                        }
                        f_Result = eGRetVal.FileSaveError;
                        break;
                    }
                    m_nBinaryRecordPosition = f_Line;
                }
            }
            finally
            {
                // Streams are closed in finally whatever happened. An error while closing changes
                // only an AllOk result into FileSaveError.
                try
                {
                    if (f_Writer != null)
                    {
                        f_Writer.Flush();
                    }
                    if (f_FileStream != null)
                    {
                        f_FileStream.Flush();
                    }
                    if (f_Writer != null)
                    {
                        f_Writer.Close();
                    }
                    if (f_FileStream != null)
                    {
                        f_FileStream.Close();
                        f_FileStream.Dispose();
                    }
                    if (f_DeleteFile)
                    {
                        try
                        {
                            File.Delete(f_FileName);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    if (f_Result == eGRetVal.AllOk)
                    {
                        f_Result = eGRetVal.FileSaveError;
                    }
                }
                EndCommunication();
            }
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Načte a ověří hlavičku monochromatického BMP souboru</summary>
        /// <param name="f_HeaderLen">Délka hlavičky souboru</param>
        /// <param name="f_LinesCount">Počet řádků obrázku</param>
        /// <param name="f_GrLineLen">Délka jednoho řádku v bajtech</param>
        protected eGRetVal ReadBmpHeader(BinaryReader f_BinaryRead, FileStream f_FileData, uint f_MaxXResolution, uint f_MaxYResolution, out uint f_HeaderLen, out uint f_LinesCount, out uint f_GrLineLen)
        {
            f_HeaderLen = 0;
            f_LinesCount = 0;
            f_GrLineLen = 0;
            eGRetVal f_FormatError = eGRetVal.FileFormatError;
            // 54 bytes is the 14-byte file header plus the 40-byte info header checked below.
            if (f_FileData.Length < 54)
            {
                return f_FormatError;
            }
            // "BM"
            if (f_BinaryRead.ReadUInt16() != 0x4D42)
            {
                return f_FormatError;
            }
            // The file size field is skipped and the reserved field must be 0.
            f_BinaryRead.ReadUInt32();
            if (f_BinaryRead.ReadUInt32() != 0)
            {
                return f_FormatError;
            }
            // The pixel-data offset later serves as the header length, so palette bytes travel
            // with the header.
            uint f_DataOffset = f_BinaryRead.ReadUInt32();
            // Only the 40-byte info header form is accepted.
            if (f_BinaryRead.ReadUInt32() != 40)
            {
                return f_FormatError;
            }
            uint f_Width = f_BinaryRead.ReadUInt32();
            uint f_Height = f_BinaryRead.ReadUInt32();
            // planes
            if (f_BinaryRead.ReadUInt16() != 1)
            {
                return f_FormatError;
            }
            // bits per pixel
            if (f_BinaryRead.ReadUInt16() != 1)
            {
                return f_FormatError;
            }
            // compression
            if (f_BinaryRead.ReadUInt32() != 0)
            {
                return f_FormatError;
            }
            // Image size, both resolutions and both colour counts are read past without checks.
            f_BinaryRead.ReadUInt32();
            f_BinaryRead.ReadUInt32();
            f_BinaryRead.ReadUInt32();
            f_BinaryRead.ReadUInt32();
            f_BinaryRead.ReadUInt32();
            if (f_Width > f_MaxXResolution || f_Height > f_MaxYResolution)
            {
                return f_FormatError;
            }
            f_LinesCount = f_Height;
            // Rows are padded to whole 4-byte units. Width 128 gives (16+3)>>2<<2 = 16 bytes.
            // Width 100 gives (12+4)>>2<<2 = 16. Width 40 gives (5+4)>>2<<2 = 8.
            if ((f_Width & 15u) == 0)
            {
                f_GrLineLen = (((f_Width >> 3) + 3u) >> 2) << 2;
            }
            else
            {
                f_GrLineLen = (((f_Width >> 3) + 4u) >> 2) << 2;
            }
            f_HeaderLen = f_DataOffset;
            // The stream is rewound so that the caller reads the complete header, palette
            // included, as the first f_HeaderLen bytes.
            f_FileData.Seek(0, SeekOrigin.Begin);
            // The file must be exactly header plus rows. A 128x64 image with offset 62 has to be
            // 62 + 64*16 = 1086 bytes long.
            if ((long)(f_HeaderLen + f_LinesCount * f_GrLineLen) != f_FileData.Length)
            {
                return f_FormatError;
            }
            return eGRetVal.AllOk;
        }

        /// <summary>Odešle grafické logo ze souboru BMP do pokladny</summary>
        /// <param name="f_LogoType">Typ loga</param>
        /// <param name="f_FileName">Zdrojový soubor</param>
        public override eGRetVal SendGrLogo(string f_LogoType, string f_FileName)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;
            EnterFunction(eFunctionLevel.External, "SendGrLogo", f_LogoType, f_FileName);
            eGRetVal f_Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = eGRetVal.CommunicationInProgress;
            if (IsCommunication(false))
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = eGRetVal.TableIsOpen;
            if (IsTableOpen())
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            string f_LogoTable;
            f_Result = ((ICapabilities)m_DeviceInfo).GetValue(f_LogoType, out f_LogoTable);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedOperationParam);
            }
            // The size limits come from device info entries "max_<type>_x" and "max_<type>_y". The
            // buffer's last character is swapped from x to y between the two lookups.
            StringBuilder f_Buffer = new StringBuilder(260);
            f_Buffer.Append("max_");
            f_Buffer.Append(f_LogoType.ToLower());
            f_Buffer.Append("_x");
            string f_Value;
            f_Result = GetDeviceInfo(f_Buffer.ToString(), out f_Value);
            if (f_Result != eGRetVal.AllOk)
            {
                f_Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            uint f_MaxX;
            try
            {
                f_MaxX = uint.Parse(f_Value);
            }
            catch
            {
                f_Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Buffer.Length -= 1;
            f_Buffer.Append("y");
            f_Result = GetDeviceInfo(f_Buffer.ToString(), out f_Value);
            if (f_Result != eGRetVal.AllOk)
            {
                f_Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            uint f_MaxY;
            try
            {
                f_MaxY = uint.Parse(f_Value);
            }
            catch
            {
                f_Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            uint f_LinesCount, f_HeaderLen, f_GrLineLen;
            FileStream f_FileStream = null;
            BinaryReader f_Reader = null;
            try
            {
                f_FileStream = new FileStream(f_FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                f_Reader = new BinaryReader(f_FileStream);
                f_FileStream.Position = 0;
                // Any header check failure closes the file and returns that result. An exception
                // while opening reports ErrorOpeningFile.
                f_Result = ReadBmpHeader(f_Reader, f_FileStream, f_MaxX, f_MaxY, out f_HeaderLen, out f_LinesCount, out f_GrLineLen);
                if (f_Result != eGRetVal.AllOk)
                {
                    f_Reader.Close();
                    f_FileStream.Close();
                    f_FileStream.Dispose();
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                // binary_record_count is the number of image rows, and binary_record_position
                // tracks rows acknowledged by the device.
                m_nBinaryRecordCount = f_LinesCount;
                m_nBinaryRecordPosition = null;
            }
            catch
            {
                if (f_Result == eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.ErrorOpeningFile);
                }
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            StartCommunication();
            uint f_Line = 0;
            f_Buffer.Length = 0;
            f_Buffer.Append(f_LogoTable);
            f_Buffer.Append('\t');
            int f_PrefixLen = f_Buffer.Length;
            // The first read takes the whole header (offset bytes). Later reads take one padded
            // row each.
            int f_ReadLen = (int)f_HeaderLen;
            try
            {
                string f_Response;
                try
                {
                    f_Value = CHexNum.EncodeBinToHex(f_Reader.ReadBytes(f_ReadLen)).ToString();
                    f_ReadLen = (int)f_GrLineLen;
                }
                catch
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.FileReadError);
                }
                // The header is sent as hex with SETHEAD. Each row follows as SETREC
                // "table\tn\thex" for n = 1..rows, and the first failure stops the transfer.
                f_Result = SendReceivePacket("SETHEAD", f_LogoTable + "\t" + f_Value, out f_Response);
                if (f_Result == eGRetVal.AllOk)
                {
                    f_Result = SplitDecodeErrorNumber(ref f_Response, "SETHEAD");
                }
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                while (f_Line < f_LinesCount)
                {
                    f_Line++;
                    f_Buffer.Length = f_PrefixLen;
                    f_Buffer.Append(f_Line);
                    f_Buffer.Append('\t');
                    try
                    {
                        f_Buffer.Append(CHexNum.EncodeBinToHex(f_Reader.ReadBytes(f_ReadLen)).ToString());
                    }
                    catch
                    {
                        f_Result = eGRetVal.FileReadError;
                        break;
                    }
                    f_Result = SendReceivePacket("SETREC", f_Buffer.ToString(), out f_Response);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        break;
                    }
                    f_Result = SplitDecodeErrorNumber(ref f_Response, "SETREC " + f_Line.ToString());
                    if (f_Result != eGRetVal.AllOk)
                    {
                        break;
                    }
                    f_ReadLen = (int)f_GrLineLen;
                    m_nBinaryRecordPosition = f_Line;
                }
            }
            finally
            {
                try
                {
                    if (f_Reader != null)
                    {
                        f_Reader.Close();
                    }
                    if (f_FileStream != null)
                    {
                        f_FileStream.Close();
                        f_FileStream.Dispose();
                    }
                }
                catch
                {
                }
                EndCommunication();
            }
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Otevře účtenku v daném módu a typu</summary>
        public override eGRetVal OpenReceipt(string f_ReceiptMode, string f_ReceiptType)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;
            EnterFunction(eFunctionLevel.External, "OpenReceipt", f_ReceiptMode, f_ReceiptType);
            // Cached fiscal information is dropped, because opening a receipt changes the
            // register's state.
            m_FiscalInfoData = null;
            eGRetVal f_Result = TryEnterEcrMode(eAppCommStates.OpenReceipt);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.Disposed);
            }
            if (IsCommunication(false))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.CommunicationInProgress);
            }
            string f_SaleMode;
            // "SaleMode" names the receipt definition file. It is loaded into m_TableInfo, which
            // therefore serves the receipt instead of a table.
            f_Result = ((ICapabilities)m_DeviceInfo).GetValue("SaleMode", out f_SaleMode);
            if (f_Result != eGRetVal.AllOk || String.IsNullOrEmpty(f_SaleMode))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.ReceiptNotSupported);
            }
            f_Result = m_TableInfo.LoadSaleMode(f_SaleMode, m_DeviceInfo);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.ReceiptNotSupported);
            }
            string f_Definitions;
            // "LoadDefinitions" lists tables whose record counts are fetched and cached now, so
            // later receipt expressions find them without extra requests.
            f_Result = m_TableInfo.GetTableProperty("LoadDefinitions", out f_Definitions);
            if (f_Result == eGRetVal.AllOk)
            {
                foreach (string f_Definition in f_Definitions.Split(','))
                {
                    GetMaxRecorClass.GetValue(f_Definition);
                }
            }
            string f_ModeCmd;
            bool f_ModeIgnored;
            // With no mode, "Mode_null" must exist. A given mode is upper-cased and looked up as
            // "Mode_<MODE>". A configured command text may hold several commands separated by
            // backslash-n.
            if (String.IsNullOrEmpty(f_ReceiptMode))
            {
                m_ReceiptMode = null;
                f_Result = m_TableInfo.GetTableProperty("Mode_null", out f_ModeCmd);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.ReceiptModeNotGiven);
                }
                f_ModeIgnored = false;
            }
            else
            {
                m_ReceiptMode = f_ReceiptMode.ToUpper();
                f_Result = m_TableInfo.GetTableProperty("Mode_" + m_ReceiptMode, out f_ModeCmd);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptMode);
                }
                // "SetModeIgnored" makes a successful open report ReceiptModeIsIgnored instead of
                // AllOk. It is read only when a mode was given.
                f_Result = m_TableInfo.GetTableProperty("SetModeIgnored", out f_ModeIgnored, GetMaxRecorClass);
            }
            if (!String.IsNullOrEmpty(f_ModeCmd))
            {
                f_Result = SendCmdPacket(f_ModeCmd);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }
            string f_TypeCmd;
            // The type is kept lower-cased for GetReceiptCmdDef. The lookup key is "Type_<TYPE>"
            // upper-cased, or "Type_null" when no type is given.
            if (String.IsNullOrEmpty(f_ReceiptType))
            {
                m_ReceiptType = null;
                f_Result = m_TableInfo.GetTableProperty("Type_null", out f_TypeCmd);
            }
            else
            {
                m_ReceiptType = f_ReceiptType.ToLower();
                f_Result = m_TableInfo.GetTableProperty("Type_" + f_ReceiptType.ToUpper(), out f_TypeCmd);
            }
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptType);
            }
            if (!String.IsNullOrEmpty(f_TypeCmd))
            {
                f_Result = SendCmdPacket(f_TypeCmd);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
            }
            // Receipt mode is entered only after both configured commands succeeded. The receipt
            // timeout layer is pushed only then, and CloseReceipt pops it.
            f_Result = EnterEcrMode(eAppCommStates.OpenReceipt);
            if (f_Result == eGRetVal.AllOk)
            {
                myTimeOut = new MyTimeOutCfg(m_TableInfo, GetMaxRecorClass, myTimeOut);
            }
            if (f_ModeIgnored && f_Result == eGRetVal.AllOk)
            {
                f_Result = eGRetVal.ReceiptModeIsIgnored;
            }
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Vrátí definici příkazu účtenky pro aktuální typ účtenky</summary>
        protected eGRetVal GetReceiptCmdDef(string f_Command, out string f_Definition)
        {
            // Every receipt operation drops the cached fiscal information.
            m_FiscalInfoData = null;
            f_Definition = null;
            EnterFunction(eFunctionLevel.Internal1, "GetReceiptCmdDef", f_Command);
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.Disposed);
            }
            eGRetVal f_Result = IsEcrMode(eAppCommStates.OpenReceipt);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.Internal1, f_Result);
            }
            if (String.IsNullOrEmpty(f_Command))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }
            f_Command = f_Command.ToUpper();
            // A type-specific definition "<CMD>_<type>" is preferred over the plain "<CMD>".
            // Command "item" with type "a" tries "ITEM_a" first, then "ITEM".
            if (!String.IsNullOrEmpty(m_ReceiptType))
            {
                f_Result = m_TableInfo.GetTableProperty(f_Command + "_" + m_ReceiptType, out f_Definition);
                if (f_Result == eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
                }
            }
            f_Result = m_TableInfo.GetTableProperty(f_Command, out f_Definition);
            if (f_Result == eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
            }
            return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotSupportedReceiptCommand);
        }

        /// <summary>Vrátí hlavičku parametrů daného příkazu účtenky</summary>
        public override eGRetVal GetReceiptHeader(string f_Command, out string f_Header)
        {
            m_FiscalInfoData = null;
            EnterFunction(eFunctionLevel.External, "GetReceiptHeader", f_Command);
            f_Header = null;
            string f_Definition;
            eGRetVal f_Result = GetReceiptCmdDef(f_Command, out f_Definition);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            int f_MinItems;
            // Min and Max are optional. Only an unreadable value rejects the command.
            f_Result = CTableInfo.SplitDataCfg(f_Definition, "Min", out f_MinItems, GetMaxRecorClass);
            if (f_Result == eGRetVal.InvalidValue)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            int f_MaxItems;
            f_Result = CTableInfo.SplitDataCfg(f_Definition, "Max", out f_MaxItems, GetMaxRecorClass);
            if (f_Result == eGRetVal.InvalidValue)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            string f_CmdFile;
            // A command without a parameter file takes no parameters and reports an empty header.
            f_Result = CTableInfo.SplitDataCfg(f_Definition, "File", out f_CmdFile);
            if (f_Result == eGRetVal.InvalidValue)
            {
                f_Header = "";
                return LeaveFunction(eFunctionLevel.External, eGRetVal.AllOk);
            }
            CTableInfo f_CmdTable = CreateTableInfo();
            f_Result = f_CmdTable.LoadSaleMode(f_CmdFile, m_DeviceInfo);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            // The command's header data copies settings from m_HeaderData, but the open receipt's
            // header state is not touched.
            CHeaderDataList f_CmdData = new CHeaderDataList(m_HeaderData);
            f_CmdData.OpenTable(f_CmdTable, (string)null);
            string f_TableHeader;
            f_Result = CHeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, f_CmdTable, out f_TableHeader);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            f_Result = f_CmdData.ConvertHeaderForUser(f_TableHeader, out f_Header, f_MinItems, f_MaxItems, false);
            return LeaveFunction(eFunctionLevel.External, f_Result, f_Header);
        }

        /// <summary>Provede příkaz otevřené účtenky</summary>
        public override eGRetVal ReceiptCommand(string f_Command, string f_Parameters)
        {
            m_FiscalInfoData = null;
            EnterFunction(eFunctionLevel.External, "ReceiptCommand", f_Command);
            string f_Definition;
            eGRetVal f_Result = GetReceiptCmdDef(f_Command, out f_Definition);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result);
            }
            int f_MinItems;
            f_Result = CTableInfo.SplitDataCfg(f_Definition, "Min", out f_MinItems, GetMaxRecorClass);
            if (f_Result == eGRetVal.InvalidValue)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            int f_MaxItems;
            f_Result = CTableInfo.SplitDataCfg(f_Definition, "Max", out f_MaxItems, GetMaxRecorClass);
            if (f_Result == eGRetVal.InvalidValue)
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            string f_CmdParam;
            // "Param" is fixed text put before the user's parameters; it stays null when absent,
            // and the concatenation treats null as empty. "Cmd" is the device command and is
            // required.
            CTableInfo.SplitDataCfg(f_Definition, "Param", out f_CmdParam);
            string f_EcrCommand;
            f_Result = CTableInfo.SplitDataCfg(f_Definition, "Cmd", out f_EcrCommand);
            if (f_Result == eGRetVal.InvalidValue || String.IsNullOrEmpty(f_EcrCommand))
            {
                return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            string f_CmdFile;
            // With a parameter file, user parameters are checked against its columns and converted
            // to device form. Without one, no parameters are allowed.
            f_Result = CTableInfo.SplitDataCfg(f_Definition, "File", out f_CmdFile);
            CTableInfo f_CmdTable = CreateTableInfo();
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = f_CmdTable.LoadSaleMode(f_CmdFile, m_DeviceInfo);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
                }
                CHeaderDataList f_CmdData = new CHeaderDataList(m_HeaderData);
                f_Result = f_CmdData.OpenTable(f_CmdTable, (string)null);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                string f_TableHeader;
                f_Result = CHeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, f_CmdTable, out f_TableHeader);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                f_Result = f_CmdData.SetNewHeader(f_TableHeader.Split('\t'), false, GetMaxRecorClass);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.External, f_Result);
                }
                // Parameters are parsed when the command requires some or the caller supplied any.
                // At least Min items must be present.
                if (f_MinItems > 0 || !String.IsNullOrEmpty(f_Parameters))
                {
                    int f_ItemCount;
                    f_Result = f_CmdData.SetDataFromUser(f_Parameters, f_MinItems, f_MaxItems, out f_ItemCount);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return LeaveFunction(eFunctionLevel.External, f_Result);
                    }
                    if (f_MinItems > f_ItemCount)
                    {
                        return LeaveFunction(eFunctionLevel.External, eGRetVal.InvalidInputZeroData);
                    }
                    string f_ErrorCfg;
                    // The optional "Error" property holds ';'-separated rules that the parsed
                    // parameters must pass before sending.
                    f_CmdTable.GetTableProperty("Error", out f_ErrorCfg);
                    if (!String.IsNullOrEmpty(f_ErrorCfg))
                    {
                        f_Result = f_CmdData.TestError(f_ErrorCfg.Split(';'), GetMaxRecorClass);
                        if (f_Result != eGRetVal.AllOk)
                        {
                            return LeaveFunction(eFunctionLevel.External, f_Result);
                        }
                    }
                    // Only the items actually given are converted, so optional trailing parameters
                    // are omitted.
                    f_Parameters = f_CmdData.GetDataForEcr(f_ItemCount);
                }
            }
            else if (f_Result == eGRetVal.InvalidValue)
            {
                // Without a parameter file, any supplied parameter or a Min above 0 gives
                // InvalidInputTooMuchData.
                if (f_MinItems > 0 || !String.IsNullOrEmpty(f_Parameters))
                {
                    return LeaveFunction(eFunctionLevel.External, eGRetVal.InvalidInputTooMuchData);
                }
                f_Parameters = "";
            }
            else
            {
                LeaveFunction(eFunctionLevel.External, f_Result);
            }
            int f_TimeOut;
            // Without a parameter file the table stays empty, so the application timeout applies.
            f_CmdTable.GetTableProperty("TimeOut", out f_TimeOut, GetMaxRecorClass);
            f_TimeOut = Math.Max(f_TimeOut, myTimeOut.Application);
            string f_Response;
            // The device receives Cmd with Param followed by the converted parameters as its data.
            f_Result = SendReceivePacket(f_EcrCommand, f_CmdParam + f_Parameters, out f_Response, f_TimeOut);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.External, f_Result, f_Response);
            }
            f_Result = SplitDecodeErrorNumber(ref f_Response, f_EcrCommand);
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Zavře účtenku</summary>
        public override eGRetVal CloseReceipt()
        {
            m_FiscalInfoData = null;
            m_ReceiptMode = null;
            m_ReceiptType = null;
            EnterFunction(eFunctionLevel.External, "CloseReceipt");
            // The receipt timeout layer is popped only if leaving receipt mode succeeded.
            eGRetVal f_Result = LeaveEcrMode(eAppCommStates.OpenReceipt);
            if (f_Result == eGRetVal.AllOk)
            {
                myTimeOut = myTimeOut.Parent;
            }
            return LeaveFunction(eFunctionLevel.External, f_Result);
        }

        /// <summary>Vrátí hodnotu z fiskálních informací pokladny</summary>
        /// <param name="f_Name">Jméno hodnoty nebo "gethead" pro hlavičku</param>
        private eGRetVal GetFiscalInfoValue(string f_Name, out string f_Value)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;
            EnterFunction(eFunctionLevel.Internal1, "GetFiscalInfoValue", f_Name);
            // Values are served from the cached fiscal data until a receipt operation clears it.
            if (m_FiscalInfoData != null && !String.IsNullOrEmpty(f_Name))
            {
                f_Value = m_FiscalInfoData.GetHeaderCsvDataForUser(f_Name);
                if (String.IsNullOrEmpty(f_Value))
                {
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.UnknownVariable);
                }
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk, f_Value);
            }
            f_Value = null;
            if (String.IsNullOrEmpty(f_Name))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }
            eGRetVal f_Result;
            CTableInfo f_SaleInfoTable = CreateTableInfo();
            string f_SaleInfo;
            // The lookup chain is the "SaleInfo" capability, then the sale info file, then its
            // "fiscalinfo" entry, then that entry's "Cmd" and "File". A missing link in the chain
            // reports ReceiptNotSupported.
            f_Result = ((ICapabilities)m_DeviceInfo).GetValue("SaleInfo", out f_SaleInfo);
            if (f_Result != eGRetVal.AllOk || String.IsNullOrEmpty(f_SaleInfo))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
            }
            f_Result = f_SaleInfoTable.LoadSaleMode(f_SaleInfo, m_DeviceInfo);
            string f_FiscalCfg;
            f_Result = f_SaleInfoTable.GetTableProperty("fiscalinfo", out f_FiscalCfg);
            if (f_Result != eGRetVal.AllOk || String.IsNullOrEmpty(f_FiscalCfg))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
            }
            string f_FiscalCmd;
            f_Result = CTableInfo.SplitDataCfg(f_FiscalCfg, "Cmd", out f_FiscalCmd);
            if (f_Result != eGRetVal.AllOk || String.IsNullOrEmpty(f_FiscalCmd))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
            }
            // The fiscal column definition is loaded once and kept for the lifetime of the object.
            if (m_ReceiptTableInfo == null)
            {
                string f_FiscalFile;
                f_Result = CTableInfo.SplitDataCfg(f_FiscalCfg, "File", out f_FiscalFile);
                if (f_Result != eGRetVal.AllOk || String.IsNullOrEmpty(f_FiscalFile))
                {
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
                }
                m_ReceiptTableInfo = CreateTableInfo();
                f_Result = m_ReceiptTableInfo.LoadSaleMode(f_FiscalFile, m_DeviceInfo);
                if (f_Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
                }
            }
            if (m_TableInfo == null)
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.Disposed);
            }
            // Fiscal data needs receipt mode to be possible. An already open receipt is accepted.
            f_Result = TryEnterEcrMode(eAppCommStates.OpenReceipt);
            if (f_Result != eGRetVal.AllOk && f_Result != eGRetVal.ReceiptIsOpen)
            {
                return LeaveFunction(eFunctionLevel.Internal1, f_Result);
            }
            string f_Header;
            CHeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, m_ReceiptTableInfo, out f_Header);
            // "gethead" returns the column list without querying the device.
            if (f_Name == "gethead")
            {
                f_Result = m_HeaderData.ConvertHeaderForUser(f_Header, out f_Value);
                if (f_Result != eGRetVal.AllOk || String.IsNullOrEmpty(f_Value))
                {
                    return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.NotSupportedOperation);
                }
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.AllOk);
            }
            if (IsCommunication(false))
            {
                return LeaveFunction(eFunctionLevel.Internal1, eGRetVal.CommunicationInProgress);
            }
            string f_Response;
            f_Result = SendReceivePacket(f_FiscalCmd, null, out f_Response);
            if (f_Result == eGRetVal.AllOk)
            {
                f_Result = SplitDecodeErrorNumber(ref f_Response, f_FiscalCmd);
            }
            // A device error that still carries data is cached and read, so the caller gets both
            // the error and the value.
            if (f_Result != eGRetVal.AllOk)
            {
                if (String.IsNullOrEmpty(f_Response))
                {
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result);
                }
                m_FiscalInfoData = new CHeaderDataList(m_HeaderData);
                m_FiscalInfoData.OpenTable(m_ReceiptTableInfo, (string)null);
                if (m_FiscalInfoData.SetNewHeader(f_Header.Split('\t'), true, null) != eGRetVal.AllOk)
                {
                    return LeaveFunction(eFunctionLevel.Internal1, f_Result);
                }
                m_FiscalInfoData.SetDataWithHeader(f_Header, f_Response, null);
                GetFiscalInfoValue(f_Name, out f_Value);
                return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_Value);
            }
            // The reply is parsed against the fiscal columns. The value is then read through the
            // recursive call, which now takes the cached path at the top.
            m_FiscalInfoData = new CHeaderDataList(m_HeaderData);
            m_FiscalInfoData.OpenTable(m_ReceiptTableInfo, (string)null);
            f_Result = m_FiscalInfoData.SetNewHeader(f_Header.Split('\t'), true, null);
            if (f_Result != eGRetVal.AllOk)
            {
                return LeaveFunction(eFunctionLevel.Internal1, f_Result);
            }
            m_FiscalInfoData.SetDataWithHeader(f_Header, f_Response, null);
            f_Result = GetFiscalInfoValue(f_Name, out f_Value);
            return LeaveFunction(eFunctionLevel.Internal1, f_Result, f_Value);
        }

        /// <summary>Adresář E50 knihovny</summary>
        private const string defaultFilesPath = "E50\\";
        /// <summary>Příkaz pro navázání spojeni.</summary>
        protected const string s_ConnectString = "CONNECT";
        /// <summary>Příkaz pro ukončení komunikace.</summary>
        protected const string s_DisconnectString = "DISCONNECT";
        /// <summary>Prefix jména hodnoty fiskálních informací</summary>
        protected const string s_FiscalInfoStartStr = "fiscalinfo\\";

        /// <summary>Informace o připojené pokladně</summary>
        private sealed class E50DeviceInfo : IDeviceInfo, ICapabilities
        {
            /// <summary>
            /// Loaded once for all instances by the static constructor. Its software columns are
            /// appended to every device-info header.
            /// </summary>
            private static readonly CTableInfo swDevInfo;

            static E50DeviceInfo()
            {
                swDevInfo = new CTableInfo(defaultFilesPath);
                swDevInfo.LoadTable("Info\\SWAdv", null);
            }

            /// <summary>
            /// ShortInfoString starts as the whole reply, so error messages have text even if
            /// parsing fails. After parsing, the capability definition for the reported protocol
            /// version is loaded.
            /// </summary>
            internal E50DeviceInfo(string getDevInfoStr, CE50AppProtocol baseClass, out eGRetVal result)
            {
                CashRegCap = null;
                BaseClass = baseClass;
                FullInfoString = getDevInfoStr;
                ShortInfoString = getDevInfoStr;
                result = SplitDeviceInfo(getDevInfoStr);
                if (result == eGRetVal.AllOk)
                {
                    result = LoadCapabilities(baseClass.m_EcrTypesList);
                }
            }

            /// <summary>Rozdělí odpověď na příkaz GETDEVINFO</summary>
            private eGRetVal SplitDeviceInfo(string f_DeviceInfo)
            {
                if (String.IsNullOrEmpty(f_DeviceInfo))
                {
                    return eGRetVal.InvalidInputZeroData;
                }
                // The GETDEVINFO reply is tab-separated: type, country, firmware version, protocol
                // version, "N" or "F" for fiscal, and an optional serial number. Fewer than five
                // fields, or another fiscal flag, is an IncorrectEcrReply.
                string[] f_Items = f_DeviceInfo.Split('\t');
                if (f_Items.Length < 5)
                {
                    return eGRetVal.IncorrectEcrReply;
                }
                ShortInfoString = f_Items[0] + "\t" + f_Items[1] + "\t" + f_Items[2] + "\t" + f_Items[3] + "\t" + f_Items[4];
                EcrType = f_Items[0];
                Country = f_Items[1];
                // Versions that VersionInfo cannot parse are kept as text.
                try
                {
                    FirmwareVersion = new VersionInfo(f_Items[2], true);
                }
                catch
                {
                    FirmwareVersion = new TextVersionInfo(f_Items[2]);
                }
                try
                {
                    ProtocolVersion = new VersionInfo(f_Items[3], true);
                }
                catch
                {
                    ProtocolVersion = new TextVersionInfo(f_Items[3]);
                }
                if (f_Items.Length > 5)
                {
                    SerialNumber = f_Items[5];
                }
                switch (f_Items[4])
                {
                    case "N":
                        IsFiscal = false;
                        break;
                    case "F":
                        IsFiscal = true;
                        break;
                    default:
                        return eGRetVal.IncorrectEcrReply;
                }
                return eGRetVal.AllOk;
            }

            /// <summary>Načte vlastnosti pokladny pro danou verzi protokolu</summary>
            private eGRetVal LoadCapabilities(ICashRegList ecrList)
            {
                string f_DefinitionName;
                CCashRegCapabilities f_Capabilities = new CCashRegCapabilities();
                BasicDevInfo = null;
                AdvDeviceInfo = null;
                CashRegCap = f_Capabilities;
                // The definition name comes from "Ver_<version>_F" or "_NF" in the capability
                // list. Any failure to find or open it means the protocol version is not
                // supported.
                eGRetVal f_Result = ((ICapabilities)ecrList).GetValue(GetVersionLoadStr(), out f_DefinitionName);
                if (f_Result == eGRetVal.AllOk)
                {
                    f_Result = f_Capabilities.OpenCashRegisterDefinition(f_DefinitionName, this);
                }
                if (f_Result != eGRetVal.AllOk)
                {
                    return eGRetVal.NotSupportedEcrProtocolVersion;
                }
                return eGRetVal.AllOk;
            }

            private CE50AppProtocol BaseClass { get; set; }

            private ICapabilitiesList CashRegCap { get; set; }

            private CTableInfo BasicDevInfo { get; set; }

            private CTableInfo AdvDeviceInfo { get; set; }

            public string FamilyType
            {
                get
                {
                    return "E50";
                }
            }

            public eProtocolUID ProtocolType
            {
                get
                {
                    return eProtocolUID.Euro50;
                }
            }

            public string EcrType { get; private set; }

            public string GetEcrName()
            {
                return CCommLib.GetEcrName(this);
            }

            public string Country { get; private set; }

            /// <summary>
            /// Same form as the name built in the CE50AppProtocol constructor; Connect compares the
            /// two.
            /// </summary>
            public string TypeName
            {
                get
                {
                    return EcrType + "\t" + Country;
                }
            }

            public string ShortInfoString { get; private set; }

            public string FullInfoString { get; private set; }

            /// <summary>Vrátí informace o pokladně dle zadané hlavičky</summary>
            public eGRetVal GetDeviceInfo(string infoHeader, bool addUnknown, out string infoData)
            {
                eGRetVal f_Result;
                // The basic info table is loaded once. It is named by "GetDevInfoHead", with
                // "Info\\Device" or "InfoHead" as fallback depending on CConfigFile.FileVersion. A
                // load failure leaves it unset, so the next call tries again.
                if (BasicDevInfo == null)
                {
                    BasicDevInfo = BaseClass.CreateTableInfo();
                    f_Result = BasicDevInfo.LoadTable(GetInfoStrTableName(), this);
                    if (f_Result == eGRetVal.InvalidInputZeroData)
                    {
                        if (CConfigFile.FileVersion > 9)
                        {
                            f_Result = BasicDevInfo.LoadTable("Info\\Device", this);
                        }
                        else
                        {
                            f_Result = BasicDevInfo.LoadTable("InfoHead", this);
                        }
                    }
                    if (f_Result != eGRetVal.AllOk)
                    {
                        infoData = null;
                        BasicDevInfo = null;
                        return f_Result;
                    }
                }
                string f_Header;
                // If the basic table could not be opened, the raw reply itself serves as the
                // header and the result is NotSupportedEcrType.
                if (BasicDevInfo.IsOpen)
                {
                    f_Result = CHeaderDataList.GetHeaderFromTableInfo(null, BasicDevInfo, out f_Header);
                }
                else
                {
                    f_Result = eGRetVal.NotSupportedEcrType;
                    f_Header = FullInfoString;
                }
                // The header is the basic columns, then the extended columns, then the software
                // columns, in the same order FullInfoString is extended.
                if (addUnknown && AdvDeviceInfo == null)
                {
                    InitAdvDevTable();
                }
                if (AdvDeviceInfo != null)
                {
                    f_Header = GetAdvDevTableHead(f_Header, AdvDeviceInfo);
                }
                if (swDevInfo.IsOpen)
                {
                    f_Header = GetAdvDevTableHead(f_Header, swDevInfo);
                }
                // With a header, the requested columns are filled from FullInfoString plus
                // computed values such as fiscal state and names. Without one, the list of
                // available columns is returned.
                if (infoHeader != null)
                {
                    CHeaderDataList f_InfoData = new CHeaderDataList(BaseClass.m_HeaderData);
                    f_InfoData.OpenTable(BasicDevInfo, AdvDeviceInfo, swDevInfo, (string)null);
                    f_Result = f_InfoData.SetUserHeader(infoHeader, BaseClass.GetMaxRecorClass);
                    f_InfoData.SetDataWithHeader(f_Header, FullInfoString, null);
                    f_InfoData.SetData("fiscal_type", IsFiscal ? "fiscal" : "non fiscal");
                    f_InfoData.SetData("fiscal", IsFiscal ? "1" : "0");
                    string f_EcrName = GetEcrName();
                    f_InfoData.SetData("dev_name", f_EcrName);
                    f_InfoData.SetData("ecr_name", f_EcrName);
                    f_InfoData.SetData("ecr_type", EcrType);
                    // The state columns cost a GETDEVSTATE request, so they are filled only when
                    // one of them was asked for. A state code of -1 gives state_code "0xFFFFFFFF"
                    // and state_num "-1". The state result replaces an AllOk result.
                    if (f_InfoData.Contains("state_code") || f_InfoData.Contains("state_desc") || f_InfoData.Contains("state_num") || f_InfoData.Contains("state") || f_InfoData.Contains("state_err_num"))
                    {
                        int? f_StateCode;
                        string f_StateDesc;
                        eGRetVal f_State = LoadCurrentDeviceState(out f_StateCode, out f_StateDesc);
                        f_InfoData.SetData("state", ((int)f_State).ToString());
                        f_InfoData.SetData("state_err_num", ((int)f_State).ToString());
                        f_InfoData.SetData("state_desc", f_StateDesc);
                        if (f_StateCode != null)
                        {
                            f_InfoData.SetData("state_code", "0x" + f_StateCode.Value.ToString("X8"));
                            f_InfoData.SetData("state_num", f_StateCode.Value.ToString());
                        }
                        if (f_Result == eGRetVal.AllOk)
                        {
                            f_Result = f_State;
                        }
                    }
                    infoData = f_InfoData.GetDataForUser(null);
                }
                else
                {
                    BaseClass.m_HeaderData.ConvertHeaderForUser(f_Header, out infoData);
                }
                return f_Result;
            }

            /// <summary>Načte aktuální stav pokladny</summary>
            private eGRetVal LoadCurrentDeviceState(out int? code, out string error)
            {
                eGRetVal f_Result;
                // Without a session the state is NotConnected and no code is known.
                if (!BaseClass.IsConnected())
                {
                    code = null;
                    f_Result = eGRetVal.NotConnected;
                }
                else
                {
                    string f_Response;
                    f_Result = BaseClass.SendReceivePacket("GETDEVSTATE", null, out f_Response);
                    if (String.IsNullOrEmpty(f_Response))
                    {
                        code = null;
                    }
                    else
                    {
                        try
                        {
                            // The reply must be a bare decimal number. It is returned as the code
                            // and also decoded through SplitDecodeErrorNumber into the state
                            // result. A reply that does not parse gives IncorrectEcrReply with the
                            // exception text.
                            code = int.Parse(f_Response);
                            f_Result = BaseClass.SplitDecodeErrorNumber(ref f_Response, "GETDEVSTATE");
                        }
                        catch (Exception e)
                        {
                            error = e.Message;
                            code = null;
                            return eGRetVal.IncorrectEcrReply;
                        }
                    }
                }
                CLibLang.GetText(f_Result, out error);
                return f_Result;
            }

            /// <summary>Načte rozšířenou tabulku informací o pokladně</summary>
            public eGRetVal InitAdvDevTable()
            {
                // Loaded once. The finally block resets it after any failure, so the next call
                // tries again.
                if (AdvDeviceInfo != null)
                {
                    return eGRetVal.AllOk;
                }
                eGRetVal f_Result = eGRetVal.AnyError;
                try
                {
                    string f_TableName;
                    // The table name comes only from capabilities ("GetAdvDevInfoHead"), never
                    // from the device info itself.
                    f_Result = GetValue("GetAdvDevInfoHead", out f_TableName, false);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return f_Result;
                    }
                    if (String.IsNullOrEmpty(f_TableName))
                    {
                        return eGRetVal.InternalErrorTableInfo;
                    }
                    AdvDeviceInfo = BaseClass.CreateTableInfo();
                    f_Result = AdvDeviceInfo.LoadTable(f_TableName, this);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return f_Result;
                    }
                    // Offline, the table definition is kept but no data is fetched.
                    if (!BaseClass.IsConnected())
                    {
                        return eGRetVal.AllOk;
                    }
                    string f_Command;
                    f_Result = AdvDeviceInfo.GetTableProperty("Command", out f_Command);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return f_Result;
                    }
                    string f_Response;
                    f_Result = BaseClass.SendReceivePacket(f_Command, null, out f_Response, BaseClass.myTimeOut.Connect);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return f_Result;
                    }
                    f_Result = BaseClass.SplitDecodeErrorNumber(ref f_Response, f_Command);
                    if (f_Result != eGRetVal.AllOk)
                    {
                        return f_Result;
                    }
                    // The reply of the table's "Command" is appended to FullInfoString, matching
                    // the order in which the headers are appended.
                    if (FullInfoString.EndsWith("\t"))
                    {
                        FullInfoString += f_Response;
                    }
                    else
                    {
                        FullInfoString = FullInfoString + "\t" + f_Response;
                    }
                    return eGRetVal.AllOk;
                }
                catch
                {
                    f_Result = eGRetVal.InternalErrorTableInfo;
                    return f_Result;
                }
                finally
                {
                    if (f_Result != eGRetVal.AllOk)
                    {
                        AdvDeviceInfo = null;
                    }
                }
            }

            /// <summary>Připojí k hlavičce hlavičku další tabulky</summary>
            private static string GetAdvDevTableHead(string basicHeader, CTableInfo advTable)
            {
                // Joins the two headers with exactly one tab between them.
                if (advTable == null)
                {
                    return basicHeader;
                }
                string f_AdvHeader;
                CHeaderDataList.GetHeaderFromTableInfo(null, advTable, out f_AdvHeader);
                if (String.IsNullOrEmpty(basicHeader))
                {
                    return f_AdvHeader;
                }
                if (basicHeader.EndsWith("\t"))
                {
                    basicHeader += f_AdvHeader;
                }
                else
                {
                    basicHeader = basicHeader + "\t" + f_AdvHeader;
                }
                return basicHeader;
            }

            public IVersionInfo FirmwareVersion { get; private set; }

            public IVersionInfo ProtocolVersion { get; private set; }

            public bool IsFiscal { get; private set; }

            public string SerialNumber { get; private set; }

            public string GetInfoStrTableName()
            {
                string f_TableName;
                GetValue("GetDevInfoHead", out f_TableName, false);
                return f_TableName;
            }

            /// <summary>
            /// Used as the capability key for the protocol definition, for example "Ver_" + version
            /// + "_F".
            /// </summary>
            public string GetVersionLoadStr()
            {
                string f_Version = "Ver_" + ProtocolVersion.ToString(1);
                if (IsFiscal)
                {
                    f_Version += "_F";
                }
                else
                {
                    f_Version += "_NF";
                }
                return f_Version;
            }

            /// <summary>
            /// Used only in error messages.
            /// </summary>
            public string GetVersionStr()
            {
                string f_Version = "Ver: " + ProtocolVersion.ToString();
                if (IsFiscal)
                {
                    f_Version += "F";
                }
                else
                {
                    f_Version += "NF";
                }
                return f_Version;
            }

            /// <summary>Předá hodnoty s daným prefixem z vlastností pokladny do seznamu hodnot</summary>
            /// <returns>Počet nastavených hodnot</returns>
            public int SetValues(string identStr, IInitValuesList valuesList, bool rewrite)
            {
                // Entries whose key starts with identStr are copied with that prefix removed, and
                // the number accepted by valuesList is returned. Connect passes "$", so "$X=10"
                // becomes "X"=10 in the record-count cache.
                if (String.IsNullOrEmpty(identStr) || valuesList == null || CashRegCap == null)
                {
                    return 0;
                }
                int f_Count = 0;
                foreach (KeyValuePair<string, string> f_Item in CashRegCap)
                {
                    if (!String.IsNullOrEmpty(f_Item.Key) && !String.IsNullOrEmpty(f_Item.Value) && f_Item.Key.StartsWith(identStr)
                        && valuesList.SetValue(f_Item.Key.Substring(identStr.Length), f_Item.Value, rewrite))
                    {
                        f_Count++;
                    }
                }
                return f_Count;
            }

            private eGRetVal GetValue(string capabilityName, out string capabilityValue, bool useDevInfo)
            {
                eGRetVal f_Result;
                if (CashRegCap != null)
                {
                    f_Result = ((ICapabilities)CashRegCap).GetValue(capabilityName, out capabilityValue);
                    // Capabilities answer first. Only UnknownVariable falls through, and only when
                    // device info may be used.
                    if (f_Result != eGRetVal.UnknownVariable || !useDevInfo)
                    {
                        return f_Result;
                    }
                }
                if (String.IsNullOrEmpty(capabilityName))
                {
                    capabilityValue = null;
                    return eGRetVal.InvalidInputZeroData;
                }
                if (useDevInfo)
                {
                    // The name is used as a one-column header. The user-formatted value loses its
                    // last character before being returned.
                    f_Result = GetDeviceInfo(capabilityName, false, out capabilityValue);
                    if (String.IsNullOrEmpty(capabilityValue) || f_Result != eGRetVal.AllOk)
                    {
                        return eGRetVal.UnknownVariable;
                    }
                    capabilityValue = capabilityValue.Remove(capabilityValue.Length - 1);
                    return eGRetVal.AllOk;
                }
                capabilityValue = null;
                return eGRetVal.UnknownVariable;
            }

            eGRetVal ICapabilities.GetValue(string capabilityName, out string capabilityValue)
            {
                return GetValue(capabilityName, out capabilityValue, true);
            }

            /// <summary>
            /// Values that are not ints count as unknown, with 0 in the output.
            /// </summary>
            eGRetVal ICapabilities.GetValue(string capabilityName, out int capabilityValue)
            {
                capabilityValue = 0;
                string f_Value;
                eGRetVal f_Result = GetValue(capabilityName, out f_Value, true);
                if (f_Result != eGRetVal.AllOk)
                {
                    return f_Result;
                }
                try
                {
                    capabilityValue = int.Parse(f_Value);
                }
                catch
                {
                    return eGRetVal.UnknownVariable;
                }
                return eGRetVal.AllOk;
            }
        }

        /// <summary>
        /// Caches the open table's maximum id in Value and record counts per upper-cased table name
        /// in recCounts. It serves both as a resolver for configuration expressions and as a target
        /// list for capability defaults.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("CGetMaxRecord: Value = {Value}")]
        internal class CGetMaxRecord : IGetValueByType, IGetSingleValue, IInitValuesList
        {
            private CE50AppProtocol RootClass { get; set; }

            /// <summary>
            /// Keys are always stored upper-cased by SetValue.
            /// </summary>
            private System.Collections.Generic.Dictionary<string, int> recCounts = new System.Collections.Generic.Dictionary<string, int>(63);

            public CGetMaxRecord(CE50AppProtocol rootClass)
            {
                RootClass = rootClass;
            }

            /// <summary>
            /// Shares the parent's count cache but answers -1 for the table maximum. Lookups made
            /// through NoDefault therefore never start a maximum-id query.
            /// </summary>
            private class CGetMaxRecordRestrict : CGetMaxRecord
            {
                public CGetMaxRecordRestrict(CGetMaxRecord root) : base(root.RootClass)
                {
                    this.recCounts = root.recCounts;
                }

                public override int GetValue()
                {
                    return -1;
                }
            }

            /// <summary>Smaže původní hodnotu nejvyššího čísla záznamu</summary>
            public void ClearMaxId()
            {
                // Only the table maximum is forgotten. Per-table counts survive until ClearAll.
                Value = null;
            }

            public void ClearAll()
            {
                ClearMaxId();
                if (recCounts != null) recCounts.Clear();
            }

            /// <summary>Hodnota požadovaného záznamu nebo null pokud neznámé</summary>
            public int? Value { get; private set; }

            /// <summary>Jina verze pro CGetMaxRecord</summary>
            public virtual int GetValue()
            {
                // The first request asks the protocol object. A positive answer is cached and also
                // stored under the current table name, overwriting the older count.
                if (Value != null) return Value.Value;
                int nMaxID = RootClass.GetMaxRecorID();
                if (nMaxID > 0)
                {
                    Value = nMaxID;
                    if (recCounts == null) return nMaxID;
                    string tableName = RootClass.CurrentTable;
                    if (String.IsNullOrEmpty(tableName)) return nMaxID;
                    SetValue(tableName, nMaxID, true);
                }
                return nMaxID;
            }

            /// <summary>Z ECR načte počet záznamu v požadované tabulce nebo počet zadaný v konfiguraci</summary>
            public int GetValue(string valueName)
            {
                // Names are upper-cased and must pass CTextConvert.IsAlphaUpStr, otherwise 0 is
                // returned. Known names come from the cache. Others are counted on the device
                // through their "Table_" mapping and cached. If that fails, a "<NAME>_DEF" entry
                // from the capabilities is used, and then 0.
                if (recCounts == null)
                {
                    throw new InvalidOperationException();
                }
                if (String.IsNullOrEmpty(valueName))
                {
                    return 0;
                }
                valueName = valueName.ToUpper();
                if (!CTextConvert.IsAlphaUpStr(valueName, false)) return 0;
                if (recCounts.ContainsKey(valueName))
                {
                    return recCounts[valueName];
                }
                int nRecordCount;
                if (RootClass.GetRecordCountExt(valueName, out nRecordCount) == eGRetVal.AllOk)
                {
                    SetValue(valueName, nRecordCount, true);
                    return nRecordCount;
                }

                valueName += "_DEF";
                if (recCounts.ContainsKey(valueName))
                {
                    return recCounts[valueName];
                }
                return 0;
            }


            /// <summary>
            /// A new key is always added, while an existing one is replaced only with rewrite;
            /// false means nothing changed.
            /// </summary>
            public bool SetValue(string key, int value, bool rewrite)
            {
                if (String.IsNullOrEmpty(key))
                {
                    return false;
                }
                key = key.ToUpper();
                if (!recCounts.ContainsKey(key))
                {
                    recCounts.Add(key, value);
                }
                else if (rewrite)
                {
                    recCounts[key] = value;
                }
                else
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Returns a new restricted view on each access, sharing this cache.
            /// </summary>
            internal IGetValueByType NoDefault
            {
                get
                {
                    return new CGetMaxRecordRestrict(this);
                }
            }

            /// <summary>
            /// Text that is not an int is refused instead of throwing.
            /// </summary>
            public bool SetValue(string key, string value, bool rewrite)
            {
                try
                {
                    return SetValue(key, int.Parse(value), rewrite);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>Filtr definice</summary>
        [System.Diagnostics.DebuggerDisplay("Filter: Active = {IsSet}, ReadedCount = {GetCount}, Min = {MinID}, Max = {MaxID}, NonZero = {NonZero}, Position = {CurrentID}")]
        protected struct SFilterIndex
        {
            /// <summary>Filtr je aktivován</summary>
            public bool IsSet;
            /// <summary>Prodej je nenulový</summary>
            public bool NonZero;
            /// <summary>Počet získaných nenulových prodejů nebo -1 v případě chyby.</summary>
            public int GetCount;
            /// <summary>Pokud je prodej nenulový, pak to je index nejmenšího prodeje.
            /// Pokud je letter, pak to je index nejmenšího záznamu.</summary>
            public uint MinID;
            /// <summary>Pokud je prodej nenulový, pak to je index největšího prodeje.
            /// Pokud je letter, pak to je index největšího záznamu.</summary>
            public uint MaxID;
            /// <summary>Pokud je prodej nenulový, pak to je index přechozího/následujícího načteného prodeje.
            /// Pokud je letter, pak to je index přechozího/následujícího načteného záznamu.</summary>
            public uint CurrentID;
            /// <summary>Jméno filtru pro nenulové záznamy</summary>
            public string FilterName;
            /// <summary>O dstraní předchozí nastavean filtr dat</summary>
            public void Clear()
            {
                this.FilterName = null;
                this.CurrentID = 0;
                // -2 marks the count as unread. -1 is used for a failed count.
                this.GetCount = -2;
                this.NonZero = false;
                this.IsSet = false;
                this.MinID = 0;
                this.MaxID = 0;
            }
        }

        /// <summary>Seznam hodnot, který lze naplnit z vlastností pokladny.</summary>
        protected interface IInitValuesList
        {
            /// <summary>Nastaví hodnotu </summary>
            bool SetValue(string key, string value, bool rewrite);
        }
    }
}
