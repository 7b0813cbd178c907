using System;
using System.Globalization;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

using Telbetec.Utils;
using Platform = Telbetec.Utils.Platform;

using Thread = System.Threading.Thread;

namespace Telbetec.RalriNex.LinkComm
{
    /// <summary>
    /// Allows communication over serial communications library.
    /// </summary>
    internal sealed class SerialComm : LinkProtocol, ILinkStrComm
    {
        /// <summary>
        /// The m_ port.
        /// </summary>
        private readonly SerialPort m_Port;

        /// <summary>
        /// Simple test whether the passed configuration string seems to contain a serial port configuration.
        /// </summary>
        /// <param name="protocolCfg">See <see cref="SerialComm.SplitComPortCfgStr" /> for description of the parameter.</param>
        /// <returns>
        /// Returns <c>true</c> if the configuration string looks similar to the serial port configuration.
        /// </returns>
        public static bool IsMyType(string protocolCfg)
        {
            // A full parse including the settings, not just a name check. The parsed SerialPort is
            // only a by-product and is disposed.
            SerialPort dummy;
            var retVal = SplitComPortCfgStr(protocolCfg, out dummy);
            if (dummy != null)
                dummy.Dispose();
            return retVal;
        }

        /// <summary>
        /// Parses a com port setting in <c>protocolCfg</c> into a platform specific port name and the port settings.
        /// </summary>
        /// <param name="portAndSettings">Optional serial port and settings. Serial port setting has format similar to:
        /// <list type="list">
        /// <item>
        /// on Windows <c>COM1:38400,n,8,1</c>
        /// </item>
        /// <item> 
        /// on Linux <c>/dev/ttyS0:38400,n,8,1</c>
        /// </item>
        /// </list>
        /// <para>If a part of the configuration string is omitted the default value is used.</para>
        /// </param>
        /// <param name="portClass">
        /// An instance of the <see cref="SerialPort"/> class created from parts of <c>comPortString</c>.
        /// If platform native port name is not found in the string representation of the config string or in case the platform native device name is not
        /// followed by a valid serial port settings, <c>null</c> is returned instead.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the passed string represents a valid serial port configuration on the current platform.
        /// Only the part of the name string up to the beginning of the port settings is checked.
        /// <para>If <c>true</c> is returned the <paramref name="portClass" /> holds default-initialized
        /// <see cref="SerialPort" /> instance ready to initialize the port.</para>
        /// <para>If this method doesn't recognize serial port settings or invalid setting found <c>false</c> is returned.</para>
        /// </returns>
        private static bool SplitComPortCfgStr(string portAndSettings, out SerialPort portClass)
        {
            // The shortest accepted name, "COM1", has four characters.
            if (String.IsNullOrEmpty(portAndSettings) || portAndSettings.Length < 4)
            {
                portClass = null;
                return false;
            }

            string sPortName;
            string sSettings;
            // On Unix the settings come from ReverseSplitOnce and on Windows from SplitOnce.
            if (Platform.CurrentPlatform.IsUnixBased)
            {
                sSettings = StrUtils.ReverseSplitOnce(portAndSettings, out sPortName, ':');
                sPortName = sPortName?.Trim();
                // COM-style names are also accepted on Unix and uppercased there.
                if (IsValidWindowsComPort(sPortName))
                    // Linux name of port for COM ports is based on convention
                    sPortName = sPortName.ToUpperInvariant();
                else if (!IsValidLinuxPort(sPortName))
                {
                    portClass = null;
                    return false;
                }
            }
            else
            {
                sPortName = StrUtils.SplitOnce(portAndSettings, out sSettings, ':').Trim();
                if (!IsValidWindowsComPort(sPortName))
                {
                    portClass = null;
                    return false;
                }
                sPortName = sPortName.ToUpperInvariant();
            }

            try
            {
                sSettings = sSettings?.Trim();
                if (String.IsNullOrEmpty(sSettings))
                {
                    // With no settings only the baud rate is given, and SerialPort supplies no
                    // parity, 8 data bits and one stop bit.
                    portClass = new SerialPort(sPortName, 38400);
                    return true;
                }
                var sBaudRate = StrUtils.SplitOnce(sSettings, out sSettings, ',').Trim();
                sSettings = sSettings?.Trim();
                Int32 baudRate;
                // NumberStyles.None allows digits only, with no sign or spaces. The accepted range
                // is 9600 to 256000, so "115200" passes and "4800" fails.
                if (!Int32.TryParse(sBaudRate, NumberStyles.None, CultureInfo.InvariantCulture, out baudRate) ||
                    baudRate < 9600 || baudRate > 256000)
                {
                    portClass = null;
                    return false;
                }

                if (String.IsNullOrEmpty(sSettings))
                {
                    portClass = new SerialPort(sPortName, baudRate);
                    return true;
                }
                // The parity letter is case-insensitive, so "n" and "N" both mean None.
                var sParity = StrUtils.SplitOnce(sSettings, out sSettings, ',').Trim().ToUpperInvariant();
                sSettings = sSettings?.Trim();
                Parity paritySettings;
                switch (sParity)
                {
                    case "N":
                        paritySettings = Parity.None;
                        break;
                    case "E":
                        paritySettings = Parity.Even;
                        break;
                    case "M":
                        paritySettings = Parity.Mark;
                        break;
                    case "O":
                        paritySettings = Parity.Odd;
                        break;
                    case "S":
                        paritySettings = Parity.Space;
                        break;
                    default:
                        portClass = null;
                        return false;
                }
                if (String.IsNullOrEmpty(sSettings))
                {
                    portClass = new SerialPort(sPortName, baudRate, paritySettings);
                    return true;
                }

                // Only 7 or 8 data bits are accepted.
                var sDataBits = StrUtils.SplitOnce(sSettings, out sSettings, ',').Trim();
                sSettings = sSettings?.Trim();
                int dataBits;
                switch (sDataBits)
                {
                    case "7":
                        dataBits = 7;
                        break;
                    case "8":
                        dataBits = 8;
                        break;
                    default:
                        portClass = null;
                        return false;
                }

                if (String.IsNullOrEmpty(sSettings))
                {
                    portClass = new SerialPort(sPortName, baudRate, paritySettings, dataBits);
                    return true;
                }

                // don't remove prefixed "1" characters
                switch (sSettings)
                {
                    case "0":
                    case "0.0":
                        portClass = new SerialPort(sPortName, baudRate, paritySettings, dataBits, StopBits.None);
                        return true;
                    case "1":
                    case "1.0":
                        portClass = new SerialPort(sPortName, baudRate, paritySettings, dataBits, StopBits.One);
                        return true;
                    case "15":
                    case "1_5":
                    // "15", "1_5" and "1.5" all mean one and a half stop bits.
                    case "1.5":
                        portClass = new SerialPort(sPortName, baudRate, paritySettings, dataBits, StopBits.OnePointFive);
                        return true;
                    case "2":
                    case "2.0":
                        portClass = new SerialPort(sPortName, baudRate, paritySettings, dataBits, StopBits.Two);
                        return true;
                    default:
                        portClass = null;
                        return false;
                }
            }
            catch (System.IO.IOException)
            { // thrown for COM ports greater than COM9 (on Windows)
                portClass = null;
                return false;
            }
        }

