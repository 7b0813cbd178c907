using System;
using System.Runtime.InteropServices;

namespace Telbetec.RalriNex
{
	/* Description of class CCommLib
	 * 
	 * This class is the basic class of the Communication library and provides all 
	 * functions to 
	 * - read data from an ECR device and to 
	 * - store data to an ECR device. 
	 * 
	 * The exact set of functions that are available are depending on the type of the ECR.
	 */
	/// <summary>
	/// This interface defines all methods to receive data from the Electronic cash register and to 
	/// store data from this register. This class is a COM wrapper for the ECR Device API.
	/// </summary>
	[ClassInterface( ClassInterfaceType.None )]
	[ComVisible( true ), Guid( "7EAA3E8B-B7BD-338A-B5F2-7BC820D5A04A" ) ]
	public sealed class CCommLib : ICommLib, IDisposable {
      /******************************  class  variables ******************************/
      /* The parameter variables to hold the supported protocol versions */
      internal const int s_MIN_CONFIG_VERSION = 13;
      /// <summary>
      /// Minimum and maximum are equal, so the range they describe holds the single version 13.
      /// </summary>
      internal const int s_MAX_CONFIG_VERSION = 13;

      /* The Communication class to access the ECR device depending on the country, the ECR type and its protocol version */
      private ApplicationProtocol m_AppProtocol;
      /* The core of this Communication library to handle all common methods. This is independent to the ECR type and country */
      private readonly CashRegister m_CashRegister;
      /* This is the list of all supported instances of the Communication class. */
      private readonly ProtocolList m_ProtocolList;
      /* This is the current interface for the call logging */
      private ICallInterfaceLog m_Log;

      /// <summary>
      /// Set by Initialize in upper case and used for the error texts.
      /// </summary>
      private string countryCode;

      /// <summary>
      /// This is static, so it is shared by all CCommLib instances and set by whichever parse ran
      /// last.
      /// </summary>
      private static DateTime configurationDateTime = DateTime.MinValue;
      internal static DateTime ConfigurationBuildDate {
        // Only the date part is exposed. It stays DateTime.MinValue.Date until a protocol file has
        // been parsed successfully.
        get { return configurationDateTime.Date; }
      }

      /// <summary>
      /// Fallback chain: if the protocol list or protocol name cannot be read, the raw EcrType is
      /// returned. If the capability list or definition cannot be read, or it has no "ecr_name",
      /// the unique name from the protocol list is returned. Only a full success returns ecr_name.
      /// A fresh ProtocolList is built, so no instance state is touched.
      /// </summary>
      internal static string GetEcrName( IDeviceInfo f_DeviceInfo ) {
        string uniqueUK;
        ProtocolList protocols = new ProtocolList();
        if( eGRetVal.AllOk != protocols.Initialize( f_DeviceInfo.Country ) ) {
          return f_DeviceInfo.EcrType;
        }
        // The unique ID returned here is not used; only the name is kept.
        if( eGRetVal.AllOk != protocols.GetProtocolName( f_DeviceInfo.EcrType, out eCashRegisterUID ctuid, out uniqueUK ) ) {
          return f_DeviceInfo.EcrType;
        }
        CashRegCapabilities versions = new CashRegCapabilities();
        // When the capability list cannot be opened, the nested steps are skipped and the unique
        // name is returned.
        if( eGRetVal.AllOk == versions.OpenCashRegisterList( f_DeviceInfo.Country, f_DeviceInfo.EcrType ) ) {
          if( eGRetVal.AllOk != versions.GetValue( f_DeviceInfo.VersionLoadStr, out string verStr ) ) {
            return uniqueUK;
          }
          if( eGRetVal.AllOk != versions.OpenCashRegisterDefinition( verStr, f_DeviceInfo ) ) {
            return uniqueUK;
          }
          if( eGRetVal.AllOk == versions.GetValue( "ecr_name", out string ecrName ) ) {
            return ecrName;
          }
        }

        return uniqueUK;
      }

        /// <summary>
        /// The standard constructor for the class CCommLib
        /// </summary>
        public CCommLib() {
			// The protocol stays null until SetActiveCashRegister succeeds. Until then every ECR
			// call returns EcrNotInitialised.
			m_AppProtocol = null;
			m_CashRegister = new CashRegister();
			m_ProtocolList = new ProtocolList();
		}

		/// <summary>
		/// The destructor of the class CCommLib
		/// </summary>
		public void Dispose() {
			// The order is abort any running transfer, close the table, disconnect, then dispose.
			// This is the same order SetActiveCashRegister uses. The status results are ignored. A
			// second Dispose call skips this block because m_AppProtocol is null by then, but
			// still reaches m_CashRegister.Dispose again.
			if( m_AppProtocol != null ) {
				/* Close all pending communication channels to the real ECR */
				m_AppProtocol.Abort();
				m_AppProtocol.CloseTable();
				m_AppProtocol.Disconnect();
				m_AppProtocol.Dispose();
			}
			bool doCashRegDispose = ( m_CashRegister != null );
			m_AppProtocol = null;

			/* Dispose the core of this library */
			if( doCashRegDispose ) {
				m_CashRegister.Dispose();
			}
		}

		#region Internal functions
		/// <summary>
		/// This will activate the new call log for the API calls.
		/// </summary>
		/// <param name="f_CallLog">The new call logging interface (can be NULL to deactivate the logging)</param>
		internal void SetAppCallLog( ICallInterfaceLog f_CallLog ) {
			m_Log = f_CallLog;
		}

		/// <summary>
		/// Internal functions to keep all call logging instance in one place. In addition all error
		/// handling could be discovered for all API functions.
		/// </summary>
		/// <param name="f_FunctionName">The name of the function currently called</param>
		/// <param name="f_Params">The function parameter list</param>
		private void EnterFunction( string f_FunctionName, params string[] f_Params ) {
			// m_Log may be null at any time (SetAppCallLog or a call_log setting), so every log
			// call is guarded. All LeaveFunction overloads return their input, so callers can
			// write "return LeaveFunction(...)".
			if( m_Log != null ) m_Log.EnterFunction( f_FunctionName, f_Params );
		}

