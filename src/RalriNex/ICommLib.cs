using System;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Implementations hold resources that must be released, so callers dispose the object once
    /// communication ends.
    /// </summary>
    internal interface ICommLib2 : ICommLib, IDisposable
    {
        /// <summary>
        /// Receive data from fiscal printer, user has to check result and data can  via GetCashRegisterMessage (for EURO50 protocol only)
        /// </summary>
        /// <param name="f_Command">[in] Command sent to fiscal printer</param>
        /// <param name="f_Header">[in] Header of command sent to fiscal printer</param>
        /// <param name="f_Data">[out] String with received data from fiscal printer</param>
        /// <returns>Result of operation (eGRetVal)</returns>
        eGRetVal ReceiveInfo(string f_Command, string f_Header, out string f_Data);

        /// <summary>
        /// Sends f_Data under the given command and header; the returned eGRetVal has to be
        /// checked.
        /// </summary>
        eGRetVal SendCommand(string f_Command, string f_Header, string f_Data);
    }
}