        /// <summary>
        /// Determines if the given name corresponds port name format used on Windows. 
        /// COM01 through COM255 ports are supported.
        /// </summary>
        /// <param name="portName">Name of the communication port.</param>
        /// <returns></returns>
        private static bool IsValidWindowsComPort(string portName)
        {
            // Digits after "COM" must parse as 1 to 255 with no sign. "COM01" passes as 1 and
            // keeps its written form, while "COM0" and "COM256" fail.
            if (String.IsNullOrEmpty(portName) || !portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase))
                return false;
            int comPortNum;
            return Int32.TryParse(portName.Remove(0, 3), NumberStyles.None, CultureInfo.InvariantCulture, out comPortNum)
                    && comPortNum > 0 && comPortNum < 256;
        }

        /// <summary>
        /// Determines if the given name doesn't hold standard UNIX port prefix (e.g. /dev/ttyS0)
        /// or Udev controlled prefix (e.g. /dev/serial/by-id/usb-someCompany_shortDeviceDescription).
        /// If the prefix is present it is expected that rest of the string is exactly checked on <see cref="SerialPort"/> class constructor.
        /// </summary>
        /// <param name="portName">Name of the communication port.</param>
        /// <returns></returns>
        private static bool IsValidLinuxPort(string portName)
        {
            if (String.IsNullOrEmpty(portName))
                return false;
            // Only the prefix is checked, with an ordinal comparison.
            return portName.StartsWith("/dev/tty", StringComparison.Ordinal) ||
                portName.StartsWith("/dev/serial/by-", StringComparison.Ordinal);
        }

