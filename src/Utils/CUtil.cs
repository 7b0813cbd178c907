/*
 * Treats text as binary when it holds any character below 0x20 other than tab. Null text is not
 * binary.
 */
namespace Telbetec.Utils
{
	#region Data input functions
	/// <summary>
	/// Text helper functions
	/// </summary>
	static class CUtil
	{
		public static bool IsTextBinary( string f_Text )
		{
			if ( f_Text == null )
				return false;

			foreach ( char chrNext in f_Text )
			{
				if (( chrNext < 0x20 ) && ( chrNext != 0x9 ))
					return true;
			}
			return false;
		}
	}
	#endregion
}
