/*
 * Renders text for the console by replacing each control character (codes 0 to 31) with a
 * printable substitute. The static constructor builds default substitutes, then lets lines of an
 * optional config file override them.
 */
using System;
using System.Text;
using Telbetec.Utils;
using System.Reflection;


namespace Telbetec.ConUtils
{
	class CConOut 
	{
		static CConOut ()
		{
			s_SubstChars = new string[32];
			s_SubstDef = new string[32];

			int i;
			for (i = 0; i < s_SubstChars.Length; i++)
			{
				s_SubstChars[i] = ((char)i).ToString();
				// The default substitute is the code as two hex digits, e.g. char 27 becomes
				// \x1b«. Entries 0, 9, 10 and 30 are then overridden.
				s_SubstDef[i] = String.Format(  "\\x{0}«", i.ToString("x2"));
			}
			s_SubstDef[0] = "»nul«";
			s_SubstDef[9] = " » ";
			s_SubstDef[10] = "";
			s_SubstDef[30] = "▲";

			#region Read config file for shite conversion

			string ExeFidName = Assembly.GetExecutingAssembly().Location;

			string CfgFidName = ExeFidName.Substring( 0, ExeFidName.Length - 3 ) + "log.cfg";
			using ( CDataFile ShitConvertFD = new CDataFile() )
			{
				if(ShitConvertFD.OpenFile( CfgFidName ) == Telbetec.RalriNex.eGRetVal.AllOk )
				{
					i = 0;
					string sNextTra;
					while ( ShitConvertFD.ReadLine( out sNextTra ) )
					{
						// Line n of the config file replaces the substitute for code n, in order
						// from 0. Lines past the 32nd are ignored.
						s_SubstDef[i] = sNextTra;
						i++; 
						if (i >= s_SubstDef.Length)
							break;
					}
					ShitConvertFD.Close();
				}
			}

			#endregion

		}

		public static string TextToCon( string f_InText )
		{
			StringBuilder sbOutText = new StringBuilder( f_InText.Length * 3 );
			foreach ( char chrNextChar in f_InText )
			{
				// Only codes 0 to 31 are substituted, so a line feed is dropped and a tab becomes
				// " » ". Every other character is copied unchanged.
				if ( ( chrNextChar >= (char)0 ) && (chrNextChar < (char)32) )
					sbOutText.Append( s_SubstDef[(int)chrNextChar] );
				else
					sbOutText.Append( chrNextChar );
			}
			return sbOutText.ToString();
		}

		private static string[] s_SubstChars;
		private static string[] s_SubstDef; 
	}
}
