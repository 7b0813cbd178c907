using System.Text;
using System.IO;
using Telbetec.RalriNex;

namespace Telbetec.Utils
{
	/// <summary>
	/// Class for reading data from text files
	/// </summary>
	class CDataFile : CAbstractDataFile
	{
		/// <summary>
		/// Open data file to read
		/// </summary>
		/// <param name="f_FileName"></param>
		/// <returns></returns>
		public override eGRetVal OpenFile( string f_FileName )
		{
			try
			{
				// Any failure, including a bad path, is reported as ErrorOpeningFile.
				m_DataFile = new StreamReader( f_FileName );
				return eGRetVal.AllOk;
			}
			catch
			{
				return eGRetVal.ErrorOpeningFile;
			}
		}

		/// <summary>
		/// Open data file to read
		/// </summary>
		/// <param name="f_FileName"></param>
		/// <returns></returns>
		public virtual eGRetVal OpenFile( string f_FileName, Encoding f_Encoding )
		{
			try
			{
				// Passing false turns off byte-order-mark detection, so the given encoding is
				// always used.
				m_DataFile = new StreamReader( f_FileName, f_Encoding, false );
				return eGRetVal.AllOk;
			}
			catch
			{
				return eGRetVal.ErrorOpeningFile;
			}
		}

		/// <summary>
		/// Open data file to read
		/// </summary>
		/// <param name="f_FileName"></param>
		/// <returns></returns>
		public virtual eGRetVal OpenFile( string f_FileName, string f_Encoding )
		{
			// A null name falls back to the default reader. An unknown name throws from
			// Encoding.GetEncoding, because this call sits outside any try.
			if ( f_Encoding == null )
				return OpenFile( f_FileName );
			return OpenFile( f_FileName, Encoding.GetEncoding( f_Encoding ) );
		}

		/// <summary>
		/// Read line from opened data file
		/// </summary>
		/// <param name="f_Line"></param>
		/// <returns></returns>
		public virtual bool ReadLine( out string f_Line )
		{
			f_Line = null;
			try
			{
				// False means either end of file or an error, including a read before OpenFile.
				f_Line = m_DataFile.ReadLine();
				return f_Line != null;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Read whole data to one string
		/// </summary>
		/// <param name="f_Data"></param>
		/// <returns></returns>
		public override bool ReadWholeStr( out string f_Data )
		{
			f_Data = null;
			try
			{
				f_Data = m_DataFile.ReadToEnd();
				return f_Data != null;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Close file
		/// </summary>
		public override eGRetVal Close()
		{
			try
			{
				// Failure, even when nothing was opened, is reported as ErrorOpeningFile.
				m_DataFile.Close();
			}
			catch
			{
				return eGRetVal.ErrorOpeningFile;
			}
			return eGRetVal.AllOk;
		}

		protected StreamReader m_DataFile;
	}


}
