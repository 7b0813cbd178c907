using System;
using System.Globalization;
using System.Threading;

using Telbetec.Utils;

namespace Telbetec.RalriNex.LinkComm
{
    /// <summary>
    /// A virtual class taking care of general methods on communication
    /// protocol.
    /// </summary>
    internal abstract class LinkProtocol : ILinkStrComm
    {
        /// <summary>
        /// The k_ maximum length of the packet.
        /// </summary>
        protected const int c_MaxPacketLength = 1500;

        /// <summary>
        /// The name of protocol intrinsic delay configuration variable, used by <see cref="GetConfigValue"/> and <see cref="SetConfigValue" />.
        /// </summary>
        private const string linkDelayCfgName = "link_delay";

        /// <summary>
        /// The m_ error message.
        /// </summary>
        private string m_ErrorMessage;

        /// <summary>
        /// The m_ data convert.
        /// </summary>
        private readonly ITextBinConvert m_DataConvert;

        /// <summary>
        /// The m_ link state.
        /// </summary>
        private LinkCommStates m_LinkState;

        /// <summary>
        /// The m_ data received thread.
        /// </summary>
        private Thread m_DataReceivedThread;

        /// <summary>
        /// The m_ end data received thread.
        /// </summary>
        private bool m_EndDataReceivedThread;

        /// <summary>
        /// The m_ data received event.
        /// </summary>
        private readonly AutoResetEvent m_DataReceivedEvent;

        /// <summary>
        /// The m_ packet received event.
        /// </summary>
        private readonly AutoResetEvent m_PacketReceivedEvent;

        /// <summary>
        /// The m_ read buffer.
        /// </summary>
        protected byte[] m_ReadBuffer;

        /// <summary>
        /// The m_ read pos.
        /// </summary>
        protected short m_ReadPos;

        /// <summary>
        /// The m_ link log.
        /// </summary>
        protected ITextAppPacketLog m_LinkLog;

        /// <summary>
        /// The link delay set by the user.
        /// </summary>
        protected int userDefinedLinkDelay;

        /// <summary>
        /// The maximal link delay the user may set.
        /// </summary>
        protected int maximalUserDefinedLinkDelay;

        /// <summary>
        /// The link delay given by the protocol.
        /// </summary>
        protected int protocolDefinedLinkDelay;

        /// <summary>
        /// Gets a value indicating whether is port open.
        /// </summary>
        protected abstract bool IsPortOpen { get; }

        /// <summary>
        /// Reads a given number of bytes from a given port.
        /// DO NOT CALL DIRECTLY.
        /// NEVER PERFORM SYNCHRONISATION IN THE METHOD. 
        /// NEVER CALL THE METHOD DIRECTLY IN SEND, RECEIVE OR IN OTHER LinkProtocol METHODS.
        /// </summary>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        protected abstract int ReadData();

        /// <summary>
        /// Connects the link.
        /// </summary>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal" /> enumeration.
        /// </returns>
        public abstract eGRetVal Connect();

        /// <summary>
        /// Disconnects the link and releases any resources if necessary.
        /// </summary>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal" /> enumeration.
        /// </returns>
        public abstract eGRetVal Disconnect();

        /// <summary>
        /// Writes  given data into the link. 
        /// <para>Type of the communication is is defined by <see cref="SerialComm" /> or
        /// <see cref="EthernetComm" />. Other types are not currently supported.</para>
        /// </summary>
        /// <param name="f_PacketData">The data to be send.</param>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal" /> enumeration.
        /// </returns>
        public abstract eGRetVal Send(byte[] f_PacketData);

        /// <summary>
        /// Gets the port description. 
        /// </summary>
        /// <returns>
        /// The port description.
        /// </returns>
        protected abstract string GetPortCfgStr();

        /// <summary>
        /// Chooses the transport by trying each parser in turn. Serial is tested first, so a string
        /// that both accept becomes a serial link. Null is returned when neither recognises the
        /// string, and the caller must handle that.
        /// </summary>
        internal static ILinkStrComm Create(string protocolCfg, ITextBinConvert convertor)
        {
            // A null string and an empty string both raise ArgumentNullException.
            if (String.IsNullOrEmpty(protocolCfg))
                throw new ArgumentNullException("protocolCfg");

            if (SerialComm.IsMyType(protocolCfg))
                return new SerialComm(protocolCfg, convertor);
            else if (EthernetComm.IsMyType(protocolCfg))
                return new EthernetComm(protocolCfg, convertor);

            return null;
        }

        /// <summary>
        /// The timeout of a single wait for a link packet.
        /// </summary>
        protected readonly int m_EcrLinkPacketTimeOut = 100;

