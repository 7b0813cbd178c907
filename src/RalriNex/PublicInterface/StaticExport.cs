/*
 * Exposes a flat, C-callable Cdecl API over one shared CCommLib object, so native callers can use
 * the library without managed types. Each operation comes as an A export, which marshals strings
 * as ANSI, and a W export, which marshals them as UTF-16; both call the same instance method, so
 * the pair differ only in string encoding. Text results come back through caller-allocated
 * StringBuilder buffers. Such calls share one flow: check every buffer first, call the library,
 * then copy each result with SetString, which may truncate it. Every export goes through the
 * single static instance, so state one call leaves behind is seen by the next caller, and this
 * class adds no locking.
 */
using System.Runtime.InteropServices;
using System.Text;
using RGiesecke.DllExport;
// ReSharper disable InconsistentNaming

namespace Telbetec.RalriNex.PublicInterface
{
	public static class StaticExport
	{
		/// <summary>
		/// Created once, when the type is first used, and shared by every export. There is no
		/// per-caller or per-thread copy, so concurrent native calls reach the same object.
		/// </summary>
		private static readonly CCommLib instance = new CCommLib();

		/// <summary>
		/// Returns true as soon as any buffer is null or has a MaxCapacity of zero, and false only
		/// when all of them pass. With two buffers, one bad buffer rejects the whole call before
		/// the library runs, so no partial output is written.
		/// </summary>
		private static bool InvalidOutputStrings(params StringBuilder[] outputStrings)
		{
			foreach (var builder in outputStrings)
				if (builder == null || builder.MaxCapacity == 0) return true;
			return false;
		}

		/// <summary>
		/// Copies a library result into a caller buffer and may downgrade the status. Returns that
		/// already carry an error are kept unchanged. Only an AllOk status becomes
		/// InvalidBufferSize when truncation happens. Example: Capacity 16 and a 20-character value
		/// leaves the first 16 characters and changes AllOk to InvalidBufferSize.
		/// </summary>
		private static void SetString(StringBuilder outputString, string value, ref eGRetVal returnValue)
		{
			// Clears the buffer first, so nothing the caller passed in survives. This holds even
			// when the library reported an error or returned no text.
			outputString.Length = 0;
			// A null or empty result leaves an empty buffer and never changes the status.
			if (string.IsNullOrEmpty(value)) return;
			// A value exactly as long as Capacity still counts as fitting, so it is copied whole
			// and the status stays the same.
			if (outputString.Capacity >= value.Length)
			{
				outputString.Append(value);
				return;
			}
			// Only the first Capacity characters are kept; the rest of the value is dropped.
			outputString.Append(value, 0, outputString.Capacity);
			// Keeps the first error. When two buffers are filled, a truncation in the first stays
			// in place, and a library error always outranks truncation.
			if (returnValue != eGRetVal.AllOk) return;
			returnValue = eGRetVal.InvalidBufferSize;
		}

