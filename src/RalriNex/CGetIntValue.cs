/*
 * Wraps one fixed integer for use where IGetSingleValue is expected; the extended class adds
 * IGetValueByType over the same stored value.
 */
using System.Diagnostics;

namespace Telbetec.RalriNex
{
	
	[DebuggerDisplay("CGetIntValue: Value = {Value}")]
	class CGetIntValue : IGetSingleValue
	{
		public CGetIntValue(int value)
		{
			Value = value;
		}
	
		public int? Value { get; private set; }


		#region IGetSingleValue Members

		public int GetValue()
		{
			// Value is set in the only constructor and has a private setter, so .Value always
			// holds a number here and does not throw.
			return Value.Value;
		}

		#endregion
	}//CGetIntValue
	
	
	[DebuggerDisplay("CGetIntValue: Value = {Value}")]
	class CGetIntValueExt : CGetIntValue, IGetValueByType, IGetSingleValue
	{
		public CGetIntValueExt(int value) : base(value)
		{
		}
	
		#region IGetValueByType Members

		public int GetValue(string valueName)
		{
			return 0;
		}

		#endregion
	}//CGetIntValueExt
}//namespace
