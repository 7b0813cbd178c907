using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using EcrStandIn;
using Xunit;

namespace Telbetec.RalriNex.Tests
{
	/// <summary>The console program EvsafenConsole run as a user runs it (mono EvsafenConsole.exe …) against the cash register stand-in.</summary>
	public sealed class ConsoleJobsTests : IDisposable
	{
		private readonly CashRegisterStandIn m_Device = new CashRegisterStandIn();
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "evsafen-" + Guid.NewGuid().ToString("N"));
		private readonly string m_Settings;

		public ConsoleJobsTests()
		{
			Directory.CreateDirectory(m_Folder);
			m_Settings = Path.Combine(m_Folder, "evsafen.cfg");
			// The settings file has name=value lines; the port line carries the port that Start(0)
			// chose.
			File.WriteAllText(m_Settings, "country=SK\nport=tcp://127.0.0.1:" + m_Device.Start(0) + "\n");
		}

		public void Dispose()
		{
			m_Device.Dispose();
			Directory.Delete(m_Folder, true);
		}

		private int Run(out string f_Output, params string[] f_Args)
		{
			// The program is looked up next to the test assembly, so the build must copy it there.
			string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ConsoleJobsTests).Assembly.CodeBase).LocalPath), "EvsafenConsole.exe");
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(f_Args, a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			using (Process process = Process.Start(start))
			{
				// Standard output is read to the end before WaitForExit, so a full pipe cannot
				// stall the child while the test waits on it.
				f_Output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		private string File_(string f_Name) => Path.Combine(m_Folder, f_Name);

		[Fact]
		public void TableIsReadIntoEachFileType()
		{
			// Each output type reads the same three PLU records, and the asserts below compare
			// them format by format.
			foreach (string type in new[] { "csv", "csv_h", "edf", "xml", "raw", "nul" })
				Assert.Equal(0, Run(out _, "Euro-50TE", "PLU", File_("plu." + type), "/read", "/type:" + type, "/set:" + m_Settings));

			// csv puts the record index before the fields and ends lines with CRLF. csv_h adds a
			// RECORD_ID header, and edf names the table in the first header cell and uses LF. raw
			// drops the index, and nul writes no file.
			Assert.Equal("1\t1\tCola\t1.50\t1\t\r\n2\t2\tWater\t0.90\t1\t\r\n3\t3\tBread\t2.20\t0\t\r\n", File.ReadAllText(File_("plu.csv")));
			Assert.StartsWith("RECORD_ID\tNUMBER\tNAME\tPRICE\tACTIVE\r\n1\t1\tCola\t1.50\t1\t\r\n", File.ReadAllText(File_("plu.csv_h")));
			Assert.StartsWith("PLU\tNUMBER\tNAME\tPRICE\tACTIVE\n1\t1\tCola\t1.50\t1\t\n", File.ReadAllText(File_("plu.edf")));
			var xml = new XmlDocument();
			xml.Load(File_("plu.xml"));
			Assert.Equal(new[] { "1 Cola 1.50 1", "2 Water 0.90 1", "3 Bread 2.20 0" }, xml.SelectNodes("/plu/plu").Cast<XmlElement>()
				.Select(e => string.Join(" ", e.GetAttribute("number"), e.GetAttribute("name"), e.GetAttribute("price"), e.GetAttribute("active"))));
			Assert.Equal("1\tCola\t1.50\t1\t\n2\tWater\t0.90\t1\t\n3\tBread\t2.20\t0\t\n", File.ReadAllText(File_("plu.raw")));
			Assert.False(File.Exists(File_("plu.nul")));
		}

		[Fact]
		public void FilesAreWrittenIntoTheTable()
		{
			// The csv_h file carries record 4. The edf file carries record 5 with only number and
			// name, so only the start of record 5 is checked.
			File.WriteAllText(File_("new.csv"), "RECORD_ID\tnumber\tname\tprice\tactive\r\n4\t40\tTea\t1.10\t1\r\n");
			File.WriteAllText(File_("new.edf"), "PLU\tnumber\tname\n5\t50\tMilk\n");
			Assert.Equal(0, Run(out _, "Euro-50TE", "PLU", File_("new.csv"), "/write", "/type:csv_h", "/set:" + m_Settings));
			Assert.Equal(0, Run(out _, "Euro-50TE", "PLU", File_("new.edf"), "/write", "/type:edf", "/set:" + m_Settings));
			Assert.Equal("40\tTea\t1.1\t1", m_Device.GetRecord("PLU", 4));
			Assert.StartsWith("50\tMilk", m_Device.GetRecord("PLU", 5));

			// Writing to the read-only DEPT table exits with 15, and the output names
			// ReadOnlyData.
			Assert.Equal(15, Run(out string output, "Euro-50TE", "DEPT", File_("new.csv"), "/write", "/type:csv_h", "/set:" + m_Settings));
			Assert.Contains("ReadOnlyData", output);
		}

		[Fact]
		public void DeviceInfoIsShown()
		{
			Assert.Equal(0, Run(out string output, "Euro-50TE", "/info", "/set:" + m_Settings));
			Assert.Contains("serial_number    = 12345678", output);
			Assert.Contains("ecr_type         = E50TE", output);
		}

		[Fact]
		public void MistakesAreReported()
		{
			// These are the exit codes checked: 6 with no arguments (the usage text lists /info),
			// 7 for an unknown switch, 8 for an unknown register name, 18 for an unknown table,
			// and 1 for an unknown settings line, which is echoed back.
			Assert.Equal(6, Run(out string output));
			Assert.Contains("/info", output);
			Assert.Equal(7, Run(out _, "Euro-50TE", "/info", "/bogus"));
			Assert.Equal(8, Run(out _, "Euro-50XX", "/info", "/set:" + m_Settings));
			Assert.Equal(18, Run(out output, "Euro-50TE", "NOSUCH", File_("x.csv"), "/read", "/type:csv", "/set:" + m_Settings));
			Assert.Contains("TableNotSupported", output);
			File.AppendAllText(m_Settings, "no_such_setting=1\n");
			Assert.Equal(1, Run(out output, "Euro-50TE", "/info", "/set:" + m_Settings));
			Assert.Contains("IncorrectSettingsFile: no_such_setting=1", output);
		}
	}
}
