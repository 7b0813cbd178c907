/*
 * Builds a table of 32 replacement strings for control characters, lets lines of a config file
 * beside the assembly override it, and uses it to render text with those characters replaced.
 */
using System.Globalization;
using System.Text;

namespace Telbetec.ConUtils
{
	static class ConsoleOut
	{
		private static readonly string[] s_SubstDef;

		static ConsoleOut()
		{
			s_SubstDef = new string[32];
			for (int i = 0; i < s_SubstDef.Length; i++)
			{
				s_SubstDef[i] = string.Format(CultureInfo.CurrentCulture, "\\x{0:x2}«", i);
			}
			s_SubstDef[0x00] = "»null«";
			s_SubstDef[0x09] = " » ";
			s_SubstDef[0x0A] = "";
			s_SubstDef[0x1E] = "▲";

			var asmPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
			// Swaps the last three characters of the assembly path for "log.cfg", so "App.dll"
			// becomes "App.log.cfg".
			asmPath = asmPath.Substring(0, asmPath.Length - 3) + "log.cfg";

			using (var df = new Utils.DataFile())
			{
				if (df.OpenFile(asmPath) == Telbetec.RalriNex.eGRetVal.AllOk)
				{
					int idx = 0;
					while (df.ReadLine(out var ss))
					{
						// File lines replace table entries in order from index 0, and any lines
						// past the 32nd are ignored.
						s_SubstDef[idx] = ss;
						idx++;
						if (idx >= s_SubstDef.Length)
							break;
					}
					df.Close();
				}
			}
		}

		public static string TextToCon(string f_InText)
		{
			var result = new StringBuilder(f_InText.Length * 3);

			foreach (var chr in f_InText)
			{
				if (chr >= 0x00 && chr < 0x20)
				{
					result.Append(s_SubstDef[chr]);
				}
				else
				{
					result.Append(chr);
				}
			}

			return result.ToString();
		}
	}
}
