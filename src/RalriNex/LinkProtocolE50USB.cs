using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using eLinkCommStates = Telbetec.RalriNex.LinkCommStates;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// trida pro preknot link pro E50 USB
    /// </summary>
    internal class CE50USBLinkProtocol : CAbstractComLinkProtocol
    {
        private const int c_MaxPacketLength = 1500;

        protected byte[] m_ReadBuffer;
        /// <summary>
        /// Number of valid bytes in m_ReadBuffer, from 0 to c_MaxPacketLength. A short holds 1500.
        /// </summary>
        protected short m_ReadPos;

        protected override void AddDataToLinkPacket()
        {
            // condition checking but aood is that if have nothing to read m_PortReceivedDataEvent

            // lock it - and avait all callbacks - according function Read
            lock (this)
            {
                // read
                if (m_Port.BytesToRead == 0)
                {
                    return;
                }
                // A null buffer means no packet is in progress. The array is handed to the caller
                // as is, so each packet needs a fresh one.
                if (m_ReadBuffer == null)
                {
                    m_ReadBuffer = new byte[c_MaxPacketLength];
                }
                try
                {
                    // read one packet
                    int DataLength = m_Port.BytesToRead;
                    // The read is clipped to the free space, so m_ReadPos never exceeds
                    // c_MaxPacketLength. With a full buffer the count is 0 and the extra bytes
                    // stay in the port until the buffer is handed out or dropped.
                    if (DataLength > m_ReadBuffer.Length - m_ReadPos)
                    {
                        DataLength = m_ReadBuffer.Length - m_ReadPos;
                    }

                    // this is a syncronous access but shoud be read immediatet - engein processes need it
                    // because when error occured before retuning
                    // tyhe Event variaible of this function is set to VALID
                    DataLength = m_Port.Read(m_ReadBuffer, m_ReadPos, DataLength);

                    m_ReadPos += (short)DataLength;
                }
                catch
                {
                    // Any read failure marks the link lost and not connected. The event is set so
                    // a waiting WaitForApplicationPacket wakes at once instead of running to its
                    // deadline.
                    m_LinkState |= eLinkCommStates.ConnectionLost;
                    // if error occured disconnect
                    m_LinkState &= ~eLinkCommStates.Connected;

                    // and activary wait for received data - becaues of avoiding readinfg infinit time
                    m_PacketReceivedEvent.Set();
                }
            }
        }

        protected override void CheckLinkPacket()
        {
            // lock it - and avait all callbacks - according function Read
            lock (this)
            {
                if (m_ReadBuffer == null ||
                    m_ReadPos == 0)
                {
                    return;
                }
                
                // end complete - stop reeceivng and wake up the thrread GetApplicationPacketData
                if (m_ReadBuffer[m_ReadPos-1]== 10)
                {
                    // A line feed (byte 10) as the last byte read marks a possible packet end.
                    // When ProcedReceivedDataFnct returns true the buffered bytes are dropped
                    // here. Otherwise they stay buffered, the packet is flagged complete and any
                    // waiter is woken.
                    if (ProcedReceivedDataFnct(null, 0, m_ReadPos, m_ReadBuffer))
                    {
                        m_ReadBuffer = null;
                        m_ReadPos = 0;
                    }
                    else
                    {
                        m_LinkState |= eLinkCommStates.LinkPacketComplete;
                        // we need not wait - because thread will be sleeping
                        m_PacketReceivedEvent.Set(); // in this class this function can be used
                    }
                }
            }
        }

        /// <summary>
        /// Waits up to f_ApplicationTimeOut ms for a complete packet, in slices of
        /// m_EcrLinkPacketTimeOut. Returns AllOk, TimeOut, CommunicationAborted or ConnectionLost.
        /// ConnectionLost is checked last, so it overrides the others.
        /// </summary>
        protected eGRetVal WaitForApplicationPacket(int f_ApplicationTimeOut)
        {
            eGRetVal RetCode = eGRetVal.TimeOut;
            DateTime TimeOut = DateTime.Now.AddMilliseconds(f_ApplicationTimeOut);

            // the max time of while loop is like this:
            // the AppTimeOut where every cycle need max EcrLinkPacketTimeOut time
            // so loop cykle should be lest add three times most.
            if (m_EcrLinkPacketTimeOut * 3 > f_ApplicationTimeOut)
            {
                f_ApplicationTimeOut = m_EcrLinkPacketTimeOut * 3;
            }

            // manh refreshing timer, by another way it would rise and fee of access to timer
            while ((DateTime.Now < TimeOut) && (RetCode == eGRetVal.TimeOut))
            {
                // Keeps the window message loop running while the calling thread waits here.
                Application.DoEvents();
                // first wait then check - because could happen, dat the link
                // doeasn't receive all bits of link packet. if other link
                // processes wait for packet it would take wrong packet - disaster
                if (m_PacketReceivedEvent.WaitOne(m_EcrLinkPacketTimeOut, false))
                {
                    // A signal alone does not settle the result; the checks below can still turn
                    // it into TimeOut, CommunicationAborted or ConnectionLost.
                    RetCode = eGRetVal.AllOk;
                }
                // all time check whole buffer - maybe the packet end to ETX or ETB or something else
                if (m_ReadBuffer == null)
                {
                    // A signal with no buffer means the data was already dropped in
                    // CheckLinkPacket. Wait three refresh periods, then collect and check any
                    // bytes that arrived meanwhile.
                    if (RetCode != eGRetVal.TimeOut)
                    {
                        // when reccived EtX taht means all last data (including checksums) are in inpu buffer; wait for the
                        Thread.Sleep(m_RefreshTime * 3);
                        // read the remaing bytes manualy
                        AddDataToLinkPacket();
                        // check packet compled
                        CheckLinkPacket();
                    }

                    // Still nothing buffered, so the signal is not treated as a packet and the
                    // loop keeps waiting until the deadline.
                    if (m_ReadBuffer == null)
                    {
                        m_LinkState &= ~eLinkCommStates.LinkPacketComplete;
                        RetCode = eGRetVal.TimeOut;
                    }
                }
                // waked wup up for other reason like closing connection, etc
                if ((m_LinkState & (eLinkCommStates.LinkPacketComplete | eLinkCommStates.Abort)) == eLinkCommStates.Abort)
                {
                    // Abort counts only when no complete packet is waiting; a complete packet wins
                    // over an abort.
                    m_LinkState &= ~eLinkCommStates.LinkPacketComplete;
                    RetCode = eGRetVal.CommunicationAborted;
                }
                if ((m_LinkState & eLinkCommStates.ConnectionLost) == eLinkCommStates.ConnectionLost)
                {
                    m_LinkState &= ~eLinkCommStates.LinkPacketComplete;
                    RetCode = eGRetVal.ConnectionLost;
                }
            }
            return RetCode;
        }

        public override eGRetVal GetApplicationPacketData(ref int f_PacketType,
                                                          out int f_DataLength,
                                                          out byte[] f_PacketData,
                                                          int f_ApplicationTimeOut)
        {
            ErrorMessage = null;
            f_PacketData = null;
            f_DataLength = 0;
            if ((m_LinkState & eLinkCommStates.Connected) != eLinkCommStates.Connected)
            {
                return eGRetVal.NotConnected;
            }
            if (m_Port.IsOpen == false)
            {
                m_LinkState |= eLinkCommStates.ConnectionLost;
                return eGRetVal.ConnectionLost;
            }

            // new read - because of leading data in buffer after reset the system
            m_LinkState |= eLinkCommStates.WaitForResponse;
            AddDataToLinkPacket();
            // no wait for packet - try to read at fixsed time out
            // protoze po resetu tezy se nedokazou prvy paket, nekukej o co tam jde pouzije cekaciciu smycku
            eGRetVal RetCode = eGRetVal.AllOk; // because we have m_ReadBuffer filled but we haven't the whole packet
            // A packet already flagged complete by an earlier CheckLinkPacket is returned without
            // waiting.
            if ((m_LinkState & eLinkCommStates.LinkPacketComplete) != eLinkCommStates.LinkPacketComplete)
            {
                RetCode = WaitForApplicationPacket(f_ApplicationTimeOut);
            }
            if ((m_LinkState & eLinkCommStates.LinkPacketComplete) == eLinkCommStates.LinkPacketComplete)
            {
                // something weas wrong - but we have whole packtet
                RetCode = eGRetVal.AllOk;
            }

            // if something received 
            if (RetCode == eGRetVal.AllOk)
            {
                lock (this)
                {
                    f_PacketType = 0;
                    // f_DataLength, not f_PacketData.Length, gives the valid byte count, because
                    // the array is always c_MaxPacketLength long. Clearing m_ReadBuffer keeps
                    // later reads from writing into the caller's array.
                    f_DataLength = m_ReadPos;
                    f_PacketData = m_ReadBuffer;
                    // for next read packet
                    m_ReadBuffer = null;
                    m_ReadPos = 0;
                    // and reset flag about new packet - has been transfered
                    m_LinkState &= (~eLinkCommStates.LinkPacketComplete);

                    // we ned to set to inactive, w/o waiting, because if someother function is waiting the the packet it will receive inactive signal (cyvululus firuts)
                    m_PacketReceivedEvent.Reset();
                }
            }
            // good when we log received AND wrong packets, because it makes me at least something :)
            if (m_LinkLog != null)
            {
                // Also logged on failure, with null data and length 0.
                m_LinkLog.ReadedLinkPacket(f_PacketData, f_DataLength);
                m_LinkLog.ErrorState(RetCode);
            }

            // received something means only response  not request, so turn off response bit
            m_LinkState &= ~eLinkCommStates.WaitForResponse;
            return RetCode;
            
        }

        public override eGRetVal SendApplicationReqestPacket(int f_PacketType,
                                                             byte[] f_PacketData,
                                                             int f_StartPos, int f_Length)
        {
            ErrorMessage = null; // reset error
            // Null data, a non-positive length or a negative start are rejected before anything is
            // written.
            if (f_PacketData == null || f_Length <= 0 || f_StartPos < 0)
            {
                return eGRetVal.InvalidInputZeroData;
            }
            // this check is to avoid overflow
            if (f_PacketData.Length < (f_StartPos + f_Length))
            {
                return eGRetVal.InvalidInputDataMismatch;
            }

            try
            {
                Thread.Sleep(1); // let somee tiome to receive data if have some - stick in write

                //v dalsej linke PortProtocol to takisto bude zoptimalizovane - tuso to poriesim takto jednuducho
                //aby som vsade sar na tabulku pakwetov 64 znakov nedivil
                if(f_Length % 64 == 0)
                {
                    // A length that is an exact multiple of 64 goes out in two writes: all but the
                    // last 10 bytes, then a pause of m_RefreshTime, then the last 10. For 128
                    // bytes from position 0 that is bytes 0..117, then 118..127. Any other length
                    // goes out in one write.
                    if(m_LinkLog!=null)
                    {
                        m_LinkLog.SentLinkPacket(f_PacketData, f_StartPos, f_Length-10);
                    }
                    m_Port.Write(f_PacketData, f_StartPos, f_Length-10);
                    f_StartPos += f_Length-10;
                    f_Length = 10;
                    
                    Thread.Sleep(m_RefreshTime);
                }

                if (m_LinkLog != null)
                {
                    m_LinkLog.SentLinkPacket(f_PacketData, f_StartPos, f_Length);
                }
                m_Port.Write(f_PacketData, f_StartPos, f_Length);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                // set error flag
                m_LinkState |= eLinkCommStates.ConnectionLost;
                // if error occured disconnect
                m_LinkState &= ~eLinkCommStates.Connected;
                // log the error
                if (m_LinkLog != null)
                {
                    m_LinkLog.ErrorState(eGRetVal.ConnectionLost);
                }
                return eGRetVal.ConnectionLost;
            }

            // log error state
            if (m_LinkLog != null)
            {
                m_LinkLog.ErrorState(eGRetVal.AllOk);
            }
            return eGRetVal.AllOk;
        }

        public override eGRetVal SendApplicationResponsePacket(object f_Sender, int f_PacketType, byte[] f_PacketData,
                                                               int f_StartPos, int f_Length)
        {
            ErrorMessage = null;
            // works as resposnse packet in deadlock free version of the link - synchonous protocol not supported
            if (f_PacketData == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }
            if (f_StartPos < 0)
            {
                return eGRetVal.InvalidInputDataMismatch;
            }
            if (f_Length < 1)
            {
                return eGRetVal.InvalidInputNothingToSend;
            }
            // this check is to avoid overflow
            if (f_PacketData.Length < (f_StartPos + f_Length))
            {
                return eGRetVal.InvalidInputValueOutOfRange;
            }

            // Responses are never written to the port on this link. After the same argument checks
            // the data is only logged, and NotSupportedOperationParam is always returned.
            if (m_LinkLog != null)
            {
                m_LinkLog.SentLinkPacket(f_PacketData, f_StartPos, f_Length);
                m_LinkLog.ErrorState(eGRetVal.NotSupportedOperationParam);
                if (f_Sender != null)
                {
                    m_LinkLog.AdditionalInfo(f_Sender.ToString());
                }
            }

            return eGRetVal.NotSupportedOperationParam;
        }
    }
}