		/// <summary>
		/// A call with a single eGRetVal binds to this overload rather than the params overload
		/// below, because C# prefers the normal form over the expanded one. Removing it would route
		/// those calls through the other m_Log.LeaveFunction.
		/// </summary>
		private eGRetVal LeaveFunction( eGRetVal f_GlobalErrorType ) {
			if( m_Log != null ) m_Log.LeaveFunction( f_GlobalErrorType.ToString() );
			return f_GlobalErrorType;
		}

		private eErrLevel LeaveFunction( eErrLevel f_ErrorLevel ) {
			if( m_Log != null ) m_Log.LeaveFunction( f_ErrorLevel.ToString() );
			return f_ErrorLevel;
		}

		private eErrTypes LeaveFunction( eErrTypes f_ErrorLevel ) {
			if( m_Log != null ) m_Log.LeaveFunction( f_ErrorLevel.ToString() );
			return f_ErrorLevel;
		}

		/// <summary>
		/// The extra strings are out values of the call, such as received data or names, and they
		/// are logged next to the status.
		/// </summary>
		private eGRetVal LeaveFunction( eGRetVal f_GlobalErrorType, params string[] f_Params ) {
			if( m_Log != null ) {
				m_Log.LeaveFunction( f_GlobalErrorType, f_Params );
			}
			return f_GlobalErrorType;
		}

		/// <summary>
		/// Logs the result and the status as a pair, but only the result is returned. The status
		/// exists for the log alone.
		/// </summary>
		private bool LeaveFunction( bool f_ReturnValue, eGRetVal f_GlobalErrorType ) {
			if( m_Log != null ) {
				string[] result = { f_ReturnValue.ToString(), f_GlobalErrorType.ToString() };
				m_Log.LeaveFunction( result );
			}
			return f_ReturnValue;
		}

		private int LeaveFunction( int f_ReturnValue, eGRetVal f_GlobalErrorType ) {
			if( m_Log != null ) {
				string[] result = { f_ReturnValue.ToString(), f_GlobalErrorType.ToString() };
				m_Log.LeaveFunction( result );
			}
			return f_ReturnValue;
		}

		/// <summary>
		/// Used where only a count is available, so no status is logged with it.
		/// </summary>
		private int LeaveFunction( int f_ReturnValue ) {
			if( m_Log != null ) {
				string[] result = { f_ReturnValue.ToString() };
				m_Log.LeaveFunction( result );
			}
			return f_ReturnValue;
		}

		private EcrState LeaveFunction( EcrState f_ReturnValue ) {
			if( m_Log != null ) {
				// The prefix keeps state values apart from status names in the log.
				string[] result = { "EcrState." + f_ReturnValue.ToString() };
				m_Log.LeaveFunction( result );
			}
			return f_ReturnValue;
		}

		/// <summary>
		/// Common check for all functions
		/// </summary>
		/// <returns>If function execution is allowed: eGRetVal.AllOk else all other</returns>
		private eGRetVal EnterOperationFunctions() {
			// Only NotConnected lets a call proceed. Any open connection, table, receipt or a
			// pending Abort reports CommunicationInProgress. An EcrState value not listed here
			// yields UnknownError, so a new state must be added to this switch.
			if( m_AppProtocol == null ) return eGRetVal.EcrNotInitialised;
			switch( m_AppProtocol.GetState() ) {
				case EcrState.NotConnected:
					return eGRetVal.AllOk;
				case EcrState.TableOpen:
				case EcrState.Connected:
				case EcrState.ReceiptOpen:
				case EcrState.Abort:
					return eGRetVal.CommunicationInProgress;
				default:
					return eGRetVal.UnknownError;
			}
		}
		#endregion

		#region Exported interface C#
		/// <summary>
		/// This will initialize the communication library but is mandatory to be called later than
		/// any protocol definition file access. Normally the first file called in the protocol
		/// definition file set is the communication library definition file (CfgLibDefFile.cfg)
		/// and its reference points to the CCTalk.def.ini file. 
		/// In that file is a version number of the minimum protocol version definition files the
		/// library expects.
		/// </summary>
		/// <param name="f_CntrCode">
		/// The current country code for the library to load depending its messages. The list of
		/// supported country codes depends on the used protocol definition files. The library
		/// definition file should provide a context of supported ECR combinations but typically
		/// it lists all supported country codings.
		/// </param>
		public eGRetVal Initialize( string f_CntrCode ) {
			EnterFunction( "Initialize", f_CntrCode );
			// This check has to come before ToUpper, which would throw on null.
			if( String.IsNullOrEmpty( f_CntrCode ) ) {
				return LeaveFunction( eGRetVal.InvalidInputZeroData );
			}

			eGRetVal retVal = eGRetVal.AllOk;
			// The state check only applies once a protocol exists. Without one, Initialize always
			// proceeds. With one, it proceeds only while the ECR is NotConnected. The active
			// protocol is kept across a re-initialization.
			if( m_AppProtocol != null ) {
				retVal = EnterOperationFunctions();
			}
			// Upper-casing here means ProtocolList, CashRegister and GetErrorText all see the same
			// form of the code, whatever case the caller used.
			f_CntrCode = f_CntrCode.ToUpper();

			/* Check if there is a need to initialize the communication library */
			if( eGRetVal.AllOk == retVal ) {
				// SetCountry and countryCode are updated even when m_ProtocolList.Initialize
				// fails. The failure is still returned to the caller.
				retVal = m_ProtocolList.Initialize( f_CntrCode );
				m_CashRegister.SetCountry( f_CntrCode );
				countryCode = f_CntrCode;
			}
			return LeaveFunction( retVal );
		}
		#endregion

		#region Internal Functions
		/// <summary>
		/// This function is a mandatory call to determine from the ECR Communication library
		/// the number of supported ECR types for the current country.
		/// </summary>
		/// <returns>Number of supported ECR types for the current language settings</returns>
		public int GetCashRegisterCount() {
			EnterFunction( "GetCashRegisterCount" );
			// Always logged as AllOk. The count comes from the list loaded by Initialize.
			return LeaveFunction( m_ProtocolList.GetProtocolCount(), eGRetVal.AllOk );
		}

