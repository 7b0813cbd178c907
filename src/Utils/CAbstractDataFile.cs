using System;
using Telbetec.RalriNex;

namespace Telbetec.Utils
{
	/// <summary>
	/// A base for data sources used in this program
	/// </summary>
	abstract class CAbstractDataFile : IDisposable
	{
		/// <summary>
		/// Open data file to read
		/// </summary>
		/// <param name="f_FileName"></param>
		/// <returns></returns>
		public abstract eGRetVal OpenFile( string f_FileName );

		/// <summary>
		/// Reads whole file to one string
		/// </summary>
		/// <param name="f_Data"></param>
		/// <returns></returns>
		public abstract bool ReadWholeStr( out string f_Data );

		/// <summary>
		/// Reads whole file to an array of lines
		/// </summary>
		/// <param name="f_DataLines"></param>
		/// <returns></returns>
		public virtual bool ReadWholeArray( out string[] f_DataLines )
		{
			// The output stays null on every failure path.
			f_DataLines = null;
			string sNextLine;
			if ( !ReadWholeStr( out sNextLine ) )
				return false;

			try
			{
				// Any exception from splitting is reported as false.
				f_DataLines = SplitStringToLines( sNextLine );
				return true;
			}
			catch 
			{
				return false;
			}

		}

		/// <summary>
		/// Splits whole string that contains file data to array of lines that terminates by crt or crtlf chars
		/// </summary>
		/// <param name="f_InputString"></param>
		/// <returns></returns>
		public static string[] SplitStringToLines( string f_InputString )
		{
			// CRLF is folded first, so one CRLF becomes one newline rather than two.
			f_InputString = f_InputString.Replace( "\r\n", "\n" );
			f_InputString = f_InputString.Replace( '\r', '\n' );

			// Collapsing runs drops blank lines, and trimming the tail avoids an empty last
			// element, e.g. "a\r\n\r\nb\r\n" gives ["a","b"]. A single leading newline still
			// yields a leading "", and empty input gives [""].
			while ( f_InputString.IndexOf( "\n\n" ) >= 0 )
				f_InputString = f_InputString.Replace( "\n\n", "\n" );

			while ( f_InputString.EndsWith( "\n" ) )
				f_InputString = f_InputString.Substring( 0, f_InputString.Length - 1 );

			return f_InputString.Split( '\n' );
		}

		#region IDisposable Members

		public virtual void Dispose()
		{
			Close();
		}

		#endregion

		/// <summary>
		/// Close data file
		/// </summary>
		public abstract eGRetVal Close();
	}
}
