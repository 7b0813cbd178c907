/*
 * Provides the shared base for link-layer protocols and a serial-port variant that runs a
 * background receive thread. CLinkProtocol keeps the link state as a set of eLinkCommStates flags,
 * an optional packet log and an application callback, and ProcedReceivedDataFnct decides whether a
 * received packet goes to that callback and updates the flags. CAbstractComLinkProtocol owns a
 * SerialPort and parses and formats its configuration string. On Connect it starts
 * ProcessReceivedData, which wakes on the port's DataReceived signal or after m_RefreshTime ms and
 * calls the derived AddDataToLinkPacket and CheckLinkPacket. Disconnect and Dispose stop that
 * thread by setting m_EndDataReceivedThread and joining it, and Abort wakes a thread waiting on
 * m_PacketReceivedEvent. Configuration goes through string-keyed GetConfigValue and
 * SetConfigValue, with the COM class handling "port" and "refresh_time" and passing other names to
 * the base.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Text;
using eLinkCommStates = Telbetec.RalriNex.LinkCommStates;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Selects which value GetLinkInfo reports; any value not handled there makes it return -1.
    /// </summary>
    internal enum eLinkStateInfoTypes
    {
        IsConnected
    }

    /// <summary>
    /// spolecna rdiova trida pro vsesmery dataratorvym linkovym protokolum
    /// </summary>
    // CLinkProtocol je zaklad pro linkove protokoly
    internal abstract class CLinkProtocol : IDisposable
    {
        /// <summary>
        /// Callback type for received packets; returning true tells ProcedReceivedDataFnct that the
        /// packet was consumed, and returning false makes ProcedReceivedDataFnct return false as
        /// well.
        /// </summary>
        public delegate bool DProcedReceivedData(object f_Sender, int f_PacketType,
                                                         int f_DataLength, byte[] f_PacketData);
        private string m_ErrorMessage;
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            // Empty strings are stored as null and other strings are trimmed, e.g. " Access denied
            // " becomes "Access denied", so callers can test the property with IsNullOrEmpty.
            protected set { m_ErrorMessage = (String.IsNullOrEmpty(value))? null : value.Trim();}
        }
        
        // process function for received data - delegated to App layer
        private event DProcedReceivedData m_ProcedReceivedData;

        /// <summary>
        /// Bit set of eLinkCommStates flags; a flag is tested with (m_LinkState &amp; F) == F, set
        /// with |= and cleared with &amp;= ~F, while Connect and Disconnect assign the whole value
        /// and so drop every other flag.
        /// </summary>
        protected eLinkCommStates m_LinkState;
        /// <summary>
        /// When true, every received packet is offered to the callback; when false, a packet is
        /// offered only while WaitForResponse is clear.
        /// </summary>
        protected bool m_ProcedAllReceivedData = false;
        // applicaion level log of data protocol 
        protected ITextAppPacketLog m_LinkLog = null;

        /// <summary>
        /// Installing a handler replaces any previous one rather than adding to it, because the
        /// private event is assigned directly.
        /// </summary>
        public void SetProcedReceivedDataFnct(DProcedReceivedData f_ProcedReceivedData, bool f_ProcedAllReceivedData)
        {
            m_ProcedReceivedData = f_ProcedReceivedData;
            m_ProcedAllReceivedData = f_ProcedAllReceivedData;
        }

        /// <summary>
        /// not supoort changes in dostifrenc version of link -may lead to deadlock
        /// </summary>
        /// <param name="f_LinkLog"></param>
        public void SetLogingClass(ITextAppPacketLog f_LinkLog)
        {
            m_LinkLog = f_LinkLog;
        }
        
        /// <summary>
        /// After this, ProcedReceivedDataFnct returns false for every packet.
        /// </summary>
        public void ResetProcedReceivedDataFnct()
        {
            m_ProcedReceivedData = null;
            m_ProcedAllReceivedData = false;
        }

        protected bool ProcedReceivedDataFnct(object f_Sender, int f_PacketType,
                                                         int f_DataLength, byte[] f_PacketData)
        {
            // Resets ErrorMessage on every call, including when no callback is installed.
            ErrorMessage = null;
            if (m_ProcedReceivedData == null)
            {
                return false;
            }
            // With m_ProcedAllReceivedData set, the callback sees the packet even while
            // GetApplicationPacketData is waiting for a response; otherwise the else branch
            // delivers it only when WaitForResponse is clear, leaving the packet for the waiting
            // reader.
            if (m_ProcedAllReceivedData)
            {
                if (m_ProcedReceivedData(f_Sender, f_PacketType, f_DataLength, f_PacketData))
                {
                    if (m_LinkLog != null)
                    {
                        // Logs the raw packet, then a summary such as
                        // "ProcedReceivedDataFnct(null, 0)" for a null sender and packet type 0,
                        // then the sender text again when there is a sender.
                        m_LinkLog.ReadedLinkPacket(f_PacketData, f_DataLength);
                        StringBuilder Log = new StringBuilder(80);

                        Log.Append("ProcedReceivedDataFnct(");
                        if(f_Sender!=null)
                        {
                            Log.Append(f_Sender.ToString());
                            Log.Append(", ");
                        }
                        else
                        {
                            Log.Append("null, ");
                        }
                        Log.Append(f_PacketType);
                        Log.Append(")");
                        
                        m_LinkLog.AdditionalInfo(Log.ToString());
                        if (f_Sender != null)
                        {
                            m_LinkLog.AdditionalInfo(f_Sender.ToString());
                        }
                    }
                    // An accepted packet marks that a reply is owed and clears LinkPacketComplete,
                    // so no waiting reader treats the packet as its own.
                    m_LinkState |= eLinkCommStates.ResponseToSend;
                    m_LinkState &= (~eLinkCommStates.LinkPacketComplete);
                    return true;
                }
            }
            else if ((m_LinkState & eLinkCommStates.WaitForResponse) != eLinkCommStates.WaitForResponse)
            {
                // Same logging and flag updates as the branch above, but reached only when no
                // response is being awaited.
                if (m_ProcedReceivedData(f_Sender, f_PacketType, f_DataLength, f_PacketData))
                {
                    if (m_LinkLog != null)
                    {
                        m_LinkLog.ReadedLinkPacket(f_PacketData, f_DataLength);

                        StringBuilder Log = new StringBuilder(80);

                        Log.Append("ProcedReceivedDataFnct(");
                        if (f_Sender != null)
                        {
                            Log.Append(f_Sender.ToString());
                            Log.Append(", ");
                        }
                        else
                        {
                            Log.Append("null, ");
                        }
                        Log.Append(f_PacketType);
                        Log.Append(")");

                        m_LinkLog.AdditionalInfo(Log.ToString());
                        if (f_Sender != null)
                        {
                            m_LinkLog.AdditionalInfo(f_Sender.ToString());
                        }
                    }
                    m_LinkState |= eLinkCommStates.ResponseToSend;
                    m_LinkState &= (~eLinkCommStates.LinkPacketComplete);
                    return true;
                }
            }

            return false;
        }
        #region public virtual methods
            /// <summary>
            /// Only sets the Abort flag; it stays set until RemoveAbortFlag, Connect or Disconnect
            /// clears it, and while it is set GetLinkInfo reports not connected.
            /// </summary>
            public virtual eGRetVal Abort()
            {
                m_LinkState |= eLinkCommStates.Abort;
                return eGRetVal.CommandAccepted;
            }

            public virtual eGRetVal RemoveAbortFlag()
            {
                m_LinkState &= ~eLinkCommStates.Abort;
                return eGRetVal.CommandAccepted;
            }

            /// <summary>
            /// Names are matched case-sensitively here; link_log yields "" rather than null when no
            /// log is attached, and any other name gives UnknownVariable with f_Value null.
            /// </summary>
            public virtual eGRetVal GetConfigValue(string f_Name, out string f_Value)
            {
                f_Value = null;
                switch(f_Name)
                {
                    case "link_log":
                        if(m_LinkLog!=null)
                        {
                            f_Value = m_LinkLog.GetCurrentConfig();
                        }
                        else
                        {
                            f_Value = "";
                        }
                        return eGRetVal.AllOk;
                    default:
                        return eGRetVal.UnknownVariable;
                }
            }

            /// <summary>
            /// Returns 1 only when Connected is set and Abort is not; for example, the state
            /// Connected|Abort gives 0.
            /// </summary>
            public virtual int GetLinkInfo(eLinkStateInfoTypes f_InfoType)
            {
                switch(f_InfoType)
                {
                    case eLinkStateInfoTypes.IsConnected:
                        if( ((m_LinkState & eLinkCommStates.Connected) == eLinkCommStates.Connected) &&
                             ((m_LinkState & eLinkCommStates.Abort) != eLinkCommStates.Abort) )
                        {
                            return 1;
                        }
                        return 0;
                    default:
                        return -1;
                }
            }

            /// <summary>
            /// Sends the whole array; a null array is forwarded with start 0 and length 0, and the
            /// range overload decides how to treat it.
            /// </summary>
            public virtual eGRetVal SendApplicationReqestPacket(int f_PacketType, byte[] f_PacketData)
            {
                int Length = 0;
                if (f_PacketData != null)
                {
                    Length = f_PacketData.Length;
                }
                // length can be 0 - it means empty filed
                return SendApplicationReqestPacket(f_PacketType, f_PacketData, 0, Length);
            }

            /// <summary>
            /// Uses the same length rule as the request overload above.
            /// </summary>
            public virtual eGRetVal SendApplicationResponsePacket(object f_Sender, int f_PacketType, byte[] f_PacketData)
            {
                int Length = 0;
                if (f_PacketData != null)
                {
                    Length = f_PacketData.Length;
                }
                // length can be 0 - it means empty filed
                return SendApplicationResponsePacket(f_Sender, f_PacketType, f_PacketData, 0, Length);
            }

            /// <summary>
            /// "con" in any letter case attaches a new ConsoleLog; a null or empty value detaches
            /// the log, and any other value also detaches it but reports NotSupportedValue.
            /// </summary>
            public virtual eGRetVal SetConfigValue(string f_Name, String f_Value)
            {
                switch (f_Name)
                {
                    case "link_log":
                        if (("con".Equals(f_Value, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // A convertor set earlier through SetDataConvertor belongs to the
                            // replaced log object and is not carried over to this one.
                            m_LinkLog = new ConsoleLog();
                            return eGRetVal.AllOk;
                        }
                        else if ((f_Value == null) || (f_Value == ""))
                        {
                            m_LinkLog = null;
                            return eGRetVal.AllOk;
                        }
                        m_LinkLog = null;
                        return eGRetVal.NotSupportedValue;
                    default:
                        return eGRetVal.UnknownVariable;
                }
            }

            /// <summary>
            /// Returns false without changing anything when no log is attached or the convertor is
            /// null, so it only takes effect after a log has been set.
            /// </summary>
            public bool SetDataConvertor(ITextBinConvert f_DataConvert)
            {
                if (m_LinkLog == null || f_DataConvert == null)
                {
                    return false;
                }
                m_LinkLog.SetDataConvertor(f_DataConvert);
                return true;
            }
        #endregion

        #region abstract methods
        public abstract eGRetVal Connect();
        public abstract eGRetVal Disconnect();
        public abstract eGRetVal GetApplicationPacketData(ref int f_PacketType,
                                                          out int f_DataLength,
                                                          out byte[] f_PacketData,
                                                          int f_ApplicationTimeOut);
        public abstract eGRetVal SendApplicationReqestPacket(int f_PacketType,
                                                              byte[] f_PacketData,
                                                              int f_StartPos, int f_Length);
        public abstract eGRetVal SendApplicationResponsePacket(object f_Sender, int f_PacketType,
                                                                byte[] f_PacketData,
                                                                int f_StartPos, int f_Length);
        /// <summary>
        /// Called by ProcessReceivedData after AddDataToLinkPacket on each pass of the receive loop
        /// while the port is open.
        /// </summary>
        protected abstract void CheckLinkPacket();
        public abstract void Dispose();
        #endregion
    }

    /// <summary>
    /// abstraktni trida pro virtualni COM porty
    /// </summary>
    internal abstract class CAbstractComLinkProtocol : CLinkProtocol
    {
        /// <summary>
        /// Both events start unsignaled; the port name "*" marks an unconfigured port, for which
        /// GetComPortCfgStr returns null.
        /// </summary>
        protected CAbstractComLinkProtocol()
        {
            ErrorMessage = null;
            m_PortReceivedDataEvent = new AutoResetEvent(false);
            m_PacketReceivedEvent = new AutoResetEvent(false);
            m_Port.PortName = "*";
        }

        /// <summary>
        /// Called on the receive thread before CheckLinkPacket to move bytes from the port into the
        /// packet being assembled.
        /// </summary>
        protected abstract void AddDataToLinkPacket();

        /// <summary>
        /// Returns NotConnected and leaves the flag untouched when the link is not connected;
        /// otherwise it sets Abort and signals m_PacketReceivedEvent so that a reader blocked in a
        /// timed wait returns early and can see the flag.
        /// </summary>
        public override eGRetVal Abort()
        {
            if ((m_LinkState & eLinkCommStates.Connected) != eLinkCommStates.Connected)
            {
                return eGRetVal.NotConnected;
            }
            base.Abort();
            // wake up the waiting thread
            if (m_PacketReceivedEvent != null)
            {
                m_PacketReceivedEvent.Set();
            }
            return eGRetVal.CommandAccepted;
        }

        /// <summary>
        /// Parses "PORT:SPEED" or "PORT:SPEED,PARITY,DATABITS,STOPBITS", e.g. "com5:57600,e,7,2"
        /// gives COM5, 57600, Even, 7, Two. f_Port and f_Speed are assigned before the parity is
        /// checked, so the outputs are only meaningful when this returns true.
        /// </summary>
        internal static bool SplitComPortCfgStr(string f_PortCfg,
                            out string f_Port, out int f_Speed, out Parity f_Parity,
                            out byte f_DataBits, out StopBits f_StopBits)
        {
            f_Port = null;
            f_Speed = 0;
            f_Parity = Parity.None;
            f_DataBits = 8;
            f_StopBits = StopBits.One;
            // Any exception, such as a null string, a name shorter than three characters reaching
            // Substring, or a non-numeric speed, is turned into false by the catch below.
            try
            {
                string[] InparsedCfg = f_PortCfg.Split(':');
                // Exactly one colon is required, so "COM5" and "COM5:9600:x" both fail.
                if (InparsedCfg.Length != 2)
                {
                    return false;
                }
                string Port = InparsedCfg[0].ToUpper();
                // Only names starting with COM are range-checked (COM1 to COM255); other names
                // pass through as given, upper-cased.
                if (Port.Substring(0, 3).Equals("COM"))
                {
                    // check the posible ranges of values
                    int nport = Int32.Parse(Port.Substring(3));
                    if (nport < 1 || nport > 255)
                    {
                        return false;
                    }
                }
                string RemaingCfg = InparsedCfg[1];
                // A comma at index 0 is not treated as a separator, so ":,n,8,1" sends ",n,8,1" to
                // Int32.Parse, which throws and yields false.
                if (RemaingCfg.IndexOf(',') > 0) // 57600,n,8,1
                {
                    InparsedCfg = RemaingCfg.Split(',');
                    RemaingCfg = InparsedCfg[0];
                }
                else
                {
                    InparsedCfg = null;
                }

                int Speed = Int32.Parse(RemaingCfg);
                // Accepted speeds are 9600 to 256000 inclusive, so "COM1:4800" returns false.
                if (Speed < 9600 || Speed > 256000)
                {
                    return false;
                }
                // define main config
                f_Port = Port;
                f_Speed = Speed;

                if (InparsedCfg == null)
                {
                    return true; // here only for default parity a databit and stopbits
                }
                // Once commas are present, all four fields are required; "COM1:9600,n,8" has three
                // and fails.
                if (InparsedCfg.Length != 4)
                {
                    return false; // bad format here we exptect each parameters
                }
                Parity Pat;
                // The parity letter is case-insensitive; data bits and stop bits must match the
                // listed spellings exactly, so "1.0" is accepted but " 1" is not.
                switch (InparsedCfg[1].ToLower())
                {
                    case "n":
                        Pat = Parity.None;
                        break;
                    case "e":
                        Pat = Parity.Even;
                        break;
                    case "m":
                        Pat = Parity.Mark;
                        break;
                    case "o":
                        Pat = Parity.Odd;
                        break;
                    case "s":
                        Pat = Parity.Space;
                        break;
                    default:
                        return false;
                }

                byte DatBits;
                switch (InparsedCfg[2])
                {
                    case "7":
                        DatBits = 7;
                        break;
                    case "8":
                        DatBits = 8;
                        break;
                    default:
                        return false;
                }

                StopBits StpBts;
                switch (InparsedCfg[3])
                {
                    case "0":
                    case "0.0":
                        StpBts = StopBits.None;
                        break;
                    case "1":
                    case "1.0":
                        StpBts = StopBits.One;
                        break;
                    case "1.5":
                        StpBts = StopBits.OnePointFive;
                        break;
                    case "2":
                    case "2.0":
                        StpBts = StopBits.Two;
                        break;
                    default:
                        return false;
                }
                // define remaining config params
                f_Parity = Pat;
                f_DataBits = DatBits;
                f_StopBits = StpBts;
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the string that SplitComPortCfgStr accepts; for example, COM5 at 57600 with no
        /// parity, 8 data bits and one stop bit gives "COM5:57600,n,8,1". Returns null for a null,
        /// empty or "*" name.
        /// </summary>
        internal static string GetComPortCfgStr(SerialPort f_Port)
        {
            if (f_Port.PortName == null ||
                f_Port.PortName == "" ||
                f_Port.PortName == "*")
            {
                return null;
            }
            // COM5:57600,n,8,1
            StringBuilder CfgStr = new StringBuilder(25);
            CfgStr.Append(f_Port.PortName);
            CfgStr.Append(":");
            CfgStr.Append(f_Port.BaudRate.ToString());
            CfgStr.Append(",");
            switch(f_Port.Parity)
            {
                case Parity.None:
                    CfgStr.Append("n,");
                    break;
                case Parity.Even:
                    CfgStr.Append("e,");
                    break;
                case Parity.Mark:
                    CfgStr.Append("m,");
                    break;
                case Parity.Odd:
                    CfgStr.Append("o,");
                    break;
                case Parity.Space:
                    CfgStr.Append("s,");
                    break;
            }
            // DataBits is written as its number, while SplitComPortCfgStr only reads back 7 or 8.
            CfgStr.Append(f_Port.DataBits.ToString());
            CfgStr.Append(",");
            // Stop bits use the short forms, which SplitComPortCfgStr also accepts.
            switch(f_Port.StopBits)
            {
                case StopBits.None:
                    CfgStr.Append("0");
                    break;
                case StopBits.One:
                    CfgStr.Append("1");
                    break;
                case StopBits.OnePointFive:
                    CfgStr.Append("1.5");
                    break;
                case StopBits.Two:
                    CfgStr.Append("2");
                    break;
            }
            return CfgStr.ToString();
        }
        
        // tam na vstupy di null at azde chyby
        public override eGRetVal GetConfigValue(string f_Name, out string f_Value)
        {
            // Lower-casing lets "PORT" and "Refresh_Time" match, and the lowered name is what the
            // base receives, so "LINK_LOG" works here too.
            f_Name = f_Name.ToLower();
            switch (f_Name)
            {
                case "port":
                    // Returns null while the port name is unset or still the "*" placeholder, for
                    // example after a failed "port" set.
                    f_Value = GetComPortCfgStr(m_Port);
                    return eGRetVal.AllOk;
                case "refresh_time":
                    f_Value = m_RefreshTime.ToString();
                    return eGRetVal.AllOk;
                default:
                    return base.GetConfigValue(f_Name, out f_Value);
            }
        }

        /// <summary>
        /// Parse errors and other exceptions, including a null name or a non-numeric refresh_time,
        /// come back as ConfigValueOutOfRange from the catch.
        /// </summary>
        public override eGRetVal SetConfigValue(string f_Name, string f_Value)
        {
            try
            {
                f_Name = f_Name.ToLower();
                switch (f_Name)
                {
                    case "port":
                        m_Port.PortName = "*";  // set port name to temporary value beacause of change BeaudRate to different order of magnitude fialovania
                        string Port;
                        int Speed;
                        Parity Pat;
                        byte DatBits;
                        StopBits StpBts;
                        // On failure the port keeps the "*" name set above, so the earlier port
                        // name is lost and GetConfigValue("port") returns null, while speed and
                        // framing keep their old values.
                        if (!SplitComPortCfgStr(f_Value, out Port, out Speed, out Pat, out DatBits, out StpBts))
                        {
                            return eGRetVal.NotSupportedLinkProctocolParams;
                        }
                        // PortName is set before BaudRate, Parity, StopBits and DataBits, so a
                        // setter that throws leaves the later properties at their old values and
                        // the catch reports ConfigValueOutOfRange.
                        m_Port.PortName = Port;
                        m_Port.BaudRate = Speed;
                        m_Port.Parity = Pat;
                        m_Port.StopBits = StpBts;
                        m_Port.DataBits = DatBits;
                        return eGRetVal.AllOk;
                    case "refresh_time":
                        int refreshTime = Int32.Parse(f_Value);
                        // The range is 1 to 100 ms; this value bounds the receive loop's wait and,
                        // doubled, sets the join timeout in Disconnect and Dispose.
                        if (refreshTime < 1 || refreshTime > 100)
                        {
                            return eGRetVal.ConfigValueOutOfRange;
                        }
                        m_RefreshTime = refreshTime;
                        return eGRetVal.AllOk;
                    default:
                        return base.SetConfigValue(f_Name, f_Value);
                }
            }
            catch(Exception Ex)
            {
                return eGRetVal.ConfigValueOutOfRange;
            }
        }

        /// <summary>
        /// Order: start the receive thread, open the port, then subscribe DataReceived and set the
        /// state to Connected. A failure after the thread has started calls Disconnect, which ends
        /// that thread and closes the port.
        /// </summary>
        public override eGRetVal Connect()
        {
            ErrorMessage = null;
            if (m_Port.IsOpen)
            {
                return eGRetVal.AlreadyConnected;
            }
            // Removes a handler left from an earlier session so the event is never subscribed
            // twice; removing a handler that is not attached does nothing.
            try { m_Port.DataReceived -= new SerialDataReceivedEventHandler(DataReceived); }
            catch {}
            try
            {
                // create new thread
                m_DataReceivedThread = new Thread(new ThreadStart(this.ProcessReceivedData));
                // Cleared before Start so the new loop does not exit at once when a previous
                // Disconnect set the flag.
                m_EndDataReceivedThread = false;
                m_DataReceivedThread.Start();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                m_LinkState &= ~eLinkCommStates.Connected;
                return eGRetVal.PortInitalisationError;
            }
            try
            {
                m_Port.Open(); //is Exception or m_Port.IsOpen
                if (m_Port.IsOpen == false)
                {
                    Disconnect();
                    // Disconnect may have stored its own message, which is cleared here so only
                    // the return code reports this failure.
                    ErrorMessage = null;
                    return eGRetVal.PortOpeningError;
                }
            }
            catch (Exception exc)
            {
                m_LinkState = eLinkCommStates.Connected;
                // Disconnect begins by clearing ErrorMessage, so the exception text is assigned
                // after this call for it to survive.
                Disconnect();
                //niekedy sa stane, ze vyskoci, ze je port uz otvoreny
                ErrorMessage = exc.Message;
                return eGRetVal.PortOpeningError;
            }
            try
            {
                m_Port.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
                // Assigning rather than OR-ing clears leftover flags such as Abort, ConnectionLost
                // or LinkPacketComplete from a previous session.
                m_LinkState = eLinkCommStates.Connected;
                return eGRetVal.AllOk;
            }
            catch (Exception ex)
            {
                m_LinkState = eLinkCommStates.Connected;
                Disconnect();
                ErrorMessage = ex.Message;
                return eGRetVal.PortInitalisationError;
            }
        }

        /// <summary>
        /// Tears down in every state: it returns NotConnected if the Connected flag was already
        /// clear, but still unsubscribes, closes the port and stops the thread. The first exception
        /// message met is kept in ErrorMessage.
        /// </summary>
        public override eGRetVal Disconnect()
        {
            ErrorMessage = null;
            eGRetVal RetCode = eGRetVal.AllOk;
            if((m_LinkState & eLinkCommStates.Connected) != eLinkCommStates.Connected)
            {
                RetCode = eGRetVal.NotConnected;
            }
            // aj ked je apicaia chyba tak nastavin flag nespojene
            m_LinkState = eLinkCommStates.Disconnected;
            try
            {
                m_Port.DataReceived -= new SerialDataReceivedEventHandler(DataReceived);
            }
            catch (Exception exc)
            {
                ErrorMessage = exc.Message;
            }
            try
            {
                m_Port.Close();
            }
            catch (Exception ex)
            {
                if (String.IsNullOrEmpty(ErrorMessage))
                {
                    ErrorMessage = ex.Message;
                }
            }
            try
            {
                m_EndDataReceivedThread = true;
                // The loop waits at most m_RefreshTime ms before it re-checks the end flag, so
                // twice that (20 ms at the default of 10) is allowed before the thread is aborted.
                if (!m_DataReceivedThread.Join(this.m_RefreshTime * 2))
                {
                    m_DataReceivedThread.Abort();
                }
            }
            catch (Exception ex)
            {
                if (String.IsNullOrEmpty(ErrorMessage))
                {
                    ErrorMessage = ex.Message;
                }
            }
            return RetCode;
        }

        /// <summary>
        /// Body of the receive thread started by Connect.
        /// </summary>
        protected virtual void ProcessReceivedData()
        {            
            // check received conditions here because event does not receive
            try
            {
                // say not reading so if someone want close prot he can shut down the thread
                while (!m_EndDataReceivedThread)
                {
                    if (this.m_PortReceivedDataEvent != null)
                    {
                        // Returns when DataReceived signals or after m_RefreshTime ms, whichever
                        // comes first.
                        m_PortReceivedDataEvent.WaitOne(this.m_RefreshTime, false);
                    }
                    else
                    {
                        Thread.Sleep(this.m_RefreshTime);
                    }
                    // Skips reading while the port is closed, e.g. between Close in Disconnect and
                    // the thread noticing the end flag.
                    if (m_Port.IsOpen)
                    {
                        try
                        {
                            AddDataToLinkPacket();
                            CheckLinkPacket();
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = ex.Message;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the SerialPort's event thread. AutoResetEvent turns several Sets before one wait
        /// into a single wake-up, which is enough because AddDataToLinkPacket reads what
        /// BytesToRead reports.
        /// </summary>
        protected void DataReceived(object f_Sender, SerialDataReceivedEventArgs f_ReceivedData)
        {
            m_PortReceivedDataEvent.Set();
        }

        /// <summary>
        /// Disposes the port first, then stops the thread the same way Disconnect does; exceptions
        /// are ignored, and the null check lets this run when Connect never started a thread.
        /// </summary>
        public override void Dispose()
        {
            try { if (m_Port != null) 
                {
                    m_Port.Dispose();
                } 
            } catch { }
            try 
            {
                m_EndDataReceivedThread = true;
                if (m_DataReceivedThread != null && !m_DataReceivedThread.Join(this.m_RefreshTime * 2))
                {
                    m_DataReceivedThread.Abort();
                }
            } 
            catch { }
        }

        #region protected fields
            // own serial port object
            protected SerialPort m_Port = new SerialPort(); // w/o event :ErrorReceived, PinChanged, etc

            /// <summary>
            /// Signalled by DataReceived and waited on by ProcessReceivedData.
            /// </summary>
            protected AutoResetEvent m_PortReceivedDataEvent;

            /// <summary>
            /// Signalled when a complete packet is ready, on read errors and by Abort; waited on by
            /// the packet reader.
            /// </summary>
            protected AutoResetEvent m_PacketReceivedEvent;

            // a receiving thread
            protected Thread m_DataReceivedThread;
            /// <summary>
            /// Set by Disconnect and Dispose and cleared by Connect; the receive loop reads it on
            /// each pass.
            /// </summary>
            protected bool m_EndDataReceivedThread;

            // data refreshing time
            // this value unable whem data refreshing, ie in thread ReadDataProc and
            // during synchronous reading
            // in general we need data immediately so this time does not have to low value
            protected int m_EcrLinkPacketTimeOut = 100;                                   //  [ms]
            protected int m_RefreshTime = 10;                                           //  [ms]

        #endregion
    }
}
