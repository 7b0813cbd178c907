using Telbetec.RalriNex.LinkComm;
using Telbetec.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Provides access to the fiscal memory or operational memory of cash registers, 
    /// that supports original EURO50 protocol (16 hexadecimal digittal CRC-32 with a comma (',') separator).
    /// </summary>
    /// <remarks>
    /// Obsolete name: CE50AppProt.
    /// </remarks>
    internal sealed partial class Euro50AppProtocol : ApplicationProtocol
    {
        private const string defaultFilesPath = "E50\\";

        private const string s_ConnectString = "CONNECT";
        private const string s_DisconnectString = "DISCONNECT";

        private const string s_FiscalInfoRequestName = "fiscalinfo";
        private const string s_FiscalInfoRequestXml = "fiscalinfo:xml";
        private const string s_FiscalInfoRequestJson = "fiscalinfo:json";
        private const string s_FiscalInfoStartStr = "fiscalinfo\\";
        private const string fiscalInfoGetHeaderName = "gethead";

        private bool m_bChangedTable;
        private bool[] m_RecordsToClear;
        private string m_LimitProtocolVersion;
        private TableInfo m_ReceiptTableInfo;
        private HeaderDataList m_FiscalInfoData;
        private FilterIndex m_FilterSettings;
        private MyTimeOutCfg myTimeOut;

        private readonly TextJrnFile m_RawDataFile;
        private readonly CashRegisterIdentification cashRegisterIdentification;
        private Dictionary<uint, eGRetVal> m_ECR_CustomErrors;
        private int m_SplitMode;

        private string receiptType, receiptMode, advancedSaleErrorInformationText;
        private object m_nBinaryRecordCount, m_nBinaryRecordPosition;

        private GetMaxRecord GetMaxRecorClass { get; }

        private bool addAdvancedSaleErrorInformationText = true;

        /// <summary>
        /// Creates new object for communication with Euro50 cash register.
        /// </summary>
        /// <param name="f_Country">
        /// Country of the cash register. Short name of country (2-3 letters).
        /// (for example "MKD")
        /// For test or universal modules is possible to use "XXX".
        /// For future auto identification values "*" or "AUTO" can be used and the country 
        /// will be updated at connection time.
        /// </param>
        /// <param name="f_IdentName">
        /// Identification string.
        /// String that contains type and version of cash register in format 'Ver#M" followed by '[*]C'
        /// - '#' means protocol version: 9, 10 or 11 
        /// - 'M' means product version: 1, 1x (for E50 V9) or 2, 2x (for E54 V9)
        /// - '[*]C' is cash register type: E20, E50, E54
        /// (for example "Ver9.1*E50")
        /// </param>
        public Euro50AppProtocol(string f_Country, string f_IdentName) : base(f_Country)
        {
            if (string.IsNullOrEmpty(f_IdentName))
            {
                throw new ArgumentNullException(nameof(f_IdentName));
            }

            m_EcrTypesList = new CashRegCapabilities();
            if (m_EcrTypesList.OpenCashRegisterList(f_Country, f_IdentName) != eGRetVal.AllOk)
            {
                throw new InvalidOperationException();
            }

            cashRegisterIdentification = CashRegisterIdentification.Create(m_EcrTypesList, f_IdentName, f_Country);

            if (((ICapabilities)m_EcrTypesList).GetValue("encoding", out string encodingName) != eGRetVal.AllOk)
            {
                encodingName = "Windows-1250";
            }
            if (((ICapabilities)m_EcrTypesList).GetValue("Separators", out string separators) != eGRetVal.AllOk)
            {
                separators = ".";
            }
            if (separators.Length == 1)
            {
                m_NumTxt.SetEcrInterfaceSeparators(separators[0], '\0');
            }
            else if (separators.Length == 2)
            {
                m_NumTxt.SetEcrInterfaceSeparators(separators[0], separators[1]);
            }

            m_AbortTimeOut = 5000;
            m_FilterSettings.Clear();
            GetMaxRecorClass = new GetMaxRecord(this);
            m_TextDataConvert = new TextBinConvertE50(encodingName);
            m_RawDataFile = new TextJrnFile(encodingName, "\n");
            myTimeOut = new MyTimeOutCfg((ICapabilities)m_EcrTypesList);
        }

        /// <summary>
        /// Destroys the object and any resources associated with it.
        /// </summary>
        public override void Dispose()
        {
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
            try
            {
                m_Link?.Dispose();
            }
            catch (Exception)
            {
            }
            base.Dispose();
        }


        /// <summary>
        /// Connect to the cash register.
        /// </summary>
        /// <param name="f_Name">
        /// Not used.
        /// </param>
        /// <param name="f_Password">
        /// Used as outgoing network identifier for TCP/IP protocols.
        /// </param>
        /// <returns>
        /// AllOk - Connected successfuly.
        /// CommunicationError - External communication error - generaly some problem 
        ///     with COM port.
        /// WrongEcrTypeConnected - Wrong cash register type is connected.
        ///     For example if function object is created for CST1 the call for CST2 will result with this error.
        ///     Units for the same cash register type but with different (firmware) version are acceptable.
        /// AlreadyConnected - Communication is already established - the cash register is already connected to the host. 
        /// ConnectionTimeOut - No response.
        /// RequestRejected - The cash register is busy and can not accept the command.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// IncorrectEcrReply - The device resend the answer - response was valid but on wrong command.
        /// PortInitalisationError - Initialisation (Create) of a object failed.
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// Disposed - Function object is disposed - method can not be called.
        /// </returns>
        public override eGRetVal Connect(string f_Name, string f_Password)
        {
            EnterFunction(FunctionLevel.External, nameof(Connect), new string[] { f_Name, f_Password == null ? null : "*****" });

            if (m_Link == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.PortInitalisationError);
            }
            if (m_Link.IsConnected)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.AlreadyConnected);
            }
            m_DeviceInfo = null;
            m_ECR_CustomErrors = null;
            GetMaxRecorClass.ClearAll();

            if (m_Link == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.EcrNotInitialised);
            }
            eGRetVal result = m_Link.Connect();
            if (result != eGRetVal.AllOk)
            {
                string errorMsg = m_Link.ErrorMessage;
                m_Link.Disconnect();
                SetLastError(result, errorMsg);
                return LeaveFunction(FunctionLevel.External, result, "LinkProtocolConnect()");
            }

            // send "CONNECT" (up to two attempts)
            int retryToConnect = 2;
            while (retryToConnect > 0)
            {
                result = SendReceivePacket(s_ConnectString, null, out string response, myTimeOut.Connect);
                if (result == eGRetVal.CommunicationTimeOut)
                {
                    result = eGRetVal.ConnectionTimeOut;
                }
                if (result == eGRetVal.AllOk)
                {
                    result = SplitDecodeErrorNumber(ref response, s_ConnectString);
                }
                retryToConnect--;
                if (retryToConnect > 0 && result == eGRetVal.RequestRejected)
                {
                    continue;
                }
                if (result != eGRetVal.AllOk)
                {
                    string errorMsg = m_Link.ErrorMessage;
                    m_Link.Disconnect();
                    SetLastError(result, errorMsg);
                    return LeaveFunction(FunctionLevel.External, result, s_ConnectString);
                }
                break;
            }
            m_CommunicationState |= AppCommStates.Connected;

            // send "GETDEVINFO"
            result = SendReceivePacket("GETDEVINFO", null, out string rcvDevice, myTimeOut.Connect);
            if (result == eGRetVal.AllOk)
            {
                result = SplitDecodeErrorNumber(ref rcvDevice, "GETDEVINFO");
            }
            if (result == eGRetVal.AllOk)
            {
                E50DeviceInfo devInfo = new E50DeviceInfo(rcvDevice, this, out result);
                m_DeviceInfo = devInfo;

                if (result == eGRetVal.InvalidInputZeroData)
                {
                    result = eGRetVal.IncorrectEcrReply;
                }

                switch (result)
                {
                    case eGRetVal.AllOk:
                        if (!cashRegisterIdentification.IsMyType(m_DeviceInfo))
                        {
                            result = eGRetVal.WrongEcrTypeConnected;
                        }
                        else if (m_LimitProtocolVersion != null && m_LimitProtocolVersion.Length > 0)
                        {
                            string allowedVersion = devInfo.ProtocolVersion.ToString(1) + devInfo.FiscalTypeString;
                            if (!m_LimitProtocolVersion.Contains(allowedVersion))
                            {
                                result = SetLastError(eGRetVal.DisabledEcrProtocolVersion, devInfo.VersionStr);
                            }
                        }
                        break;

                    case eGRetVal.NotSupportedEcrProtocolVersion:
                        SetLastError(eGRetVal.NotSupportedEcrProtocolVersion, devInfo.VersionStr);
                        break;
                }
                if (result != eGRetVal.AllOk)
                {
                    Disconnect();
                    if (devInfo == null || string.IsNullOrEmpty(devInfo.ShortInfoString))
                    {
                        SetLastError(result);
                    }
                    else
                    {
                        SetLastError(result, devInfo.ShortInfoString.Replace('\t', '_'));
                    }
                    return LeaveFunction(FunctionLevel.Debug, result, $"(ecr type)", cashRegisterIdentification.ToString());
                }
                devInfo.SetValues("$", GetMaxRecorClass, false);
            }
            else
            {
                Disconnect();
            }
            myTimeOut = new MyTimeOutCfg((ICapabilities)m_DeviceInfo, myTimeOut);
            return LeaveFunction(FunctionLevel.External, result);
        }

        /// <summary>
        /// Disconnect from the cash register.
        /// </summary>
        /// <returns>
        /// AllOk - Disconnected successfuly.
        /// NotConnected - Communication has been already closed - the cash register is not connected to the host.
        ///
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// 
        /// CanNotDisconnect - Connection can not be disconnected - the 'persistent' connection is established.
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// Disposed - Function object is disposed - method can not be called.
        /// 
        /// NotSupportedEcrType - ECR does not support this operation.
        /// NotSupportedProtocolUid - ECR protocol not supported by this module.
        /// 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// 
        /// CommunicationAborted - Communication aborted by Abort call.
        /// CommunicationFailed - Communication failed on application level.
        /// 
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// 
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedReadWriteRawModeType - Not supported communication type 'Test' - for test can be used only E-Test.
        /// NotSupportedTableConfigLinkProctocolType - Not supported link type. This can be the result of wrong settings in the configuration files.
        /// </returns>
        public override eGRetVal Disconnect()
        {
            EnterFunction(FunctionLevel.External, nameof(Disconnect));

            if (m_Link == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotConnected);
            }
            eGRetVal result;
            if (IsTableOpen())
            { // if it is necessary (required) close current table
                result = CloseTable();
                if (result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, result);
                }
            }
            if (!IsConnected())
            { // if (after possible CloseTable ??) connection is closed - return NotConnected, and close link
                m_Link.Disconnect();
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotConnected);
            }
            if (IsCommunication(true))
            {  // if now communication is with "Connect" -> die not send any commands
                return LeaveFunction(FunctionLevel.External, eGRetVal.CanNotDisconnect);
            }
            // remove possible environment 'ABORT mode'
            m_Link.RemoveAbortFlag();
            // send command "DISCONNECT"
            result = SendReceivePacket(s_DisconnectString, null, out string response, myTimeOut.Disconnect);
            if (result == eGRetVal.AllOk)
            {
                result = SplitDecodeErrorNumber(ref response, s_DisconnectString);
            }
            if (result == eGRetVal.AllOk)
            {
                result = m_Link.Disconnect();
                SetLastError(result, m_Link.ErrorMessage);
            }
            else
            {
                m_Link.Disconnect();
            }
            m_CommunicationState = AppCommStates.Disconnected;
            GetMaxRecorClass.ClearAll();
            myTimeOut = myTimeOut.Parent;
            return LeaveFunction(FunctionLevel.External, result);
        }

        /// <summary>
        /// Identify cash register on the base of the header
        /// </summary>
        /// <param name="f_Header">
        /// Input - information about the table - format depends from used protocol.
        /// Description of header values is given by current device specifications
        /// </param>
        /// <param name="f_ReceivedData">
        /// Output - information about the table returned from cash register - format depends from used protocol.
        /// Description of header values is given by current device specifications
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// CommunicationError - External communication error - generaly some problem 
        /// with COM port.
        /// WrongEcrTypeConnected - Wrong cash register type is connected.
        /// For example if function object is created for CST1 the call for CST2 will result with this error.
        /// Units for the same cash register type but with different (firmware) version are acceptable.
        /// 
        /// ConnectionTimeOut - No response.
        /// RequestRejected - The cash register is busy and can not accept the command.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// IncorrectEcrReply - The device resend the answer - response was valid but not valid
        /// table ot data is received.
        /// 
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// Disposed - Function object is disposed - method can not be called.
        /// WrondDecInSettings - The decimal separator from the settings is different from 
        /// the decimal separator in the received data.
        /// 
        /// ResponseTimeoOut - No response was received in defined time. The function waits for a response for ET_ComPortTimeOut optional parameter from configuration file or 1000ms.
        /// CheckHeaderTimeOut - Allowed time was over while the headers was compared. As a status of the connection is restored, 
        /// and the application must take other header because of the temporary presence of external app.
        /// </returns>
        /// <remarks>
        /// The called function uses specified header for cash register identification check.
        /// If the header does not match the header of the connected cash register,
        /// CommunicationFailed (but not WrongEcrTypeConnected) is returned as a result.
        /// <para><see cref="DeviceModelAndVersion"/> class provides wrapper around this function. 
        /// It also caches the header and tries to detect its change.
        /// </para>
        /// </remarks>
        public override eGRetVal ReceiveDeviceInfo(string f_Header, out string f_ReceivedData)
        {
            EnterFunction(FunctionLevel.External, nameof(ReceiveDeviceInfo), f_Header);

            bool isHeaderSearch = m_LastRequestSearchDevInfHeader;
            m_LastRequestSearchDevInfHeader = f_Header == null;

            if (IsConnected())
            {
                m_DeviceInfo.InitAdvDevTable();
                eGRetVal result = m_DeviceInfo.GetDeviceInfo(f_Header, isHeaderSearch, out f_ReceivedData);
                return LeaveFunction(FunctionLevel.External, result, f_ReceivedData);
            }

            eGRetVal internalResult = eGRetVal.AllOk;
            if ((m_DeviceInfo == null || string.IsNullOrEmpty(f_Header)) || isHeaderSearch)
            {
                m_DeviceInfo = null;
                internalResult = Connect(null, null);
                if (internalResult == eGRetVal.AllOk)
                {
                    m_DeviceInfo.InitAdvDevTable();
                    _ = Disconnect();
                }
                else
                {
                    _ = GetLastErrorMsg(internalResult, out string lastMsg);
                    _ = Disconnect();
                    _ = SetLastError(internalResult, lastMsg);
                }
            }
            if (m_DeviceInfo == null)
            {
                if (internalResult == eGRetVal.AllOk)
                {
                    internalResult = eGRetVal.NotConnected;
                }
                f_ReceivedData = null;
                return LeaveFunction(FunctionLevel.External, internalResult);
            }
            m_DeviceInfo.InitAdvDevTable();
            internalResult = m_DeviceInfo.GetDeviceInfo(f_Header, isHeaderSearch, out f_ReceivedData);
            return LeaveFunction(FunctionLevel.External, internalResult, f_ReceivedData);
        }

        /// <summary>
        /// Retrieves the current value of the specified global device property.
        /// </summary>
        /// <param name="f_PropertyName">
        /// Identification string of the property according to ECR specification and module documentation.
        /// </param>
        /// <param name="f_PropertyValue">
        /// Value of the proprty. When the result is different from (is not) AllOk should not be used.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// ConnectionTimeOut - No response.
        /// RequestRejected - The cash register is busy and can not accept the command.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// IncorrectEcrReply - The device resend the answer - response was valid but not valid
        /// table ot data is received.
        /// ResponseTimeoOut - No response was received in defined time. The function waits for a response for ET_ComPortTimeOut optional parameter from configuration file or 1000ms.
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// UnknownVariable - Device property with specified name does not exist.
        /// Disposed - Function object is disposed - method can not be called.
        /// ReceiptIsOpen - Cann't call the method in this state - first call receipt close.
        /// </returns>
        public override eGRetVal GetDeviceInfo(string f_PropertyName, out string f_PropertyValue)
        {
            eGRetVal result = base.GetDeviceInfo(f_PropertyName, out f_PropertyValue);
            if (result != eGRetVal.UnknownVariable || string.IsNullOrEmpty(f_PropertyName))
            {
                return result;
            }

            EnterFunction(FunctionLevel.External, "E50.GetDeviceInfo",
                 f_PropertyName);

            if (f_PropertyName == s_FiscalInfoRequestXml)
            {
                f_PropertyValue = GetDeviceInfoXml();
                return string.IsNullOrEmpty(f_PropertyValue) ? eGRetVal.NotSupportedEcrOperation : eGRetVal.AllOk;
            }
            if (f_PropertyName == s_FiscalInfoRequestJson)
            {
                f_PropertyValue = GetDeviceInfoJson();
                return string.IsNullOrEmpty(f_PropertyValue) ? eGRetVal.NotSupportedEcrOperation : eGRetVal.AllOk;
            }

            if (!f_PropertyName.StartsWith(s_FiscalInfoStartStr, StringComparison.Ordinal))
            {
                f_PropertyValue = null;
                return LeaveFunction(FunctionLevel.External, result, f_PropertyValue);
            }
            string fiscalParam = f_PropertyName.Substring(s_FiscalInfoStartStr.Length);
            if (!TextConvert.IsAlphaLowStr(fiscalParam, false))
            {
                f_PropertyValue = null;
                return LeaveFunction(FunctionLevel.External, result, f_PropertyValue);
            }

            result = GetFiscalInfoValue(fiscalParam, out string response);
            if (!string.IsNullOrEmpty(response) && fiscalParam != fiscalInfoGetHeaderName)
            {
                f_PropertyValue = response.Substring(0, response.Length - 1);
            }
            else
            {
                f_PropertyValue = response;
            }
            return LeaveFunction(FunctionLevel.External, result, f_PropertyValue);
        }

        private string GetDeviceInfoXml()
        {
            if (GetFiscalInfoValue(fiscalInfoGetHeaderName, out string response) != eGRetVal.AllOk)
            {
                return null;
            }

            StringBuilder retValue = new StringBuilder(1024);
            int addedParams = 0;

            retValue.Append('<').Append(s_FiscalInfoRequestName + ' ');
            char separator = m_HeaderData.GetUserItemSeparator();
            foreach (string param in response.Trim(separator).Split(separator))
            {
                if (string.IsNullOrEmpty(param))
                {
                    continue;
                }
                if (GetFiscalInfoValue(param, out response) != eGRetVal.AllOk)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(response))
                {
                    response = response.RemoveLast();
                }
                addedParams++;
                _ = retValue.Append(param).Append("=\"").Append(TextConvert.TextToHtml(response)).Append("\" ");
            }
            if (addedParams == 0)
            {
                return null;
            }
            _ = retValue.Append("/>");
            return retValue.ToString();
        }

        private string GetDeviceInfoJson()
        {
            if (GetFiscalInfoValue(fiscalInfoGetHeaderName, out string response) != eGRetVal.AllOk)
            {
                return null;
            }

            StringBuilder retValue = new StringBuilder(1024);
            int addedParams = 0;

            retValue.Append('{');
            char separator = m_HeaderData.GetUserItemSeparator();
            foreach (string param in response.Trim(separator).Split(separator))
            {
                if (string.IsNullOrEmpty(param))
                {
                    continue;
                }
                if (GetFiscalInfoValue(param, out response) != eGRetVal.AllOk)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(response))
                {
                    response = response.RemoveLast();
                }

                if (addedParams > 0)
                {
                    _ = retValue.Append(", ");
                }
                addedParams++;
                _ = retValue.Append('"').Append(param).Append('"');
                _ = retValue.Append(':').Append(' ');

                m_ReceiptTableInfo.GetTableValueCfg(param, out _, out DataTypes type);
                bool putMarks;
                switch (type)
                {
                    case DataTypes.ID:
                        if (string.IsNullOrEmpty(response))
                        {
                            putMarks = false;
                            response = "null";
                            break;
                        }
                        putMarks = !int.TryParse(response, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _);
                        break;

                    case DataTypes.Number:
                        if (string.IsNullOrEmpty(response))
                        {
                            putMarks = false;
                            response = "null";
                            break;
                        }
                        putMarks = !double.TryParse(response, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
                        break;

                    default:
                        if (type == DataTypes.Bool)
                        {
                            switch (response)
                            {
                                case "0":
                                    response = "false";
                                    putMarks = false;
                                    break;
                                case "1":
                                    response = "true";
                                    putMarks = false;
                                    break;
                                default:
                                    putMarks = true;
                                    break;
                            }
                        }
                        else
                        {
                            putMarks = true;
                        }
                        break;
                }
                if (putMarks)
                {
                    retValue.Append('"').Append(response?.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
                }
                else
                {
                    retValue.Append(response);
                }
            }
            if (addedParams == 0)
            {
                return null;
            }
            retValue.Append('}');
            return retValue.ToString();
        }

        /// <summary>
        /// Create default link protocol instance.
        /// </summary>
        /// <param name="f_LinkProtocolSettings">
        /// Connection settings.
        /// Can be full configuration string or only type name in UPPER case.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// ConfigDataError - The configuration files are corrupted or/and information in
        /// the configuration files is invalid or inconsistent. 
        /// InvalidInputZeroData - Invalid input argument - empty (zero length) string.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// </returns>

        protected override eGRetVal CreateLinkProtocol(string f_LinkProtocolSettings)
        {
            EnterFunction(FunctionLevel.Internal1, nameof(CreateLinkProtocol), f_LinkProtocolSettings);
            if (string.IsNullOrEmpty(f_LinkProtocolSettings))
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }
            m_Link = LinkProtocol.Create(f_LinkProtocolSettings, m_TextDataConvert);
            if (m_Link == null)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotSupportedLinkProctocolType);
            }
            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
        }


        /// <summary>
        /// Read the value of specified driver configuration parameter.
        /// </summary>
        /// <param name="f_Name">
        /// Configuration parameter name. 
        /// The module supports (defines) following names (case sensitive) : 
        /// "include_server_message_in_error_text" - name of property of the cash register 
        /// whose value is added to the error message (after flush) if there is an error in the command.
        /// Initial (default) value is  "1".
        /// </param>
        /// <param name="f_Value">
        /// Output - value of specified driver parameter.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// CommunicationError - External communication error - generaly some problem 
        /// with COM port.
        /// WrongEcrTypeConnected - Wrong cash register type is connected.
        /// For example if function object is created for CST1 the call for CST2 will result with this error.
        /// Units for the same cash register type but with different (firmware) version are acceptable.
        /// 
        /// ConnectionTimeOut - No response.
        /// RequestRejected - The cash register is busy and can not accept the command.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// IncorrectEcrReply - The device resend the answer - response was valid but not valid
        /// table ot data is received.
        /// 
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// Disposed - Function object is disposed - method can not be called.
        /// WrondDecInSettings - The decimal separator from the settings is different from 
        /// the decimal separator in the received data.
        /// 
        /// ResponseTimeoOut - No response was received in defined time. The function waits for a response for ET_ComPortTimeOut optional parameter from configuration file or 1000ms.
        /// CheckHeaderTimeOut - Allowed time was over while the headers was compared. As a status of the connection is restored, 
        /// and the application must take other header because of the temporary presence of external app.
        /// 
        /// CommandAccepted - The command was accepted by the instrument.
        /// LineRecordNotSupported - LineRecord property is not supported for this operation on this type of cash register.
        /// CanNotDisconnect - Connection can not be disconnected - the 'persistent' connection is established.
        /// NotValidValue - Value is not valid for the command.
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// NotValidAppCfgIniIdentitystring - Not valid identification string in GetAppCfg.ini - file for another application or corrupted file.
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotOpenedEtestFile - Can not create or open the specified (in the GetAppCfg.ini) file for 'Test' communication mode.
        /// NotSupportedReadWriteRawModeType - Not supported communication type 'Test' - for test can be used only E-Test.
        /// NotSupportedTableConfigLinkProctocolType - Not supported link type. This can be the result of wrong settings in the configuration files.
        /// CommunicationAborted - Communication aborted by Abort call.
        /// NoMoreDataToRead - 'GetNextRecord' was called after the last record from the table is already get.
        /// HeaderNotSet - Header is not set - 'SetHeader' must be called before calling this method.
        /// NotSupportedAppCfgIniVersion - Not supported version of 'GetAppCfg.ini' - file for newer library.
        /// TableNotOpen - Request can not be serviced - the table is not open.
        /// TableIsOpen - No action on current state (table open) - first call table close.
        /// UnknownError - Unknown error - something is wrong.
        /// ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.
        /// CommunicationFailed - Communication failed on application level.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// ReadOnlyGroupValueHeaderName - The data is available but can not be explicitly set.
        /// These values are group values and can be used for reading.
        /// ReceiptIsOpen - Cann't call the method in this state - first call receipt close.
        /// </returns>

        public override eGRetVal GetConfigValue(string f_Name, out string f_Value)
        {
            eGRetVal Result = base.GetConfigValue(f_Name, out f_Value);
            if (Result != eGRetVal.UnknownVariable)
            {
                return Result;
            }
            EnterFunction(FunctionLevel.External, "CE50AppProt.GetConfigValue");

            switch (f_Name)
            {
                case "limit_protocol":
                    f_Value = m_LimitProtocolVersion;
                    Result = eGRetVal.AllOk;
                    break;

                case "ecr_encoding":
                    Result = ((ICapabilities)m_EcrTypesList).GetValue("encoding", out f_Value);
                    if (Result != eGRetVal.AllOk)
                    {
                        f_Value = "Windows-1250";
                    }
                    break;

                case "include_server_message_in_error_text":
                    f_Value = addAdvancedSaleErrorInformationText ? "1" : "0";
                    Result = eGRetVal.AllOk;
                    break;
            }
            if (f_Name.StartsWith("table_comm_name_"))
            {
                if (m_DeviceInfo == null)
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.NotConnected);
                }
                f_Value = GetTableCommName(f_Name.Remove(0, "table_comm_name_".Length));
                if (string.IsNullOrEmpty(f_Value))
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.UnknownVariable);
                }
                Result = eGRetVal.AllOk;
            }
            return LeaveFunction(FunctionLevel.External, Result, f_Value);
        }

        private string GetTableCommName(string f_UserName)
        {
            _ = GetTableParam(f_UserName, out string commName, out _);
            return commName;
        }

        private eGRetVal GetTableParam(string f_UserName, out string f_CommName,
            out string f_IdentFile)
        {
            if (string.IsNullOrEmpty(f_UserName))
            {
                f_CommName = null;
                f_IdentFile = null;
                return eGRetVal.InvalidInputZeroData;
            }
            f_UserName = f_UserName.ToUpper();
            eGRetVal Result = ((ICapabilities)m_DeviceInfo).GetValue("Table_" + f_UserName, out string loadValue);
            if (string.IsNullOrEmpty(loadValue))
            {
                Result = eGRetVal.ConfigDataError;
            }
            else if (Result == eGRetVal.AllOk)
            {
                string[] CommSplit = loadValue.Split('|');
                switch (CommSplit.Length)
                {
                    case 1:
                        f_CommName = f_UserName.ToUpper();
                        f_IdentFile = loadValue;
                        return Result;

                    case 2:
                        f_CommName = CommSplit[0];
                        f_IdentFile = CommSplit[1];
                        if (string.IsNullOrEmpty(f_CommName))
                        {
                            Result = eGRetVal.ConfigDataError;
                        }
                        else
                        {
                            f_CommName = f_CommName.ToUpper();
                            if (string.IsNullOrEmpty(f_IdentFile))
                            {
                                Result = eGRetVal.ConfigDataError;
                            }
                        }
                        return Result;
                }
                Result = eGRetVal.ConfigDataError;
            }
            f_CommName = null;
            f_IdentFile = null;
            return Result;
        }

        /// <summary>
        /// Resets assigned values to the default values of driver configuration parameter.
        /// 
        /// If connection is open - reset default value is reloaded.
        /// </summary>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// Disposed - Function object is disposed - method can not be called.
        /// </returns>
        public override eGRetVal ResetConfigValues()
        {
            eGRetVal Result = base.ResetConfigValues();
            if (Result != eGRetVal.AllOk)
            {
                return Result;
            }
            EnterFunction(FunctionLevel.External, "CE50AppProt.ResetConfigValues");
            m_LimitProtocolVersion = null;
            addAdvancedSaleErrorInformationText = true;

            if (m_HeaderData != null)
            {
                _ = m_HeaderData.DisableTransformationState(false);
            }

            return LeaveFunction(FunctionLevel.External, Result);
        }



        /// <summary>
        /// Assigns new value to the driver configuration parameter.
        /// </summary>
        /// <param name="f_Name">
        /// Configuration parameter name. 
        /// The module supports (defines) following names (case sensitive) : 
        /// "limit_protocol" - limit API to work with upecified protocol version.
        /// 
        /// "include_server_message_in_error_text" - name of property of the cash register 
        /// whose value is added to the error message (after flush) if there is an error in the command.
        /// Initial (default) value is  "1".
        /// </param>
        /// <param name="f_Value">
        /// Value of specified driver parameter.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// LineRecordNotSupported - LineRecord property is not supported for this operation on this type of cash register.
        /// CanNotDisconnect - Connection can not be disconnected - the 'persistent' connection is established.
        /// NotValidValue - Value is not valid for the command.
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// NotValidAppCfgIniIdentitystring - Not valid identification string in GetAppCfg.ini - file for another application or corrupted file.
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotOpenedEtestFile - Can not create or open the specified (in the GetAppCfg.ini) file for 'Test' communication mode.
        /// NotSupportedReadWriteRawModeType - Not supported communication type 'Test' - for test can be used only E-Test.
        /// NotSupportedTableConfigLinkProctocolType - Not supported link type. This can be the result of wrong settings in the configuration files.
        /// ConfigDataError - The configuration files are corrupted or/and information in
        /// the configuration files is invalid or inconsistent. 
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// CommunicationAborted - Communication aborted by Abort call.
        /// CommunicationFailed - Communication failed on application level.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// InvalidSpecifiedValue - Error while translating or transforming value.
        /// UnknownVariable - Unknown variable - value is not known.
        /// </returns>
        public override eGRetVal SetConfigValue(string f_Name, string f_Value)
        {
            eGRetVal Result = base.SetConfigValue(f_Name, f_Value);
            if (Result != eGRetVal.UnknownVariable)
            {
                return Result;
            }
            EnterFunction(FunctionLevel.External, "CE50AppProt.SetConfigValue");

            switch (f_Name)
            {
                case "limit_protocol":
                    if (string.IsNullOrEmpty(f_Value))
                    {
                        m_LimitProtocolVersion = null;
                    }
                    else
                    {
                        m_LimitProtocolVersion = f_Value.ToUpperInvariant();
                    }
                    Result = eGRetVal.AllOk;
                    break;

                case "include_server_message_in_error_text":
                    addAdvancedSaleErrorInformationText = InOutConvNumTxt.IsTrue(f_Value);
                    Result = eGRetVal.AllOk;
                    break;

                case "no_transformation":
                    Result = m_HeaderData.DisableTransformationState(InOutConvNumTxt.IsTrue(f_Value));
                    break;
            }
            return LeaveFunction(FunctionLevel.External, Result);
        }

        protected override TableInfo CreateTableInfo()
        {
            return new TableInfo(defaultFilesPath);
        }

        /// <summary>
        /// Opens a specified table for read/write for the following table-level operations. 
        /// After opening a table you can set header, associate data for request, request data or both.
        /// This is basic method to access table contents. 
        /// </summary>
        /// <param name="f_TableName">
        /// Identification string of the table according to ECR specification and module documentation.
        /// Standard table identifications are: ("PLU" - personifications lock ups, 
        /// "DEPT" - departments, "CLERKS" - for operators, "PAY" - for payment types - cheques, debit, credit, gift, etc., 
        /// and etc. - final list is given by the module documentation)
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly - table is open - only for "Read-only" - the table for modification is not 
        /// implemented or not allowed by the cash register configuration - contact fiscal device operator for enabling 
        /// the 'read/write' mode.
        /// 
        /// TableOpenReadOneWriteOne - Method finished successfuly - table is open -
        /// for read and write ("One" for all records in the table).
        /// 
        /// TableOpenReadOneWriteNone - Method finished successfuly - table is open -
        /// "Read-only" for "One" for all records in the table.
        /// 
        /// TableOpenReadOneWriteOneExist - Method finished successfuly - table is open -
        /// for read (in that case "One") and write (only for existing records) ("One" for all records in the table).
        ///
        /// TableOpenReadVarWriteNone - Method finished successfuly - table is open - 
        /// record lengths are not the same for the records in the table (so cannot set header for others) and the table is "Read-only".
        ///
        /// CommunicationError - External communication error - generaly some problem 
        /// with COM port.
        /// 
        /// WrongEcrTypeConnected - Wrong cash register type is connected.
        /// For example if function object is created for CST1 the call for CST2 will result with this error.
        /// Units for the same cash register type but with different (firmware) version are acceptable.
        /// 
        /// ConnectionTimeOut - No response.
        /// RequestRejected - The cash register is busy and can not accept the command.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// IncorrectEcrReply - The device resend the answer - response was valid but not valid
        /// table ot data is received.
        /// 
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// WrondDecInSettings - The decimal separator from the settings is different from 
        /// the decimal separator in the received data.
        /// 
        /// ResponseTimeoOut - No response was received in defined time. The function waits for a response for ET_ComPortTimeOut optional parameter from configuration file or 1000ms.
        /// CheckHeaderTimeOut - Allowed time was over while the headers was compared. As a status of the connection is restored, 
        /// and the application must take other header because of the temporary presence of external app.
        /// 
        /// NotSupportedTable - Table is not supported - unknown table name or the cash register does not 
        /// support the specified table.
        /// 
        /// LineRecordNotSupported - Operation is not supported for this ECR type 
        /// (not implemented or not allowed by the cash register configuration -
        /// contact fiscal device operator for enabling the 'read/write' mode)
        /// 
        /// TableIsOpen - No action on current state (table open) - first call table close.
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// NotValidAppCfgIniIdentitystring - Not valid identification string in GetAppCfg.ini - file for another application or corrupted file.
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotOpenedEtestFile - Can not create or open the specified (in the GetAppCfg.ini) file for 'Test' communication mode.
        /// NotSupportedReadWriteRawModeType - Not supported communication type 'Test' - for test can be used only E-Test.
        /// NotSupportedTableConfigLinkProctocolType - Not supported link type. This can be the result of wrong settings in the configuration files.
        /// ConfigDataError - The configuration files are corrupted or/and information in
        /// the configuration files is invalid or inconsistent. 
        /// CommunicationAborted - Communication aborted by Abort call.
        /// CommunicationFailed - Communication failed on application level.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// InvalidCallOrder - 'GetHeader' should be called before calling this method.
        /// </returns>

        public override eGRetVal OpenTable(string f_TableName)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;

            EnterFunction(FunctionLevel.External, nameof(OpenTable), f_TableName);
            m_CurrentDataTable = null;

            if (string.IsNullOrEmpty(f_TableName))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.InvalidInputZeroData);
            }
            string openHeader = null;
            m_bChangedTable = false;

            int specialCharPos = f_TableName.IndexOf(':');
            if ((specialCharPos > 0) && (specialCharPos < f_TableName.Length))
            {
                openHeader = f_TableName.Substring(specialCharPos + 1);
                f_TableName = f_TableName.Substring(0, specialCharPos);
            }
            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }
            if (!IsConnected())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotConnected);
            }
            if (IsCommunication(false))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.CommunicationInProgress);
            }
            eGRetVal result = TryEnterEcrMode(AppCommStates.OpenTable);
            if (result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, result);
            }
            if (m_CurrentDataTable != null)
            {
                _ = LeaveEcrMode(AppCommStates.OpenTable);
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableIsOpen);
            }

            result = GetTableParam(f_TableName, out f_TableName, out string identFile);
            if (result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedTable);
            }

            result = m_TableInfo.LoadTable(identFile, m_DeviceInfo);
            if (result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedTable);
            }

            result = EnterEcrMode(AppCommStates.OpenTable);
            if (result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, result);
            }

            m_CurrentDataTable = f_TableName;
            m_FilterSettings.Clear();
            GetMaxRecorClass.ClearMaxId();

            _ = m_TableInfo.GetTableProperty("RO", out int readOnly, GetMaxRecorClass);
            m_IsTableReadOnly = readOnly > 0;
            myTimeOut = new MyTimeOutCfg(m_TableInfo, GetMaxRecorClass, myTimeOut);

            result = m_HeaderData.OpenTable(m_TableInfo, openHeader);
            if (result != eGRetVal.AllOk)
            {
                if (result == eGRetVal.TableIsReadOnly)
                {
                    m_IsTableReadOnly = true;
                }
                else
                {
                    return result;
                }
            }

            _ = m_TableInfo.GetTableProperty("SplitMode", out m_SplitMode);
            if (m_SplitMode != 0 && m_SplitMode != 3)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.ConfigFileVersionError_DataMismatch);
            }

            return LeaveFunction(FunctionLevel.External, (m_IsTableReadOnly) ? eGRetVal.TableOpenReadOneWriteNone : eGRetVal.TableOpenReadOneWriteOne);
        }


        /// <summary>
        /// Set specified parameter of the interface of the cash register.
        /// 
        /// The setting depends from the cash register type and the used protocol.
        /// </summary>
        /// <param name="f_Name">
        /// One of E50 cash register interface parameters in lowercase. The module supports (defines) following parameters (and values):
        /// "store_raw" - Enables or disables the storing of the received data in a ASCII file. This file is used by E50_PData tool. 
        /// Accepted values are:
        /// "-", "" or null to disable storing - the file is closed;
        /// "#" or "#[prefix]"  to enable storing for current table in file with name "table.jrn" or "[prefix]_table.jrn" 
        /// (one file per table). This mode is usable for getting geader and records.
        /// [path][file_name] with optional path to specify the directory where your file should be written. One file for all data.
        /// </param>
        /// <param name="f_Value">
        /// Value for the cash register interface parameters. Accepted values are described in parameter description.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// NotSupportedOperation - There is no action for the command on this cash register configuration.
        /// LineRecordNotSupported - LineRecord property is not supported for this operation on this type of cash register.
        /// CanNotDisconnect - Connection can not be disconnected - the 'persistent' connection is established.
        /// NotValidValue - Value is not valid for the command.
        /// TableNotOpen - Request can not be serviced - the table is not open.
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// NotValidAppCfgIniIdentitystring - Not valid identification string in GetAppCfg.ini - file for another application or corrupted file.
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotOpenedEtestFile - Can not create or open the specified (in the GetAppCfg.ini) file for 'Test' communication mode.
        /// NotSupportedReadWriteRawModeType - Not supported communication type 'Test' - for test can be used only E-Test.
        /// NotSupportedTableConfigLinkProctocolType - Not supported link type. This can be the result of wrong settings in the configuration files.
        /// ConfigDataError - The configuration files are corrupted or/and information in
        /// the configuration files is invalid or inconsistent. 
        /// CommunicationAborted - Communication aborted by Abort call.
        /// CommunicationFailed - Communication failed on application level.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// </returns>
        public override eGRetVal SetTableParam(string f_Name, string f_Value)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;

            EnterFunction(FunctionLevel.External, f_Name, f_Value);

            if (string.IsNullOrEmpty(f_Name) || string.IsNullOrEmpty(f_Value))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.InvalidInputZeroData);
            }

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            // ------ set store raw -------------------------
            f_Name = f_Name.ToLower();
            if (f_Name == "store_raw")
            {
                if (!IsTableOpen())
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
                }

                if (m_TableInfo.GetTableProperty("Store_raw_type", out int iMode, GetMaxRecorClass) != eGRetVal.AllOk || iMode == 0)
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedOperationParam);
                }

                m_RawDataFile.SetFileName(f_Value);

                switch (iMode)
                {
                    case 0:
                        return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedOperationParam);
                    case 1:
                        return LeaveFunction(FunctionLevel.External, m_RawDataFile.CreateFile(true));
                    case 2:
                    case 4:
                        return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
                    case 3:
                        return LeaveFunction(FunctionLevel.External, m_RawDataFile.CreateFile(false));
                    default:
                        return LeaveFunction(FunctionLevel.External, eGRetVal.ConfigDataError);
                }
            }

            return LeaveFunction(FunctionLevel.External, eGRetVal.UnknownVariable);
        }

        /// <summary>
        /// Close previously opened table closing possibly pending Delayed/Prefer Delayed delete.
        /// 
        /// To close the current table use 'CloseTable' method.
        /// </summary>
        /// <returns>
        /// AllOk - Table closed successfuly.
        /// CommandAccepted - Command accepted, but not processed yet - delete delayed is pending - call this method again to close table after the action is complete.
        /// TableNotOpen - Request can not be serviced - the table is not open.
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// NotValidAppCfgIniIdentitystring - Not valid identification string in GetAppCfg.ini - file for another application or corrupted file.
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotOpenedEtestFile - Can not create or open the specified (in the GetAppCfg.ini) file for 'Test' communication mode.
        /// NotSupportedReadWriteRawModeType - Not supported communication type 'Test' - for test can be used only E-Test.
        /// NotSupportedTableConfigLinkProctocolType - Not supported link type. This can be the result of wrong settings in the configuration files.
        /// ConfigDataError - The configuration files are corrupted or/and information in
        /// the configuration files is invalid or inconsistent. 
        /// CommunicationAborted - Communication aborted by Abort call.
        /// CommunicationFailed - Communication failed on application level.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// FileNotClosed - Attempt to close table while its content's is currently written to an external file.
        /// NotConnected - Communication has been already closed - the cash register is not connected to the host.
        /// TableIsOpen - In this phase the operation is not available - first call table close.
        /// CanNotDisconnect - Connection can not be disconnected - the 'persistent' connection is established.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// ErrorOpeningFile - Error while opening specified file.
        /// FileReadError - Error while reading from a file - no access data in file.
        /// FileFormatError - Unknown or damaged file structure - corrupted data - not a valid file.
        /// NotEnoughMemory - Not enough memory to finish the operation.
        /// ConfigFileVersionError_DataMismatch - Version of config file is not compatible with version of library data. Use installation to upgrade the configuration files.
        /// </returns>
        public override eGRetVal CloseTable()
        {
            EnterFunction(FunctionLevel.External, nameof(CloseTable));

            eGRetVal Result = eGRetVal.TableNotOpen;
            if (m_CurrentDataTable == null)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = eGRetVal.CommunicationInProgress;
            if (IsCommunication(true))
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = FlushRecords(true);

            // close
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
            myTimeOut = myTimeOut.Parent;

            if (Result == eGRetVal.AllOk)
            {
                Result = LeaveEcrMode(AppCommStates.OpenTable);
            }
            else
            {
                _ = LeaveEcrMode(AppCommStates.OpenTable);
            }

            if (m_RawDataFile.IsOpen())
            {
                if (Result == eGRetVal.AllOk)
                {
                    Result = m_RawDataFile.Close();
                }
                else
                {
                    _ = m_RawDataFile.Close();
                }
            }
            m_RawDataFile.SetFileName(null);

            m_SplitMode = 0;
            m_bChangedTable = false;

            return LeaveFunction(FunctionLevel.External, Result);
        }

        /// <summary>
        /// Save the changes in the cash register that are result of operations with the table.
        /// </summary>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// NoMoreDataToRead - 'GetNextRecord' was called after the last record from the table is already get.
        /// 
        /// Communication errors:
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// </returns>
        public override eGRetVal FlushRecords()
        {
            EnterFunction(FunctionLevel.External, nameof(FlushRecords));

            return LeaveFunction(FunctionLevel.External, FlushRecords(false));
        }

        private eGRetVal FlushRecords(bool f_bCloseTable)
        {
            EnterFunction(FunctionLevel.Internal1, nameof(FlushRecords),
                 f_bCloseTable ? "OnClose" : "Default");
            if (!m_bChangedTable)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk, "flush - no change");
            }

            eGRetVal Result;
            if (m_RecordsToClear != null)
            {
                Result = FlushResetRecords();
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }
            Result = m_TableInfo.GetTableProperty("FlushOnClose", out bool flushOnClose, GetMaxRecorClass);
            if (Result != eGRetVal.AllOk || (flushOnClose && !f_bCloseTable))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
            }

            // send the flush command after written commands in current table
            Result = m_TableInfo.GetTableProperty("FlushCMD", out string commandValue);
            if (Result != eGRetVal.AllOk || string.IsNullOrEmpty(commandValue))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
            }
            Result = m_TableInfo.GetTableProperty("FlushTime", out int iFlushTime, GetMaxRecorClass);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
            }
            iFlushTime = Math.Max(iFlushTime, myTimeOut.Application);
            if (commandValue != "RECONNECT")
            {
                Result = SendReceivePacket(commandValue, null, out string rcvCommandData, iFlushTime);
                if (Result == eGRetVal.AllOk)
                {
                    Result = SplitDecodeErrorNumber(ref rcvCommandData, commandValue);
                }
                if (Result == eGRetVal.AllOk)
                {
                    m_bChangedTable = false;
                }
                return LeaveFunction(FunctionLevel.External, Result);
            }
            else
            { // do DISCONNECT, CONNECT and SETHEAD current_header
                Result = SendReceivePacket(s_DisconnectString, null, out string rcvCommandData, iFlushTime);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
                Result = SendReceivePacket(s_ConnectString, null, out rcvCommandData, iFlushTime);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
                if (m_HeaderData != null && !string.IsNullOrEmpty(m_CurrentDataTable) && !string.IsNullOrEmpty(m_HeaderData.GetEcrHeader()))
                {
                    Result = SendCurrentHeader(out rcvCommandData);
                }
                m_bChangedTable = false;
            }
            return LeaveFunction(FunctionLevel.External, Result);
        }

        private eGRetVal SendCurrentHeader(out string response)
        {
            if (m_HeaderData == null)
            {
                response = null;
                return eGRetVal.HeaderNotSet;
            }
            string header = m_HeaderData.GetEcrHeader();
            if (string.IsNullOrEmpty(header))
            {
                response = null;
                return eGRetVal.HeaderNotSet;
            }
            header = m_FilterSettings.NonZero ? (m_FilterSettings.FilterName + '\t' + header) :
                (m_CurrentDataTable + '\t' + header);
            return SendReceivePacket("SETHEAD", header, out response);
        }

        /// <summary>
        /// Clear (delete) all records of the specified table in the cash register.
        /// </summary>
        /// <param name="f_TableName">
        /// Identification string of the table according to module documentation.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// NotSupportedOperation - There is no action for the command on this cash register configuration.
        /// NotSupportedTable - Table is not supported for clearing.
        /// </returns>
        public override eGRetVal ClearTable(string f_TableName)
        {
            EnterFunction(FunctionLevel.External, nameof(ClearTable), f_TableName);

            f_TableName = f_TableName.ToLower();
            eGRetVal Result = ((ICapabilities)m_DeviceInfo).GetValue("ClearTable", out string clearCfg);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedOperation);
            }

            Result = TableInfo.SplitDataCfg(clearCfg, f_TableName, out string clearData);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedTable);
            }

            _ = ((ICapabilities)m_DeviceInfo).GetValue("TimeOut_Clear_" + f_TableName, out int clearTimeOut);
            Result = SendReceivePacket("CLEAR", clearData, out string rcvStr, Math.Max(clearTimeOut, myTimeOut.Application));
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result, rcvStr);
            }

            Result = SplitDecodeErrorNumber(ref rcvStr, "CLEAR");
            m_bChangedTable = false;
            return LeaveFunction(FunctionLevel.External, Result);
        }

        /// <summary>
        /// Retrieves the value of the specified property of the current table or binary transfer.
        /// </summary>
        /// <param name="f_PropertyName">
        /// Property name: "binary_record_count", "binary_record_position" or a property supported by the base implementation.
        /// </param>
        /// <param name="f_PropertyValue">
        /// Output - value of the property.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// InvalidCallOrder - The value is not available in the current state.
        /// </returns>
        public override eGRetVal GetTableInfo(string f_PropertyName, out string f_PropertyValue)
        {
            EnterFunction(FunctionLevel.External, nameof(GetTableInfo));

            if (!string.IsNullOrEmpty(f_PropertyName))
            {
                f_PropertyName = f_PropertyName.ToLower();
                switch (f_PropertyName)
                {
                    case "binary_record_count":
                        if (m_nBinaryRecordCount == null)
                        {
                            f_PropertyValue = null;
                            return LeaveFunction(FunctionLevel.External, eGRetVal.InvalidCallOrder);
                        }
                        f_PropertyValue = m_nBinaryRecordCount.ToString();
                        return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);

                    case "binary_record_position":
                        if (m_nBinaryRecordPosition == null)
                        {
                            f_PropertyValue = null;
                            return LeaveFunction(FunctionLevel.External, eGRetVal.InvalidCallOrder);
                        }
                        f_PropertyValue = m_nBinaryRecordPosition.ToString();
                        return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
                }
            }
            return LeaveFunction(FunctionLevel.External, base.GetTableInfo(f_PropertyName, out f_PropertyValue));
        }

        /// <summary>
        /// Get the header of the current table.
        /// </summary>
        /// <param name="f_Header">
        /// Output - header of the table - format depends from used protocol.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// Disposed - Function object is disposed - method can not be called.
        /// TableNotOpen - Request can not be serviced - the table is not open.
        /// </returns>
        public override eGRetVal GetHeader(out string f_Header)
        {
            f_Header = null;

            EnterFunction(FunctionLevel.External, nameof(GetHeader));

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            eGRetVal Result;
            if (m_RecordsToClear != null)
            {
                Result = FlushRecords(false);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result, f_Header);
                }
            }

            Result = m_TableInfo.GetTableProperty("LineRecord", out string lineRecord);
            if (Result == eGRetVal.AllOk && InOutConvNumTxt.IsTrue(lineRecord))
            {
                Result = HeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, m_TableInfo, out f_Header);
                _ = m_HeaderData.ConvertHeaderForUser(f_Header, out f_Header);
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = SendReceivePacket("GETHEAD", m_CurrentDataTable, out f_Header);
            if (Result != eGRetVal.AllOk)
            {
                f_Header = null;
                return LeaveFunction(FunctionLevel.External, Result, f_Header);
            }

            Result = SplitDecodeErrorNumber(ref f_Header, "GETHEAD");
            if (Result != eGRetVal.AllOk || f_Header == null)
            {
                string rcvHeader = f_Header;
                f_Header = null;
                return LeaveFunction(FunctionLevel.External, Result, rcvHeader);
            }

            Result = m_HeaderData.SetNewHeader(f_Header.ToLower().Split('\t'), false, GetMaxRecorClass);
            f_Header = m_HeaderData.GetHeaderForUser();
            return LeaveFunction(FunctionLevel.External, Result, f_Header);
        }

        /// <summary>
        /// Set the header of the current table for the following record operations.
        /// </summary>
        /// <param name="f_Header">
        /// Header of the table - format depends from used protocol.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// UnknownSomeHeaderItems - Header is set, but some of the items are unknown.
        /// Disposed - Function object is disposed - method can not be called.
        /// TableNotOpen - Request can not be serviced - the table is not open.
        /// </returns>
        public override eGRetVal SetHeader(string f_Header)
        {
            EnterFunction(FunctionLevel.External, nameof(SetHeader), f_Header);

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            eGRetVal Result;
            if (m_RecordsToClear != null)
            {
                Result = FlushRecords(false);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }

            Result = m_TableInfo.GetTableProperty("LineRecord", out string lineRecord);
            if (Result == eGRetVal.AllOk && InOutConvNumTxt.IsTrue(lineRecord))
            {
                Result = m_HeaderData.SetUserHeader(f_Header, GetMaxRecorClass);
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = m_HeaderData.SetUserHeader(f_Header, GetMaxRecorClass);
            bool unknownItems;
            switch (Result)
            {
                case eGRetVal.AllOk:
                    unknownItems = false;
                    break;

                case eGRetVal.UnknownSomeHeaderItems:
                    unknownItems = true;
                    break;

                default:
                    return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = SendCurrentHeader(out string response);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = SplitDecodeErrorNumber(ref response, "SETHEAD");
            if (unknownItems && Result == eGRetVal.AllOk)
            {
                Result = eGRetVal.UnknownSomeHeaderItems;
            }
            return LeaveFunction(FunctionLevel.External, Result);
        }

        /// <summary>
        /// Clear (delete) single or multiple records from the current fiscal table in the cash register.
        /// This is specialized table operation - most used to modify personifications lock-ups (PLUs).
        /// </summary>
        /// <param name="f_LowerRecordIndex">
        /// Index of first record to be deleted according to settings if 'f_DeleteMode' have form 'start [...]' -
        /// means that it is used only to start deleting (all or given records) sequence.
        /// </param>
        /// <param name="f_UpperRecordIndex">
        /// Index of last record to be deleted according to settings if 'f_DeleteMode' have form 'start [...]' -
        /// means that it is used only to start deleting (all or given records) sequence.
        /// </param>
        /// <param name="f_DeleteMode">
        /// The flag to define method used for ClearRecord, or to start range or single index record ClearRecord.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// CommandAccepted - The command has been accepted, but not processed yet.
        /// TableOpenedAsReadOnly - Action was not completed on a read-only open table.
        /// 
        /// Communication errors:
        /// InvalidCallOrder - Operation is not available - delete does not finish successfully or is not started.
        /// TableNotOpen - Request can not be serviced - the table is not open.
        /// TableOpenedAsReadOnly - Action was not completed on a read-only open table.
        /// ItemIndexValueOutOfRange - Item index is out of range.
        /// TableRecordIsReadOnly - Action can not be performed on the read-only record.
        /// NotSupportedOperation - Action is not supported.
        /// NotSupportedOperationParam - Value of the parameter or combination of parameters is not supported.
        /// TableClearNotSupported - Clear (delete) record is not supported.
        /// NotSupportedEcrOperation - Operation is not supported by the cash register itself.
        /// 
        /// TableClearNotPossible - Inconsistent table (operation impossible).
        /// TableClearOutOfRange - Indexes are out of supported range.
        /// InvalidValue - Invalid value.
        /// 
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// CommunicationAborted - Communication aborted by Abort call.
        /// CommunicationFailed - Communication failed on application level.
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        ///
        /// RequestRejected - The cash register is busy and can not accept the command.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// IncorrectEcrReply - The device resend the answer - response was valid but not valid
        /// table ot data is received.
        /// InvalidInputDataMismatch - Index of last delete record is less than index of first delete record.
        /// ParamterTypeMismatch - The parameter type(s) is not supported.
        /// AllRecordsCantBeCleared - Not all records can be cleared because not already deleted records of the table exist.
        /// ItemIndexValueOutOfRange - Item index is out of range.
        /// 
        /// </returns>
        /// <remarks>
        /// Records with indexes lower than the lower record index (not included), biger tha the upper record index (included)
        /// and (this higher than) currently the largest record for this table will be not changed.
        /// If upper and lower record indexes are 0 all records will be deleted.
        /// For the indexes the hexadecimal notation is prefered but not allowed.
        /// The meaning of the DeleteMode parameter is described at 'eClearRecord' type. 
        /// The recommended way to delete the records is to mark all records for deletion by setting one or more 'Delayed' 
        /// method(s) and call this method with the last parameter having one of the values 'StartRequest' or 'StartOrder'
        /// to execute the operation.
        /// Actual execution of the delete is usually performed by this function, but in the case 
        /// of prefered delete the operation can finish during some next calls with incrising index.
        /// Note: if both range indexes have zero values the current clear sequence will be ended. 
        /// </remarks>
        public override eGRetVal ClearRecords(string f_LowerRecordIndex,
            string f_UpperRecordIndex, eClearRecord f_DeleteMode)
        {
            EnterFunction(FunctionLevel.External, nameof(ClearRecords) + ':' + f_DeleteMode.ToString(),
                f_LowerRecordIndex, f_UpperRecordIndex);

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            if (m_IsTableReadOnly)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableOpenedAsReadOnly);
            }

            m_bChangedTable = true;
            bool bImmediate;
            eGRetVal Result = eGRetVal.InvalidCallOrder;

            switch (f_DeleteMode)
            {
                case eClearRecord.StandardMode:
                case eClearRecord.PrefferDelayed:
                    bImmediate = false;
                    break;

                case eClearRecord.PrefferImmediately:
                case eClearRecord.OrderImmediately:
                    bImmediate = true;
                    break;

                case eClearRecord.StartRequest:
                case eClearRecord.StartOrder:
                    if (m_RecordsToClear != null)
                    {
                        Result = FlushResetRecords();
                    }
                    return LeaveFunction(FunctionLevel.External, Result);

                case eClearRecord.DeleteItemsToClearList:
                    if (m_RecordsToClear != null)
                    {
                        Result = eGRetVal.AllOk;
                    }
                    m_RecordsToClear = null;
                    return LeaveFunction(FunctionLevel.External, Result);

                default:
                    Result = eGRetVal.NotSupportedOperationParam;
                    _ = SetLastError(Result, "f_DeleteMode = " + f_DeleteMode.ToString());
                    return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = eGRetVal.InvalidInputZeroData;
            if (string.IsNullOrEmpty(f_LowerRecordIndex))
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }
            if (string.IsNullOrEmpty(f_UpperRecordIndex))
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }
            Result = GetRecordIndex(f_LowerRecordIndex, out int LowerEntrie, true, false);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = GetRecordIndex(f_UpperRecordIndex, out int UpperEntrie, true, false);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = m_TableInfo.GetTableProperty("ClearToId", out int maxIdToClear, GetMaxRecorClass);
            if (Result != eGRetVal.AllOk || maxIdToClear < 1)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableClearNotPossible);
            }

            if (LowerEntrie == 0 && UpperEntrie == 0)
            {
                LowerEntrie = 1;
                UpperEntrie = GetMaxRecordID();
                if (maxIdToClear < UpperEntrie)
                {
                    UpperEntrie = maxIdToClear;
                }
            }
            if (maxIdToClear < UpperEntrie)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableClearOutOfRange);
            }

            if (f_DeleteMode == eClearRecord.StandardMode)
            {
                bImmediate = (LowerEntrie == UpperEntrie);
            }
            if (LowerEntrie > UpperEntrie)
            {
                Result = eGRetVal.InvalidInputDataMismatch;
            }
            else if (!bImmediate)
            {
                Result = eGRetVal.CommandAccepted;
                if (m_RecordsToClear == null)
                {
                    m_RecordsToClear = new bool[GetMaxRecordID()];
                }

                for (LowerEntrie = Math.Max(LowerEntrie - 1, 0); LowerEntrie < UpperEntrie; LowerEntrie++)
                {
                    m_RecordsToClear[LowerEntrie] = true;
                }
            }
            else
            {
                // simple method - one command with given count!
                int recCnt = UpperEntrie - LowerEntrie + 1;
                Result = ResetRecords(LowerEntrie, recCnt);
            }
            return LeaveFunction(FunctionLevel.External, Result);
        }

        private eGRetVal FlushResetRecords()
        {
            EnterFunction(FunctionLevel.Internal1, nameof(FlushResetRecords));

            if (m_RecordsToClear == null)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
            }

            if (IsCommunication(false))
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.CommunicationInProgress);
            }

            eGRetVal Result = eGRetVal.AllOk;
            int iStart = 0, iStop;
            for (iStop = 0; iStop < m_RecordsToClear.Length; iStop++)
            {
                if (m_RecordsToClear[iStop] && iStart == 0)
                {
                    iStart = iStop + 1;
                }
                if (!m_RecordsToClear[iStop] && iStart > 0)
                {
                    Result = ResetRecords(iStart, iStop - iStart + 1);
                    iStart = 0;
                    if (Result != eGRetVal.AllOk)
                    {
                        break;
                    }
                }
            }
            if (iStart > 0)
            {
                Result = ResetRecords(iStart, iStop - iStart + 1);
            }
            if (Result == eGRetVal.AllOk)
            {
                m_RecordsToClear = null;
                m_bChangedTable = false;
            }
            return LeaveFunction(FunctionLevel.Internal1, Result);
        }

        /// <summary>
        /// Get the count of available/readable records of the current table - but if filter is set - 
        /// count of available/readable records of the complete filtered records.
        /// </summary>
        /// <returns>
        /// A negative return value means that an error has occurred. The error code can be
        /// retrieved from LastResult property.
        /// </returns>
        public override int GetRecordCount()
        {
            EnterFunction(FunctionLevel.External, nameof(GetRecordCount));

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, -2, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, -2, eGRetVal.TableNotOpen);
            }

            eGRetVal Result = m_TableInfo.GetTableProperty("LineRecord", out string lineRecord);
            if (Result == eGRetVal.AllOk && InOutConvNumTxt.IsTrue(lineRecord))
            {
                return LeaveFunction(FunctionLevel.External, 1, Result);
            }

            int iCount;
            if (m_FilterSettings.IsSet)
            {
                iCount = (int)(m_FilterSettings.MaxID - m_FilterSettings.MinID);
                if (m_FilterSettings.MinID > 0)
                {
                    iCount++;
                }
                Result = eGRetVal.AllOk;
            }
            else
            {
                GetMaxRecorClass.ClearMaxId();
                Result = GetRecordCountComm(out iCount, m_FilterSettings.FilterName);
                m_FilterSettings.MinID = 1;
                m_FilterSettings.MaxID = (uint)iCount;
                m_FilterSettings.GetCount = iCount;
                m_FilterSettings.IsSet = true;
            }

            return LeaveFunction(FunctionLevel.External, iCount, Result);
        }

        /// <summary>
        /// Sets filter on the next table output - sale mode.
        /// </summary>
        /// <param name="f_LowerIndex">
        /// Lower limit of the index field (or the only one if SetNonZero is TRUE)
        /// </param>
        /// <param name="f_UpperIndex">
        /// Upper limit of the index field (should not be used if SetNonZero is TRUE)
        /// </param>
        /// <param name="f_NonZeroSale">
        /// Flag to specify if nonzero sale is required.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// FilterNotSupported - No filter is supported for the cash register.
        /// FilterNotSupportNZeroSale - The disable SetNonZero check the FilterNotSupported and FilterRangeNZeroSale
        /// values.
        /// FilterNotSupportRangeNZeroSale - The range filter can not be combined with SetNonZero. Disable SetNonZero and see if FilterNotSupportNZeroSale is also set.
        /// FilterOutOfRange - The value is over the allowed character count.
        /// FilterOutOfRange - External index ranges will be overdue to avoid all possible filter arguments.
        /// NoMoreDataToRead - 'GetNextRecord' was called after the last record from the table is already get.
        /// 
        /// InvalidValue - Invalid value.
        /// ValueOutOfRange - Value is out of range.
        /// TableNotOpen - Request can not be serviced - the table is not open.
        /// CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read
        /// EcrNotInitialised - Function object is not initialized yet. 
        /// CommunicationTimeOut - No response - communication time-out.
        /// CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.
        /// NotValidAppCfgIniIdentitystring - Not valid identification string in GetAppCfg.ini - file for another application or corrupted file.
        /// NotSupportedConnectionType - Not supported connection type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotSupportedLinkProctocolType - Not supported link type. This can be the result of wrong settings in GetAppCfg.ini.
        /// NotOpenedEtestFile - Can not create or open the specified (in the GetAppCfg.ini) file for 'Test' communication mode.
        /// NotSupportedReadWriteRawModeType - Not supported communication type 'Test' - for test can be used only E-Test.
        /// NotSupportedTableConfigLinkProctocolType - Not supported link type. This can be the result of wrong settings in the configuration files.
        /// ConfigDataError - The configuration files are corrupted or/and information in
        /// the configuration files is invalid or inconsistent. 
        /// CommunicationAborted - Communication aborted by Abort call.
        /// CommunicationFailed - Communication failed on application level.
        /// NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.
        /// ResponseError - The device resend the answer. The response received from ECR is corrupted.
        /// InternalEror - Internal error, for example wrong settings in the configuration files.
        /// NoMoreDataToRead - 'GetNextRecord' was called after the last record from the table is already get.
        /// </returns>

        public override eGRetVal SetFilter(string f_LowerIndex, string f_UpperIndex,
            bool f_NonZeroSale)
        {
            if (f_NonZeroSale)
            {
                EnterFunction(FunctionLevel.External, nameof(SetFilter) + "NZ", f_LowerIndex, f_UpperIndex);
            }
            else
            {
                EnterFunction(FunctionLevel.External, nameof(SetFilter) + "All", f_LowerIndex, f_UpperIndex);
            }

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }
            m_FilterSettings.Clear();
            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            eGRetVal Result;
            uint iMinimum, iMaximum;
            bool bExternalFilter = false;

            Result = m_TableInfo.GetTableProperty("NoFilter", out string loadValue);
            if ((Result == eGRetVal.AllOk) && InOutConvNumTxt.IsTrue(loadValue))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.FilterNotSupported);
            }

            if (!string.IsNullOrEmpty(f_LowerIndex) && !string.IsNullOrEmpty(f_UpperIndex))
            {
                Result = m_TableInfo.GetTableProperty("SupportFilter", out loadValue);
                if ((Result == eGRetVal.AllOk) && !string.IsNullOrEmpty(loadValue))
                {
                    foreach (string item in loadValue.Split(';'))
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            string[] property = item.Split(':', ' ');
                            if ((property.Length == 3) || (property.Length == 5))
                            {
                                property[0] = property[0] + ":";
                                if ((f_LowerIndex.StartsWith(property[0])) || (f_UpperIndex.StartsWith(property[0])))
                                {
                                    f_LowerIndex = f_LowerIndex.Substring(property[0].Length);
                                    f_UpperIndex = f_UpperIndex.Substring(property[0].Length);
                                    Result = DataHeadItem.ConvertDataValue(property[2], m_NumTxt, ref f_LowerIndex, true);
                                    if (Result != eGRetVal.AllOk)
                                    {
                                        return LeaveFunction(FunctionLevel.External, Result, f_LowerIndex);
                                    }

                                    Result = DataHeadItem.ConvertDataValue(property[2], m_NumTxt, ref f_UpperIndex, true);
                                    if (Result != eGRetVal.AllOk)
                                    {
                                        return LeaveFunction(FunctionLevel.External, Result, f_UpperIndex);
                                    }

                                    string setFilterData = m_CurrentDataTable + '\t' + property[1] + '\t'
                                        + f_LowerIndex + '\t' + f_UpperIndex;
                                    Result = SendReceivePacket("SETFILTER", setFilterData, out string rcvStr);
                                    if (Result != eGRetVal.AllOk)
                                    {
                                        return LeaveFunction(FunctionLevel.External, Result, rcvStr);
                                    }
                                    Result = SplitDecodeErrorNumber(ref rcvStr, "GETREC");
                                    if (Result != eGRetVal.AllOk)
                                    {
                                        return LeaveFunction(FunctionLevel.External, Result, rcvStr);
                                    }
                                    f_LowerIndex = string.Empty;
                                    f_UpperIndex = string.Empty;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (f_NonZeroSale)
            {
                Result = m_TableInfo.GetTableProperty("SaleFilterName", out string sFlt);
                if ((Result == eGRetVal.AllOk) && (!string.IsNullOrEmpty(sFlt)))
                { // if exist filter for only nonzero list (other than the standard ?!)
                    f_NonZeroSale = false;
                    m_FilterSettings.NonZero = true;
                    m_FilterSettings.FilterName = sFlt;
                    _ = SendCurrentHeader(out _);
                    bExternalFilter = true;
                }
            }
            if (m_FilterSettings.GetCount == -2)
            {
                Result = GetRecordCountComm(out m_FilterSettings.GetCount, m_FilterSettings.FilterName);
                if (Result == eGRetVal.NotSupportedTable)
                {
                    Result = SetFilter(f_LowerIndex, f_UpperIndex, false);
                    if (Result == eGRetVal.AllOk)
                    {
                        Result = eGRetVal.FilterNotSupportNZeroSale;
                    }
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }
            if (m_FilterSettings.GetCount < 0)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            uint nCount = (uint)m_FilterSettings.GetCount;
            bool bLowUppUsed = false;
            bool minMaxOutOfRange = false;

            if (string.IsNullOrEmpty(f_LowerIndex))
            {
                iMinimum = 1;
            }
            else
            {
                Result = m_NumTxt.StrToID(f_LowerIndex, out iMinimum, 1, nCount, 0, true);
                if (Result == eGRetVal.IntValueOutOfRange)
                {
                    minMaxOutOfRange = true;
                }
                else if (Result == eGRetVal.InvalidValue)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
                bLowUppUsed = true;
            }
            if (string.IsNullOrEmpty(f_UpperIndex))
            {
                iMaximum = nCount;
            }
            else
            {
                Result = m_NumTxt.StrToID(f_UpperIndex, out iMaximum, 1, nCount, 0, true);
                if (Result == eGRetVal.IntValueOutOfRange)
                {
                    minMaxOutOfRange = true;
                }
                else if (Result == eGRetVal.InvalidValue)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
                bLowUppUsed = true;
            }
            if (iMinimum > iMaximum && m_FilterSettings.GetCount > 0)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.InvalidInputDataMismatch);
            }

            if (!bExternalFilter)
            {
                m_FilterSettings.IsSet = true;
                m_FilterSettings.MinID = iMinimum;
                m_FilterSettings.MaxID = iMaximum;
            }

            eGRetVal filterOkStatus;
            if ((bLowUppUsed) && (m_FilterSettings.NonZero))
            {
                filterOkStatus = eGRetVal.FilterNotSupportRangeNZeroSale;
            }
            else if ((bExternalFilter) && (bLowUppUsed))
            {
                filterOkStatus = eGRetVal.FilterNotSupported;
            }
            else if ((f_NonZeroSale) && (!bLowUppUsed))
            {
                filterOkStatus = eGRetVal.FilterNotSupportNZeroSale;
            }
            else if ((bLowUppUsed) && (f_NonZeroSale))
            {
                filterOkStatus = eGRetVal.FilterNotSupportRangeNZeroSale;
            }
            else if (minMaxOutOfRange)
            {
                filterOkStatus = eGRetVal.FilterOutOfRange;
            }
            else
            {
                filterOkStatus = eGRetVal.AllOk;
            }
            return LeaveFunction(FunctionLevel.External, filterOkStatus);
        }

        /// <summary> 
        /// Get the first record of the table.
        /// </summary>
        /// <param name="f_RecordIndex">
        /// Output - record number - format depends from used protocol - usually hexa index or decimal id.
        /// </param>
        /// <param name="f_RecordData">
        /// Output - records - format depends from used protocol - complete records data for E50 protocol, 
        /// description of record values is given by current device specifications
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// EndOfTableData - End of table already reached.
        /// <para></para>
        /// Communication errors:
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>TableNotOpen - In this phase the operation is not available - first call table open.</para>
        /// </returns>
        public override eGRetVal GetFirstRecord(out string f_RecordIndex, out string f_RecordData)
        {
            EnterFunction(FunctionLevel.External, nameof(GetFirstRecord));

            if (m_TableInfo == null || !IsTableOpen())
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return m_TableInfo == null
                    ? LeaveFunction(FunctionLevel.External, eGRetVal.Disposed)
                    : LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            if (m_bChangedTable)
            {
                eGRetVal flushResult = FlushRecords();
                if (flushResult != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                    f_RecordIndex = null;
                    return LeaveFunction(FunctionLevel.External, flushResult);
                }
            }

            eGRetVal Result = m_TableInfo.GetTableProperty("LineRecord", out string lineRecord);
            if (Result == eGRetVal.AllOk && InOutConvNumTxt.IsTrue(lineRecord))
            {
                f_RecordIndex = "1";
                Result = GetRecord(f_RecordIndex, out f_RecordData);
                if (Result != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                }
                return LeaveFunction(FunctionLevel.External, Result, f_RecordIndex, f_RecordData);
            }

            if (!m_FilterSettings.IsSet)
            {
                Result = SetFilter(null, null, false);
                if (Result != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                    f_RecordIndex = null;
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }
            if (m_FilterSettings.MaxID == 0)
            {
                f_RecordData = null;
                f_RecordIndex = null;
                Result = eGRetVal.NoMoreDataToRead;
                return LeaveFunction(FunctionLevel.External, Result);
            }

            m_FilterSettings.CurrentID = m_FilterSettings.MinID;
            if (m_FilterSettings.NonZero)
            {
                Result = GetNonZeroRecord(m_FilterSettings.CurrentID, out f_RecordIndex, out f_RecordData);
            }
            else
            {
                f_RecordIndex = m_FilterSettings.CurrentID.ToString();
                Result = GetRecord(f_RecordIndex, out f_RecordData);
            }
            return LeaveFunction(FunctionLevel.External, Result, f_RecordIndex, f_RecordData);
        }

        /// <summary> 
        /// Get next record of the table.
        /// </summary>
        /// <param name="f_RecordIndex">
        /// Output - record number - format depends from used protocol - usually hexa index or decimal id.
        /// </param>
        /// <param name="f_RecordData">
        /// Output - records - format depends from used protocol - complete records data for E50 protocol, 
        /// description of record values is given by current device specifications
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// EndOfTableData - End of table already reached.
        /// NoMoreDataToRead - 'GetNextRecord' was called after the last record from the table is already get.
        /// 
        /// TableIsOpen - In this phase the operation is not available - first call table close.
        /// <para></para>
        /// Communication errors:
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>TableNotOpen - In this phase the operation is not available - first call table open.</para>
        /// </returns>
        public override eGRetVal GetNextRecord(out string f_RecordIndex, out string f_RecordData)
        {
            EnterFunction(FunctionLevel.External, nameof(GetNextRecord));

            if (m_TableInfo == null || !IsTableOpen())
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return m_TableInfo == null
                    ? LeaveFunction(FunctionLevel.External, eGRetVal.Disposed)
                    : LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            // end of table yet
            if (m_FilterSettings.MaxID <= m_FilterSettings.CurrentID && m_FilterSettings.IsSet)
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return LeaveFunction(FunctionLevel.External, eGRetVal.NoMoreDataToRead);
            }

            if (m_bChangedTable)
            {
                eGRetVal flushResult = FlushRecords();
                if (flushResult != eGRetVal.AllOk)
                {
                    f_RecordData = null;
                    f_RecordIndex = null;
                    return LeaveFunction(FunctionLevel.External, flushResult);
                }
            }

            eGRetVal Result = m_TableInfo.GetTableProperty("LineRecord", out string lineRecord);
            if (Result == eGRetVal.AllOk && InOutConvNumTxt.IsTrue(lineRecord))
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return LeaveFunction(FunctionLevel.External, eGRetVal.NoMoreDataToRead);
            }
            if (m_FilterSettings.MaxID == 0 || !m_FilterSettings.IsSet)
            {
                f_RecordData = null;
                f_RecordIndex = null;
                return LeaveFunction(FunctionLevel.External, eGRetVal.ReadNextBeforeReadFirst);
            }

            m_FilterSettings.CurrentID++;
            if (m_FilterSettings.NonZero)
            {
                Result = GetNonZeroRecord(m_FilterSettings.CurrentID, out f_RecordIndex, out f_RecordData);
            }
            else
            {
                f_RecordIndex = m_FilterSettings.CurrentID.ToString();
                Result = GetRecord(f_RecordIndex, out f_RecordData);
            }
            return LeaveFunction(FunctionLevel.External, Result, f_RecordIndex, f_RecordData);
        }

        /// <summary>
        /// Get single numbered record from a table.
        /// </summary>
        /// <param name="f_RecordIndex">
        /// Input - record number - format depends from used protocol - usually hexa index or decimal id.
        /// </param>
        /// <param name="f_RecordData">
        /// Output - records - format depends from used protocol - complete records data for E50 protocol, 
        /// description of record values is given by current device specifications
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly - match.
        /// NoMatch - Method finished successfuly, but no match for the specified record index.
        /// NotSupportedOperation - There is no action for the command on this cash register configuration.
        /// <para></para>
        /// Communication errors:
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>InvalidInputZeroData - Empty input is not allowed.</para>
        /// <para>InvalidInputDataType - Type of input data is not valid.</para>
        /// <para>ItemIndexValueOutOfRange - Item index is out of range.</para>
        /// <para>InvalidCallOrder - Invalid order of operations.</para>
        /// <para>TableNotOpen - In this phase the operation is not available - first call table open.</para>
        /// </returns>

        public override eGRetVal GetRecord(string f_RecordIndex, out string f_RecordData)
        {
            f_RecordData = null;

            EnterFunction(FunctionLevel.External, nameof(GetRecord), f_RecordIndex);

            eGRetVal Result;
            if (m_bChangedTable)
            {
                Result = FlushRecords();
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }

            int RecordIndex;
            if (m_FilterSettings.NonZero)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotSupportedOperation, f_RecordData);
            }
            else
            {
                Result = GetRecordIndex(f_RecordIndex, out RecordIndex, false, true);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
                }
            }

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            if (m_RecordsToClear != null)
            {
                Result = FlushRecords(false);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
                }
            }

            Result = m_TableInfo.GetTableProperty("LineRecord", out string lineRecord);
            if (Result == eGRetVal.AllOk && InOutConvNumTxt.IsTrue(lineRecord))
            {
                if (RecordIndex == 1)
                {
                    Result = GetLineRecord(out f_RecordData);
                    return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
                }
                else
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.ItemIndexValueOutOfRange);
                }
            }

            string sendCmdData = m_CurrentDataTable + '\t' + f_RecordIndex;
            Result = SendReceivePacket("GETREC", sendCmdData, out f_RecordData, myTimeOut.ReadRecord);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
            }

            Result = SplitDecodeErrorNumber(ref f_RecordData, "GETREC");

            if (Result != eGRetVal.AllOk)
            {
                if (!string.IsNullOrEmpty(f_RecordData))
                {
                    _ = SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
                }
                return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
            }

            Result = SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
            return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
        }

        private eGRetVal GetNonZeroRecord(uint f_NonZeroIndex, out string f_RecordIndex, out string f_RecordData)
        {
            f_RecordData = null;
            f_RecordIndex = null;

            EnterFunction(FunctionLevel.Internal1, nameof(GetNonZeroRecord),
                f_NonZeroIndex.ToString());

            eGRetVal Result;
            if (m_bChangedTable)
            {
                Result = FlushRecords();
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, Result);
                }
            }

            if (!m_FilterSettings.NonZero)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotSupportedOperation, f_RecordData);
            }
            else
            {
                Result = GetRecordIndex(f_NonZeroIndex.ToString(), out int RecordIndex, false, true);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, Result, f_RecordData);
                }
            }

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.TableNotOpen);
            }

            if (m_RecordsToClear != null)
            {
                Result = FlushRecords(false);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, Result, f_RecordData);
                }
            }
            Result = m_TableInfo.GetTableProperty("LineRecord", out string lineRecord);
            if (Result == eGRetVal.AllOk && InOutConvNumTxt.IsTrue(lineRecord))
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotSupportedOperation, f_RecordData);
            }

            string sendCmdData = string.Format(CultureInfo.CurrentCulture,
                    "{0}\t{1}", m_FilterSettings.FilterName, f_NonZeroIndex);
            Result = SendReceivePacket("GETREC", sendCmdData, out f_RecordData, myTimeOut.ReadRecord);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
            }
            Result = SplitDecodeErrorNumber(ref f_RecordData, "GETREC");

            if (string.IsNullOrEmpty(f_RecordData))
            {
                f_RecordIndex = string.Empty;
            }
            else
            {
                f_RecordIndex = f_RecordData.SplitOnce(out f_RecordData, '\t');
            }

            if (Result != eGRetVal.AllOk)
            {
                if (!string.IsNullOrEmpty(f_RecordData))
                {
                    _ = SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
                }
                return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
            }

            Result = SplitReceivedRecord(f_RecordIndex, ref f_RecordData);
            return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
        }
        private eGRetVal SplitReceivedRecord(string f_RecordIndex, ref string f_RecordData)
        {
            EnterFunction(FunctionLevel.Internal1, nameof(SplitReceivedRecord),
                 f_RecordIndex, f_RecordData);

            if (string.IsNullOrEmpty(f_RecordIndex) || f_RecordData == null)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }

            eGRetVal Result = eGRetVal.AllOk;
            string OutRecord;
            if (m_SplitMode != 0)
            {
                string[] SplitRec = SplitData(f_RecordData);
                if (SplitRec == null)
                {
                    return LeaveFunction(FunctionLevel.Internal1,
                        SetLastError(eGRetVal.IncorrectEcrReply, '\"' + f_RecordData + '\"'));
                }
                f_RecordData = SplitRec[0];

                int iLen = SplitRec.Length;
                if (iLen == 3)
                {
                    if (m_RawDataFile != null)
                    {
                        Result = m_RawDataFile.SetCurrentDate(SplitRec[1], SplitRec[2]);
                    }
                    if (Result != eGRetVal.AllOk)
                    {
                        return LeaveFunction(FunctionLevel.Internal1,
                            SetLastError(Result, SplitRec[1] + " / " + SplitRec[2]), SplitRec[1], SplitRec[2]);
                    }
                }
                else
                {
                    return LeaveFunction(FunctionLevel.Internal1,
                        SetLastError(eGRetVal.IncorrectEcrReply, '\"' + f_RecordData + '\"'), iLen.ToString());
                }
            }
            OutRecord = f_RecordData;
            Result = m_HeaderData.SetDataFromEcr(f_RecordData);

            if (Result != eGRetVal.AllOk)
            {
                _ = SetLastError(Result, f_RecordData);
            }

            f_RecordData = m_HeaderData.GetDataForUser(f_RecordIndex);
            if (Result == eGRetVal.AllOk)
            {
                // store raw data
                if (m_RawDataFile.IsEnabled())
                {
                    if (!m_RawDataFile.IsOpen())
                    {
                        Result = m_TableInfo.GetTableProperty("Store_raw_type", out int rawType, GetMaxRecorClass);
                        if (Result != eGRetVal.AllOk || rawType == 0)
                        {
                            return LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotSupportedOperationParam);
                        }
                        Result = m_RawDataFile.CreateFile(rawType < 3);
                    }
                    if (Result == eGRetVal.AllOk)
                    {
                        Result = m_RawDataFile.WriteLine(OutRecord);
                    }
                    else
                    {
                        _ = m_RawDataFile.WriteLine(OutRecord);
                    }
                }
            }
            return LeaveFunction(FunctionLevel.Internal1, Result, f_RecordData);
        }

        /// <summary>
        /// Set single numbered record from a table.
        /// </summary>
        /// <param name="f_RecordIndex">
        /// Record number - format depends from used protocol - usually hexa index or decimal id. 
        /// If index doesn't exist and table supports adding records, the record will be added.
        /// </param>
        /// <param name="f_RecordData">
        /// Input - records - format depends from used protocol - complete records data for E50 protocol, 
        /// description of record values is given by current device specifications
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// <para></para>
        /// Communication errors:
        /// <para>TableOpenedAsReadOnly - Action was not completed on a read-only open table.</para>
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>InvalidInputZeroData - Empty input is not allowed.</para>
        /// <para>InvalidInputDataFormat - Invalid format of an input data.</para>
        /// <para>InvalidInputDataType - Type of input data is not valid.</para>
        /// <para>ItemIndexValueOutOfRange - Item index is out of range.</para>
        /// <para>InvalidInputDataCount - Input parameters count has not an expected value.</para>
        /// <para>InvalidEcrData - ECR has got invalid data.</para>
        /// <para>ConfigDataError - Config data asociated with the ECR does not exist or do not have expected type or range.</para>
        /// <para>InvalidTableParamType - Table prefix isn't valid.</para>
        /// <para>TableIndexNotSupported - Changing Index value could't be changed.</para>
        /// <para>TableRecordIsReadOnly - Action can not be performed on the read-only record.</para>
        /// <para>TableNotOpen - In this phase the operation is not available - first call table open.</para>
        /// <para>NotSupportedOperation - There is no action for the command on this cash register configuration.</para>
        /// </returns>

        public override eGRetVal SetRecord(string f_RecordIndex, string f_RecordData)
        {
            EnterFunction(FunctionLevel.External, nameof(SetRecord), f_RecordIndex, f_RecordData);

            if (m_IsTableReadOnly)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableOpenedAsReadOnly);
            }

            eGRetVal Result = GetRecordIndex(f_RecordIndex, out int RecordIndex, false, false);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            if (IsIndexReadOnly(RecordIndex))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableRecordIsReadOnly, f_RecordIndex);
            }

            Result = m_HeaderData.SetDataFromUser(f_RecordData);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            f_RecordData = m_HeaderData.GetDataForEcr();
            string sendCmdData = m_CurrentDataTable + '\t' + f_RecordIndex + '\t' + f_RecordData;
            Result = SendReceivePacket("SETREC", sendCmdData, out string rcvStr, myTimeOut.SendRecord);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result, rcvStr);
            }
            m_bChangedTable = true;

            Result = SplitDecodeErrorNumber(ref rcvStr, "SETREC");
            if ((m_RecordsToClear != null) && (Result == eGRetVal.AllOk) && (m_RecordsToClear.Length >= RecordIndex))
            {
                m_RecordsToClear[RecordIndex - 1] = false;
            }
            return LeaveFunction(FunctionLevel.External, Result, f_RecordData);
        }

        private eGRetVal GetLineRecord(out string f_RecordData)
        {
            EnterFunction(FunctionLevel.Internal1, nameof(GetLineRecord));

            eGRetVal Result = GetRecordCountComm(out int RecordsCount, null);
            if (Result != eGRetVal.AllOk)
            {
                f_RecordData = null;
                return LeaveFunction(FunctionLevel.Internal1, Result);
            }
            Result = m_TableInfo.GetTableProperty("RealHeader", out f_RecordData);

            if (Result != eGRetVal.AllOk)
            {
                f_RecordData = null;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ConfigDataError);
            }
            Result = SendReceivePacket("SETHEAD", m_CurrentDataTable + '\t' + f_RecordData, out f_RecordData);
            if (Result == eGRetVal.AllOk)
            {
                Result = SplitDecodeErrorNumber(ref f_RecordData, "SETHEAD");
            }

            if (Result != eGRetVal.AllOk)
            {
                f_RecordData = null;
                return LeaveFunction(FunctionLevel.Internal1, Result);
            }

            for (int index = 0; index < RecordsCount;)
            {
                index++;
                string curIndex = index.ToString();
                string sendCmdData = m_CurrentDataTable + '\t' + curIndex;
                Result = SendReceivePacket("GETREC", sendCmdData, out f_RecordData, myTimeOut.ReadRecord);
                if (Result != eGRetVal.AllOk)
                {
                    break;
                }
                Result = SplitDecodeErrorNumber(ref f_RecordData, "GETREC:" + curIndex);
                if (Result != eGRetVal.AllOk)
                {
                    break;
                }
                string[] recordValue = f_RecordData.Split('\t');
                if (recordValue.Length == 2)
                {
                    eGRetVal nameResult = m_TableInfo.GetTableProperty(recordValue[0].ToUpper(), out sendCmdData);
                    m_HeaderData.SetData(nameResult == eGRetVal.AllOk ? sendCmdData : recordValue[0].ToLower(),
                        recordValue[1]);
                }
            }
            f_RecordData = m_HeaderData.GetDataForUser(null);
            return LeaveFunction(FunctionLevel.Internal1, Result, f_RecordData);
        }

        private eGRetVal GetRecordCountComm(out int f_Record, string f_NonZeroFilter)
        {
            EnterFunction(FunctionLevel.Internal1, nameof(GetRecordCountComm));

            if (!IsTableOpen())
            {
                f_Record = -1;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.TableNotOpen);
            }

            if (m_RecordsToClear != null)
            {
                f_Record = -1;
                eGRetVal Result = FlushRecords(false);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, Result);
                }
            }

            eGRetVal retValue = string.IsNullOrEmpty(f_NonZeroFilter)
                ? GetRecordCountComm(m_CurrentDataTable, out f_Record)
                : GetRecordCountComm(f_NonZeroFilter, out f_Record);
            return LeaveFunction(FunctionLevel.Internal1, retValue, f_Record.ToString());
        }

        private eGRetVal GetRecordCountComm(string f_TableName, out int f_Record)
        {
            EnterFunction(FunctionLevel.Internal1, nameof(GetRecordCountComm), f_TableName);

            eGRetVal Result = SendReceivePacket("GETCOUNT", f_TableName, out string rcvStr);
            if (Result != eGRetVal.AllOk)
            {
                f_Record = -1;
                return LeaveFunction(FunctionLevel.Internal1, Result, rcvStr);
            }

            Result = SplitDecodeErrorNumber(ref rcvStr, "GETCOUNT");

            if (Result != eGRetVal.AllOk || !NumberUtilities.TryParse(rcvStr, out f_Record))
            {
                f_Record = -1;
                return LeaveFunction(FunctionLevel.Internal1, Result, rcvStr);
            }
            return LeaveFunction(FunctionLevel.Internal1, Result, f_Record.ToString());
        }

        private eGRetVal GetRecordCountExt(string f_TableName, out int f_Record)
        {
            f_TableName = GetTableCommName(f_TableName);
            if (!string.IsNullOrEmpty(f_TableName))
            {
                return GetRecordCountComm(f_TableName, out f_Record);
            }
            f_Record = 0;
            return eGRetVal.NotSupportedTable;
        }

        private string CurrentTable => m_CurrentDataTable;

        private eGRetVal ResetRecords(int f_StartIndex, int f_Count)
        {
            if (f_StartIndex < 1)
            {
                return eGRetVal.ItemIndexValueOutOfRange;
            }

            EnterFunction(FunctionLevel.Internal1, nameof(ResetRecords),
                m_CurrentDataTable, f_StartIndex.ToString(CultureInfo.InvariantCulture),
                f_Count.ToString(CultureInfo.InvariantCulture));

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.TableNotOpen);
            }

            eGRetVal Warning;
            int iValue;
            GetIntValueExt GetTimeOut = new GetIntValueExt(f_Count);
            if (f_Count < 1000)
            {
                Warning = m_TableInfo.GetTableProperty("TimeOut_Clear_3Digit", out iValue, GetTimeOut);
                if (Warning != eGRetVal.AllOk)
                {
                    _ = m_TableInfo.GetTableProperty("TimeOut_Clear", out iValue, GetTimeOut);
                }
            }
            else
            {
                _ = m_TableInfo.GetTableProperty("TimeOut_Clear", out iValue, GetTimeOut);
            }
            iValue = Math.Max(iValue, myTimeOut.Application);

            string sndCmdData = string.Format(CultureInfo.CurrentCulture,
                "{0}\t{1}\t{2}", m_CurrentDataTable, f_StartIndex, f_Count);

            EnterFunction(FunctionLevel.Internal1, nameof(ResetRecords), sndCmdData);
            Warning = SendReceivePacket("RESETREC", sndCmdData, out string rcvStr, iValue);
            if (Warning != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Warning, rcvStr);
            }
            Warning = SplitDecodeErrorNumber(ref rcvStr, "RESETREC");

            if (m_RecordsToClear != null && Warning == eGRetVal.AllOk)
            {
                f_StartIndex--;
                if (f_StartIndex + f_Count > GetMaxRecordID())
                {
                    f_Count = GetMaxRecordID() - f_StartIndex;
                }
                for (int i = 0; i < f_Count; i++)
                {
                    m_RecordsToClear[f_StartIndex + i] = false;
                }
            }
            _ = LeaveFunction(FunctionLevel.External, Warning);
            return Warning;
        }

        protected override int GetMaxRecordID()
        {
            EnterFunction(FunctionLevel.Debug, nameof(GetMaxRecordID));

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.Debug, -2, eGRetVal.Disposed);
            }

            if (!IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.Debug, -2, eGRetVal.TableNotOpen);
            }
            if (m_FilterSettings.GetCount > 0)
            {
                return LeaveFunction(FunctionLevel.Debug, m_FilterSettings.GetCount, eGRetVal.AllOk);
            }

            eGRetVal Result = m_TableInfo.GetTableValueCfg("Record_ID", "Max", out int id, GetMaxRecorClass.NoDefault);
            if (Result != eGRetVal.InvalidValue)
            {
                return LeaveFunction(FunctionLevel.Debug, id, Result);
            }
            id = GetRecordCount();
            if (id < 0)
            {
                id = 0;
            }
            return LeaveFunction(FunctionLevel.Debug, id, Result);
        }

        private eGRetVal GetRecordIndex(string f_sRecordIndex, out int f_nRecordIndex,
            bool f_ZeroAllowed, bool f_FilterAllowed)
        {
            if (string.IsNullOrEmpty(f_sRecordIndex))
            {
                f_nRecordIndex = 0;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }

            eGRetVal result;
            if (!NumberUtilities.TryParsePositive(f_sRecordIndex, out f_nRecordIndex))
            {
                result = eGRetVal.InvalidInputDataType;
            }
            else if (f_ZeroAllowed && f_nRecordIndex == 0)
            {
                result = eGRetVal.AllOk;
            }
            else if (f_nRecordIndex < 1)
            {
                result = eGRetVal.ItemIndexValueOutOfRange;
            }
            else if (f_FilterAllowed && m_FilterSettings.GetCount > 0)
            {
                result = f_nRecordIndex > m_FilterSettings.GetCount ? eGRetVal.ItemIndexValueOutOfRange : eGRetVal.AllOk;
            }
            else
            {
                result = f_nRecordIndex > GetMaxRecordID() ? eGRetVal.ItemIndexValueOutOfRange : eGRetVal.AllOk;
            }
            _ = LeaveFunction(FunctionLevel.Internal1, result);
            return result;
        }

        protected override bool IsIndexReadOnly(int nRecordIndex)
        {
            if (nRecordIndex < 1)
            {
                return true;
            }

            eGRetVal result = m_TableInfo.GetTableValueCfg("Record_ID", out string cfgValue, out _);
            if (result != eGRetVal.AllOk)
            {
                return false;
            }

            result = TableInfo.SplitDataCfg(cfgValue, "RO", out string roIndexList);
            if (result != eGRetVal.AllOk)
            {
                return false;
            }

            if (roIndexList == null)
            {
                return false;
            }

            string[] values = roIndexList.Split(';');

            string sIndex = nRecordIndex.ToString();
            foreach (string value in values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.StartsWith("$", StringComparison.Ordinal))
                    {
                        if (GetMaxRecorClass == null)
                        {
                            return true;
                        }
                        if (GetMaxRecorClass.GetValue(value.Substring(1)) == nRecordIndex)
                        {
                            return true;
                        }
                    }
                    else if (value == sIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private eGRetVal SendReceivePacket(string f_SendPacketType, string f_SendPacketData, out string f_RcvPacketData, int f_CurrentTimeOut)
        {
            try
            {
                StartCommunication();

                EnterFunction(FunctionLevel.Internal1, nameof(SendReceivePacket), f_SendPacketType,
                    f_SendPacketData);
                f_RcvPacketData = null;

                if (IsAborted())
                {
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.CommunicationAborted);
                }

                // 1. send request
                eGRetVal Result;
                byte[] bytesToTransmit;
                string stringToTransmit;
                if (f_SendPacketData == null)
                {
                    stringToTransmit = f_SendPacketType + "\tREQ\n";
                }
                else
                {
                    stringToTransmit = f_SendPacketType + "\tREQ\t" + f_SendPacketData + '\n';
                }
                Result = m_TextDataConvert.StrToBinArray(stringToTransmit, out bytesToTransmit);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, Result, f_RcvPacketData, "(StrToBinArray)");
                }

                Result = m_Link.Send(bytesToTransmit);
                if (Result != eGRetVal.AllOk)
                {
                    _ = SetLastError(Result, m_Link.ErrorMessage);
                    return LeaveFunction(FunctionLevel.Internal1, Result, f_RcvPacketData, "(SendApplicationReqestPacket)");
                }

                // 2. wait and receive response
                Result = m_Link.Receive(out bytesToTransmit, f_CurrentTimeOut);
                if (Result == eGRetVal.TimeOut)
                {
                    Result = eGRetVal.CommunicationTimeOut;
                }
                if (Result != eGRetVal.AllOk)
                {
                    _ = SetLastError(Result, m_Link.ErrorMessage);
                    return LeaveFunction(FunctionLevel.Internal1, Result, f_RcvPacketData, "(GetApplicationPacketData)");
                }

                Result = m_TextDataConvert.BinToStr(bytesToTransmit, out f_RcvPacketData);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, Result, f_RcvPacketData, "(BinToStr)");
                }

                string details = "(f_RcvPacketData = '" + f_RcvPacketData + "')";
                if (f_RcvPacketData != null)
                {
                    stringToTransmit = f_SendPacketType + "\tRSP\t";
                    if (f_RcvPacketData.StartsWith(stringToTransmit))
                    {
                        f_RcvPacketData = f_RcvPacketData.Substring(stringToTransmit.Length, f_RcvPacketData.Length - stringToTransmit.Length - 1);
                        details = null;
                    }
                    else
                    {
                        Result = eGRetVal.IncorrectEcrReply;
                    }
                }
                else
                {
                    Result = eGRetVal.IncorrectEcrReply;
                }
                return LeaveFunction(FunctionLevel.Internal1, Result, f_RcvPacketData, details);
            }
            finally
            {
                EndCommunication();
            }
        }

        private eGRetVal SendReceivePacket(string f_SendPacketType, string f_SendPacketData,
                out string f_RcvPacketData)
        {
            return SendReceivePacket(f_SendPacketType, f_SendPacketData, out f_RcvPacketData,
                myTimeOut.Application);
        }

        private eGRetVal SendCmdPacket(string f_CommandAndData)
        {
            EnterFunction(FunctionLevel.Internal1, nameof(SendCmdPacket), f_CommandAndData);
            if (f_CommandAndData.IndexOf("\\n") >= 0)
            {
                foreach (string value in f_CommandAndData.Replace(@"\n", "\n").Split('\n'))
                {
                    eGRetVal rslt = SendCmdPacket(value);
                    if (rslt != eGRetVal.AllOk)
                    {
                        return LeaveFunction(FunctionLevel.Internal1, rslt);
                    }
                }
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
            }

            if (string.IsNullOrEmpty(f_CommandAndData))
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ConfigDataError);
            }

            string sendType = f_CommandAndData;
            string sendData = null;
            int sepIndex = sendType.IndexOf('\t');
            if (sepIndex == 0 || (sepIndex + 1) >= f_CommandAndData.Length)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ConfigDataError);
            }
            if (sepIndex > 0)
            {
                sendType = f_CommandAndData.Substring(0, sepIndex);
                sendData = f_CommandAndData.Substring(sepIndex + 1);
            }

            eGRetVal retValue = SendReceivePacket(sendType, sendData, out string rcvStr);
            if (retValue != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.Internal1, retValue, rcvStr);
            }

            retValue = SplitDecodeErrorNumber(ref rcvStr, sendType);
            if (retValue != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, retValue);
            }

            return string.IsNullOrEmpty(rcvStr)
                ? LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk)
                : LeaveFunction(FunctionLevel.Internal1, eGRetVal.IncorrectEcrReply, rcvStr);
        }
        protected override bool IsTableOpen()
        {
            return m_CurrentDataTable != null && IsEcrMode(AppCommStates.OpenTable) == eGRetVal.AllOk;
        }

        private eGRetVal SplitDecodeErrorNumber(ref string f_RcvPacket, string f_CmdType)
        {
            if (string.IsNullOrEmpty(f_RcvPacket))
            {
                return eGRetVal.IncorrectEcrReply;
            }

            string ecrErrorCode;
            int ErrSepIndex = f_RcvPacket.IndexOf('\t');
            if (ErrSepIndex > 0 && ErrSepIndex < f_RcvPacket.Length)
            {
                ecrErrorCode = f_RcvPacket.Substring(0, ErrSepIndex);
                f_RcvPacket = f_RcvPacket.Substring(ErrSepIndex + 1);
            }
            else
            {
                ecrErrorCode = f_RcvPacket;
                f_RcvPacket = null;
            }

            uint deviceErrorCode;
            if (ecrErrorCode.StartsWith("-", StringComparison.Ordinal))
            {
                try
                {
                    deviceErrorCode = (uint)(int.Parse(ecrErrorCode) + 4294967296);
                    ecrErrorCode = HexNum.NumToHex(deviceErrorCode, 8);
                }
                catch (Exception ex)
                {
                    return SetLastError(eGRetVal.IncorrectEcrReply, MakeErrorMessage(ex, f_CmdType, ecrErrorCode));
                }
            }
            else
            {
                try
                {
                    deviceErrorCode = uint.Parse(ecrErrorCode);
                    ecrErrorCode = HexNum.NumToHex(deviceErrorCode, 8);
                }
                catch (Exception ex)
                {
                    eGRetVal hexResult = HexNum.HexToNum(ecrErrorCode, out deviceErrorCode);
                    if (hexResult != eGRetVal.AllOk)
                    {
                        // unknown error - invalid code
                        return SetLastError(eGRetVal.UnknownError, MakeErrorMessage(ex, f_CmdType, ecrErrorCode));
                    }
                    ecrErrorCode = HexNum.NumToHex(deviceErrorCode, 8);
                }
            }

            eGRetVal Result = DecodeCashRegisterError(deviceErrorCode);
            if ((Result & eGRetVal.MainResultTypeMask) == eGRetVal.AnyWarning)
            {
                _ = SetLastError(Result, MakeWarningMessage(f_CmdType, ecrErrorCode));
            }
            else if ((Result & eGRetVal.MainResultTypeMask) != eGRetVal.AllOk)
            {
                _ = SetLastError(Result, MakeErrorMessage(f_CmdType, ecrErrorCode));
            }

            return Result;
        }

        private eGRetVal DecodeCashRegisterError(uint nError)
        {
            if (nError > 0)
            {
                if (m_ECR_CustomErrors == null)
                {
                    LoadCustomErrors();
                }
                if (m_ECR_CustomErrors != null && m_ECR_CustomErrors.TryGetValue(nError, out eGRetVal customRsult))
                {
                    return customRsult;
                }
            }
            if (ErrorTranslator.FindError(ErrorListType.Euro50reply, nError, out eGRetVal decodedError))
            {
                return decodedError;
            }

            return nError < 2147483648 && nError != 0 ? eGRetVal.UnknownWarning : eGRetVal.UnknownError;
        }

        private void LoadCustomErrors()
        {
            if (m_DeviceInfo == null)
            {
                return;
            }

            m_ECR_CustomErrors = new Dictionary<uint, eGRetVal>();
            if (((ICapabilities)m_DeviceInfo).GetValue("CustomErrors", out string customErrorFiles) != eGRetVal.AllOk)
            {
                return;
            }
            if (string.IsNullOrEmpty(customErrorFiles))
            {
                return;
            }

            foreach (string file in customErrorFiles.Trim().Trim('\t').Split(','))
            {
                LoadCustomErrorFile(file);
            }
        }
        private void LoadCustomErrorFile(string fileName)
        {
            using ConfigFile file = new ConfigFile();
            fileName = "Errors\\E50\\" + fileName;
            if (file.OpenFile(fileName) != eGRetVal.AllOk)
            {
                return;
            }

            if (file.ReadWholeArray(out string[] customErrorLines))
            {
                foreach (string customErrorLine in customErrorLines)
                {
                    ParseCustomErrorLine(customErrorLine);
                }
            }

            _ = file.Close();
        }

        private void ParseCustomErrorLine(string customErrorLine)
        {
            try
            {
                if (string.IsNullOrEmpty(customErrorLine))
                {
                    return;
                }
                if (customErrorLine[0] == ';' || customErrorLine[0] == '#')
                {
                    return;
                }

                uint eCode = Support.ParseUInt(Support.SplitOnce(ref customErrorLine, '='));
                string cmdStr = Support.SplitOnce(ref customErrorLine, ' ', '\t', ';', '#');
                if (string.IsNullOrEmpty(cmdStr))
                {
                    return;
                }
                eGRetVal retVal;
                try
                {
                    retVal = (eGRetVal)Enum.Parse(typeof(eGRetVal), cmdStr);
                }
                catch
                {
                    retVal = (eGRetVal)Support.ParseUInt(cmdStr);
                }

                m_ECR_CustomErrors[eCode] = retVal;
            }
            catch
            {
            }
        }

        private string[] SplitData(string f_SourceData)
        {
            string[] splitRecord = null;
            if (m_SplitMode == 3)
            {
                if (f_SourceData.Length >= 14 && f_SourceData[8] == '_' && f_SourceData[13] == ':')
                {
                    splitRecord = new string[3];
                    if (f_SourceData.Length > 14)
                    {
                        splitRecord[0] = f_SourceData.Substring(14);
                    }
                    splitRecord[1] = f_SourceData.Substring(0, 8);
                    splitRecord[2] = f_SourceData.Substring(9, 4);

                    if (InOutConvNumTxt.TestBarcode(splitRecord[1], 8) != eGRetVal.AllOk)
                    {
                        splitRecord = null;
                    }
                    else if (InOutConvNumTxt.TestBarcode(splitRecord[2], 4) != eGRetVal.AllOk)
                    {
                        splitRecord = null;
                    }
                }
            }
            return splitRecord;
        }
        /// <summary>
        /// Reads specified report.
        /// </summary>
        /// <param name="f_ReportName">
        /// Identification string of the report according to module documentation.
        /// </param>
        /// <param name="f_Mode">
        /// Additional identification string for the specified report.
        /// Fiscal device type specific. 
        /// If the cash register type supports (has) more than one configuration 
        /// for the same report type this parameter defines which of them to be used.
        /// </param>
        /// <param name="f_RangeMin">
        /// Optional range from value for the report. If you do not need this range 
        /// type ot pass NULL for this parameter
        /// </param>
        /// <param name="f_RangeMax">
        /// Optional range to value for the report. If you do not need this range 
        /// type ot pass NULL for this parameter
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly - report completed.
        /// <para></para>
        /// Communication errors:
        /// <para>CommandAccepted - The command was accepted by the instrument.</para>
        /// <para>TableIsOpen - No action on current state (table open) - first call table close.</para>
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>ReceiptIsOpen - Cann't call the method in this state - first call receipt close.</para>
        /// <para>NotSupportedReportMode - Specified report type is not supported by this model of cash register.</para>
        /// <para>NotSupportedReportParams - Not supported report parameters.</para>
        /// <para>InvalidCallOrder - Method should be called in current state.</para>
        /// <para>ewRangeOutOfRange - Specified range for this report is out of the allowed range.</para>
        /// <para>NotEnoughMainMemoryBlocks - Not enough main memory blocks to print report.</para>
        /// <para>IncorrectTimeOrDate - Incorrectly time or date in the cash register.</para>
        /// <para>ewReportPrintingSensorAmba - Fail printer sensor.</para>
        /// </returns>
        public override eGRetVal MakeReport(string f_ReportName,
            string f_Mode, string f_RangeMin, string f_RangeMax)
        {
            EnterFunction(FunctionLevel.External, nameof(MakeReport), f_ReportName, f_Mode, f_RangeMin, f_RangeMax);

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            eGRetVal Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            switch (GetState())
            {
                case EcrState.TableOpen:
                    Result = eGRetVal.TableIsOpen;
                    return LeaveFunction(FunctionLevel.External, Result);
                case EcrState.ReceiptOpen:
                    Result = eGRetVal.ReceiptIsOpen;
                    return LeaveFunction(FunctionLevel.External, Result);
                default:
                    Result = eGRetVal.UnknownError;
                    return LeaveFunction(FunctionLevel.External, Result);
                case EcrState.Connected:
                    break;
            }

            char[] FilePart = new char[] { '\0', 'z', 'r', 'p' };
            Result = SplitReportType(f_Mode, ref FilePart, out _);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }
            string sFile = string.Empty;
            foreach (char sChar in FilePart)
            {
                sFile += sChar.ToString();
            }

            _ = ((ICapabilities)m_DeviceInfo).GetValue("Report_" + f_ReportName.ToUpper(), out string identFile);
            if (string.IsNullOrEmpty(identFile))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.ReportNotSupported);
            }

            Result = m_TableInfo.LoadReport(identFile, m_DeviceInfo);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.ReportNotSupported);
            }

            string sField = sFile.ToUpper();
            Result = m_TableInfo.GetTableProperty(sField, out sFile);
            if (Result == eGRetVal.UnknownVariable)
            {
                sFile = sField;
            }
            Result = m_TableInfo.GetTableValueCfg(sFile, out string sCfgValues, out _);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReportParams);
            }
            Result = TableInfo.SplitDataCfg(sCfgValues, "Val", out string sDefault);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReportParams);
            }
            Result = TableInfo.SplitDataCfg(sCfgValues, "Min", out int lMinimum, GetMaxRecorClass);
            int lMaximum;
            if (Result == eGRetVal.AllOk)
            {
                Result = TableInfo.SplitDataCfg(sCfgValues, "Max", out lMaximum, GetMaxRecorClass);
            }
            else
            {
                lMaximum = 0;
            }
            if (Result == eGRetVal.AllOk)
            {
                int lStart, lEnd;
                try
                {
                    lStart = int.Parse(f_RangeMin);
                }
                catch
                {
                    lStart = 0;
                }
                try
                {
                    lEnd = int.Parse(f_RangeMax);
                }
                catch
                {
                    lEnd = 0;
                }
                if (lStart < lMinimum)
                {
                    f_RangeMin = lMinimum.ToString(CultureInfo.CurrentCulture);
                    lStart = lMinimum;
                }
                if (lEnd == 0 || lEnd > lMaximum)
                {
                    f_RangeMax = lMaximum.ToString(CultureInfo.CurrentCulture);
                    lEnd = lMaximum;
                }
                if (lStart > lMaximum || lEnd < lMinimum)
                {
                    f_RangeMin = lMinimum.ToString(CultureInfo.CurrentCulture);
                    f_RangeMax = lMaximum.ToString(CultureInfo.CurrentCulture);
                }
                else if (lStart > lEnd)
                {
                    f_RangeMin = lEnd.ToString(CultureInfo.CurrentCulture);
                    f_RangeMax = lStart.ToString(CultureInfo.CurrentCulture);
                }
                sDefault = sDefault + '\t' + f_RangeMin + '\t' + f_RangeMax;
            }
            _ = m_TableInfo.GetTableProperty("TimeOut", out int timeout, GetMaxRecorClass);
            timeout = Math.Max(timeout, myTimeOut.Application);
            Result = SendReceivePacket("MAKEREPORT", sDefault, out sDefault, timeout);
            if (Result == eGRetVal.AllOk)
            {
                Result = SplitDecodeErrorNumber(ref sDefault, "MAKEREPORT");
            }
            return LeaveFunction(FunctionLevel.External, Result);
        }


        /// <summary>
        /// Sets ecr date and time to system date/time.
        /// Not supported by this protocol.
        /// </summary>
        /// <returns>
        /// NotSupportedOperation - always.
        /// </returns>
        public override eGRetVal SetDateTime()
        {
            return eGRetVal.NotSupportedOperation;
        }

        /// <summary>
        /// To check if a function is supported or not.
        /// This function is not supported for the cash registers.
        /// </summary>
        /// <param name="f_FnctName">
        /// Function name to be chacked if supported.
        /// </param>
        /// <returns>
        /// True - if the function is supported.
        /// False - if funtion is NULL, empty, or not supported
        /// </returns>
        public override bool SupportFunction(string f_FnctName)
        {
            return false;
        }
        /// <summary>
        /// To check if a function is supported or not for the specified report.
        /// </summary>
        /// <param name="f_ReportName">
        /// Identification string of the report according to ECR specification and module documentation.
        /// </param>
        /// <param name="f_Mode">
        /// Additional identification string for the specified report.
        /// Fiscal device type specific. 
        /// If the cash register type supports (has) more than one configuration 
        /// for the same report type this parameter defines which of them to be used.
        /// </param>
        /// <param name="f_RangeMin">
        /// Optional range from value for the report. If you do not need this range 
        /// type ot pass NULL for this parameter
        /// </param>
        /// <param name="f_RangeMax">
        /// Optional range to value for the report. If you do not need this range 
        /// type ot pass NULL for this parameter
        /// </param>
        /// <returns>
        /// True - if the function is supported for the specified report type.
        /// False - if funtion is NULL, empty, or not supported for the specified report type.
        /// </returns>
        public override bool SupportReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax)
        {
            EnterFunction(FunctionLevel.External, nameof(SupportReport), f_ReportName,
                f_Mode, f_RangeMin, f_RangeMax);

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.Disposed);
            }

            eGRetVal Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(FunctionLevel.External, false, Result);
            }

            string sFile;
            string sCfgValue;
            int iMinimum, iMaximum;
            string sDefault;
            switch (GetState())
            {
                case EcrState.TableOpen:
                    Result = eGRetVal.TableIsOpen;
                    return LeaveFunction(FunctionLevel.External, false, Result);
                case EcrState.ReceiptOpen:
                    Result = eGRetVal.ReceiptIsOpen;
                    return LeaveFunction(FunctionLevel.External, false, Result);
                default:
                    Result = eGRetVal.UnknownError;
                    return LeaveFunction(FunctionLevel.External, false, Result);
                case EcrState.Connected:
                    break;
            }

            char[] FilePart = new char[c_ReportTypesCount];
            Result = SplitReportType(f_Mode, ref FilePart, out _);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, false, Result);
            }
            sFile = new string(FilePart);

            _ = ((ICapabilities)m_DeviceInfo).GetValue("Report_" + f_ReportName.ToUpper(), out string loadValue);
            if (string.IsNullOrEmpty(loadValue))
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.ReportNotSupported);
            }

            Result = m_TableInfo.LoadReport(loadValue, m_DeviceInfo);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.ReportNotSupported);
            }

            string sField = sFile.ToUpper();
            Result = m_TableInfo.GetTableProperty(sField, out sFile);
            if (Result == eGRetVal.UnknownVariable)
            {
                sFile = sField;
            }

            Result = m_TableInfo.GetTableValueCfg(sFile, out sCfgValue, out _);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.NotSupportedReportParams);
            }
            Result = TableInfo.SplitDataCfg(sCfgValue, "Val", out sDefault);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.NotSupportedReportParams);
            }
            Result = TableInfo.SplitDataCfg(sCfgValue, "Min", out iMinimum, GetMaxRecorClass);
            if (Result == eGRetVal.AllOk)
            {
                Result = TableInfo.SplitDataCfg(sCfgValue, "Max", out iMaximum, GetMaxRecorClass);
            }
            else
            {
                iMaximum = 0;
            }
            if (Result == eGRetVal.AllOk)
            {
                int lStart = iMinimum, lEnd = iMaximum;
                if (!string.IsNullOrEmpty(f_RangeMin) && !int.TryParse(f_RangeMin, NumberStyles.None, CultureInfo.CurrentCulture, out lStart))
                {
                    return LeaveFunction(FunctionLevel.External, false, eGRetVal.InvalidInputDataType);
                }
                if (!string.IsNullOrEmpty(f_RangeMax) && !int.TryParse(f_RangeMax, NumberStyles.None, CultureInfo.CurrentCulture, out lEnd))
                {
                    return LeaveFunction(FunctionLevel.External, false, eGRetVal.InvalidInputDataType);
                }
                if (lStart < iMinimum || lEnd == 0 || lEnd > iMaximum || lStart > iMaximum || lEnd < iMinimum || lStart > lEnd)
                {
                    return LeaveFunction(FunctionLevel.External, false, eGRetVal.ItemIndexValueOutOfRange);
                }
            }
            else if (!string.IsNullOrEmpty(f_RangeMin) || !string.IsNullOrEmpty(f_RangeMax))
            {
                return LeaveFunction(FunctionLevel.External, false, eGRetVal.ItemIndexValueOutOfRange);
            }
            return LeaveFunction(FunctionLevel.External, true, eGRetVal.AllOk);
        }

        /// <summary>
        /// Receive a single cash register grafic object and store it into the specified file in the BMP file format
        /// </summary>
        /// <param name="f_LogoType">
        /// Type of the stored in the table (logo) object - standard values are:
        /// PRINTER_LOGO, DISPLAY_LOGO, SLIP_LOGO, USER_LOGO, CLISHE_LOGO
        /// </param>
        /// <param name="f_FileName">
        /// File name for storing the logo file in BMP format
        /// </param>
        /// <returns>
        /// AllOk - The logo file is load into the cash register memory.
        /// <para></para>
        /// Communication errors:
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>TableIsOpen - No action on current state (table open) - first call table close.</para>
        /// <para>ErrorReadingEcrMemory - Error in reading memory.</para>
        /// <para>ewFileOpenFailure - System fail to open the file.</para>
        /// <para>ErrorWritingFile - Error while writing to the file.</para>
        /// <para>NotSupportedOperationParam - Value of the parameter or combination of parameters is not supported.</para>
        /// <para>NotSupportedOperation - There is no action for the command on this cash register configuration.</para>
        /// </returns>
        /// <remarks>
        /// The logo object is received from the cash registers filcal or operational memory and stored into the current directory in a file in 
        /// Windows Bitmap (BMP) file format. The image in the logo object is always in 
        /// binary black and white mode. If there are more than one image stored in the cash register the operator can 
        /// point wich logo image is the one to be printed, depending from the cash register specified documentation. 
        /// </remarks>
        public override eGRetVal ReceiveGrLogo(string f_LogoType, string f_FileName)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;

            EnterFunction(FunctionLevel.External, nameof(ReceiveGrLogo), f_LogoType, f_FileName);

            eGRetVal Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = eGRetVal.CommunicationInProgress;
            if (IsCommunication(false))
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = eGRetVal.TableIsOpen;
            if (IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = ((ICapabilities)m_DeviceInfo).GetValue(f_LogoType, out string str);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedOperationParam);
            }

            bool bTryAgain = false;

            Result = SendReceivePacket("GETCOUNT", str, out string rcvStr);
            if (Result == eGRetVal.AllOk)
            {
                Result = SplitDecodeErrorNumber(ref rcvStr, "GETCOUNT");
            }
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            int iRecords;
            try
            {
                iRecords = int.Parse(rcvStr);
            }
            catch
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.IncorrectEcrReply);
            }
            m_nBinaryRecordCount = iRecords;
            m_nBinaryRecordPosition = null;

            FileStream FileData = null;
            BinaryWriter LogoFile = null;
            try
            {
                try
                {
                    FileData = new FileStream(f_FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                    LogoFile = new BinaryWriter(FileData);
                    FileData.Position = 0;
                }
                catch
                {
                    bTryAgain = true;
                    if (Result == eGRetVal.AllOk)
                    {
                        return LeaveFunction(FunctionLevel.External, eGRetVal.ErrorOpeningFile);
                    }
                    return LeaveFunction(FunctionLevel.External, Result);
                }

                int iCur = 0;
                StringBuilder CmdToSend = new StringBuilder(str, 60);
                int nLnCmd;
                CmdToSend.Append('\t');
                nLnCmd = CmdToSend.Length;
                StartCommunication();
                Result = SendReceivePacket("GETHEAD", str, out rcvStr);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
                Result = SplitDecodeErrorNumber(ref rcvStr, "GETHEAD");
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }

                if (string.IsNullOrEmpty(rcvStr))
                {
                    Result = eGRetVal.IncorrectEcrReply;
                    bTryAgain = true;
                    iRecords = 0;
                }
                else if (HexNum.HexToDec(rcvStr[0]) < 0)
                {
                    Result = eGRetVal.IncorrectEcrReply;
                    bTryAgain = true;
                    iRecords = 0;
                }
                else
                {
                    try
                    {
                        LogoFile.Write(HexNum.DecodeHexArrayToBin(rcvStr));
                    }
                    catch
                    {
                        bTryAgain = true;
                        Result = eGRetVal.FileSaveError;
                        iRecords = 0;
                    }
                }

                while (iCur < iRecords)
                {
                    iCur++;
                    _ = CmdToSend.Remove(nLnCmd, CmdToSend.Length - nLnCmd);
                    _ = CmdToSend.Append(iCur.ToString(CultureInfo.CurrentCulture));

                    Result = SendReceivePacket("GETREC", CmdToSend.ToString(), out rcvStr);
                    if (Result != eGRetVal.AllOk)
                    {
                        break;
                    }

                    Result = SplitDecodeErrorNumber(ref rcvStr, "GETREC " + iCur.ToString(CultureInfo.CurrentCulture));
                    if (Result != eGRetVal.AllOk)
                    {
                        break;
                    }

                    if (string.IsNullOrEmpty(rcvStr))
                    {
                        Result = eGRetVal.IncorrectEcrReply;
                        break;
                    }
                    else
                    {
                        try
                        {
                            LogoFile.Write(HexNum.DecodeHexArrayToBin(rcvStr));
                        }
                        catch
                        {
                            if (iCur == 1)
                            {
                                bTryAgain = true;
                            }
                            Result = eGRetVal.FileSaveError;
                            break;
                        }
                        m_nBinaryRecordPosition = iCur;
                    }
                }
            }
            finally
            {
                try
                {
                    if (LogoFile != null)
                    {
                        LogoFile.Flush();
                    }
                    if (FileData != null)
                    {
                        FileData.Flush();
                    }
                    if (LogoFile != null)
                    {
                        LogoFile.Close();
                    }
                    if (FileData != null)
                    {
                        FileData.Close();
                        FileData.Dispose();
                    }

                    if (bTryAgain)
                    {
                        try
                        {
                            File.Delete(f_FileName);
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    if (Result == eGRetVal.AllOk)
                    {
                        Result = eGRetVal.FileSaveError;
                    }
                }

                EndCommunication();
            }
            return LeaveFunction(FunctionLevel.External, Result);
        }

        private static eGRetVal ReadBmpHeader(BinaryReader f_BinaryRead, FileStream f_FileData,
            uint f_MaxXResolution, uint f_MaxYResolution,
            out uint f_HeaderLen, out uint f_LinesCount, out uint f_GrLineLen)
        {
            f_HeaderLen = 0;
            f_LinesCount = 0;
            f_GrLineLen = 0;

            if (f_FileData.Length < 54)
            {
                return eGRetVal.FileFormatError;
            }
            if (f_BinaryRead.ReadUInt16() != 0x4D42)
            {
                return eGRetVal.FileFormatError;
            }

            _ = f_BinaryRead.ReadUInt32();
            if (f_BinaryRead.ReadUInt32() != 0)
            {
                return eGRetVal.FileFormatError;
            }
            uint iHeaderLen = f_BinaryRead.ReadUInt32();
            if (f_BinaryRead.ReadUInt32() != 40)
            {
                return eGRetVal.FileFormatError;
            }
            uint XResolution = f_BinaryRead.ReadUInt32();
            uint YResolution = f_BinaryRead.ReadUInt32();
            if (f_BinaryRead.ReadUInt16() != 1)
            {
                return eGRetVal.FileFormatError;
            }
            if (f_BinaryRead.ReadUInt16() != 1)
            {
                return eGRetVal.FileFormatError;
            }
            if (f_BinaryRead.ReadUInt32() != 0)
            {
                return eGRetVal.FileFormatError;
            }
            _ = f_BinaryRead.ReadUInt32();
            _ = f_BinaryRead.ReadUInt32();
            _ = f_BinaryRead.ReadUInt32();
            _ = f_BinaryRead.ReadUInt32();
            _ = f_BinaryRead.ReadUInt32();
            if (XResolution > f_MaxXResolution || YResolution > f_MaxYResolution)
            {
                return eGRetVal.FileFormatError;
            }

            f_LinesCount = YResolution;
            // no compression RLE ?!
            if ((XResolution & 0xF) == 0)
            {
                f_GrLineLen = (((XResolution >> 3) + 3) >> 2) << 2;
            }
            else
            {
                f_GrLineLen = (((XResolution >> 3) + 4) >> 2) << 2;
            }

            f_HeaderLen = iHeaderLen;
            _ = f_FileData.Seek(0, SeekOrigin.Begin);
            return ((long)(f_HeaderLen + f_LinesCount * f_GrLineLen) != f_FileData.Length)
                ? eGRetVal.FileFormatError
                : eGRetVal.AllOk;
        }


        /// <summary>
        /// Send a single cash register grafic object from a specified BMP file to the cash register
        /// </summary>
        /// <param name="f_LogoType">
        /// Type of the stored in the table (logo) object - standard values are:
        /// PRINTER_LOGO, DISPLAY_LOGO, SLIP_LOGO, USER_LOGO, CLISHE_LOGO
        /// </param>
        /// <param name="f_FileName">
        /// File name for storing the logo file in BMP format
        /// </param>
        /// <returns>
        /// AllOk - The logo file is read and assigned to the fiscal object.
        /// <para></para>
        /// Communication errors:
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>ConnectionTimeOutHandshake - No hardware handshake during several transmission and a attempt to get application data.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>TableOpenedAsReadOnly - Action was not completed on a read-only open table.</para>
        /// <para>ErrorReadingEcrMemory - Error in reading memory.</para>
        /// <para>ewFileOpenFailure - System fail to open the file.</para>
        /// <para>ErrorWritingFile - Error while writing to the file.</para>
        /// <para>NotSupportedOperationParam - Value of the parameter or combination of parameters is not supported.</para>
        /// <para>NotSupportedOperation - There is no action for the command on this cash register configuration.</para>
        /// </returns>
        public override eGRetVal SendGrLogo(string f_LogoType, string f_FileName)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;

            EnterFunction(FunctionLevel.External, nameof(SendGrLogo), f_LogoType, f_FileName);

            eGRetVal Result = eGRetVal.NotConnected;
            if (!IsConnected())
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = eGRetVal.CommunicationInProgress;
            if (IsCommunication(false))
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = eGRetVal.TableIsOpen;
            if (IsTableOpen())
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            Result = ((ICapabilities)m_DeviceInfo).GetValue(f_LogoType, out string cmdToSend);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedOperationParam);
            }

            StringBuilder GetInfoStr = new StringBuilder(260); // maximum length of filename
            _ = GetInfoStr.Append("max_");
            _ = GetInfoStr.Append(f_LogoType.ToLower());
            _ = GetInfoStr.Append("_x");
            Result = GetDeviceInfo(GetInfoStr.ToString(), out string rcvStr);
            if (Result != eGRetVal.AllOk)
            {
                Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(FunctionLevel.External, Result);
            }

            uint iXResolution;
            try
            {
                iXResolution = uint.Parse(rcvStr);
            }
            catch
            {
                Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(FunctionLevel.External, Result);
            }
            GetInfoStr.Length--;
            _ = GetInfoStr.Append('y');
            Result = GetDeviceInfo(GetInfoStr.ToString(), out rcvStr);
            if (Result != eGRetVal.AllOk)
            {
                Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(FunctionLevel.External, Result);
            }

            uint iYResolution;
            try
            {
                iYResolution = uint.Parse(rcvStr);
            }
            catch
            {
                Result = eGRetVal.NotSupportedOperationParam;
                return LeaveFunction(FunctionLevel.External, Result);
            }

            uint iLines, GrLineLen, iHeadLen;
            FileStream FileData = null;
            BinaryReader LogoFile = null;
            try
            {
                FileData = new FileStream(f_FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                LogoFile = new BinaryReader(FileData);
                FileData.Position = 0;
                Result = ReadBmpHeader(LogoFile, FileData, iXResolution, iYResolution,
                    out iHeadLen, out iLines, out GrLineLen);
                if (Result != eGRetVal.AllOk)
                {
                    LogoFile.Close();
                    FileData.Close();
                    FileData.Dispose();
                    return LeaveFunction(FunctionLevel.External, Result);
                }
                m_nBinaryRecordCount = iLines;
                m_nBinaryRecordPosition = null;
            }
            catch
            {
                if (Result == eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.ErrorOpeningFile);
                }
                else
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }
            StartCommunication();
            uint iCur = 0;
            GetInfoStr.Length = 0;
            GetInfoStr.Append(cmdToSend);
            GetInfoStr.Append('\t');
            int nLnCmd = GetInfoStr.Length;

            int FileToRead = (int)iHeadLen;
            try
            {
                try
                {
                    rcvStr = HexNum.EncodeBinToHex(LogoFile.ReadBytes(FileToRead)).ToString();
                    FileToRead = (int)GrLineLen;
                }
                catch
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.FileReadError);
                }
                Result = SendReceivePacket("SETHEAD", cmdToSend + '\t' + rcvStr, out rcvStr);
                if (Result == eGRetVal.AllOk)
                {
                    Result = SplitDecodeErrorNumber(ref rcvStr, "SETHEAD");
                }
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }

                while (iCur < iLines)
                {
                    iCur++;
                    _ = GetInfoStr.Remove(nLnCmd, GetInfoStr.Length - nLnCmd);
                    _ = GetInfoStr.Append(iCur);
                    _ = GetInfoStr.Append('\t');
                    try
                    {
                        _ = GetInfoStr.Append(HexNum.EncodeBinToHex(LogoFile.ReadBytes(FileToRead)));
                    }
                    catch
                    {
                        Result = eGRetVal.FileReadError;
                        break;
                    }

                    Result = SendReceivePacket("SETREC", GetInfoStr.ToString(), out rcvStr);
                    if (Result != eGRetVal.AllOk)
                    {
                        break;
                    }
                    Result = SplitDecodeErrorNumber(ref rcvStr, "SETREC " + iCur.ToString(CultureInfo.InvariantCulture));
                    if (Result != eGRetVal.AllOk)
                    {
                        break;
                    }
                    FileToRead = (int)GrLineLen;
                    m_nBinaryRecordPosition = iCur;
                }
            }
            finally
            {
                try
                {
                    LogoFile?.Close();

                    if (FileData != null)
                    {
                        FileData.Close();
                        FileData.Dispose();
                    }
                }
                catch
                {
                }

                EndCommunication();
            }
            return LeaveFunction(FunctionLevel.External, Result);
        }

        /// <summary>
        /// Open/initiate a receipt for the specified mode (cash flow) and specified receipt type parameters, used for the 
        /// following operations on receipt to the cash register.
        /// </summary>
        /// <param name="f_ReceiptMode">
        /// Identification string of the receipt opening meens according to module documentation.
        /// In the case of null or empty the default action to be performed(sale) is used.
        /// </param>
        /// <param name="f_ReceiptType">
        /// Identification string of the receipt according to module documentation. It depends on the cash register configuration 
        /// and usually it is not allowed to combine any opening mode with any receipt type. In the case of null or empty 
        /// the default receipt is used.
        /// </param>
        /// <returns>
        /// AllOk - The receipt is open and additional activity is performed.
        /// ReceiptModeIsIgnored - The specified receipt is opened, but the receipt mode is ignored by the cash register.
        /// 
        /// Communication errors:
        /// <para>ReceiptModeNotGiven - The support for the defined receipt version requires receipt mode parameter to be supplied.</para>
        /// <para>NotSupportedReceiptMode - The specified receipt mode is not supported by the cash register.</para>
        /// <para>NotSupportedReceiptType - The specified receipt type is not supported by the cash register in the selected mode or the type is not compatible with the cash register configuration.
        /// Option for this is that the parameter is required but not given.</para>
        /// <para>ReceiptNotSupported - The cash register does not support the operation.</para>
        /// <para>TableIsOpen - In this phase the operation is not available - first call table close.</para>
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>NotSupportedOperationParam - Value of the parameter or combination of parameters is not supported.</para>
        /// <para>NotSupportedOperation - There is no action for the command on this cash register configuration.</para>
        /// <para>NotSupportedReceiptCommand - The receipt command is either not supported by the terminal or not valid in the current context.</para>
        /// <para>ewNegativeOverflow - The result of the overflow is a negative value.</para>
        /// <para>ewRreceiptNotAuthorized - The receipt is not authorized from the security device.</para>
        /// </returns>
        /// <remarks>
        /// OpenReceipt function is a step to provide option for 'general' receipt - with parameters, that maches to one or another defined 
        /// cash register cash flow (sale) program 
        /// </remarks>
        public override eGRetVal OpenReceipt(string f_ReceiptMode, string f_ReceiptType)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;

            EnterFunction(FunctionLevel.External, nameof(OpenReceipt),
                 f_ReceiptMode, f_ReceiptType);
            m_FiscalInfoData = null;

            eGRetVal Result = TryEnterEcrMode(AppCommStates.OpenReceipt);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.Disposed);
            }

            if (IsCommunication(false))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.CommunicationInProgress);
            }

            Result = ((ICapabilities)m_DeviceInfo).GetValue("SaleMode", out string loadValue);
            if (Result != eGRetVal.AllOk || string.IsNullOrEmpty(loadValue))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.ReceiptNotSupported);
            }

            Result = m_TableInfo.LoadSaleMode(loadValue, m_DeviceInfo);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.ReceiptNotSupported);
            }

            Result = m_TableInfo.GetTableProperty("LoadDefinitions", out string sCmdDef);
            if (Result == eGRetVal.AllOk)
            {
                foreach (string loader in sCmdDef.Split(','))
                {
                    _ = GetMaxRecorClass.GetValue(loader);
                }
            }

            advancedSaleErrorInformationText = null;
            bool bSetMode;
            string sCmdDefList;
            if (string.IsNullOrEmpty(f_ReceiptMode))
            {
                receiptMode = null;
                Result = m_TableInfo.GetTableProperty("Mode_null", out sCmdDef);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.ReceiptModeNotGiven);
                }
                bSetMode = false;
                _ = m_TableInfo.GetTableProperty("AllowedModeTypes_null", out sCmdDefList);
            }
            else
            {
                receiptMode = f_ReceiptMode.ToUpperInvariant();
                Result = m_TableInfo.GetTableProperty("Mode_" + receiptMode, out sCmdDef);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptMode);
                }

                Result = m_TableInfo.GetTableProperty("SetModeIgnored", out bSetMode, GetMaxRecorClass);
                _ = m_TableInfo.GetTableProperty("AllowedModeTypes_" + receiptMode, out sCmdDefList);
            }
            if (!string.IsNullOrEmpty(sCmdDefList))
            {
                bool allowedType;
                IList<string> allowedReceiptList = sCmdDefList.Split(',');
                if (string.IsNullOrEmpty(f_ReceiptType))
                {
                    allowedType = allowedReceiptList.Contains(string.Empty);
                }
                else
                {
                    allowedType = allowedReceiptList.Contains(f_ReceiptType.ToUpperInvariant());
                }
                if (!allowedType)
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptType);
                }
            }

            if (!string.IsNullOrEmpty(sCmdDef))
            {
                Result = SendCmdPacket(sCmdDef);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }

            if (string.IsNullOrEmpty(f_ReceiptType))
            {
                receiptType = null;
                Result = m_TableInfo.GetTableProperty("Type_null", out sCmdDef);
            }
            else
            {
                receiptType = f_ReceiptType.ToLowerInvariant();
                Result = m_TableInfo.GetTableProperty("Type_" + f_ReceiptType.ToUpperInvariant(), out sCmdDef);
            }

            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptType);
            }

            if (!string.IsNullOrEmpty(sCmdDef))
            {
                Result = SendCmdPacket(sCmdDef);
                if (Result != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, Result);
                }
            }

            Result = EnterEcrMode(AppCommStates.OpenReceipt);
            if (Result == eGRetVal.AllOk)
            {
                myTimeOut = new MyTimeOutCfg(m_TableInfo, GetMaxRecorClass, myTimeOut);
            }
            if (bSetMode && Result == eGRetVal.AllOk)
            {
                Result = eGRetVal.ReceiptModeIsIgnored;
            }

            _ = m_TableInfo.GetTableProperty("AdvancedSaleErrorInformationText", out advancedSaleErrorInformationText);

            return LeaveFunction(FunctionLevel.External, Result);
        }

        private eGRetVal GetReceiptCmdDef(string commandName, out string commandDefinition)
        {
            m_FiscalInfoData = null;

            commandDefinition = null;
            EnterFunction(FunctionLevel.Internal1, nameof(GetReceiptCmdDef), commandName);

            if (m_TableInfo == null)
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.Disposed);
            }

            eGRetVal Result = IsEcrMode(AppCommStates.OpenReceipt);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.Internal1, Result);
            }

            if (string.IsNullOrEmpty(commandName))
            {
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }

            string receiptCmd = commandName.ToUpperInvariant();
            if (!string.IsNullOrEmpty(receiptType))
            {
                if (!string.IsNullOrEmpty(receiptMode))
                {
                    Result = m_TableInfo.GetTableProperty(receiptCmd + '_' + receiptType + '@' + receiptMode,
                        out commandDefinition);
                    if (Result == eGRetVal.AllOk)
                    {
                        return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
                    }
                }
                Result = m_TableInfo.GetTableProperty(receiptCmd + '_' + receiptType, out commandDefinition);
                if (Result == eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
                }
            }
            if (!string.IsNullOrEmpty(receiptMode))
            {
                Result = m_TableInfo.GetTableProperty(receiptCmd + '@' + receiptMode, out commandDefinition);
                if (Result == eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk);
                }
            }
            Result = m_TableInfo.GetTableProperty(receiptCmd, out commandDefinition);
            return Result == eGRetVal.AllOk
                ? LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk)
                : LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotSupportedReceiptCommand);
        }

        /// <summary>
        /// Ask for the header of the specified command on the open receipt for the past sent commands.
        /// </summary>
        /// <param name="f_Command">
        /// Identification string of the command according to module documentation.
        /// </param>
        /// <param name="f_Header">
        /// Header for the further communication of the receipt command
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        ///
        /// Communication errors:
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>TableIsOpen - In this phase the operation is not available - first call table close.</para>
        /// <para>NotConnected - Communication has been already closed - the cash register is not connected to the host.</para>
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>InvalidInputZeroData - Empty input is not allowed.</para>
        /// <para>ReceiptCommandNotSupported - Specified command type is not supported for the current open receipt.</para>
        /// <para>NotSupportedOperation - There is no action for the command on this cash register configuration.</para>
        /// <para>NotSupportedReceiptCommand - The receipt command is either not supported by the terminal or not valid in the current context.</para>
        /// <para>ItemIndexValueOutOfRange - Item index is out of range.</para>
        /// </returns>
        public override eGRetVal GetReceiptHeader(string f_Command, out string f_Header)
        {
            m_FiscalInfoData = null;

            EnterFunction(FunctionLevel.External, nameof(GetReceiptHeader), f_Command);
            f_Header = null;

            eGRetVal Result = GetReceiptCmdDef(f_Command, out string sCmdDef);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }
            Result = TableInfo.SplitDataCfg(sCmdDef, "Min", out int lMinParams, GetMaxRecorClass);
            if (Result == eGRetVal.InvalidValue)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            Result = TableInfo.SplitDataCfg(sCmdDef, "Max", out int lMaxParams, GetMaxRecorClass);
            if (Result == eGRetVal.InvalidValue)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }

            Result = TableInfo.SplitDataCfg(sCmdDef, "File", out string sFile);
            if (Result == eGRetVal.InvalidValue)
            {
                f_Header = string.Empty;
                return LeaveFunction(FunctionLevel.External, eGRetVal.AllOk);
            }

            TableInfo RawHeader = CreateTableInfo();
            Result = RawHeader.LoadSaleMode(sFile, m_DeviceInfo);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }

            HeaderDataList HdType = new HeaderDataList(m_HeaderData);
            _ = HdType.OpenTable(RawHeader, null);

            Result = HeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, RawHeader, out string cmdDef);
            if (Result != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, Result);
            }
            _ = HdType.SetUserHeader(cmdDef, GetMaxRecorClass);
            Result = HdType.ConvertHeaderForUser(cmdDef, out f_Header, lMinParams, lMaxParams);
            return LeaveFunction(FunctionLevel.External, Result, f_Header);
        }

        /// <summary>
        /// Function to preform single command on open receipt with (optional) associated parameters.
        /// </summary>
        /// <param name="f_Command">
        /// Identification string of the command according to module documentation.
        /// </param>
        /// <param name="f_Parameters">
        /// The parameters accompanying the command. The parameter format depends from the protocol and cash register specification.
        /// They can contain information about the parameters or additional result from the execution of the command.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// UserReceiptCommandPerformed - The receipt command is executed, but a user defined action is not executed by 
        ///                               the terminal (PaymentCode and/or ReceiptCode functionality).
        ///
        /// Communication errors:
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>TableIsOpen - In this phase the operation is not available - first call table close.</para>
        /// <para>NotConnected - Communication has been already closed - the cash register is not connected to the host.</para>
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>InvalidInputZeroData - Empty input is not allowed.</para>
        /// <para>ReceiptCommandNotSupported - Specified command type is not supported for the current open receipt.</para>
        /// <para>NotSupportedOperation - There is no action for the command on this cash register configuration.</para>
        /// <para>NotSupportedReceiptCommand - The receipt command is either not supported by the terminal or not valid in the current context.</para>
        /// <para>ewDecimalPointOverflow - A parameter has a value that has more digits than is supported.</para>
        /// <para>ewNegativeOverflow - The result of the overflow is a negative value.</para>
        /// <para>ewCurrencyOverflow - The result of the command exceeds the largest permissible amount for the terminal.</para>
        /// <para>ewTenderOverflow - The result of the tender command exceeds the largest permissible amount for the terminal.</para>
        /// <para>ewPaymentCodeInvalid - The payment code specified (or implied) is not valid for the command.</para>
        /// <para>ewCouldNotExecute - The POS command could not be executed in the terminal for an unknown reason.</para>
        /// <para>ewRreceiptNotAuthorized - The receipt is not authorized from the security device.</para>
        /// <para>ewCashDrawerBlocked - Cash drawer is blocked.</para>
        /// <para>ewNoReceiptHeader - The receipt specified by the Open Receipt command does not exist in the terminal.</para>
        /// </returns>
        /// <remarks>
        /// The way to communication depends from the protocol and cash register. The function performs one step from 
        /// receipt open - operation - close - chain. The steps can occure repeated as many times as necessary 
        /// and in any order and should be performed according to cash register capabilities.
        /// </remarks>
        public override eGRetVal ReceiptCommand(string f_Command, string f_Parameters)
        {
            m_FiscalInfoData = null;

            EnterFunction(FunctionLevel.External, nameof(ReceiptCommand), f_Command);

            eGRetVal retValue = GetReceiptCmdDef(f_Command, out string cmdToSend);
            if (retValue != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, retValue);
            }
            retValue = TableInfo.SplitDataCfg(cmdToSend, "Min", out int minParams, GetMaxRecorClass);
            if (retValue == eGRetVal.InvalidValue)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }
            retValue = TableInfo.SplitDataCfg(cmdToSend, "Max", out int maxParams, GetMaxRecorClass);
            if (retValue == eGRetVal.InvalidValue)
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }

            _ = TableInfo.SplitDataCfg(cmdToSend, "Param", out string cmdParam);

            retValue = TableInfo.SplitDataCfg(cmdToSend, "Cmd", out string sndCmd);
            if (retValue == eGRetVal.InvalidValue || string.IsNullOrEmpty(sndCmd))
            {
                return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
            }

            retValue = TableInfo.SplitDataCfg(cmdToSend, "File", out string sFile);
            TableInfo cmdHeader = CreateTableInfo();

            if (retValue == eGRetVal.AllOk)
            {
                retValue = cmdHeader.LoadSaleMode(sFile, m_DeviceInfo);
                if (retValue != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.NotSupportedReceiptCommand);
                }
                HeaderDataList HdType = new HeaderDataList(m_HeaderData);
                retValue = HdType.OpenTable(cmdHeader, null);
                if (retValue != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, retValue);
                }

                retValue = HeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, cmdHeader, out string cmdHeaderStr);
                if (retValue != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, retValue);
                }

                retValue = HdType.SetNewHeader(cmdHeaderStr.Split('\t'), false, GetMaxRecorClass);
                if (retValue != eGRetVal.AllOk)
                {
                    return LeaveFunction(FunctionLevel.External, retValue);
                }
                if (minParams > 0 || !string.IsNullOrEmpty(f_Parameters))
                {
                    retValue = HdType.SetDataFromUser(f_Parameters, minParams, maxParams, out int itemCount);
                    if (retValue != eGRetVal.AllOk)
                    {
                        return LeaveFunction(FunctionLevel.External, retValue);
                    }
                    if (minParams > itemCount)
                    {
                        return LeaveFunction(FunctionLevel.External, eGRetVal.InvalidInputZeroData);
                    }

                    _ = cmdHeader.GetTableProperty("Error", out string errorDef);
                    if (!string.IsNullOrEmpty(errorDef))
                    {
                        retValue = HdType.TestError(errorDef.Split(';'), GetMaxRecorClass);
                        if (retValue != eGRetVal.AllOk)
                        {
                            return LeaveFunction(FunctionLevel.External, retValue);
                        }
                    }

                    f_Parameters = HdType.GetDataForEcr(itemCount);
                }
            }
            else if (retValue == eGRetVal.InvalidValue)
            {
                if (minParams > 0 || !string.IsNullOrEmpty(f_Parameters))
                {
                    return LeaveFunction(FunctionLevel.External, eGRetVal.InvalidInputTooMuchData);
                }
                f_Parameters = string.Empty;
            }
            else
            {
                _ = LeaveFunction(FunctionLevel.External, retValue);
            }

            _ = cmdHeader.GetTableProperty("TimeOut", out int iTimeOut, GetMaxRecorClass);
            iTimeOut = Math.Max(iTimeOut, myTimeOut.Application);

            retValue = SendReceivePacket(sndCmd, cmdParam + f_Parameters, out string rcvStr, iTimeOut);
            if (retValue != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, retValue, rcvStr);
            }

            retValue = SplitDecodeErrorNumber(ref rcvStr, sndCmd);

            if (string.IsNullOrEmpty(advancedSaleErrorInformationText) || !addAdvancedSaleErrorInformationText)
            {
                return LeaveFunction(FunctionLevel.External, retValue);
            }

            // add advancedSaleErrorInformationText after error (warning too).
            int iCount = m_ErrorCount - 1;
            if (iCount < 0)
            {
                return LeaveFunction(FunctionLevel.External, retValue);
            }
            string sError = m_ErrorTextList[iCount];
            eGRetVal retTmp = GetDeviceInfo(advancedSaleErrorInformationText, out string sText);

            _ = SetLastError(retValue, sError);

            if (retTmp != eGRetVal.AllOk)
            {
                return LeaveFunction(FunctionLevel.External, retValue);
            }
            if (string.IsNullOrEmpty(sText) || sText == "\t")
            {
                return LeaveFunction(FunctionLevel.External, retValue);
            }
            _ = string.IsNullOrEmpty(sError)
                    ? SetLastError(retValue, sText)
                    : SetLastError(retValue, sError + "; " + sText);

            return LeaveFunction(FunctionLevel.External, retValue);
        }

        /// <summary>
        /// Close (finalize) open receipt.
        /// </summary>
        /// <returns>
        /// AllOk - Method finished successfuly.
        /// <para></para>
        /// Communication errors:
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>TableIsOpen - In this phase the operation is not available - first call table close.</para>
        /// <para>NotConnected - Communication has been already closed - the cash register is not connected to the host.</para>
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// </returns>
        public override eGRetVal CloseReceipt()
        {
            m_FiscalInfoData = null;
            receiptType = null;

            EnterFunction(FunctionLevel.External, nameof(CloseReceipt));

            eGRetVal Result = LeaveEcrMode(AppCommStates.OpenReceipt);
            if (Result == eGRetVal.AllOk)
            {
                myTimeOut = myTimeOut.Parent;
            }
            advancedSaleErrorInformationText = null;
            return LeaveFunction(FunctionLevel.External, Result);
        }

        /// <summary>
        /// Get value of the specified cash register fiscal property.
        /// </summary>
        /// <param name="f_Name">
        /// Name of the cash register fiscal property. The name depends from the protocol and cash register specification.
        /// </param>
        /// <param name="f_Value">
        /// Output - value of the cash register fiscal property.
        /// </param>
        /// <returns>
        /// AllOk - Method finished successfuly.
        ///
        /// Communication errors:
        /// <para>Disposed - Function object is disposed - method can not be called.</para>
        /// <para>ReceiptNotSupported - The cash register does not support the operation.</para>
        /// <para>InvalidInputZeroData - Empty input is not allowed.</para>
        /// <para>NotConnected - Communication has been already closed - the cash register is not connected to the host.</para>
        /// <para>CommunicationInProgress - Communication (with the cash register) was in progress - table, model or advanced info was being read</para>
        /// <para>InternalEror - Internal error, for example wrong settings in the configuration files.</para>
        /// <para>CommunicationAborted - Communication aborted by Abort call.</para>
        /// <para>CommunicationFailed - Communication failed on application level.</para>
        /// <para>EcrNotInitialised - Function object is not initialized yet. </para>
        /// <para>CommunicationTimeOut - No response - communication time-out.</para>
        /// <para>CommunicationTimeOutWriteData - No communication during writing of the data - communication time-out.</para>
        /// <para>NotConnectedWithAnotherApp - New connection rejected - cann't connect with another application.</para>
        /// <para>ResponseError - The device resend the answer. The response received from ECR is corrupted.</para>
        /// <para>UnknownVariable - Device property with specified name does not exist.</para>
        /// </returns>
        private eGRetVal GetFiscalInfoValue(string f_Name, out string f_Value)
        {
            m_nBinaryRecordCount = null;
            m_nBinaryRecordPosition = null;

            EnterFunction(FunctionLevel.Internal1, nameof(GetFiscalInfoValue), f_Name);

            if (m_FiscalInfoData != null && !string.IsNullOrEmpty(f_Name) && f_Name != fiscalInfoGetHeaderName)
            {
                f_Value = m_FiscalInfoData.GetHeaderCsvDataForUser(f_Name);
                return string.IsNullOrEmpty(f_Value)
                    ? LeaveFunction(FunctionLevel.Internal1, eGRetVal.UnknownVariable)
                    : LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk, f_Value);
            }

            if (string.IsNullOrEmpty(f_Name))
            {
                f_Value = null;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.InvalidInputZeroData);
            }

            TableInfo RawHeader = CreateTableInfo();

            eGRetVal Result = ((ICapabilities)m_DeviceInfo).GetValue("SaleInfo", out string loadValue);
            if (Result != eGRetVal.AllOk || string.IsNullOrEmpty(loadValue))
            {
                f_Value = null;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
            }

            Result = RawHeader.LoadSaleMode(loadValue, m_DeviceInfo);

            Result = RawHeader.GetTableProperty(s_FiscalInfoRequestName, out string rawSaleInfo);
            if (Result != eGRetVal.AllOk || string.IsNullOrEmpty(rawSaleInfo))
            {
                f_Value = null;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
            }

            Result = TableInfo.SplitDataCfg(rawSaleInfo, "Cmd", out string fiscalCmd);
            if (Result != eGRetVal.AllOk || string.IsNullOrEmpty(fiscalCmd))
            {
                f_Value = null;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
            }

            if (m_ReceiptTableInfo == null)
            {
                Result = TableInfo.SplitDataCfg(rawSaleInfo, "File", out string fiscalFile);
                if (Result != eGRetVal.AllOk || string.IsNullOrEmpty(fiscalFile))
                {
                    f_Value = null;
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
                }

                m_ReceiptTableInfo = CreateTableInfo();
                Result = m_ReceiptTableInfo.LoadSaleMode(fiscalFile, m_DeviceInfo);
                if (Result != eGRetVal.AllOk)
                {
                    f_Value = null;
                    return LeaveFunction(FunctionLevel.Internal1, eGRetVal.ReceiptNotSupported);
                }
            }

            if (m_TableInfo == null)
            {
                f_Value = null;
                return LeaveFunction(FunctionLevel.Internal1, eGRetVal.Disposed);
            }

            Result = TryEnterEcrMode(AppCommStates.OpenReceipt);
            switch (Result)
            {
                case eGRetVal.AllOk:
                case eGRetVal.ReceiptIsOpen:
                    _ = HeaderDataList.GetHeaderFromTableInfo(GetMaxRecorClass, m_ReceiptTableInfo, out string rawHeaderStr);

                    if (f_Name == fiscalInfoGetHeaderName)
                    {
                        Result = m_HeaderData.ConvertHeaderForUser(rawHeaderStr, out f_Value);

                        return Result == eGRetVal.AllOk && !string.IsNullOrEmpty(f_Value)
                            ? LeaveFunction(FunctionLevel.Internal1, eGRetVal.AllOk)
                            : LeaveFunction(FunctionLevel.Internal1, eGRetVal.NotSupportedOperation);
                    }

                    if (IsCommunication(false))
                    {
                        f_Value = null;
                        return LeaveFunction(FunctionLevel.Internal1, eGRetVal.CommunicationInProgress);
                    }

                    Result = SendReceivePacket(fiscalCmd, null, out string rcvValue);
                    if (Result == eGRetVal.AllOk)
                    {
                        Result = SplitDecodeErrorNumber(ref rcvValue, fiscalCmd);
                    }

                    if (Result != eGRetVal.AllOk)
                    {
                        if (string.IsNullOrEmpty(rcvValue))
                        {
                            f_Value = null;
                            return LeaveFunction(FunctionLevel.Internal1, Result);
                        }

                        m_FiscalInfoData = new HeaderDataList(m_HeaderData);
                        _ = m_FiscalInfoData.OpenTable(m_ReceiptTableInfo, null);

                        if (m_FiscalInfoData.SetNewHeader(rawHeaderStr.Split('\t'), true, null) != eGRetVal.AllOk)
                        {
                            f_Value = null;
                            return LeaveFunction(FunctionLevel.Internal1, Result);
                        }

                        _ = m_FiscalInfoData.SetDataWithHeader(rawHeaderStr, rcvValue, null);
                        _ = GetFiscalInfoValue(f_Name, out f_Value);

                        return LeaveFunction(FunctionLevel.Internal1, Result, f_Value);
                    }

                    m_FiscalInfoData = new HeaderDataList(m_HeaderData);
                    _ = m_FiscalInfoData.OpenTable(m_ReceiptTableInfo, null);

                    Result = m_FiscalInfoData.SetNewHeader(rawHeaderStr.Split('\t'), true, null);
                    if (Result != eGRetVal.AllOk)
                    {
                        f_Value = null;
                        return LeaveFunction(FunctionLevel.Internal1, Result);
                    }
                    _ = m_FiscalInfoData.SetDataWithHeader(rawHeaderStr, rcvValue, null);
                    Result = GetFiscalInfoValue(f_Name, out f_Value);

                    return LeaveFunction(FunctionLevel.Internal1, Result, f_Value);
            }

            f_Value = null;
            return LeaveFunction(FunctionLevel.Internal1, Result);
        }

    }
}
