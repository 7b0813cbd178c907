/*
 * Holds the link-layer state flags and two logging contracts: a byte and text converter, and a
 * packet log for read and sent packets, errors and notes.
 */
using System;
using Telbetec.RalriNex.LinkComm;
using Telbetec.Utils;

namespace Telbetec.RalriNex {
  /// <summary>
  /// The flags use bits 0–4, 6 and 7, and bit 5 is unused: Connected | WaitForResponse is 9.
  /// Disconnected is 0, so HasFlag(Disconnected) is true for every value.
  /// </summary>
  [Flags]
  internal enum LinkCommStates {
    Disconnected        = 0,
    Connected           = (1 << 0),
    AwaitsRequest       = (1 << 1),
    ResponseToSend      = (1 << 2),
    WaitForResponse     = (1 << 3),
    LinkPacketComplete  = (1 << 4),
    ConnectionLost      = (1 << 6),
    Abort               = (1 << 7),
  }

  internal enum LinkStateInfoTypes {
    IsConnected = 0,
  }

  internal interface ITextBinConvert {
    eGRetVal BinToStr(byte[] f_Input, out string f_Output);
    eGRetVal BinToStr(byte[] f_Input, int f_Start, int f_Len, out string f_Output);
    eGRetVal BinArrayToStr(byte[] f_Input, out string f_Output);
    eGRetVal StrToBinArray(string f_Input, out byte[] f_Output);
  }

  internal interface ITextAppPacketLog {
    void ReadedLinkPacket(byte[] f_Data, int f_DataLength);
    void SentLinkPacket(byte[] f_Data, int f_DataStart, int f_DataLength);
    void ErrorState(eGRetVal f_GlobalErrorType);
    void AdditionalInfo(string f_AddDeription);
    void SetDataConvertor(ITextBinConvert f_DataConvertor);
    string GetCurrentConfig();
  }
}