        internal static bool SetDateAndTimeOfBuildFromProtocolFile(string[] cfgVersionData) {
            string date = null;
            string time = null;            
            // Every entry is tested against both prefixes. A null array or a null entry throws
            // here, before any parse is tried.
            foreach (string item in cfgVersionData) {
                if (item.StartsWith("Date=")) {
                    // Spaces are stripped only from the date, so a value written as "d. M. yyyy"
                    // still fits "d.M.yyyy". The time is taken as is, so a space after "Time="
                    // makes the parse fail. If a key appears more than once, the last occurrence
                    // wins.
                    date = item.Remove(0, "Date=".Length).Replace(" ", string.Empty);
                }
                if (item.StartsWith("Time=")) {
                    time = item.Remove(0, "Time=".Length);
                }
            }

            // TryParseExact overwrites the static configurationDateTime on every call. A failed
            // parse leaves it at DateTime.MinValue, not at the previous value. Both parts are
            // needed: if either "Date=" or "Time=" is missing, the null part concatenates as
            // empty, giving "date " or " time", which matches neither format and fails. Day and
            // month may have one or two digits in the first format. The time must be exactly
            // two-digit HH:mm:ss.
            return DateTime.TryParseExact(date + " " + time, allowedDateTimeFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out configurationDateTime);
        }

        private static readonly string[] allowedDateTimeFormats = new string[] { "d.M.yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss" };

        /// <summary>
        /// This function selects an ECR type from the list of available types.
        /// </summary>
        /// <param name="f_Position">
        /// The position of the ECR type name in the list of ECR types for this country
        /// (the list provided by CCommLib.GetCashRegisterCount())
        /// </param>
        /// <param name="f_UniqueID">The unique ID for the country's ECR type builder file name</param>
        /// <param name="f_Name">Name of the ECR with the specified position</param>
        /// <returns></returns>
        public eGRetVal GetCashRegisterName(int f_Position, out eCashRegisterUID f_UniqueID, out string f_Name) {
			EnterFunction( "GetCashRegisterName", f_Position.ToString() );
			// The position refers to the list counted by GetCashRegisterCount. Both out values are
			// logged with the status.
			eGRetVal retVal = m_ProtocolList.GetProtocolName( f_Position, out f_UniqueID, out f_Name );
			return LeaveFunction( retVal, f_UniqueID.ToString(), f_Name );
		}

		/// <summary>
		/// This function should be called prior to any communication with the ECR device to set the
		/// required type of connection.
		/// </summary>
		/// <param name="f_UniqueID">The unique selector ID of the ECR type(the list <see>GetCashRegisterName</see>)</param>
		/// <returns></returns>
		public eGRetVal SetActiveCashRegister( eCashRegisterUID f_UniqueID ) {
			EnterFunction( "SetActiveCashRegister", f_UniqueID.ToString() );
			string protocol;
			ProtocolUid ecrID;
			try {
				// The lookup runs before the current protocol is torn down. An unknown or invalid
				// ID therefore leaves the active ECR protocol in place. Any exception from the
				// lookup is reported as InvalidInputDataType, whatever its cause.
				ecrID = m_ProtocolList.GetAppProtocolID( f_UniqueID, out protocol );
			}
			catch {
				return LeaveFunction( eGRetVal.InvalidInputDataType );
			}
			// Unlike Initialize, there is no EnterOperationFunctions check here. A connection,
			// open table or open receipt on the previous protocol is aborted and closed without
			// warning. The teardown order matches Dispose.
			if( m_AppProtocol != null ) {
				/* Close all pending communication channels of the previous ECR protocol */
				m_AppProtocol.Abort();
				m_AppProtocol.CloseTable();
				m_AppProtocol.Disconnect();
				m_AppProtocol.Dispose();
				// Clearing the field first means that if GenerateAppProtocol throws before writing
				// its out value, the field is null instead of pointing at a disposed protocol.
				m_AppProtocol = null;
			}
			eGRetVal retVal = m_CashRegister.GenerateAppProtocol( ecrID, protocol, out m_AppProtocol );
			return LeaveFunction( retVal );
		}

		/// <summary>
		/// Get the current configuration value of the library. Call GetConfigValue("CONFIG_LIST",
		/// configValue) to get all available configuration options.
		/// </summary>
		/// <param name="f_Name">The name of the configuration value to be read</param>
		/// <param name="f_Value">The current value of the requested configuration variable</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetConfigValue( string f_Name, out string f_Value ) {
			EnterFunction( "GetConfigValue", f_Name );
			// The out value must be set before the early return.
			if( String.IsNullOrEmpty( f_Name ) ) {
				f_Value = null;
				return LeaveFunction( eGRetVal.InvalidInputZeroData );
			}
			// Names are case-insensitive. "call_log" is answered locally and never forwarded to
			// CashRegister. Without a log it returns a null value with AllOk.
			f_Name = f_Name.ToLower();

			eGRetVal retVal;
			if( f_Name == "call_log" ) {
				if( m_Log == null ) {
					f_Value = null;
				}
				else {
					f_Value = m_Log.GetCurrentConfig();
				}
				retVal = eGRetVal.AllOk;
			}
			else {
				retVal = m_CashRegister.GetConfigValue( f_Name, out f_Value );
			}
			return LeaveFunction( retVal, f_Value );
		}

		/// <summary>
		/// This function resets the config value table to the default settings
		/// </summary>
		/// <returns>Operation execution status</returns>
		public eGRetVal ResetConfigValues() {
			EnterFunction( "ResetConfigValues" );
			eGRetVal retVal = m_CashRegister.ResetConfigValues();
			return LeaveFunction( retVal );
		}

		/// <summary>
		/// This function configures the communication library to adapt to the hardware capabilities
		/// (COM settings), the software capabilities (timeouts etc.) or the application capabilities
		/// (log settings etc.).
		/// </summary>
		/// <param name="f_Name">
		/// The name of the configuration value to be set. This parameter is released to make
		/// adaptation to future library versions easier.
		/// </param>
		/// <param name="f_Value">
		/// The new wanted value of the specified configuration value
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal SetConfigValue( string f_Name, string f_Value ) {
			EnterFunction( "SetConfigValue", f_Name, f_Value );
			if( String.IsNullOrEmpty( f_Name ) ) {
				return LeaveFunction( eGRetVal.InvalidInputZeroData );
			}
			f_Name = f_Name.ToLower();

			eGRetVal retVal;
			if( f_Name == "call_log" ) {
				// m_Log is replaced with whatever GenerateLogClass returns, even when retVal
				// reports a failure. EnterFunction above went to the old log; the LeaveFunction
				// below goes to the new one, or to none if the result is null.
				m_Log = GeneralLog.GenerateLogClass( f_Value, out retVal );
			}
			else {
				retVal = m_CashRegister.SetConfigValue( f_Name, f_Value );
			}
			return LeaveFunction( retVal );
		}
		#endregion

