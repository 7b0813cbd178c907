/*
 * Writes text lines to a file whose name is built from a template. SetFileName stores the
 * template, and SetCurrentDate derives the actual name by putting a date and an export number into
 * <d> and <n> placeholders, or by appending them before the extension. SetCurrentDate also closes
 * an open file when either value changes. CreateFile opens a writer on that name or on a numbered
 * variant, WriteLine writes through it, and Close releases it and clears the derived name so the
 * next use rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telbetec.RalriNex;
using System.IO;

namespace Telbetec.Utils
{
	class CTxtJrnFile : IRawTxtJrnFile
	{

		#region IRawTxtJrnFile Members

		/// <summary>
		/// Constructor 1
		/// </summary>
		public CTxtJrnFile( Encoding f_Encoding, String f_LineSeparator )
		{
			m_LineSeparator = f_LineSeparator;
			m_Encoding = f_Encoding;
		}

		/// <summary>
		/// Constructor 2
		/// </summary>
		/// <param name="f_Encoding"></param>
		/// <param name="f_LineSeparator"></param>
		public CTxtJrnFile( String f_Encoding, String f_LineSeparator )
		{
			m_LineSeparator = f_LineSeparator;
			try
			{
				m_Encoding = Encoding.GetEncoding( f_Encoding );
			}
			catch
			{
				m_Encoding = null;
			}
		}

		protected String m_DefaultFileName = null;
		protected String m_CurrentFileName = null;
		protected StreamWriter m_WriteFile = null;
		protected String m_LineSeparator = null;
		protected Encoding m_Encoding = null;

		protected String m_CurrentFileDate = null;
		protected String m_CurrentFileExport = null;
		/// <summary>
		/// Sets default file name
		/// </summary>
		/// <param name="f_DefaultFileName"></param>
		public void SetFileName( String f_DefaultFileName )
		{
			if ( String.IsNullOrEmpty( f_DefaultFileName ) )
			{
				m_DefaultFileName = null;
			}
			else
			{
				int idxTime = f_DefaultFileName.IndexOf( "<CDT>", StringComparison.InvariantCultureIgnoreCase );
				if ( 0 <= idxTime )
				{
					// Only the first <CDT> is replaced, and only once, when the template is set,
					// so later files reuse the same timestamp.
					String sDateTime = DateTime.Now.ToString( "yyyy-MM-dd_HH-mm-ss" );
					m_DefaultFileName = f_DefaultFileName.Remove( idxTime, "<CDT>".Length ).Insert( idxTime, sDateTime );
				}
				else
				{
					m_DefaultFileName = f_DefaultFileName;
				}
			}
		}


		public eGRetVal SetCurrentDate( String f_Date, String f_ExportNumber )
		{
			// A change of date or export number ends the open file. If closing fails, the new
			// values are still stored and the error is returned.
			if ( (m_CurrentFileDate != f_Date) || (m_CurrentFileExport != f_ExportNumber ) )
			{
				if ( IsOpen())
				{
					eGRetVal CloseStatus = Close();
					if ( CloseStatus != eGRetVal.AllOk)
					{
						m_CurrentFileDate = f_Date;
						m_CurrentFileExport = f_ExportNumber;
						return CloseStatus;
					}
				}
			}
			if ( (f_Date != null) || (f_ExportNumber != null) )
			{
				// Non-null values equal to the current ones mean the name is already derived, so
				// nothing is rebuilt. Two nulls always rebuild.
				if ( (m_CurrentFileDate == f_Date) && (m_CurrentFileExport == f_ExportNumber))
				{
					return eGRetVal.AllOk;
				}
			}

			m_CurrentFileDate = f_Date;
			m_CurrentFileExport = f_ExportNumber;
			m_CurrentFileName = m_DefaultFileName;

			// With no template the derived name stays null and the call still succeeds.
			if ( !IsEnabled() )
				return eGRetVal.AllOk;

			bool bWillInsertDate = (m_CurrentFileName.IndexOf( "<d>", StringComparison.InvariantCultureIgnoreCase ) >= 0 );
			bool bWillInsertNumber = ( m_CurrentFileName.IndexOf( "<n>", StringComparison.InvariantCultureIgnoreCase ) >= 0);	
			bool bWillHaveSpace = ( m_CurrentFileName.IndexOf( " " ) >= 0);

			int iDotIdx = m_CurrentFileName.LastIndexOf('.');
			// A dot before the last path separator belongs to a directory, so the name is treated
			// as having no extension.
			if ( (m_CurrentFileName.LastIndexOf('\\') ) > iDotIdx)
				iDotIdx = -1;
			if ( (m_CurrentFileName.LastIndexOf('/') ) > iDotIdx)
				iDotIdx = -1;

			if (bWillInsertDate)
			{
				m_CurrentFileName = m_CurrentFileName.Replace("<d>", f_Date);
				m_CurrentFileName = m_CurrentFileName.Replace("<D>", f_Date);
				if ( (iDotIdx >= 0) && (!bWillInsertNumber))
				{
					// Replacing <d> shifts the extension, so its index is found again. When <n> is
					// also present the index is not needed later.
					iDotIdx = m_CurrentFileName.LastIndexOf('.');
				}
			}
			else if ((f_Date != null) && (f_Date != ""))
			{
				// Appended values are joined with a space if the template contains one, otherwise
				// with an underscore. For example, out/journal.txt with date D1 and number 7
				// becomes out/journal_D1.txt, then the index moves past D1, giving
				// out/journal_D1_7.txt.
				if (bWillHaveSpace)
				{
					f_Date = " " + f_Date;
				}
				else
				{
					f_Date = "_" + f_Date;
				}
				if (iDotIdx < 0)
				{
					m_CurrentFileName = m_CurrentFileName + f_Date;
				}
				else
				{
					m_CurrentFileName = m_CurrentFileName.Insert( iDotIdx, f_Date);
					iDotIdx += f_Date.Length;
				}
			}

			if (bWillInsertNumber)
			{
				m_CurrentFileName = m_CurrentFileName.Replace("<n>", f_ExportNumber);
				m_CurrentFileName = m_CurrentFileName.Replace("<N>", f_ExportNumber);
			}
			else if ((f_ExportNumber != null) && (f_ExportNumber != ""))
			{
				if (bWillHaveSpace)
				{
					f_ExportNumber = " " + f_ExportNumber;
				}
				else
				{
					f_ExportNumber = "_" + f_ExportNumber;
				}
				if (iDotIdx < 0)
				{
					m_CurrentFileName = m_CurrentFileName + f_ExportNumber;
				}
				else
				{
					m_CurrentFileName = m_CurrentFileName.Insert( iDotIdx, f_ExportNumber);
				}
			}
			return eGRetVal.AllOk;
		}

		protected String GetFileName( Int32 f_nFileId )
		{
			// Builds the name from the template with no date or number if none has been derived
			// yet.
			if (m_CurrentFileName == null)
				SetCurrentDate( null, null );

			if ( String.IsNullOrEmpty( m_CurrentFileName ) || ( f_nFileId == 0 ) )
				return m_CurrentFileName;

			string sIdToPrint = String.Format( "_[{0}]", f_nFileId );

			int iDotIdx = m_CurrentFileName.LastIndexOf('.');

			int iSlashIdx = m_CurrentFileName.LastIndexOf('\\');
			if ( iSlashIdx < 0 )
				iSlashIdx = m_CurrentFileName.LastIndexOf('/');

			// Id 3 on journal.txt gives journal_[3].txt, and a name without an extension gets the
			// suffix appended. The slash is only checked when the name has no backslash.
			if ( iDotIdx <= iSlashIdx )
				return m_CurrentFileName + sIdToPrint;

			return m_CurrentFileName.Insert(iDotIdx, sIdToPrint);
		}

		/// <summary>
		/// Create and open file
		/// </summary>
		/// <param name="f_bCanBeOwerWritten"></param>
		/// <returns></returns>
		public eGRetVal CreateFile( Boolean f_bCanBeOwerWritten )
		{
			if ( !IsEnabled() )
				return eGRetVal.InvalidCallOrder;

			try
			{
				Int32 Ii = 0;
				if ( f_bCanBeOwerWritten )
				{
					if ( File.Exists( GetFileName( 0 ) ) )
						File.Delete( GetFileName( 0 ) );
				}
				else
				{
					// Picks the first free name among ids 0 to 999 (journal.txt, journal_[1].txt,
					// and so on). If all 1000 exist, the call fails.
					while ( (Ii < 1000) && File.Exists( GetFileName( Ii ) ) )
						Ii++;
					if ( Ii > 999 )
						return eGRetVal.RawFileCanNotBeOverwritten;
				}
				// A null encoding, e.g. from an unknown name given to the second constructor,
				// falls back to the StreamWriter default.
				if ( m_Encoding != null )
					m_WriteFile = new StreamWriter( GetFileName( Ii ), false, m_Encoding );
				else
					m_WriteFile = new StreamWriter( GetFileName( Ii ) );
				
				m_WriteFile.BaseStream.Position = 0;

				m_WriteFile.NewLine = m_LineSeparator;

				return eGRetVal.AllOk;
			}
			catch
			{
				m_WriteFile = null;
				return eGRetVal.FileSaveError;
			}
		}


		/// <summary>
		/// Write line into Command rew file
		/// </summary>
		/// <param name="f_Line"></param>
		/// <returns></returns>
		public eGRetVal WriteLine( string f_Line )
		{
			if ( m_WriteFile == null )
				return eGRetVal.CanNotSaveFileNotOpen;

			if ( f_Line == null )
				return eGRetVal.InvalidInputZeroData;

			try
			{
				m_WriteFile.WriteLine( f_Line );
				return eGRetVal.AllOk;
			}
			catch
			{
				return eGRetVal.FileSaveError;
			}
		}


		/// <summary>
		/// Close command raw file
		/// </summary>
		/// <returns></returns>
		public eGRetVal Close()
		{
			if ( m_WriteFile == null )
				return eGRetVal.CanNotSaveFileNotOpen;

			try
			{
				m_WriteFile.Flush();
				m_WriteFile.Close();
				m_WriteFile.Dispose();

				m_WriteFile = null;

				return eGRetVal.AllOk;
			}
			catch
			{
				return eGRetVal.FileSaveError;
			}
			finally
			{
				// These are cleared even when closing fails, so the next GetFileName or
				// SetCurrentDate derives the name anew.
				m_CurrentFileDate = null;
				m_CurrentFileName = null;
				m_CurrentFileExport = null;
			}
		}


		/// <summary>
		/// Is Command raw file opened
		/// </summary>
		/// <returns></returns>
		public bool IsOpen()
		{
			return (m_WriteFile != null);
		}

		public bool IsEnabled()
		{
			return m_DefaultFileName != null;
		}

		#endregion
	}
}
