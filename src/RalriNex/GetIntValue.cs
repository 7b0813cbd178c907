/*
 * Holds a fixed int and hands it back through GetValue; the sealed subclass is built the same way
 * and also takes the IGetValueByType role.
 */
using System.Diagnostics;

namespace Telbetec.RalriNex
{
	[DebuggerDisplay("GetIntValue: Value = {Value}")]
	internal class GetIntValue : IGetSingleValue
	{
		public GetIntValue(int value)
		{
			Value = value;
		}

		public int? Value { get; }

		public int GetValue()
		{
			return Value.Value;
		}
	}

	[DebuggerDisplay("GetIntValue: Value = {Value}")]
	internal sealed class GetIntValueExt : GetIntValue, IGetValueByType
	{
		public GetIntValueExt(int value) : base(value)
		{
		}

		public int GetValue(string valueName)
		{
			return 0;
		}
	}
}