		#region Exported functions for general ECR communication 
		/// <summary>
		/// This function is a mandatory call to start the communication to the real ECR device.
		/// </summary>
		/// <param name="f_Name">
		/// The user ID to log on to the ECR device is only relevant, when the communication library needs
		/// this information. Some ECR types define users with read only privileges and the write
		/// privileges then are only available to get this provided by this function. In general
		/// it is better to call this function always with a user ID to the ECR. The communication
		/// library will decide by its own, if the ID is required or allowed. All CCommLib functions
		/// are valid, when this parameter is 0 or NULL.
		/// </param>
		/// <param name="f_Password">
		/// Attach the representation a password mandatory only for write privileges or a few ECR
		/// types always relevant to get a successful connection. Attach NULL to get a read
		/// privileged access for a few number of ECR types. () must be attached to this parameter,
		/// when the communication library not needs this information. All other PChar values are
		/// interpreted as NULL terminated strings and are attached. Additional restrictions could
		/// arise from different ECR protocol versions.
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal Connect( string f_Name, string f_Password ) {
			// Only the user name is passed to the call log; the password never reaches it.
			EnterFunction( "Connect", f_Name );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			else {
				return LeaveFunction( m_AppProtocol.Connect( f_Name, f_Password ) );
			}
		}

		/// <summary>
		/// This function can be used to close the communication to the ECR device prior to working
		/// with the current communication port for any other instance of this program. Alternatively
		/// the local procedures can all close the ECR communication channel.
		/// </summary>
		/// <returns></returns>
		public eGRetVal Disconnect() {
			EnterFunction( "Disconnect" );
			if( m_AppProtocol == null ) return LeaveFunction( eGRetVal.EcrNotInitialised );
			return LeaveFunction( m_AppProtocol.Disconnect() );
		}

		/// <summary>
		/// This function can be used in special situations when the connection to the ECR device
		/// takes to long to break the communication.
		/// The communication channel will be closed in a situation when the ECR is in an undefined
		/// communication state until that time. It is up to the user of the communication library
		/// for the next ECR connection to re establish the ECR in a defined state by a special graphical
		/// look at the ECR display or by restarting it resetting all ECR internal software variables.
		/// This command is especially important for larger download or upload jobs of the communication
		/// library, but also could be used in situations e.g. the call
		/// <see>ReceiveDeviceInfo( 'DI' @ ':' @ '*', szRcvData ) is concerned, the ECR has stopped
		/// its communication in the middle of the processing. The communication library has no
		/// mechanism to find out that it was an error the communication embedded in to format the
		/// previous response until the next command is send. Only user interaction can give a hint
		/// about this situation.
		/// </summary>
		/// <returns></returns>
		public eGRetVal Abort() {
			EnterFunction( "Abort" );
			if( m_AppProtocol == null ) return LeaveFunction( eGRetVal.EcrNotInitialised );
			return LeaveFunction( m_AppProtocol.Abort() );
		}

