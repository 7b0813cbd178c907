using System;

namespace Telbetec.RalriNex
{
    internal enum eProtocolUID
    {
        NotSupported = 0,
        Euro50 = 0x0147,
    }

    /// <summary>
    /// Current available states of data link layer communication
    /// </summary>
    [Flags]
    internal enum eLinkCommStates
    {
        Disconnected = 0,
        Connected = 1,
        AwaitsRequest = 1 << 1,
        ResponseToSend = 1 << 2,
        WaitForResponse = 1 << 3,
        LinkPacketComplete = 1 << 4,
        ConnectionLost = 1 << 6,
        Abort = 1 << 7
    }

    /// <summary>
    /// Current available states of (all connections) communication
    /// </summary>
    [Flags]
    internal enum eAppCommStates
    {
        /// <summary>
        /// Disconnected is zero, so test it by equality; HasFlag with a zero value is always true.
        /// </summary>
        Disconnected = 0,
        Connected = 1,
        OpenTable = 1 << 1,
        OpenFunction = 1 << 2,
        OpenReceipt = 1 << 3,
        OpenOther = 1 << 4,
        /// <summary>
        /// Union of the four Open flags: 2 + 4 + 8 + 16 = 30, so a mask with it tests for any open
        /// state.
        /// </summary>
        OpenAny = 30,
        Communication = 1 << 5,
        FunctionResult = 1 << 6,
        Abort = 1 << 7
    }

    /// <summary>
    /// Data type enumeration for reading configuration data from file of EURO50 protocol
    /// </summary>
    internal enum eDataTypes
    {
        Unknown,
        String,
        ID,
        Number,
        BarCode,
        Date,
        Time,
        Bool,
        SubstituteTexts,
        ListID,
        ItemList,
        IP,
        ProgKeyNumber,
        Stock
    }

    /// <summary>
    /// State of EP communication ECR state (sometimes printer CBP state) enumeration
    /// </summary>
    internal enum eEcrState
    {
        NotConnected,
        Connected,
        TableOpen,
        ReceiptOpen,
        /// <summary>
        /// UnknownState is 0x100, one past the byte range that Abort 0xFF ends, so it cannot equal
        /// any byte-sized state.
        /// </summary>
        Abort = 0xFF,
        UnknownState = 0xFF + 1,
    }

    /// <summary>
    /// Internal logical name of warnings and errors, if possiible
    /// </summary> 
    internal enum eInternalTexts
    {
        Warning = 0x03215601,
        Error = 0x03215602
    }

    internal enum eErrorList
    {
        NotSupported,
        Euro50reply
    }
}