		#region Initialization
		/// <summary>
		/// The I4 return attribute marshals the enum result as a 32-bit integer. The A and W
		/// exports hand the same code to Initialize after marshalling.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal InitializeA([MarshalAs(UnmanagedType.LPStr)] string f_CntrCode)
		{
			return instance.Initialize(f_CntrCode);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal InitializeW([MarshalAs(UnmanagedType.LPWStr)] string f_CntrCode)
		{
			return instance.Initialize(f_CntrCode);
		}

		/// <summary>
		/// Returns the library's count as a plain int instead of a status code, so a failure can't
		/// be reported through this export as an eGRetVal.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static int GetCashRegisterCount()
		{
			return instance.GetCashRegisterCount();
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetCashRegisterNameA([MarshalAs(UnmanagedType.I4)] int position, [MarshalAs(UnmanagedType.I4)] out eCashRegisterUID uniqueID,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder nameBuffer)
		{
			// Both string variants call the private helper, so validation and copying are written
			// once.
			return GetCashRegisterName(position, out uniqueID, nameBuffer);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetCashRegisterNameW([MarshalAs(UnmanagedType.I4)] int position, [MarshalAs(UnmanagedType.I4)] out eCashRegisterUID uniqueID,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder nameBuffer)
		{
			return GetCashRegisterName(position, out uniqueID, nameBuffer);
		}

		/// <summary>
		/// The MarshalAs attribute on this non-exported parameter has no effect for managed calls.
		/// Encoding is set only by the exported wrappers above.
		/// </summary>
		private static eGRetVal GetCashRegisterName(int position, out eCashRegisterUID uniqueID, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder nameBuffer)
		{
			// Unlike the other buffer checks, this one returns InvalidBufferSize rather than
			// InvalidParameter. It also assigns uniqueID, because C# requires an out parameter to
			// be set on every return path.
			if (InvalidOutputStrings(nameBuffer))
			{
				uniqueID = eCashRegisterUID.NotSupported;
				return eGRetVal.InvalidBufferSize;
			}
			// The library's status and the ID are passed through unchanged. Only the name goes
			// through SetString, which may turn AllOk into InvalidBufferSize.
			eGRetVal returnValue = instance.GetCashRegisterName(position, out uniqueID, out string name);
			SetString(nameBuffer, name, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetActiveCashRegister([MarshalAs(UnmanagedType.I4)] eCashRegisterUID uniqueID)
		{
			return instance.SetActiveCashRegister(uniqueID);
		}

		#endregion Initialization

		#region ImportExport

		/// <summary>
		/// A bad buffer returns InvalidParameter before GetConfigValue runs, so the library never
		/// sees the lookup.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetConfigValueA([MarshalAs(UnmanagedType.LPStr)] string name,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder valueBuffer)
		{
			if (InvalidOutputStrings(valueBuffer)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetConfigValue(name, out string value);
			SetString(valueBuffer, value, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetConfigValueW([MarshalAs(UnmanagedType.LPWStr)] string name,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder valueBuffer)
		{
			if (InvalidOutputStrings(valueBuffer)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetConfigValue(name, out string value);
			SetString(valueBuffer, value, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// Takes no arguments and returns the library's status unchanged.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ResetConfigValues()
		{
			return instance.ResetConfigValues();
		}

		/// <summary>
		/// Both strings are marshalled and passed straight through; no null or empty check is made
		/// here.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetConfigValueA([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string value)
		{
			return instance.SetConfigValue(name, value);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetConfigValueW([MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value)
		{
			return instance.SetConfigValue(name, value);
		}

		#endregion ImportExport

		#region Communication

		/// <summary>
		/// The name and password are handed to Connect as marshalled, with no checks or changes in
		/// this class.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ConnectA([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string password)
		{
			return instance.Connect(name, password);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ConnectW([MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string password)
		{
			return instance.Connect(name, password);
		}

		/// <summary>
		/// Disconnect and Abort take no arguments and return the library's status directly.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal Disconnect()
		{
			return instance.Disconnect();
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal Abort()
		{
			return instance.Abort();
		}

		/// <summary>
		/// Sends the header string as given. The received text then follows the shared rule: check
		/// the buffer, call, copy, and report truncation only on success.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ReceiveDeviceInfoA([MarshalAs(UnmanagedType.LPStr)] string header,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder receivedData)
		{
			if (InvalidOutputStrings(receivedData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.ReceiveDeviceInfo(header, out string value);
			SetString(receivedData, value, ref returnValue);
			return returnValue;
		}


		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ReceiveDeviceInfoW([MarshalAs(UnmanagedType.LPWStr)] string header,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder receivedData)
		{
			if (InvalidOutputStrings(receivedData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.ReceiveDeviceInfo(header, out string value);
			SetString(receivedData, value, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// Same flow as ReceiveDeviceInfo, keyed by a property name instead of a header.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetDeviceInfoA([MarshalAs(UnmanagedType.LPStr)] string propertyName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder propertyValue)
		{
			if (InvalidOutputStrings(propertyValue)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetDeviceInfo(propertyName, out string value);
			SetString(propertyValue, value, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetDeviceInfoW([MarshalAs(UnmanagedType.LPWStr)] string propertyName, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder propertyValue)
		{
			if (InvalidOutputStrings(propertyValue)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetDeviceInfo(propertyName, out string value);
			SetString(propertyValue, value, ref returnValue);
			return returnValue;
		}

		#endregion Communication

		#region Tables and records

		/// <summary>
		/// The table name is passed through; any effect on later table and record calls comes from
		/// the shared instance.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal OpenTableA([MarshalAs(UnmanagedType.LPStr)] string tableName)
		{
			return instance.OpenTable(tableName);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal OpenTableW([MarshalAs(UnmanagedType.LPWStr)] string tableName)
		{
			return instance.OpenTable(tableName);
		}

		/// <summary>
		/// Passes a name and value pair straight to the library without checking either.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetTableParamA([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string value)
		{
			return instance.SetTableParam(name, value);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetTableParamW([MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value)
		{
			return instance.SetTableParam(name, value);
		}

		/// <summary>
		/// CloseTable and FlushRecords take no arguments, so they act on whatever state the shared
		/// instance holds.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal CloseTable()
		{
			return instance.CloseTable();
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal FlushRecords()
		{
			return instance.FlushRecords();
		}

		/// <summary>
		/// Takes a table name explicitly, unlike CloseTable, which takes none.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ClearTableA([MarshalAs(UnmanagedType.LPStr)] string tableName)
		{
			return instance.ClearTable(tableName);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ClearTableW([MarshalAs(UnmanagedType.LPWStr)] string tableName)
		{
			return instance.ClearTable(tableName);
		}

		/// <summary>
		/// Copies a single property value back through the shared buffer flow.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetTableInfoA([MarshalAs(UnmanagedType.LPStr)] string propertyName,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder propertyValue)
		{
			if (InvalidOutputStrings(propertyValue)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetTableInfo(propertyName, out string value);
			SetString(propertyValue, value, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetTableInfoW([MarshalAs(UnmanagedType.LPWStr)] string propertyName,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder propertyValue)
		{
			if (InvalidOutputStrings(propertyValue)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetTableInfo(propertyName, out string value);
			SetString(propertyValue, value, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// There is no input string; only the output buffer is checked before the call.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetHeaderA([MarshalAs(UnmanagedType.LPStr)] StringBuilder header)
		{
			if (InvalidOutputStrings(header)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetHeader(out string value);
			SetString(header, value, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetHeaderW([MarshalAs(UnmanagedType.LPWStr)] StringBuilder header)
		{
			if (InvalidOutputStrings(header)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetHeader(out string value);
			SetString(header, value, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// Sends the header text to the library; no buffer is involved, so no truncation status can
		/// arise.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetHeaderA([MarshalAs(UnmanagedType.LPStr)] string header)
		{
			return instance.SetHeader(header);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetHeaderW([MarshalAs(UnmanagedType.LPWStr)] string header)
		{
			return instance.SetHeader(header);
		}

		/// <summary>
		/// The two record indices stay strings, and deleteMode is marshalled as a 32-bit integer.
		/// The library is expected to interpret all three.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ClearRecordsA([MarshalAs(UnmanagedType.LPStr)] string lowerRecordIndex,
			[MarshalAs(UnmanagedType.LPStr)] string upperRecordIndex, [MarshalAs(UnmanagedType.I4)] eClearRecord deleteMode)
		{
			return instance.ClearRecords(lowerRecordIndex, upperRecordIndex, deleteMode);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ClearRecordsW([MarshalAs(UnmanagedType.LPWStr)] string lowerRecordIndex,
			[MarshalAs(UnmanagedType.LPWStr)] string upperRecordIndex, [MarshalAs(UnmanagedType.I4)] eClearRecord deleteMode)
		{
			return instance.ClearRecords(lowerRecordIndex, upperRecordIndex, deleteMode);
		}

		/// <summary>
		/// Returns a plain int count like GetCashRegisterCount, not a status code.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static int GetRecordCount()
		{
			return instance.GetRecordCount();
		}

		/// <summary>
		/// The Bool attribute marshals nonZeroSale as a 4-byte Win32 BOOL, so any nonzero value
		/// from the caller becomes true.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetFilterA([MarshalAs(UnmanagedType.LPStr)] string lowerIndex,
			[MarshalAs(UnmanagedType.LPStr)] string upperIndex, [MarshalAs(UnmanagedType.Bool)] bool nonZeroSale)
		{
			return instance.SetFilter(lowerIndex, upperIndex, nonZeroSale);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetFilterW([MarshalAs(UnmanagedType.LPWStr)] string lowerIndex,
			[MarshalAs(UnmanagedType.LPWStr)] string upperIndex, [MarshalAs(UnmanagedType.Bool)] bool nonZeroSale)
		{
			return instance.SetFilter(lowerIndex, upperIndex, nonZeroSale);
		}

		/// <summary>
		/// Both buffers are checked together before the library call. The index is copied before
		/// the data, so if both overflow the status is set once, by the index, and stays
		/// InvalidBufferSize.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetFirstRecordA([MarshalAs(UnmanagedType.LPStr)] StringBuilder recordIndex,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder recordData)
		{
			if (InvalidOutputStrings(recordIndex, recordData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetFirstRecord(out string index, out string data);
			SetString(recordIndex, index, ref returnValue);
			SetString(recordData, data, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// Same two-buffer flow as the ANSI export above.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetFirstRecordW([MarshalAs(UnmanagedType.LPWStr)] StringBuilder recordIndex,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder recordData)
		{
			if (InvalidOutputStrings(recordIndex, recordData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetFirstRecord(out string index, out string data);
			SetString(recordIndex, index, ref returnValue);
			SetString(recordData, data, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// Same two-buffer flow as GetFirstRecord, but through GetNextRecord. Any position between
		/// the two calls is kept by the shared instance, not here.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetNextRecordA([MarshalAs(UnmanagedType.LPStr)] StringBuilder recordIndex,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder recordData)
		{
			if (InvalidOutputStrings(recordIndex, recordData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetNextRecord(out string index, out string data);
			SetString(recordIndex, index, ref returnValue);
			SetString(recordData, data, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetNextRecordW([MarshalAs(UnmanagedType.LPWStr)] StringBuilder recordIndex,
			[MarshalAs(UnmanagedType.LPWStr)] StringBuilder recordData)
		{
			if (InvalidOutputStrings(recordIndex, recordData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetNextRecord(out string index, out string data);
			SetString(recordIndex, index, ref returnValue);
			SetString(recordData, data, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// The record index is an input string, so only the data buffer is checked.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetRecordA([MarshalAs(UnmanagedType.LPStr)] string recordIndex, [MarshalAs(UnmanagedType.LPStr)] StringBuilder recordData)
		{
			if (InvalidOutputStrings(recordData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetRecord(recordIndex, out string data);
			SetString(recordData, data, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetRecordW([MarshalAs(UnmanagedType.LPWStr)] string recordIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder recordData)
		{
			if (InvalidOutputStrings(recordData)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetRecord(recordIndex, out string data);
			SetString(recordData, data, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// Writes one record from an index and data string; nothing is validated in this class.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetRecordA([MarshalAs(UnmanagedType.LPStr)] string recordIndex, [MarshalAs(UnmanagedType.LPStr)] string recordData)
		{
			return instance.SetRecord(recordIndex, recordData);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SetRecordW([MarshalAs(UnmanagedType.LPWStr)] string recordIndex, [MarshalAs(UnmanagedType.LPWStr)] string recordData)
		{
			return instance.SetRecord(recordIndex, recordData);
		}

		#endregion Tables and records

		#region Errors

		/// <summary>
		/// Maps an error code to an eErrLevel, which is marshalled as a 32-bit integer. The call
		/// itself has no separate status.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eErrLevel GetErrorLevel([MarshalAs(UnmanagedType.I4)] eGRetVal errorCode)
		{
			return instance.GetErrorLevel(errorCode);
		}

		/// <summary>
		/// Same pattern as GetErrorLevel, returning an eErrTypes classification.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eErrTypes GetErrorType([MarshalAs(UnmanagedType.I4)] eGRetVal errorCode)
		{
			return instance.GetErrorType(errorCode);
		}

		/// <summary>
		/// Returns InvalidParameter for a bad buffer without looking up the text. So the caller
		/// gets a status code in place of the message it asked for.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetErrorTextA([MarshalAs(UnmanagedType.I4)] eGRetVal errorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorText)
		{
			if (InvalidOutputStrings(errorText)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetErrorText(errorCode, out string text);
			SetString(errorText, text, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetErrorTextW([MarshalAs(UnmanagedType.I4)] eGRetVal errorCode, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder errorText)
		{
			if (InvalidOutputStrings(errorText)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetErrorText(errorCode, out string text);
			SetString(errorText, text, ref returnValue);
			return returnValue;
		}
		#endregion Errors

		#region Report

		/// <summary>
		/// All four report arguments are passed as strings. Their parsing and range checks are left
		/// to the library.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal MakeReportA([MarshalAs(UnmanagedType.LPStr)] string reportName, [MarshalAs(UnmanagedType.LPStr)] string mode,
			[MarshalAs(UnmanagedType.LPStr)] string rangeMin, [MarshalAs(UnmanagedType.LPStr)] string rangeMax)
		{
			return instance.MakeReport(reportName, mode, rangeMin, rangeMax);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal MakeReportW([MarshalAs(UnmanagedType.LPWStr)] string reportName, [MarshalAs(UnmanagedType.LPWStr)] string mode,
			[MarshalAs(UnmanagedType.LPWStr)] string rangeMin, [MarshalAs(UnmanagedType.LPWStr)] string rangeMax)
		{
			return instance.MakeReport(reportName, mode, rangeMin, rangeMax);
		}

		#endregion Report

		#region GraphicsLogo

		/// <summary>
		/// Passes a logo type and file name; any file handling happens in the library, not in this
		/// class.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ReceiveGrLogoA([MarshalAs(UnmanagedType.LPStr)] string logoType, [MarshalAs(UnmanagedType.LPStr)] string fileName)
		{
			return instance.ReceiveGrLogo(logoType, fileName);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ReceiveGrLogoW([MarshalAs(UnmanagedType.LPWStr)] string logoType, [MarshalAs(UnmanagedType.LPWStr)] string fileName)
		{
			return instance.ReceiveGrLogo(logoType, fileName);
		}

		/// <summary>
		/// The send counterpart of ReceiveGrLogo, with the same two string arguments.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SendGrLogoA([MarshalAs(UnmanagedType.LPStr)] string logoType, [MarshalAs(UnmanagedType.LPStr)] string fileName)
		{
			return instance.SendGrLogo(logoType, fileName);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal SendGrLogoW([MarshalAs(UnmanagedType.LPWStr)] string logoType, [MarshalAs(UnmanagedType.LPWStr)] string fileName)
		{
			return instance.SendGrLogo(logoType, fileName);
		}

		#endregion GraphicsLogo

		#region Receipt

		/// <summary>
		/// Both receipt mode and type go to the library as strings, with no checks here.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal OpenReceiptA([MarshalAs(UnmanagedType.LPStr)] string receiptMode, [MarshalAs(UnmanagedType.LPStr)] string receiptType)
		{
			return instance.OpenReceipt(receiptMode, receiptType);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal OpenReceiptW([MarshalAs(UnmanagedType.LPWStr)] string receiptMode, [MarshalAs(UnmanagedType.LPWStr)] string receiptType)
		{
			return instance.OpenReceipt(receiptMode, receiptType);
		}

		/// <summary>
		/// The command string is passed in, and the header text it yields comes back through the
		/// usual buffer flow.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetReceiptHeaderA([MarshalAs(UnmanagedType.LPStr)] string command, [MarshalAs(UnmanagedType.LPStr)] StringBuilder header)
		{
			if (InvalidOutputStrings(header)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetReceiptHeader(command, out string value);
			SetString(header, value, ref returnValue);
			return returnValue;
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal GetReceiptHeaderW([MarshalAs(UnmanagedType.LPWStr)] string command, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder header)
		{
			if (InvalidOutputStrings(header)) return eGRetVal.InvalidParameter;
			eGRetVal returnValue = instance.GetReceiptHeader(command, out string value);
			SetString(header, value, ref returnValue);
			return returnValue;
		}

		/// <summary>
		/// Forwards one command with its parameter string and returns the library's status.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ReceiptCommandA([MarshalAs(UnmanagedType.LPStr)] string command, [MarshalAs(UnmanagedType.LPStr)] string parameters)
		{
			return instance.ReceiptCommand(command, parameters);
		}

		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal ReceiptCommandW([MarshalAs(UnmanagedType.LPWStr)] string command, [MarshalAs(UnmanagedType.LPWStr)] string parameters)
		{
			return instance.ReceiptCommand(command, parameters);
		}

		/// <summary>
		/// Takes no arguments, so it works on the shared instance's current state.
		/// </summary>
		[DllExport(CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)]
		public static eGRetVal CloseReceipt()
		{
			return instance.CloseReceipt();
		}
		#endregion Receipt
	}
}