		/// <summary>
		/// Requests device information from the ECR for the given header.
		/// </summary>
		/// <param name="f_Header">The header of the device information request</param>
		/// <param name="f_ReceivedData">The data received from the ECR</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal ReceiveDeviceInfo( string f_Header, out string f_ReceivedData ) {
			EnterFunction( "ReceiveDeviceInfo", f_Header );
			// Preset so the caller gets null when no protocol is active.
			f_ReceivedData = null;
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			return LeaveFunction( m_AppProtocol.ReceiveDeviceInfo( f_Header, out f_ReceivedData ), f_ReceivedData );
		}

		/// <summary>
		/// Gets a single property of the device information.
		/// </summary>
		/// <param name="f_PropertyName">Specify the value name to be retrieved</param>
		/// <param name="f_PropertyValue">The value of the requested property</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetDeviceInfo( string f_PropertyName, out string f_PropertyValue ) {
			EnterFunction( "GetDeviceInfo", f_PropertyName );
			f_PropertyValue = null;
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			// The missing-protocol check comes first, so an uninitialised library reports
			// EcrNotInitialised even for an empty name.
			if( String.IsNullOrEmpty( f_PropertyName ) ) {
				return LeaveFunction( eGRetVal.InvalidInputZeroData );
			}
			// Lower-cased with the invariant culture, so the property names can be given in any
			// case.
			eGRetVal retVal = m_AppProtocol.GetDeviceInfo( f_PropertyName.ToLowerInvariant(), out f_PropertyValue );
			return LeaveFunction( retVal, f_PropertyValue );
		}

		/// <summary>
		/// Checks whether the active ECR supports the specified table.
		/// </summary>
		/// <param name="f_TableName">The name of the table</param>
		/// <returns>Supported YES / FALSE</returns>
		public bool IsTableSupported( string f_TableName ) {
			EnterFunction( "IsTableSupported", f_TableName );
			if( m_AppProtocol == null ) {
				return LeaveFunction( false, eGRetVal.EcrNotInitialised );
			}
			// The table name is passed in the caller's case, unlike OpenTable, which upper-cases
			// it.
			return LeaveFunction( m_AppProtocol.IsTableSupported( f_TableName ), eGRetVal.AllOk );
		}

		/// <summary>
		/// This function is a mandatory call to start the communication to the ECR device for a
		/// table (UPLOAD or DOWNLOAD). The communication library checks the specified name of table
		/// to be uploaded. The default behaviour is to activate the write table in the download case.
		/// With the function
		/// <see>SetTableParam</see> the read-only mode can be activated.
		/// If the required table is read only the <see>SetRecord</see> function could also be accessed.
		/// </summary>
		/// <param name="f_TableName">
		/// Specify the meta data name of the required table. The
		/// <see>GetRecord</see> and other record handling functions use specified table internally.
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal OpenTable( string f_TableName ) {
			// Any exception from the protocol, including one in the logging, is returned as
			// UnknownError instead of reaching the COM caller.
			try {
				EnterFunction( "OpenTable", f_TableName );
				if( m_AppProtocol == null ) {
					return LeaveFunction( eGRetVal.EcrNotInitialised );
				}
				// A null table name is handed to the protocol as is. Other names are upper-cased.
				if( f_TableName != null ) {
					f_TableName = f_TableName.ToUpper();
				}
				return LeaveFunction( m_AppProtocol.OpenTable( f_TableName ) );
			}
			catch {
				return LeaveFunction( eGRetVal.UnknownError );
			}
		}

		/// <summary>
		/// This function is to be called to open a text table, before a new login has been stated
		/// with <see>Connect</see>. The command text could consists of the definition of the table
		/// parameter, identifier arguments etc. An example is
		/// <example>
		/// 'MODE' @ cm_SEP @ 'READ_RECEIPT_TEXT'<br></br>
		/// @ cm_SEPNEXT @ 'TYPE' @ cm_SEP @ 'TAX_SHOW_100'<br></br>
		/// Or <br></br>
		/// 'MODE' @ cm_SEP @ 'READ_RECEIPT_TEXT'<br></br>
		/// @ cm_SEPNEXT @ 'TYPE' @ cm_SEP @ 'LOGO_TOP'<br></br>
		/// @ cm_SEPIDNEXT @ 'ID' @ cm_SEP @ 0x33331<br></br>
		/// </example>
		/// </summary>
		/// <param name="f_Name">This is the name of the parameter to be set</param>
		/// <param name="f_Value">This is the value of the parameter to be set</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal SetTableParam( string f_Name, string f_Value ) {
			// Name and value of the table parameter are not written to the call log.
			EnterFunction( "SetTableParam" );
			if( m_AppProtocol == null ) return LeaveFunction( eGRetVal.EcrNotInitialised );
			return LeaveFunction( m_AppProtocol.SetTableParam( f_Name, f_Value ) );
		}

		/// <summary>
		/// This function is a mandatory call to stop the table upload or download. Another way of
		/// leaving the table upload and download state is a call of the function
		/// <see>FlushRecords()</see>.
		/// </summary>
		/// <returns>Operation execution status</returns>
		public eGRetVal CloseTable() {
			EnterFunction( "CloseTable" );
			if( m_AppProtocol == null ) return LeaveFunction( eGRetVal.EcrNotInitialised );
			return LeaveFunction( m_AppProtocol.CloseTable() );
		}

		/// <summary>
		/// This function is optional to stop and close the table data settings. This function is
		/// only valid on table download state. This command sends the UDT command to the ECR.
		/// </summary>
		/// <returns>Operation execution status</returns>
		public eGRetVal FlushRecords() {
			EnterFunction( "FlushRecords" );
			if( m_AppProtocol == null ) return LeaveFunction( eGRetVal.EcrNotInitialised );
			return LeaveFunction( m_AppProtocol.FlushRecords() );
		}

		/// <summary>
		/// Clear the complete table in the ECR.
		/// The ECR is constrained in its flexibility to the hardware and software capabilities of
		/// the ECR type. The relevant restrictions in the internal memory are to ensure the proper
		/// working of the ECR. The function 'ClearTable' for the general table cannot clear every
		/// of those tables. Examples for such tables are the settings tables, their parameter are
		/// constant one way or another on the ECR type. The command will be accepted and the table
		/// will become cleared but not changed in the ECR settings. The TAT (Tax Authority Table)
		/// is another example for a not clearable table.
		/// 
		/// Common table names use the meta data: TMPTAHEAD, TMPTA, TCPTHEAD, TCPT, TMPTAEXT,
		/// TMPTAHEADEXT 
		/// </summary>
		/// <param name="f_TableName">
		/// Specify the name of the table to be cleared. 
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal ClearTable( string f_TableName ) {
			EnterFunction( "ClearTable", f_TableName );
			if( m_AppProtocol == null ) return LeaveFunction( eGRetVal.EcrNotInitialised );
			return LeaveFunction( m_AppProtocol.ClearTable( f_TableName ) );
		}

		/// <summary>
		/// This function can be used to request specific information from the open table (after
		/// calling OpenTable() ). To get the maximum size of a buffer for any record use the next
		/// command: <para>GetTableInfo( "MAX_RECORD_ID", szPropBuff );</para>
		/// The commands before a connection to the ECR devices has been established are also valid
		/// for the first time communication. The header received from the ECR could also be used to
		/// get the format settings for the table transmission.
		/// </summary>
		/// <param name="f_PropertyName">Specify the value name to be retrieved</param>
		/// <param name="f_PropertyValue">
		/// The value with the attached data or "\0" on not supported requested
		/// values or INVALID_PARAM return
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetTableInfo( string f_PropertyName, out string f_PropertyValue ) {
			EnterFunction( "GetTableInfo", f_PropertyName );
			f_PropertyValue = null;
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			if( String.IsNullOrEmpty( f_PropertyName ) ) {
				return LeaveFunction( eGRetVal.InvalidInputZeroData );
			}
			// Lower-cased before lookup, so the property names can be given in any case.
			eGRetVal retVal = m_AppProtocol.GetTableInfo( f_PropertyName.ToLower(), out f_PropertyValue );
			return LeaveFunction( retVal, f_PropertyValue );
		}

		/// <summary>
		/// Gets the header of the current table in upper case.
		/// </summary>
		/// <param name="f_Header">The table header</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetHeader( out string f_Header ) {
			EnterFunction( "GetHeader" );
			eGRetVal retVal = eGRetVal.EcrNotInitialised;
			if( m_AppProtocol == null ) {
				f_Header = null;
			}
			else {
				retVal = m_AppProtocol.GetHeader( out f_Header );
			}
			// The header is upper-cased on the way out, but SetHeader lower-cases it on the way
			// in. A value read back is therefore not in the case it was set in.
			if( f_Header != null ) {
				f_Header = f_Header.ToUpper();
			}
			return LeaveFunction( retVal, f_Header );
		}

		/// <summary>
		/// Sets the header of the current table.
		/// </summary>
		/// <param name="f_Header">The table header</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal SetHeader( string f_Header ) {
			// SetHeader is the only ECR call here that does not go through the call log.
			if( m_AppProtocol == null ) {
				return eGRetVal.EcrNotInitialised;
			}
			// Null is passed through unchanged to the protocol.
			if( f_Header != null ) {
				f_Header = f_Header.ToLower();
			}
			return m_AppProtocol.SetHeader( f_Header );
		}

		/// <summary>
		/// This function will upload and clear the actual table activities on the ECR (only for
		/// tables of type UPLOAD_DELETE). Especially in the download case of the table data also
		/// other not documented settings of the ECR are cleared. Their restart values remain, but
		/// their actual settings are changeable by the client.
		/// </summary>
		/// <param name="f_LowerRecordIndex">Lower table index for the action</param>
		/// <param name="f_UpperRecordIndex">Upper table index for the action</param>
		/// <param name="f_DeleteMode">Type of the wanted clear operation</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal ClearRecords( string f_LowerRecordIndex, string f_UpperRecordIndex, eClearRecord f_DeleteMode ) {
			// The delete mode is appended to the logged function name, for example "ClearRecords:"
			// followed by the mode name.
			EnterFunction( "ClearRecords:" + f_DeleteMode.ToString(), f_LowerRecordIndex, f_UpperRecordIndex );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			return LeaveFunction( m_AppProtocol.ClearRecords( f_LowerRecordIndex, f_UpperRecordIndex, f_DeleteMode ) );
		}

		/// <summary>
		/// Get the expected numbers of records to be downloaded to the ECR
		/// </summary>
		/// <returns>>= 0 -The expected numbers of records to be downloaded to the ECR;<br></br>
		/// -1 - Not determinated</returns>
		public int GetRecordCount() {
			EnterFunction( "GetRecordCount" );
			if( m_AppProtocol == null ) {
				// -1 is the "not determined" value; a valid count is 0 or more.
				return LeaveFunction( -1, eGRetVal.EcrNotInitialised );
			}
			// Only the count is logged here, with no status.
			return LeaveFunction( m_AppProtocol.GetRecordCount() );
		}

		/// <summary>
		/// This function has to be called prior to <see>GetFirstRecord</see> when it is for a upload
		/// criterion. All contents that should be upload should be in the same criterion to ensure
		/// correct file generation for the service application.
		/// </summary>
		/// <param name="f_LowerIndex">Lower index of the upload range</param>
		/// <param name="f_UpperIndex">Upper index of the upload range</param>
		/// <param name="f_NonZeroSale">
		/// If not 0 the filter criterion is #DEPT or #PLU must not be 0 for 
		/// selected records.
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal SetFilter( string f_LowerIndex, string f_UpperIndex, bool f_NonZeroSale ) {
			// The filter flag is encoded in the logged function name instead of in the parameter
			// list.
			if( f_NonZeroSale )
				EnterFunction( "SetFilterNZ", f_LowerIndex, f_UpperIndex );
			else
				EnterFunction( "SetFilterAll", f_LowerIndex, f_UpperIndex );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			return LeaveFunction( m_AppProtocol.SetFilter( f_LowerIndex, f_UpperIndex, f_NonZeroSale ) );
		}

		/// <summary>
		/// This function has to be called prior <see>GetNextRecord</see> to retrieve the first record
		/// of the table upload. Further calls of <see>GetNextRecord</see> return the following
		/// records until there are no more records available.
		///  eGRetVal.EndOfTable as the return value of <see>GetNextRecord</see> is to be
		/// interpreted as the end of table upload.
		/// The records are returned as one formatted data string in the current language format
		/// settings. Until 1.1.200 the format of the received string CANNOT be specified by the
		/// user. Each ECR table structure is specified as its default internal format in its meta
		/// data specification (see the different ECR external table formats). The details of the
		/// formatting of this string are found in the document to the corrs. ECR.
		/// Especially it is not excluded, that there are character separators[,.&amp;/;;&lt;&gt;() etc.] in this string. It is necessary in the returned string
		/// additional parsing for a successful interpretation of the string.
		/// </summary>
		/// <param name="f_RecordIndex">Index of the last read record. Empty string on return error.</param>
		/// <param name="f_RecordData">
		/// The record buffer with the formatted date of the record read. Empty string on return error.
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetFirstRecord( out string f_RecordIndex, out string f_RecordData ) {
			EnterFunction( "GetFirstRecord" );
			// The status defaults to EcrNotInitialised. Both out values are null on that path.
			eGRetVal retVal = eGRetVal.EcrNotInitialised;
			if( m_AppProtocol == null ) {
				f_RecordData = null;
				f_RecordIndex = null;
			}
			else {
				retVal = m_AppProtocol.GetFirstRecord( out f_RecordIndex, out f_RecordData );
			}
			return LeaveFunction( retVal, f_RecordIndex, f_RecordData );
		}

		/// <summary>
		/// Call this function after <see>GetFirstRecord</see> to get additional records of the
		/// current table (UPLOAD). This function returns the information of the ECR transaction
		/// record or end of table if there's no more record. This function could be called many
		/// times after filter setup by <see>GetRecord</see> and if <see>ClearRecords</see> isn't
		/// invoked. In another words you can select one table and process all it's records finely,
		/// after that invoke <see>SetFilter</see> to select other table, then the first call to
		/// <see>GetFirstRecord</see> automatically returns the first record in the second table.
		/// </summary>
		/// <remarks>
		/// If this function is called without call of <see>GetFirstRecord</see> it is the same as
		/// call <see>GetFirstRecord</see> with empty filter.
		/// </remarks>
		/// <param name="f_RecordIndex">Index of the last read record. Empty string on return error.</param>
		/// <param name="f_RecordData">
		/// The record buffer with the formatted date of the record read. Empty string on return error.
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetNextRecord( out string f_RecordIndex, out string f_RecordData ) {
			EnterFunction( "GetNextRecord" );
			// The status defaults to EcrNotInitialised. Both out values are null on that path.
			eGRetVal retVal = eGRetVal.EcrNotInitialised;
			if( m_AppProtocol == null ) {
				f_RecordData = null;
				f_RecordIndex = null;
			}
			else {
				retVal = m_AppProtocol.GetNextRecord( out f_RecordIndex, out f_RecordData );
			}
			return LeaveFunction( retVal, f_RecordIndex, f_RecordData );
		}

		/// <summary>
		/// This function is used to receive specified single record from the ECR and to deliver the
		/// parsed response to the caller. Another purpose of this function is having a sense for
		/// single selected records of the current table.
		/// Services implemented on top of the communication library should avoid using this
		/// interface routines in general for table upload reasons.
		/// </summary>
		/// <param name="f_RecordIndex">Index of the required record (not all records are supported)</param>
		/// <param name="f_RecordData">
		/// A buffer for the record received. This will contain the record byte
		/// array or the data from the EXT extension part.
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetRecord( string f_RecordIndex, out string f_RecordData ) {
			EnterFunction( "GetRecord", f_RecordIndex );
			// The status defaults to EcrNotInitialised, and the record is null on that path.
			eGRetVal retVal = eGRetVal.EcrNotInitialised;
			if( m_AppProtocol == null ) {
				f_RecordData = null;
			}
			else {
				retVal = m_AppProtocol.GetRecord( f_RecordIndex, out f_RecordData );
			}
			return LeaveFunction( retVal, f_RecordData );
		}

		/// <summary>
		/// This function sends the specified single record to the ECR to change&lt;br/&gt;
		/// an existing entry or add a new record. There are two interpretations for&lt;br/&gt;
		/// a PLU download situation for example. Adding new records is in some ECR&lt;br/&gt;
		/// type restricted to items with a higher PLU number than all already&lt;br/&gt;
		/// used ones. The outer bounds are defined in the related ECR tables.&lt;br/&gt;
		/// In the internal format parameter of the record string the external&lt;br/&gt;
		/// names of the parameter can be used the ECR or proprietary names in a mixed way.&lt;br/&gt;
		/// This is a date security mechanism to prevent the uploading of records that are&lt;br/&gt;
		/// definitely not available in the required table format of this ECR.&lt;br/&gt;
		/// If in Received record the empty Description,Option parameter will be&lt;br/&gt;
		/// uploaded to ECR without parameter name then the hole ECR record will be cleared.&lt;br/&gt;
		/// 
		/// </summary>
		/// <remarks>Services implemented on top of the communication library can override the output onto the monitor connection</remarks>
		/// <param name="f_RecordIndex">
		/// Index of the record to be added or changed. Clear may be used to drop the entire record.
		/// </param>
		/// <param name="f_RecordData">Formatted record to be sent to the ECR</param>
		/// <returns>Operation execution status (eGRetVal.AllOk on success)</returns>
		public eGRetVal SetRecord( string f_RecordIndex, string f_RecordData ) {
			EnterFunction( "SetRecord", f_RecordIndex, f_RecordData );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			return LeaveFunction( m_AppProtocol.SetRecord( f_RecordIndex, f_RecordData ) );
		}
		#endregion

		#region Error Handling

		/// <summary>
		/// This function classifies an error message according to the common error classes,
		/// eErrLevel.Error, eErrLevel.Warning and eErrLevel.NoError.
		/// </summary>
		/// <param name="f_ErrorCode">Application ECR or ECR communication Errors</param>
		/// <returns>General error level</returns>
		public eErrLevel GetErrorLevel( eGRetVal f_ErrorCode ) {
			EnterFunction( "GetErrorLevel", f_ErrorCode.ToString() );
			return LeaveFunction( ErrorTranslator.GetErrorLevel( f_ErrorCode ) );
		}

		/// <summary>
		/// This function classifies an error message according to the common error types,
		/// common to all ECR types that are support through this communication library.
		/// </summary>
		/// <param name="f_ErrorCode">Application ECR or ECR communication Errors</param>
		/// <returns>General error level</returns>
		public eErrTypes GetErrorType( eGRetVal f_ErrorCode ) {
			EnterFunction( "GetErrorType", f_ErrorCode.ToString() );
			return LeaveFunction( ErrorTranslator.GetErrorType( f_ErrorCode ) );
		}

		/// <summary>
		/// This function gets the text of the error for the log (MAY BE NOT THE BEST APPEARANCE).
		/// </summary>
		/// <param name="f_ErrorCode">The error code to get the text for</param>
		/// <param name="f_ErrorText">The current selected language text of the error message</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetErrorText( eGRetVal f_ErrorCode, out string f_ErrorText ) {
			EnterFunction( "GetErrorText", f_ErrorCode.ToString() );
			// countryCode stays null until Initialize has passed its state check. The text comes
			// from LibLang first. The protocol's last message for the same code is appended only
			// when GetLastErrorMsg reports one, giving "text [detail]". Only the status is logged,
			// not the text.
			eGRetVal retVal = LibLang.GetText( countryCode, f_ErrorCode, out f_ErrorText );

			if( m_AppProtocol != null ) {
				if( m_AppProtocol.GetLastErrorMsg( f_ErrorCode, out string errorMsg ) ) {
					f_ErrorText = f_ErrorText + " [" + errorMsg + "]";
				}
			}
			return LeaveFunction( retVal );
		}
		#endregion

		#region Report data handling functions
		/// <summary>
		/// For all ECR types this function is provided to print ECR reports. To get the type of
		/// reports the ECR could provide beyond its document written, the application can fetch the
		/// XML schema containing the information about the possibilities. The values of the
		/// parameters can be got from the XML definition of the reports. The possibility to specify
		/// more than this has to be checked
		/// </summary>
		/// <param name="f_ReportName">
		/// The token name of the report for example DAILY or SINGLE
		/// </param>
		/// <param name="f_Mode">The mode of the report output SHOW or PRINT</param>
		/// <param name="f_RangeMin">Range to be printed (interpretation can be date or numeral)</param>
		/// <param name="f_RangeMax">Range to be printed (interpretation can be date or numeral)</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal MakeReport( string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax ) {
			EnterFunction( "MakeReport", f_ReportName, f_Mode, f_RangeMin, f_RangeMax );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			// Report name upper case, mode lower case. A null name or mode throws here, since
			// there is no catch around this call.
			return LeaveFunction( m_AppProtocol.MakeReport( f_ReportName.ToUpper(), f_Mode.ToLower(), f_RangeMin, f_RangeMax ) );
		}

		public bool SupportReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax) {
			EnterFunction("SupportReport", f_ReportName, f_Mode, f_RangeMin, f_RangeMax);
			if (m_AppProtocol == null) {
				return LeaveFunction(false, eGRetVal.EcrNotInitialised);
			}
			// Uses the same case rules as MakeReport. A null name or mode throws.
			bool retVal = m_AppProtocol.SupportReport(f_ReportName.ToUpper(), f_Mode.ToLower(), f_RangeMin, f_RangeMax);
			return LeaveFunction(retVal, eGRetVal.AllOk);
		}
		#endregion

		#region Logo handling functions
		/// <summary>
		/// Reads the specified bitmap from the ECR and stores it to the delivered path. This is a
		/// mandatory function call to stop the receive logo file mode without writing to the new
		/// file. The logo file will be always the first or last received object this handling it is
		/// not in a multiple receive logo file definition handling as it is specified already.
		/// It is up to the caller for sending there ECR releases to check the compatibility to the
		/// ECR based on its bitmap layout.
		/// The ECR could check on its own the possibility to use it. A returned error for most ECR
		/// types indicates this problem.
		/// </summary>
		/// <param name="f_LogoType">
		/// The name of the bitmap type tag. It is meant to write a logo depending its meaning. Which
		/// meaning is identified by the second tag in this command.
		/// </param>
		/// <param name="f_FileName">
		/// The name of the file that the logo should be stored to. Attention should be paid on the
		/// eGRetVal::FileNameInvalid state. This is critical for our system with respect to the
		/// ANSI/UTF8 configuration of the system (for example cannot use up to 65000 chars for a
		/// file name).
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal ReceiveGrLogo( string f_LogoType, string f_FileName ) {
			EnterFunction( "ReceiveGrLogo", f_LogoType, f_FileName );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			// Only the logo type is upper-cased; the file name is passed unchanged. A null type
			// throws.
			return LeaveFunction( m_AppProtocol.ReceiveGrLogo( f_LogoType.ToUpper(), f_FileName ) );
		}

		/// <summary>
		/// This function is the mandatory call for a send of a bitmap to the supported &lt;ECR types
		/// defining bitmap upload. Other bitmap up, down- loads like OPEN or DAH' are defined by
		/// this function. The specified type attribute also specifies the transmission mode. The
		/// called function will take the specified file and ensures:its a valid file;its non zero
		/// length;a version supported format for the logo type.
		/// The first two properties are valid above all logo types. These first properties are
		/// verified already on C# interface from the class LogoList. The third property depends on
		/// the ECR's documentation. The supported properties are specified or linked to the
		/// following ECR tables: TLogoTable
		/// </summary>
		/// <param name="f_LogoType">
		/// The name of the bitmap type tag. It is meant to write a logo depending its meaning. The
		/// meaning is identified by the second tag in this command.
		/// </param>
		/// <param name="f_FileName">
		/// The name of the file that the logo should be stored to. Attention should be paid on the
		/// eGRetVal::FileNameInvalid state. This is critical for our system with respect to the
		/// ANSI/UTF8 configuration of the system (for example cannot use up to 65000 chars for a
		/// file name).
		/// </param>
		/// <returns>Operation execution status</returns>
		public eGRetVal SendGrLogo( string f_LogoType, string f_FileName ) {
			EnterFunction( "SendGrLogo", f_LogoType, f_FileName );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			// Uses the same case rules as ReceiveGrLogo.
			return LeaveFunction( m_AppProtocol.SendGrLogo( f_LogoType.ToUpper(), f_FileName ) );
		}
		#endregion

		/// <summary>
		/// With no protocol this reports NotConnected instead of an error, unlike the public calls,
		/// which return EcrNotInitialised.
		/// </summary>
		internal EcrState GetState() {
			EnterFunction( "GetState" );
			if( m_AppProtocol == null ) {
				return LeaveFunction( EcrState.NotConnected );
			}
			return LeaveFunction( m_AppProtocol.GetState() );
		}

		/// <summary>
		/// This function is to be called prior to set the ECR's date and time. A connection to the
		/// ECR device is not necessary. The irregularities arise from the different handling of
		/// the current language and country used in the ECRs
		/// </summary>
		/// <returns>Operation execution status</returns>
		public eGRetVal SetDateTime() {
			EnterFunction( "SetDateTime" );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			return LeaveFunction( m_AppProtocol.SetDateTime() );
		}

		/// <summary>
		/// This function could be used to determine if a functionality is supported by the ECR. Most functions need a valid session to work.
		/// </summary>
		/// <param name="f_FnctName">The function name</param>
		/// <returns>Supported YES / FALSE</returns>
		public bool SupportFunction( string f_FnctName ) {
			EnterFunction( "SupportFunction", f_FnctName );
			if( m_AppProtocol == null ) {
				return LeaveFunction( false, eGRetVal.EcrNotInitialised );
			}
			// The name is upper-cased before lookup. A null name throws.
			return LeaveFunction( m_AppProtocol.SupportFunction( f_FnctName.ToUpper() ), eGRetVal.AllOk );
		}

		#region Receipt handling functions
		/// <summary>
		/// Opens a receipt on the ECR.
		/// </summary>
		/// <param name="f_ReceiptMode">The mode of the receipt</param>
		/// <param name="f_ReceiptType">The type of the receipt</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal OpenReceipt( string f_ReceiptMode, string f_ReceiptType ) {
			EnterFunction( "OpenReceipt", f_ReceiptMode, f_ReceiptType );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			// Receipt mode and type are passed in the caller's case.
			return LeaveFunction( m_AppProtocol.OpenReceipt( f_ReceiptMode, f_ReceiptType ) );
		}

		/// <summary>
		/// Gets the header of a receipt command.
		/// </summary>
		/// <param name="f_Command">The receipt command</param>
		/// <param name="f_Header">The header of the command</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal GetReceiptHeader( string f_Command, out string f_Header ) {
			EnterFunction( "GetReceiptHeader", f_Command );
			if( m_AppProtocol == null ) {
				f_Header = null;
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			// The header is passed back and logged without any case change.
			eGRetVal retVal = m_AppProtocol.GetReceiptHeader( f_Command, out f_Header );
			return LeaveFunction( retVal, f_Header );
		}

		/// <summary>
		/// Sends a command to the open receipt.
		/// </summary>
		/// <param name="f_Command">The receipt command</param>
		/// <param name="f_Parameters">The parameters of the command</param>
		/// <returns>Operation execution status</returns>
		public eGRetVal ReceiptCommand( string f_Command, string f_Parameters ) {
			EnterFunction( "ReceiptCommand", f_Command, f_Parameters );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			return LeaveFunction( m_AppProtocol.ReceiptCommand( f_Command, f_Parameters ) );
		}

		/// <summary>
		/// Closes the open receipt.
		/// </summary>
		/// <returns>Operation execution status</returns>
		public eGRetVal CloseReceipt() {
			EnterFunction( "CloseReceipt" );
			if( m_AppProtocol == null ) {
				return LeaveFunction( eGRetVal.EcrNotInitialised );
			}
			return LeaveFunction( m_AppProtocol.CloseReceipt() );
		}
		#endregion
	}
}