        /// <summary>
        /// The m_ refresh time.
        /// </summary>
        protected int m_RefreshTime = 10;

        /// <summary>
        /// Guards m_ReadBuffer, m_ReadPos and the packet-complete flag between the reader thread's
        /// CheckLinkPacket and the hand-off in Receive.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkProtocol" /> class.
        /// </summary>
        /// <param name="f_DataConvert">The f_ data convert.</param>
        protected LinkProtocol(ITextBinConvert f_DataConvert)
        {
            ErrorMessage = null;
            m_DataReceivedEvent = new AutoResetEvent(false);
            m_PacketReceivedEvent = new AutoResetEvent(false);
            m_DataConvert = f_DataConvert;
            // Upper bound that SetConfigValue enforces for "link_delay". The user delay itself
            // starts at 0.
            maximalUserDefinedLinkDelay = 250;
        }

        /// <summary>
        /// Sets an active link state.
        /// </summary>
        /// <param name="state">The link state.</param>
        protected void SetActiveLinkState(LinkCommStates state)
        {
            // Disconnected and Connected replace the whole state, which also clears Abort,
            // WaitForResponse and LinkPacketComplete. ConnectionLost only adds its flag and always
            // drops Connected.
            switch (state)
            {
                case LinkCommStates.Disconnected:
                case LinkCommStates.Connected:
                    m_LinkState = state;
                    break;
                case LinkCommStates.ConnectionLost:
                    // The lost flag is not raised while the Abort flag is involved or the receive
                    // thread is being ended, so a deliberate shutdown is not reported or logged as
                    // a lost link.
                    if (m_LinkState.Not(LinkCommStates.Abort) && !m_EndDataReceivedThread)
                        m_LinkState |= LinkCommStates.ConnectionLost;
                    m_LinkState &= ~LinkCommStates.Connected;
                    break;
                default:
                    // Abort, WaitForResponse and LinkPacketComplete are set by direct flag
                    // operations, never through this method.
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        /// <summary>
        /// Creates the thread for data receiving.
        /// </summary>
        /// <returns>
        /// True if thread was successfully launched.
        /// </returns>
        protected bool StartReceiveThread()
        {
            try
            {
                // Only one reader thread may exist, so a running one is ended first.
                if (m_DataReceivedThread != null)
                    TerminateReceiveThread();
                m_DataReceivedThread = new Thread(ProcessReceivedData);
                // Must be cleared before Start. TerminateReceiveThread left it true, and the new
                // loop would otherwise exit at once.
                m_EndDataReceivedThread = false;
                m_DataReceivedThread.Start();
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                // A link whose reader could not start is never reported as connected.
                m_LinkState &= ~LinkCommStates.Connected;
                return false;
            }
        }

        /// <summary>
        /// Terminates the thread for data receiving.
        /// </summary>
        protected void TerminateReceiveThread()
        {
            try
            {
                // Abort is raised before the end flag so that errors from the dying thread do not
                // set ConnectionLost, and a waiting Receive returns CommunicationAborted.
                m_LinkState |= LinkCommStates.Abort;
                m_EndDataReceivedThread = true;
                // The loop wakes at least every m_RefreshTime, so twice that is allowed for it to
                // notice the flag (20 ms with the default of 10). After that the thread is
                // aborted.
                if (m_DataReceivedThread != null && !m_DataReceivedThread.Join(m_RefreshTime * 2))
                    m_DataReceivedThread.Abort();
            }
            catch (Exception ex)
            {
                // Keeps the first error instead of overwriting it.
                if (String.IsNullOrEmpty(this.ErrorMessage))
                    this.ErrorMessage = ex.Message;
            }
            finally
            {
                // Cleared even when the join or abort failed, so a later start does not try to end
                // the same thread again.
                m_DataReceivedThread = null;
            }
        }

        /// <summary>
        /// Reader loop: it wakes on the data event or after m_RefreshTime, reads, then tests for a
        /// complete packet. Per-read errors only land in ErrorMessage and the loop goes on. An
        /// abort leaves through the outer catch, which ends the thread silently.
        /// </summary>
        private void ProcessReceivedData()
        {
            try
            {
                while (!m_EndDataReceivedThread)
                {
                    if (m_DataReceivedEvent != null)
                        m_DataReceivedEvent.WaitOne(m_RefreshTime, false);
                    else Thread.Sleep(m_RefreshTime);
                    if (this.IsPortOpen)
                    {
                        try
                        {
                            // ReadData returns 0 when nothing is waiting and -1 after a read
                            // error. Either way there is nothing new to check.
                            if (this.ReadData() > 0)
                                CheckLinkPacket();
                        }
                        catch (ThreadAbortException)
                        {
                            // Rethrown so an abort ends the loop instead of being stored as an
                            // error message.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = ex.Message;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check whether link packet is complete.
        /// </summary>
        protected void CheckLinkPacket()
        {
            // A packet counts as complete only when the last buffered byte is a line feed. A line
            // feed in the middle of a chunk, followed by more bytes, does not complete it until a
            // later chunk ends with one.
            lock(mutex)
            {
                // The buffer is null after Receive has handed a packet off.
                if (m_ReadBuffer == null || m_ReadPos == 0)
                    return;
                if (m_ReadBuffer[m_ReadPos - 1] == 0x0A)
                {
                    m_LinkState |= LinkCommStates.LinkPacketComplete;
                    // Wakes WaitForApplicationPacket. The complete flag stays set until Receive
                    // takes the packet.
                    m_PacketReceivedEvent.Set();
                }
            }
        }

        /// <summary>
        /// Sets the data received.
        /// </summary>
        protected void SetDataReceived()
        {
            // Wakes the reader thread now instead of after its m_RefreshTime wait.
            m_DataReceivedEvent.Set();
        }

        /// <summary>
        /// Sets the link error.
        /// </summary>
        protected void SetLinkError()
        {
            // The state is set before the events, so anyone woken by them already sees
            // ConnectionLost. Both the reader thread and a waiting Receive are woken. The log
            // entry is written only if the flag was actually raised.
            this.SetActiveLinkState(LinkCommStates.ConnectionLost);
            m_DataReceivedEvent.Set();
            m_PacketReceivedEvent.Set();
            if (this.m_LinkLog != null && m_LinkState.Is(LinkCommStates.ConnectionLost))
                this.m_LinkLog.ErrorState(eGRetVal.ConnectionLost);
        }

        /// <summary>
        /// Waits for the response from the application, that is from the VPMB device.
        /// </summary>
        /// <param name="f_ApplicationTimeOut"></param>
        /// <returns>
        /// Error code.
        /// </returns>
        protected eGRetVal WaitForApplicationPacket(int f_ApplicationTimeOut)
        {
            // Polls in slices of m_EcrLinkPacketTimeOut and pumps Windows Forms messages each
            // slice, so a UI-thread caller stays responsive. The deadline is checked only between
            // slices, so a 250 ms timeout can take about 300 ms.
            eGRetVal response = eGRetVal.TimeOut;
            DateTime endOfWaiting = DateTime.Now.AddMilliseconds(f_ApplicationTimeOut);
            while (endOfWaiting > DateTime.Now && response == eGRetVal.TimeOut)
            {
                System.Windows.Forms.Application.DoEvents();
                // AutoResetEvent consumes the signal, so a later wait needs a new Set.
                if (m_PacketReceivedEvent.WaitOne(m_EcrLinkPacketTimeOut, false))
                {
                    response = eGRetVal.AllOk;
                }
                // A signal with no buffer can come from Abort, SetLinkError or a stale Set. The
                // reader thread gets three refresh periods (30 ms by default) to fill the buffer.
                // If it is still empty, waiting goes on as a timeout.
                if (m_ReadBuffer == null)
                {
                    if (response != eGRetVal.TimeOut)
                    {
                        this.SetDataReceived();
                        Thread.Sleep(m_RefreshTime * 3);
                        this.CheckLinkPacket();
                    }
                    if (m_ReadBuffer == null)
                    {
                        m_LinkState &= ~LinkCommStates.LinkPacketComplete;
                        response = eGRetVal.TimeOut;
                    }
                }
                // Abort ends the wait only when no packet is complete. A complete packet wins over
                // an abort.
                if ((m_LinkState & (LinkCommStates.LinkPacketComplete | LinkCommStates.Abort)) == LinkCommStates.Abort)
                {
                    m_LinkState &= ~LinkCommStates.LinkPacketComplete;
                    response = eGRetVal.CommunicationAborted;
                }
                // A lost connection overrides every other result, including a completed packet.
                if ((m_LinkState & LinkCommStates.ConnectionLost) == LinkCommStates.ConnectionLost)
                {
                    m_LinkState &= ~LinkCommStates.LinkPacketComplete;
                    response = eGRetVal.ConnectionLost;
                }
            }
            return response;
        }

        /// <summary>
        /// Interrupts active communication.
        /// </summary>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal"/> enumeration.
        /// </returns>
        public eGRetVal Abort()
        {
            // Only a connected link can be aborted. The flag stays until RemoveAbortFlag or a
            // Connected or Disconnected state change, and IsConnected reports false meanwhile.
            if ((m_LinkState & LinkCommStates.Connected) != LinkCommStates.Connected)
                return eGRetVal.NotConnected;
            m_LinkState |= LinkCommStates.Abort;
            if (m_PacketReceivedEvent != null)
                m_PacketReceivedEvent.Set();
            return eGRetVal.CommandAccepted;
        }

        /// <summary>
        /// Removes the abort flag in the Evsafen state machine.
        /// </summary>
        /// <returns></returns>
        public virtual eGRetVal RemoveAbortFlag()
        {
            m_LinkState &= ~LinkCommStates.Abort;
            return eGRetVal.CommandAccepted;
        }

        /// <summary>
        /// Reads from the communication link.
        /// </summary>
        /// <param name="f_PacketData">Received packet data.</param>
        /// <param name="f_ApplicationTimeOut">Time out for application communication.</param>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal"/> enumeration.
        /// </returns>
        public virtual eGRetVal Receive(out byte[] f_PacketData, int f_ApplicationTimeOut)
        {
            // Increase timeout with data transfer delay and application processing delay.
            f_ApplicationTimeOut += userDefinedLinkDelay + protocolDefinedLinkDelay;

            // Cleared so that after the call ErrorMessage only reflects this receive.
            ErrorMessage = null;

            if((m_LinkState & LinkCommStates.Connected) != LinkCommStates.Connected)
            {
                f_PacketData = null;
                return eGRetVal.NotConnected;
            }

            // The state can still say connected after the port was closed underneath it. That case
            // is turned into a lost connection.
            if(!this.IsPortOpen) //port can be running in application sharing mode
            {
                m_LinkState |= LinkCommStates.ConnectionLost;
                f_PacketData = null;
                return eGRetVal.ConnectionLost;
            }
            // The reader thread is kicked and the buffer checked at once, so a packet that has
            // already arrived is returned without waiting.
            m_LinkState |= LinkCommStates.WaitForResponse;
            this.SetDataReceived();
            CheckLinkPacket();
            // Example: a 1000 ms timeout with a link_delay of 50 and a protocol delay of 0 waits
            // up to 1050 ms.
            eGRetVal response = eGRetVal.AllOk;

            if ((m_LinkState & LinkCommStates.LinkPacketComplete) != LinkCommStates.LinkPacketComplete)
                response = WaitForApplicationPacket(f_ApplicationTimeOut);
            // Checked again after waiting, because the reader thread may have completed the packet
            // as the wait ended.
            if ((m_LinkState & LinkCommStates.LinkPacketComplete) == LinkCommStates.LinkPacketComplete)
                response = eGRetVal.AllOk;
            if (response == eGRetVal.AllOk)
            {
                // Copy and reset happen under the lock so the reader thread cannot append between
                // them. The next ReadData allocates a fresh buffer. Reset drops any leftover
                // signal for this packet.
                lock(mutex)
                {
                    f_PacketData = ArrayUtils.GetPart(m_ReadBuffer, 0, m_ReadPos);
                    m_ReadBuffer = null;
                    m_ReadPos = 0;
                    m_LinkState &= ~LinkCommStates.LinkPacketComplete;
                    m_PacketReceivedEvent.Reset();
                }
            }
            else
                f_PacketData = null;

            if (m_LinkLog != null)
            {
                if (f_PacketData != null)
                    m_LinkLog.ReadedLinkPacket(f_PacketData, f_PacketData.Length);
                // Every outcome is logged, not only failures.
                m_LinkLog.ErrorState(response);
            }
            m_LinkState &= ~LinkCommStates.WaitForResponse;
            return response;
        }

        /// <summary>
        /// Gets a configuration value assigned to a given variable name.
        /// </summary>
        /// <param name="f_Name">Variable name, whose value will be taken.</param>
        /// <param name="f_Value">The returned value of variable identified by f_Name.</param>
        /// <returns>
        /// Result code according to <see cref="eGRetVal"/>
        /// </returns>
        public virtual eGRetVal GetConfigValue(string f_Name, out string f_Value)
        {
            // A null or empty name falls to the default branch and gives UnknownVariable. Names
            // are matched exactly here, while SetConfigValue lowercases them first.
            if (String.IsNullOrEmpty(f_Name))
                f_Name = String.Empty;

            switch(f_Name)
            {
                case "port":
                    f_Value = this.GetPortCfgStr();
                    return eGRetVal.AllOk;

                case "refresh_time":
                    f_Value = m_RefreshTime.ToString();
                    return eGRetVal.AllOk;

                // With no log configured this returns AllOk and a null value.
                case "link_log":
                    if (m_LinkLog == null)
                        break;

                    f_Value = m_LinkLog.GetCurrentConfig();
                    return eGRetVal.AllOk;

                case linkDelayCfgName:
                    {
                        f_Value = userDefinedLinkDelay.ToString(CultureInfo.InvariantCulture);
                        return eGRetVal.AllOk;
                    }
                default:
                    f_Value = null;
                    return eGRetVal.UnknownVariable;
            }
            f_Value = null;
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Sets a configuration value of a given variable name.
        /// </summary>
        /// <param name="f_Name">Variable name.</param>
        /// <param name="f_Value">Variable value as a string.</param>
        /// <returns>
        /// Result code according to <see cref="eGRetVal"/>
        /// </returns>
        public virtual eGRetVal SetConfigValue(string f_Name, string f_Value)
        {
            // Lowercased, so "Refresh_Time" matches "refresh_time".
            f_Name = f_Name.ToLowerInvariant();
            switch (f_Name)
            {
                case "link_log":
                    {
                        // "con" in any case selects console logging. Any other value removes the
                        // log. Empty counts as success, anything else gives NotSupportedValue
                        // after the log is already gone.
                        if ("con".Equals(f_Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            m_LinkLog = new ConsoleLog();
                            if (m_DataConvert != null)
                                m_LinkLog.SetDataConvertor(m_DataConvert);
                            return eGRetVal.AllOk;
                        }
                        m_LinkLog = null;
                        if (String.IsNullOrEmpty(f_Value))
                            return eGRetVal.AllOk;
                        return eGRetVal.NotSupportedValue;
                    }

                case "refresh_time":
                    {
                        try
                        {
                            // Null, malformed and overflowing text all end in the catch. The
                            // accepted range is 1 to 100 ms.
                            var refreshTime = Int32.Parse(f_Value);
                            if (refreshTime < 1 || refreshTime > 100)
                                return eGRetVal.ConfigValueOutOfRange;
                            m_RefreshTime = refreshTime;
                            return eGRetVal.AllOk;
                        }
                        catch
                        {
                            return eGRetVal.ConfigValueOutOfRange;
                        }
                    }

                case linkDelayCfgName:
                    {
                        // Accepted range is 0 to maximalUserDefinedLinkDelay (250 unless changed),
                        // parsed in the current culture.
                        if (String.IsNullOrEmpty(f_Value))
                            return eGRetVal.InvalidInputZeroData;

                        int newValue;
                        if (!Int32.TryParse(f_Value, NumberStyles.Integer, CultureInfo.CurrentCulture, out newValue))
                            return eGRetVal.InvalidInputDataType;
                        if (newValue < 0 || newValue > this.maximalUserDefinedLinkDelay)
                            return eGRetVal.DataValueOutOfRange;

                        this.userDefinedLinkDelay = newValue;
                        return eGRetVal.AllOk;
                    }
            }
            return eGRetVal.UnknownVariable;
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>>
        /// Error message.
        /// </value>
        public string ErrorMessage
        {
            get
            {
                return this.m_ErrorMessage;
            }
            protected set
            {
                // Empty text is stored as null and other text is trimmed, so "no error" is always
                // null.
                if (String.IsNullOrEmpty(value))
                {
                    this.m_ErrorMessage = null;
                    return;
                }
                this.m_ErrorMessage = value.Trim();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the connection is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if it is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get
            {
                // The Abort flag makes this false even while the Connected bit is still set.
                return (this.m_LinkState & (LinkCommStates.Connected | LinkCommStates.Abort)) == LinkCommStates.Connected;
            }
        }

        /// <summary>
        /// Gets the number of readed bytes from Link
        /// </summary>
        public int Readed
        {
            get
            {
                // Bytes buffered for the packet in progress. It drops to 0 once Receive hands the
                // packet off.
                return this.m_ReadPos;
            }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// See the <see cref="IDisposable"/> interface specification.
        /// </summary>
        public virtual void Dispose()
        {
            // Disconnect failures are ignored. The thread is then ended here as well, in case
            // Disconnect threw before stopping it.
            try
            {
                this.Disconnect();
            }
            catch
            {
            }
            try
            {
                m_EndDataReceivedThread = true;
                if (m_DataReceivedThread != null && !m_DataReceivedThread.Join(this.m_RefreshTime * 2))
                    m_DataReceivedThread.Abort();
            }
            catch { }
        }

        #endregion
    }
}
