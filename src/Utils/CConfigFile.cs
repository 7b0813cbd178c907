using System;
using System.Collections.Generic;
using System.Text;
using Telbetec.RalriNex;
using System.IO;
using System.Reflection;

namespace Telbetec.Utils
{
	/// <summary>
	/// Reads partial files stored in one configuration bundle ('.bdc') next to the executable.
	/// </summary>
	/// <remarks>
	/// <para>Layout of the bundle:</para>
	///		- "E50cfg"
	///		- format version (UInt16)
	///		- CRC32 of the data behind the 16-byte header
	///		- size of the data part
	///		- data of the partial files
	///		- list of the partial files (name|size per line)
	/// </remarks>
	class CConfigFile : CAbstractDataFile
	{
		/// <summary>
		/// ReadBytes XORs every byte with this value whenever the header version is not 0.
		/// </summary>
		private const Byte c_ConstXor = 0x55;

		public static void SDispose()
		{
			CloseCfgFile();
		}

		/// <summary>
		/// Opens configuration file
		/// </summary>
		/// <param name="f_FileName"></param>
		/// <returns></returns>
		public override eGRetVal OpenFile( string f_FileName )
		{
			// Start and length are reset first, so a failed lookup leaves both 0, which
			// ReadWholeStr treats as no partial file open.
			m_CurrentFileStart = 0;
			m_CurrentFileLength = 0;

			if ( s_FileListArray == null )
			{
				// this IF has to be here because OpenConfigFile() calls OpenFile() too (id="#") and s_FileListArray has to be initializeted
				eGRetVal Status = OpenConfigFile();
				if ( Status != eGRetVal.AllOk )
				{
					s_FileListArray = null;
					return Status;
				}
			}

			try
			{
				// Partial files lie back to back after the 16-byte header, so a file starts at 16
				// plus the sizes of all earlier entries. For example, with "#|20", "a|50", "b|30",
				// "b" starts at 16 + 20 + 50 = 86.
				m_CurrentFileStart = 16;

				foreach ( string sNextFile in s_FileListArray )
				{
					string[] sTmp = sNextFile.Split( '|' );
					int lOnFileLength = Int32.Parse( sTmp[1] );

					// find our file in the list
					if ( sTmp[0].Equals( f_FileName) )
					{
						m_CurrentFileLength = lOnFileLength;
						break;
					}

					m_CurrentFileStart += lOnFileLength;
				}
			}
			catch
			{
				// A list line without '|' or with a non-numeric size ends the lookup as not found.
				m_CurrentFileStart = 0;
				m_CurrentFileLength = 0;
			}

			// A name missing from the list and an entry of size 0 both end here.
			if ( m_CurrentFileLength == 0 )
			{
				m_CurrentFileStart = 0;
				return eGRetVal.ErrorOpeningFile;
			}

			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Returns name of configuration file
		/// </summary>
		/// <returns></returns>
		protected static string GetConfigFileName()
		{
			// get name of cfg file 

			string CfgFileName = Assembly.GetExecutingAssembly().Location;

			// remove 'exe'
			CfgFileName = CfgFileName.Substring( 0, CfgFileName.Length - 3 );
			// and add 'bdc'
			CfgFileName += "bdc";

			// This is the assembly path with its last three characters replaced, so "tool.exe"
			// becomes "tool.bdc".
			return CfgFileName;
		}

		protected static BinaryReader s_BinaryFile = null;
		protected static FileStream s_FileStream = null;
		protected static string[] s_FileListArray = null;

		/// <summary>
		/// Returns file version number (if OpenConfigFile was called and performed successfully).
		/// </summary>
		public static int FileVersion
		{
			get;
			private set;
		}

		/// <summary>
		/// Static constructor.
		/// </summary>
		static CConfigFile()
		{ 
			// -1 means no version has been read yet.
			FileVersion = -1;
		}

		/// <summary>
		/// Opens configuration file
		/// </summary>
		protected static eGRetVal OpenConfigFile()
		{
			// open config file
			if ( s_FileStream == null )
			{
				try
				{
					s_FileStream = new FileStream( GetConfigFileName(), FileMode.Open, FileAccess.Read, FileShare.Read );
				}
				catch
				{
					return eGRetVal.ConfigFileNotFound;
				}
			}

			if ( s_BinaryFile == null )
			{
				try
				{
					s_BinaryFile = new BinaryReader( s_FileStream );
				}
				catch
				{
					s_FileStream = null;
					return eGRetVal.ConfigFileNotFound;
				}
			}

			// read header, test and fill list
			eGRetVal Status = TestConfigFile();
			// TestConfigFile also fills s_FileListArray. OpenFile("#") below needs that list and,
			// because the list is now set, does not re-enter OpenConfigFile.
			if ( Status != eGRetVal.AllOk )
			{
				s_FileStream = null;
				s_BinaryFile = null;
				return Status;
			}

			// test first file
			CConfigFile File = new CConfigFile();
			
			// The "#" entry carries the version line. If that entry is missing, the result is
			// reported as an old version.
			Status = File.OpenFile( "#" );
			if ( Status != eGRetVal.AllOk )
				return eGRetVal.ConfigFileVersionError_OldVersion;

			String[] Data;
			if ( !File.ReadWholeArray(out Data ) )
				return eGRetVal.ConfigFileVersionError_DataMismatch;

			if ( Data == null || Data.Length == 0 )
				return eGRetVal.ConfigFileVersionError_DataMismatch; // no config file version

			try
			{
				string Str = Data[0];
				if ( String.IsNullOrEmpty( Str ) || !Str.StartsWith( "FileVersion=" ) )
					return eGRetVal.ConfigFileVersionError_DataMismatch; // no config file version

				Str = Str.Remove( 0, "FileVersion=".Length );

				// Accepted versions are 7 to 10 inclusive. A non-numeric value lands in the catch
				// as DataMismatch.
				FileVersion = Int32.Parse( Str );
				if ( FileVersion > 10 )
					return eGRetVal.ConfigFileVersionError_NewerVersion; // config file is newer version than Evsafen - can not load it

				if ( FileVersion < 7 )
					return eGRetVal.ConfigFileVersionError_OldVersion; // config file is older version than Evsafen
			}
			catch
			{
				return eGRetVal.ConfigFileVersionError_DataMismatch; // unknown error - something is wrong
			}


			// Status is AllOk here, left by the OpenFile("#") call.
			return Status;
		}

		/// <summary>
		/// Closes configuration file
		/// </summary>
		/// <returns></returns>
		public static eGRetVal CloseCfgFile()
		{
			try
			{
				// If nothing was opened, the null fields throw and the catch returns
				// ErrorOpeningFile.
				s_FileStream.Close();
				s_BinaryFile.Close();

				s_FileStream = null;
				s_BinaryFile = null;
				s_FileListArray = null;
			}
			catch
			{
				return eGRetVal.ErrorOpeningFile;
			}

			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Close file
		/// </summary>
		public override eGRetVal Close()
		{
			// Only this instance's window is reset. The shared stream stays open for other
			// instances.
			m_CurrentFileStart = 0;
			m_CurrentFileLength = 0;
			return eGRetVal.AllOk;
		}
		#region Opening and readind

		protected int m_CurrentFileStart;
		protected int m_CurrentFileLength;
		protected static UInt16 s_FileVersion;

		/// <summary>
		/// Test whole file
		/// </summary>
		/// <returns></returns>
		protected static eGRetVal TestConfigFile()
		{
			eGRetVal Status = eGRetVal.ErrorOpeningFile;
			try
			{
				s_FileStream.Seek( 0, SeekOrigin.Begin );
				s_FileStream.Position = 0;

				Status = eGRetVal.ConfigDataError;
				// The version is forced to 0 so the first 6 header bytes are read unchanged by
				// ReadBytes.
				s_FileVersion = 0;
				Byte[] ByteArr = ReadBytes( 6 ); // the header is not obfuscated

				// The header is 6 + 2 + 4 + 4 = 16 bytes. The last three fields are read through
				// BinaryReader and are never XORed.
				s_FileVersion = s_BinaryFile.ReadUInt16();

				UInt32 dwCrc = s_BinaryFile.ReadUInt32();
				UInt32 dwDataSize = s_BinaryFile.ReadUInt32();

				// test CRC
				if ( CalculateCRC32() != dwCrc )
					return Status;

				// Test header

				Encoding ASCII = Encoding.ASCII;

				if ( !ASCII.GetString( ByteArr ).Equals( "E50cfg" ) )
					return Status;

				if ( s_FileVersion != 1 )
					return eGRetVal.ConfigFileVersionError_NewerVersion;

				// A size that cannot fit inside the file is rejected before the list is read.
				if ( dwDataSize >= s_FileStream.Length )
					return Status;

				// The list begins right after the data, at 16 + size. For example, a size of 100
				// in a 130-byte file leaves 14 bytes of list.
				s_FileStream.Position = 16 + dwDataSize;
				ByteArr = ReadBytes( (Int32)( s_FileStream.Length - 16 - dwDataSize ) );

				String Structure = ASCII.GetString( ByteArr );
				s_FileListArray = CAbstractDataFile.SplitStringToLines( Structure );

				int SumOfLengths = 0;
				foreach ( string sLine in s_FileListArray )
				{
					string[] sTmp = sLine.Split( '|' );

					int lOnFileLength = Int32.Parse( sTmp[1] );

					SumOfLengths += lOnFileLength;
				}

				// The list sizes must add up exactly to the header's data size. Otherwise, or on
				// any exception, the status stays ConfigDataError.
				if ( SumOfLengths == dwDataSize )
					Status = eGRetVal.AllOk;

			}
			catch
			{
			}
			return Status;
		}

		/// <summary>
		/// Calculate CRC from the CFG file
		/// </summary>
		/// <returns></returns>
		protected static UInt32 CalculateCRC32()
		{
			CCRC32 CRC32 = new CCRC32();

			// calculate data
			// read blocks of 10 kB and count them
			int KbInBytes = 10240;

			// The CRC covers everything from byte 16 to the end, list included. It is computed
			// over the bytes after ReadBytes has applied the XOR.
			s_FileStream.Position = 16;
			Byte[] ByteArr;
			do
			{
				// The loop stops at the first short block. When the length past byte 16 is a
				// multiple of 10240, the last block read is empty.
				ByteArr = ReadBytes( KbInBytes );
				CRC32.CalculateDataBlock( ByteArr );
			}
			while ( ByteArr.Length == KbInBytes );

			// return CRC
			return CRC32.GetCRC32Value();
		}

		/// <summary>
		/// Reads whole string from the current partial file
		/// </summary>
		/// <returns></returns>
		public override bool ReadWholeStr( out string f_Data )
		{
			f_Data = null;
			// Valid starts are at least 16, so 0 means no partial file is open.
			if ( ( m_CurrentFileStart == 0 ) || ( m_CurrentFileLength == 0 ) )
				return false;

			try
			{
				Encoding ASCII = Encoding.ASCII;
				s_FileStream.Position = m_CurrentFileStart;

				Int32 lSize = m_CurrentFileLength;

				// Encoding.ASCII turns bytes above 127 into '?'.
				f_Data = ASCII.GetString( ReadBytes( lSize ) );

				return ( f_Data != null );
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Reads bytes if defined deobfuscation
		/// </summary>
		/// <param name="f_BytesToRead"></param>
		/// <returns></returns>
		protected static Byte[] ReadBytes( int f_BytesToRead )
		{
			Byte[] ByteArr = s_BinaryFile.ReadBytes( f_BytesToRead );

			// Applying the XOR twice restores a byte, so the same routine serves for any version
			// other than 0.
			if ( s_FileVersion != 0 )
			{
				// data of versions other than 0 are obfuscated by XOR
				int Len = ByteArr.Length;
				for ( int idx = 0; idx < Len; idx++ )
					ByteArr[idx] ^= c_ConstXor;
			}

			return ByteArr;
			
		}
		#endregion
	}
}