        /// <summary>
        /// Converts the passed <see cref="SerialPort" />'s properties into serial port configuration string.
        /// </summary>
        /// <param name="f_Port">The serial port class instance.</param>
        /// <returns>
        /// A valid serial port configurations string like
        /// <list type="bullet">
        /// <item>
        /// <description>COM1:38400,n,8,1 on Windows or</description>
        /// </item>
        /// <item>
        /// <description>/dev/ttyS0:38400,n,8,1 on Linux.</description>
        /// </item>
        /// </list>
        /// </returns>
        /// <remarks>
        /// The method is up to the <see cref="SerialPort.PortName" /> NOT checked by the <see cref="SerialComm.IsMyType" />!
        /// </remarks>
        public static string GetComPortCfgStr(SerialPort f_Port)
        {
            // Null is returned for a missing port or a "*" name. The output uses forms the parser
            // accepts, such as lowercase parity and "1.5" stop bits.
            if (f_Port == null || String.IsNullOrEmpty(f_Port.PortName))
                return null;

            var portName = f_Port.PortName.Trim();
            if (portName.Length == 0 || portName == "*")
                return null;

            var sb = new StringBuilder(25);
            sb.Append(portName);
            sb.Append(':');
            sb.Append(f_Port.BaudRate.ToString());
            sb.Append(',');
            switch (f_Port.Parity)
            {
                case Parity.None:
                    sb.Append("n,");
                    break;
                case Parity.Even:
                    sb.Append("e,");
                    break;
                case Parity.Mark:
                    sb.Append("m,");
                    break;
                case Parity.Odd:
                    sb.Append("o,");
                    break;
                case Parity.Space:
                    sb.Append("s,");
                    break;
            }
            sb.Append(f_Port.DataBits.ToString());
            sb.Append(',');
            switch (f_Port.StopBits)
            {
                case StopBits.None:
                    sb.Append('0');
                    break;
                case StopBits.One:
                    sb.Append('1');
                    break;
                case StopBits.OnePointFive:
                    sb.Append("1.5");
                    break;
                case StopBits.Two:
                    sb.Append('2');
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Serialises calls to ReadData. It is a separate object from the base class lock.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialComm" /> class.
        /// </summary>
        /// <param name="protocolCfg">The protocol configuration.</param>
        /// <param name="convertor">The convertor.</param>
        /// <exception cref="ArgumentOutOfRangeException">Not allowed serial port configuration!</exception>
        public SerialComm(string protocolCfg, ITextBinConvert convertor)
            : base(convertor)
        {
            // Both checks raise the same exception. The port kept in m_Port is the one from the
            // second parse.
            if (!IsMyType(protocolCfg))
                throw new ArgumentOutOfRangeException("protocolCfg", "Not allowed serial port configuration!");
            if (!SerialComm.SplitComPortCfgStr(protocolCfg, out m_Port))
                throw new ArgumentOutOfRangeException("protocolCfg", "Not allowed serial port configuration!");
        }

        /// <summary>
        /// Gets a value indicating whether the port is open and ready to communicate. The method is never called when
        /// <see cref="LinkProtocol.Connect" /> was not successfully called before and <see cref="LinkProtocol.Disconnect" /> was called after.
        /// </summary>
        protected override bool IsPortOpen
        {
            get
            {
                if (m_Port == null)
                    return false;
                return m_Port.IsOpen;
            }
        }

        /// <summary>
        /// Reads a given number of bytes from a given port.
        /// </summary>
        /// <returns>
        /// Result code.
        /// </returns>
        protected override int ReadData()
        {
            lock(mutex)
            {
                // Returns before allocating, so the buffer stays null while the line is idle.
                // WaitForApplicationPacket treats a null buffer as nothing received.
                if (m_Port.BytesToRead == 0)
                    return 0;
                if (m_ReadBuffer == null)
                    m_ReadBuffer = new byte[c_MaxPacketLength];
                try
                {
                    var readCount = m_Port.BytesToRead;
                    // A read is capped to the space left in the packet buffer. With 1490 bytes
                    // buffered and 30 available, only 10 are read and the rest stay in the port
                    // until Receive clears the buffer.
                    if (readCount > m_ReadBuffer.Length - m_ReadPos)
                        readCount = m_ReadBuffer.Length - m_ReadPos;
                    readCount = m_Port.Read(m_ReadBuffer, m_ReadPos, readCount);
                    m_ReadPos += (short)readCount;
                    return readCount;
                }
                catch (Exception)
                {
                    // Any read failure marks the link lost and returns -1.
                    SetLinkError();
                    return -1;
                }
            }
        }

        /// <summary>
        /// Data received handler.
        /// </summary>
        /// <param name="f_Sender">The sender.</param>
        /// <param name="f_ReceivedData">The received data.</param>
        private void DataReceivedHandler(object f_Sender, SerialDataReceivedEventArgs f_ReceivedData)
        {
            // Runs on a SerialPort thread and only wakes the reader thread, which does the actual
            // reading.
            SetDataReceived();
        }

        /// <summary>
        /// Connects the link by opening the serial port.
        /// </summary>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal" /> enumeration.
        /// </returns>
        public override eGRetVal Connect()
        {
            ErrorMessage = null;
            if (m_Port.IsOpen)
                return eGRetVal.AlreadyConnected;
            // Removed first so that repeated Connect calls never attach the handler twice.
            m_Port.DataReceived -= DataReceivedHandler;
            try
            {
                // The reader thread starts before the port opens. IsPortOpen stays false until
                // then, so the loop just idles.
                if (!StartReceiveThread())
                {
                    this.Disconnect();
                    return eGRetVal.PortInitalisationError;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                this.SetActiveLinkState(LinkCommStates.Disconnected);
                return eGRetVal.PortInitalisationError;
            }
            try
            {
                try
                {
                    m_Port.Open();
                }
                catch (System.IO.IOException) when (Platform.CurrentPlatform.IsUnixBased && OpenWithoutSignals())
                { // a pseudo-terminal refused DTR/RTS, opened without them; if that fails too, the first error stands
                }
                if (!m_Port.IsOpen)
                {
                    this.Disconnect();
                    ErrorMessage = null;
                    return eGRetVal.PortOpeningError;
                }
            }
            catch (Exception e)
            {
                this.Disconnect();
                ErrorMessage = e.Message;
                return eGRetVal.PortOpeningError;
            }
            try
            {
                // The handler is attached and the state set to Connected only after the port is
                // open.
                m_Port.DataReceived += DataReceivedHandler;
                this.SetActiveLinkState(LinkCommStates.Connected);
                return eGRetVal.AllOk;
            }
            catch (Exception e)
            {
                this.Disconnect();
                ErrorMessage = e.Message;
                return eGRetVal.PortInitalisationError;
            }
        }

        /// <summary>
        /// Opens the port as Mono's <see cref="SerialPort.Open" /> does, but without setting the DTR and RTS signals,
        /// which a pseudo-terminal (e.g. a socat link) refuses with "Inappropriate ioctl for device".
        /// </summary>
        /// <returns><c>true</c> if the port is open.</returns>
        private bool OpenWithoutSignals()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            var streamType = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream", true);
            var fd = (int)streamType.GetMethod("open_serial", flags).Invoke(null, new object[] { m_Port.PortName });
            // A result of -1 from open_serial means the device could not be opened.
            if (fd == -1)
                return false;
            if (!(bool)streamType.GetMethod("set_attributes", flags).Invoke(null,
                new object[] { fd, m_Port.BaudRate, m_Port.Parity, m_Port.DataBits, m_Port.StopBits, m_Port.Handshake }))
            {
                // The descriptor is closed when its attributes cannot be set.
                streamType.GetMethod("close_serial", flags).Invoke(null, new object[] { fd });
                return false;
            }
            // The stream is created without running its constructor, so no DTR or RTS change is
            // made. Only the descriptor and timeouts are filled in, then it is installed and
            // is_open is set so IsOpen reports true.
            var stream = FormatterServices.GetUninitializedObject(streamType);
            streamType.GetField("fd", flags).SetValue(stream, fd);
            streamType.GetField("read_timeout", flags).SetValue(stream, m_Port.ReadTimeout);
            streamType.GetField("write_timeout", flags).SetValue(stream, m_Port.WriteTimeout);
            typeof(SerialPort).GetField("stream", flags).SetValue(m_Port, stream);
            typeof(SerialPort).GetField("is_open", flags).SetValue(m_Port, true);
            return true;
        }

        /// <summary>
        /// Disconnects the link and releases any resources if necessary.
        /// </summary>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal" /> enumeration.
        /// </returns>
        public override eGRetVal Disconnect()
        {
            ErrorMessage = null;
            var retVal = eGRetVal.AllOk;
            // NotConnected is only the return value. The full teardown still runs.
            if (!IsConnected)
                retVal = eGRetVal.NotConnected;
            SetActiveLinkState(LinkCommStates.Disconnected);
            m_Port.DataReceived -= DataReceivedHandler;
            try
            {
                // Don't call Discard buffer input on POSIX (see http://msftplayer.vo.msecnd.net/pdconline/BldThu810-B342/VID/Bldthu810-B342_ppt.pptx)
                m_Port.Close();
            }
            catch (Exception e)
            {
                if (String.IsNullOrEmpty(ErrorMessage))
                    ErrorMessage = e.Message;
            }
            // The reader thread is ended after the port is closed. The Abort flag this adds stays
            // until the next successful Connect replaces the state.
            TerminateReceiveThread();
            return retVal;
        }

        /// <summary>
        /// Writes given data into the serial port.
        /// </summary>
        /// <param name="f_PacketData">The data to be send.</param>
        /// <returns>
        /// Result code as defined in <see cref="eGRetVal" /> enumeration.
        /// </returns>
        public override eGRetVal Send(byte[] f_PacketData)
        {
            ErrorMessage = null;
            if (f_PacketData == null || f_PacketData.Length < 1)
                return eGRetVal.InvalidInputZeroData;

            var length = f_PacketData.Length;
            var pos = 0;
            try
            {
                Thread.Sleep(1);
                // A packet whose length is a multiple of 64 goes out in two writes: all but the
                // last 10 bytes, a pause of m_RefreshTime, then the final 10. A 128-byte packet is
                // sent as 118 and then 10 bytes, and each part is logged separately.
                if (length % 64 == 0) // elimination of "the last call to write timed out error"
                {
                    if (m_LinkLog != null)
                        m_LinkLog.SentLinkPacket(f_PacketData, pos, length - 10);
                    m_Port.Write(f_PacketData, pos, length - 10);
                    pos += (length - 10);
                    length = 10;
                    Thread.Sleep(m_RefreshTime);
                }
                if (m_LinkLog != null)
                    m_LinkLog.SentLinkPacket(f_PacketData, pos, length);
                m_Port.Write(f_PacketData, pos, length);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                // A failed write marks the link lost and reports ConnectionLost.
                SetLinkError();
                return eGRetVal.ConnectionLost;
            }
            if (m_LinkLog != null)
                m_LinkLog.ErrorState(eGRetVal.AllOk);
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Gets the port description. 
        /// </summary>
        /// <returns>
        /// The port description.
        /// </returns>
        protected override string GetPortCfgStr()
        {
            return GetComPortCfgStr(this.m_Port);
        }

        /// <summary>
        /// See the <see cref="IDisposable" /> interface specification.
        /// </summary>
        public override void Dispose()
        {
            // The base call disconnects and ends the reader thread before the port object is
            // disposed.
            base.Dispose();
            m_Port.Dispose();
        }
    }
}
