using System;

using Telbetec.Utils;
using Telbetec.Utils.Async;

namespace Telbetec.RalriNex.LinkComm
{
    /// <summary>
    /// Allows communication over TCP sockets.
    /// </summary>
    internal sealed class EthernetComm : LinkProtocol, ILinkStrComm
    {
        /// <summary>
        /// The address type identification used in socket configuration string.
        /// </summary>
        private const string addressPrefix = "tcp://";

        /// <summary>
        /// Default port number when not user-selected explicitly.
        /// </summary>
        private const int defaultPort = 49999;

        /// <summary>
        /// The k ecr address str.
        /// </summary>
        private readonly string ecrAddressStr;

        /// <summary>
        /// The port.
        /// </summary>
        private System.Net.Sockets.TcpClient connection;

        /// <summary>
        /// The reader.
        /// </summary>
        private Utils.Async.AsyncTcpRead reader;

        /// <summary>
        /// The readed data.
        /// </summary>
        private byte[] readedData;

        /// <summary>
        /// A flag that determines if the last request to the device was timed out.
        /// </summary>
        private bool lastResponseTimedOut;

        /// <summary>
        /// Determines if the passed string represents a valid Ethernet address of a device.
        /// </summary>
        /// <param name="protocolCfg">String representation of the device endpoint. For TCP/IP based device connection, it should be formatted as:<br />
        /// [tcp://]IPADDRESS:PORT
        /// <para>
        /// <c>tcp://</c> prefix is optional and if missing, the address is considered being TCP/IP address;<br />
        /// IPADDRESS portion of the string can be either IPv4 or IPv6 textual representation in the IPv4:xxx:yyy:..:zzzz or IPv6 notation.
        /// Notice that IPv6 addresses are supported on the system level only on Windows XP or higher.<br />
        /// PORT is only optional. If not specified, default port for the the ECR link protocol is used (49999).
        /// </para>
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if <paramref name="protocolCfg" /> contains a valid host
        /// configuration.
        /// </returns>
        public static bool IsMyType(string protocolCfg)
        {
            // Any exception while parsing counts as not a TCP address.
            try
            {
                int portNum;
                string host;
                return Parse(protocolCfg, out host, out portNum);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if the passed string represents a Ethernet address, i.e. a hidden device
        /// address.
        /// <para>
        /// In case a valid IP address with an optional prefix and optional port is found in the passed string representation,
        /// it is returned as the <see cref="host"/> string. In such case, <see cref="portNum"/>
        /// is set to the remote port number in case the is was explicitly specified or to the
        /// default TCP/IP port for the ECR remote link (i.e. 49999).
        /// </para>
        /// </summary>
        /// <param name="protocolCfg">String representation of the device endpoint. For TCP/IP based device connection, it should be formatted as:<br />
        /// [tcp://]IPADDRESS:PORT
        /// <para>
        /// <c>tcp://</c> prefix is optional and if missing, the address is considered being TCP/IP address;<br />
        /// IPADDRESS portion of the string can be either IPv4 or IPv6 textual representation in the IPv4:xxx:yyy:..:zzzz or IPv6 notation.
        /// Notice that IPv6 addresses are supported on the system level only on Windows XP or higher.<br />
        /// PORT is only optional. If not specified, default port for the the ECR link protocol is used (49999).
        /// </para>
        /// </param>
        /// <param name="host">
        /// The IP address of host parsed from the <paramref name="protocolCfg" />. In case of
        /// invalid parameter, it is set to <c>null</c>.
        /// </param>
        /// <param name="portNum">
        /// The port number of the host parsed from <paramref name="protocolCfg" />. In case of
        /// invalid parameter, it is set to -1.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if <paramref name="protocolCfg" /> contains a valid host
        /// configuration.
        /// </returns>
        public static bool Parse(string protocolCfg, out string host, out int portNum)
        {
            if (string.IsNullOrEmpty(protocolCfg))
            {
                host = null;
                portNum = -1;
                return false;
            }
            if (protocolCfg.StartsWith(addressPrefix, StringComparison.InvariantCultureIgnoreCase))
                protocolCfg = protocolCfg.Substring(addressPrefix.Length);

            string sPort;
            // "[::1]:5000" gives host "[::1]" and port "5000".
            if (protocolCfg.StartsWith("[", StringComparison.Ordinal))
            { // IPv6 including possible port
                // Find the closing bracket ...
                host = StrUtils.SplitOnce(protocolCfg, out sPort, ']') + "]";
                // ... and remove possible ':' separator after the closing bracket
                if (!string.IsNullOrEmpty(sPort) && sPort.StartsWith(":", StringComparison.Ordinal))
                    sPort = sPort.Substring(1);
            }
            else if (Uri.CheckHostName(protocolCfg) == UriHostNameType.IPv6)
            { // textual IPv6 address without port
                host = protocolCfg;
                sPort = null;
            }
            else
            { // IPv4, name or address with the ':PORT'
                sPort = StrUtils.ReverseSplitOnce(protocolCfg, out host, ':');
                if (string.IsNullOrEmpty(host))
                {    // there was no ':', so sParams contains only the IP address or name
                    host = protocolCfg;
                    sPort = null;
                }
            }

            // Just check the name correctness without any network access at this moment!
            // This method will be called quite often and shouldn't consume a lot of CPU time!
            System.Net.IPAddress ip;
            // The host must be an IP literal or a syntactically valid DNS name. It is not
            // resolved.
            bool valid = System.Net.IPAddress.TryParse(host, out ip);
            if (!valid)
                valid = Uri.CheckHostName(host) == UriHostNameType.Dns;

            if (string.IsNullOrEmpty(sPort))
            {
                portNum = defaultPort;
            }
            else if (int.TryParse(sPort, out portNum))
            {
                // Ports 1 to 65535 only.
                valid = valid && portNum > 0 && portNum < 65536;
            }
            else
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// The mutex.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="EthernetComm"/> class.
        /// </summary>
        /// <param name="protocolCfg">The protocol CFG.</param>
        /// <param name="convertor">The convertor.</param>
        /// <exception cref="ArgumentOutOfRangeException">Invalid TCP address!</exception>
        public EthernetComm(string protocolCfg, ITextBinConvert convertor) : base(convertor)
        {
            // Validated here, so Parse in Connect fails only if the address is changed.
            if (!IsMyType(protocolCfg))
                throw new ArgumentOutOfRangeException("protocolCfg", "Invalid TCP address!");

            this.ecrAddressStr = protocolCfg;
            this.readedData = null;
            this.connection = null;
            this.reader = null;
            this.protocolDefinedLinkDelay = c_MaxPacketLength;
            this.maximalUserDefinedLinkDelay = 99999;
        }

        /// <summary>
        /// Moves the data received from the socket into the read buffer.
        /// </summary>
        /// <returns>
        /// The number of bytes moved into the read buffer.
        /// </returns>
        protected override int ReadData()
        {
            // Shares the lock with DataReceivedReader, so a chunk arriving during the copy is
            // neither lost nor split.
            lock (mutex)
            {
                try
                {
                    if (readedData == null)
                        return 0;

                    // Four cases. With no buffer, the received array is adopted. With enough room
                    // after m_ReadPos, it is copied in place. With a full buffer, it is appended.
                    // Otherwise the buffer grows by the shortfall only: buffer 256, position 250
                    // and 10 new bytes grow it by 4 to 260.
                    if (m_ReadBuffer == null)
                        m_ReadBuffer = readedData;
                    else if (m_ReadBuffer.Length - m_ReadPos >= readedData.Length)
                        readedData.CopyTo(m_ReadBuffer, m_ReadPos);
                    else if (m_ReadBuffer.Length == m_ReadPos)
                        m_ReadBuffer = ArrayUtils.Append(m_ReadBuffer, readedData);
                    else
                    {
                        int missingLength = readedData.Length - (m_ReadBuffer.Length - m_ReadPos);
                        m_ReadBuffer = ArrayUtils.Append(m_ReadBuffer, new byte[missingLength]);
                        readedData.CopyTo(m_ReadBuffer, m_ReadPos);
                    }
                    m_ReadPos += (short)readedData.Length;
                    return readedData.Length;
                }
                finally
                {
                    // Cleared even when copying throws, so the same chunk is never delivered
                    // twice.
                    readedData = null;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the port is open and ready to communicate. The method is never called when
        /// <see cref="LinkProtocol.Connect"/> was not successfully called before and <see cref="LinkProtocol.Disconnect"/> was called after.
        /// </summary>
        protected override bool IsPortOpen
        {
            get
            {
                return connection != null && reader != null && connection.Connected;
            }
        }

        /// <summary>
        /// Connects the link.
        /// </summary>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal"/> enumeration.
        /// </returns>
        public override eGRetVal Connect()
        {
            ErrorMessage = null;
            // Only a live connection blocks; a dropped client is replaced.
            if (connection != null && connection.Connected)
                return eGRetVal.AlreadyConnected;

            try
            {
                string host;
                int port;
                if (!Parse(ecrAddressStr, out host, out port))
                    return eGRetVal.InvalidInputDataValue;

                connection = new System.Net.Sockets.TcpClient();

                connection.AsyncConnect(host, port, true);
                reader = connection.BeginReader(256);
                reader.DataReceived += DataReceivedReader;
                reader.ConnectionLost += ConnectionLost;
                if (!this.StartReceiveThread())
                    return eGRetVal.PortInitalisationError;

                SetActiveLinkState(LinkCommStates.Connected);
                return eGRetVal.AllOk;
            }
            catch (Exception ex)
            {
                // Releases the half-built client and reader and stops the thread. The message is
                // set afterwards because Disconnect resets ErrorMessage.
                Disconnect();
                ErrorMessage = ex.Message;
                return eGRetVal.HostConnectingError;
            }
        }
        /// <summary>
        /// The connection lost.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Threading.ThreadExceptionEventArgs"/> instance containing the event data.</param>
        private void ConnectionLost(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            if (e != null && e.Exception != null)
                this.ErrorMessage = e.Exception.Message;
            SetLinkError();
        }

        /// <summary>
        /// The data received reader.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Utils.Async.AsyncDataReadEventArgs"/> instance containing the event data.</param>
        private void DataReceivedReader(object sender, Utils.Async.AsyncDataReadEventArgs e)
        {
            lock (mutex)
            {
                // Chunks not yet taken by ReadData are concatenated in arrival order.
                if (readedData == null)
                    readedData = e.Data;
                else
                    readedData = ArrayUtils.Append(readedData, e.Data);

                SetDataReceived();
                e.Continue = true;
            }
        }
        /// <summary>
        /// Disconnects the link and releases any resources if necessary.
        /// </summary>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal"/> enumeration.
        /// </returns>
        public override eGRetVal Disconnect()
        {
            SetActiveLinkState(LinkCommStates.Disconnected);
            ErrorMessage = null;

            eGRetVal retVal = eGRetVal.AllOk;
            if (IsConnected)
                retVal = eGRetVal.NotConnected;

            try
            {
                reader = null;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
            try
            {
                // The field is cleared before disposal, so later checks see no client even if
                // Dispose throws.
                System.Net.Sockets.TcpClient tmpClient;
                tmpClient = connection;
                connection = null;
                using (tmpClient) { }
            }
            catch (Exception ex)
            {
                if (String.IsNullOrEmpty(this.ErrorMessage))
                    this.ErrorMessage = ex.Message;
            }
            TerminateReceiveThread();
            return retVal;
        }

        /// <summary>
        /// Writes given data into the link.
        /// </summary>
        /// <param name="f_PacketData">The data to be send.</param>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal"/> enumeration.
        /// </returns>
        public override eGRetVal Send(byte[] f_PacketData)
        {
            byte[] dummy;
            // After a timed-out request, a late reply is drained first, waiting 1 s, so it is not
            // taken as the answer to the new request. If nothing arrives, the send is refused and
            // the flag stays set.
            if (lastResponseTimedOut && Receive(out dummy, 1000) != eGRetVal.AllOk)
            {
                lastResponseTimedOut = true;
                return eGRetVal.TimeOut;
            }
            ErrorMessage = null;
            if (f_PacketData == null || f_PacketData.Length < 1)
                return eGRetVal.InvalidInputZeroData;
            if (connection == null)
                return eGRetVal.NotConnected;

            try
            {
                // Logged before writing, so a failed write still appears in the log.
                if (m_LinkLog != null)
                    m_LinkLog.SentLinkPacket(f_PacketData, 0, f_PacketData.Length);

                connection.Write(f_PacketData);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                SetLinkError();
                return eGRetVal.ConnectionLost;
            }

            if (m_LinkLog != null)
                m_LinkLog.ErrorState(eGRetVal.AllOk);

            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Gets the data read from the link and remembers whether the request timed out.
        /// </summary>
        /// <param name="f_PacketData">The out data.</param>
        /// <param name="f_ApplicationTimeOut">The time out.</param>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal"/> enumeration.
        /// </returns>
        public override eGRetVal Receive(out byte[] f_PacketData, int f_ApplicationTimeOut)
        {
            var result = base.Receive(out f_PacketData, f_ApplicationTimeOut);
            // Only TimeOut sets the flag; any other result clears it.
            lastResponseTimedOut = result == eGRetVal.TimeOut;
            return result;
        }

        /// <summary>
        /// Gets the port description. 
        /// </summary>
        /// <returns>
        /// The port description.
        /// </returns>
        protected override string GetPortCfgStr()
        {
            return ecrAddressStr;
        }
    }//class EthernetComm
}//namespace
