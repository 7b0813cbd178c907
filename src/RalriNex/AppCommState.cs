namespace Telbetec.RalriNex
{
    /// <summary>
    /// Application communication state
    /// </summary>
    [System.Flags]
    internal enum AppCommStates
    {
        /// <summary>
        /// Default value when Telbetec lib is initialized
        /// </summary>
        Disconnected   = 0x0000,
        /// <summary>
        /// Connected to a specified link interface.
        /// </summary>
        Connected      = 0x0001,
        /// <summary>
        /// Tables s not changed from initial value.
        /// </summary>
        OpenTable      = 0x0002,
        /// <summary>
        /// Function was include in a configuration file.
        /// </summary>
        OpenFunction   = 0x0004,
        /// <summary>
        /// Receipt is in configuration file.
        /// </summary>
        OpenReceipt    = 0x0008,
        /// <summary>
        /// Any other configuration file.
        /// </summary>
        OpenOther      = 0x0010,
        /// <summary>
        /// Any configuration file.
        /// </summary>
        OpenAny        = 0x001E,
        /// <summary>
        /// Value representing a communication active.
        /// </summary>
        Communication  = 0x0020,
        /// <summary>
        /// Result of mp_Function() was collected.
        /// </summary>
        FunctionResult = 0x0040,
        /// <summary>
        /// Communication was aborted by abort function.
        /// </summary>
        Abort          = 0x0080
    };

}//namespace
