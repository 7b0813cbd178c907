/*
 * Declares a byte-level link contract: connect, disconnect, an abort call paired with a call that
 * clears its flag, packet send, timed receive and named string settings, each reporting eGRetVal.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using Telbetec.RalriNex;

namespace Telbetec.RalriNex.LinkComm {
  internal interface ILinkStrComm : IDisposable {
    eGRetVal Connect();
    eGRetVal Disconnect();

    eGRetVal Abort();
    eGRetVal RemoveAbortFlag();

    eGRetVal Send(byte[] f_PacketData);
    eGRetVal Receive(out byte[] f_PacketData, int f_ApplicationTimeOut);
    eGRetVal GetConfigValue(string f_Name, out string f_Value);
    eGRetVal SetConfigValue(string f_Name, string f_Value);

    string ErrorMessage { get; }
    bool IsConnected { get; }
    int Readed { get; }
  }
}
