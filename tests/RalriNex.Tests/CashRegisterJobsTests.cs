using System;
using System.IO;
using System.Linq;
using EcrStandIn;
using Xunit;

namespace Telbetec.RalriNex.Tests
{
	/// <summary>Every library job end to end over TCP against the cash register stand-in (stubs/EcrStandIn).</summary>
	public sealed class CashRegisterJobsTests : IDisposable
	{
		private readonly CashRegisterStandIn m_Device = new CashRegisterStandIn();
		private readonly CCommLib m_Lib = new CCommLib();

		public CashRegisterJobsTests()
		{
			Attach(m_Lib, m_Device);
		}

		public void Dispose()
		{
			m_Lib.Dispose();
			m_Device.Dispose();
		}

		private static void Attach(CCommLib f_Lib, CashRegisterStandIn f_Device)
		{
			// Start(0) lets the system pick a free port and returns the port it bound, so tests
			// never collide on a fixed number; the library learns that number only through the
			// port setting below.
			int port = f_Device.Start(0);
			Assert.Equal(eGRetVal.AllOk, f_Lib.Initialize("SK"));
			Assert.Equal(eGRetVal.AllOk, f_Lib.SetActiveCashRegister(eCashRegisterUID.Euro50TE));
			Assert.Equal(eGRetVal.AllOk, f_Lib.SetConfigValue("port", "tcp://127.0.0.1:" + port));
		}

		private static eGRetVal ConnectTo(string f_Type, string f_Country)
		{
			using (var device = new CashRegisterStandIn(f_Type, f_Country))
			using (var lib = new CCommLib())
			{
				Attach(lib, device);
				return lib.Connect(null, null);
			}
		}

		[Fact]
		public void ConnectDisconnectAndAbort()
		{
			Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
			Assert.Equal(eGRetVal.AllOk, m_Lib.Disconnect());
			Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
			// Abort itself reports only CommandAccepted. The aborted state shows on the next call,
			// where Disconnect answers CommunicationAborted instead of AllOk.
			Assert.Equal(eGRetVal.CommandAccepted, m_Lib.Abort());
			Assert.Equal(eGRetVal.CommunicationAborted, m_Lib.Disconnect());
			Assert.Equal(eGRetVal.WrongEcrTypeConnected, ConnectTo("E50TE", "CZ"));
			Assert.Equal(eGRetVal.WrongEcrTypeConnected, ConnectTo("E50T", "SK"));
		}

		[Fact]
		public void DeviceInfoGivesTheDeviceValues()
		{
			// No Connect comes before these calls. With null, the call yields the field names;
			// with a tab-separated list, it yields only those values, each followed by a tab: here
			// E50TE, tab, 12345678, tab.
			Assert.Equal(eGRetVal.AllOk, m_Lib.ReceiveDeviceInfo(null, out string header));
			Assert.Equal("ecr_type\tcountry\tsw_version\tprotocol_version\tfiscal_mode\tserial_number\tecr_name\t", header);
			Assert.Equal(eGRetVal.AllOk, m_Lib.ReceiveDeviceInfo("ecr_type\tserial_number", out string values));
			Assert.Equal("E50TE\t12345678\t", values);
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetDeviceInfo("serial_number", out string serial));
			Assert.Equal("12345678", serial);
		}

		[Fact]
		public void TableIsRead()
		{
			Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
			Assert.True(m_Lib.IsTableSupported("PLU"));
			Assert.Equal(eGRetVal.TableOpenReadOneWriteOne, m_Lib.OpenTable("PLU"));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetHeader(out string header));
			Assert.Equal("NUMBER\tNAME\tPRICE\tACTIVE", header);
			Assert.Equal(3, m_Lib.GetRecordCount());
			// The filter limits iteration to records 2 to 3, so GetFirstRecord starts at 2 and the
			// second GetNextRecord reports NoMoreDataToRead. GetRecord by index still reaches
			// record 1, which lies outside the filter.
			Assert.Equal(eGRetVal.AllOk, m_Lib.SetFilter("2", "3", false));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetFirstRecord(out string index, out string record));
			Assert.Equal(("2", "2\tWater\t0.90\t1\t"), (index, record));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetNextRecord(out index, out record));
			Assert.Equal(("3", "3\tBread\t2.20\t0\t"), (index, record));
			Assert.Equal(eGRetVal.NoMoreDataToRead, m_Lib.GetNextRecord(out index, out record));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetRecord("1", out record));
			Assert.Equal("1\tCola\t1.50\t1\t", record);
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetTableInfo("programmable", out string programmable));
			Assert.Equal("3", programmable);
			Assert.Equal(eGRetVal.AllOk, m_Lib.CloseTable());
			Assert.False(m_Lib.IsTableSupported("NOSUCH"));
			Assert.Equal(eGRetVal.NotSupportedTable, m_Lib.OpenTable("NOSUCH"));
		}

		[Fact]
		public void TableIsWrittenAndCleared()
		{
			Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
			Assert.Equal(eGRetVal.TableOpenReadOneWriteOne, m_Lib.OpenTable("PLU"));
			Assert.Equal(eGRetVal.AllOk, m_Lib.SetHeader("number\tname\tprice\tactive"));
			Assert.Equal(eGRetVal.AllOk, m_Lib.SetRecord("4", "7\tČaj\t1.20\t1"));
			Assert.Equal("7\tČaj\t1.2\t1", m_Device.GetRecord("PLU", 4));
			// A record with three fields against a four-field header is refused.
			Assert.Equal(eGRetVal.InvalidInputMissingData, m_Lib.SetRecord("4", "7\tČaj\t1.20"));
			Assert.Equal(eGRetVal.AllOk, m_Lib.FlushRecords());
			// Clearing record 2 alone leaves record 3 in place. Read back later, the cleared slot
			// still appears as index 2, with zero and empty fields.
			Assert.Equal(eGRetVal.AllOk, m_Lib.ClearRecords("2", "2", eClearRecord.StandardMode));
			Assert.Null(m_Device.GetRecord("PLU", 2));
			Assert.NotNull(m_Device.GetRecord("PLU", 3));
			Assert.Equal(eGRetVal.AllOk, m_Lib.CloseTable());
			Assert.Equal(eGRetVal.TableOpenReadOneWriteOne, m_Lib.OpenTable("PLU"));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetHeader(out _));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetFirstRecord(out string index, out string record));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetNextRecord(out index, out record));
			Assert.Equal(("2", "0\t\t0\t0\t"), (index, record));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetNextRecord(out index, out record));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetNextRecord(out index, out record));
			Assert.Equal(("4", "7\tČaj\t1.2\t1\t"), (index, record));
			Assert.Equal(eGRetVal.NoMoreDataToRead, m_Lib.GetNextRecord(out index, out record));
			// A range clear answers CommandAccepted rather than AllOk, and its effect on record 3
			// is checked only after CloseTable. Record 4 lies outside the range and stays.
			Assert.Equal(eGRetVal.CommandAccepted, m_Lib.ClearRecords("0", "3", eClearRecord.StandardMode));
			Assert.Equal(eGRetVal.AllOk, m_Lib.CloseTable());
			Assert.Null(m_Device.GetRecord("PLU", 3));
			Assert.NotNull(m_Device.GetRecord("PLU", 4));
			// ClearTable takes a table name rather than using the open table; afterwards even
			// record 1 is gone.
			Assert.Equal(eGRetVal.AllOk, m_Lib.ClearTable("PLU"));
			Assert.Null(m_Device.GetRecord("PLU", 1));
			// DEPT opens with a different status from PLU, and writing to it fails with
			// TableOpenedAsReadOnly.
			Assert.Equal(eGRetVal.TableOpenReadOneWriteNone, m_Lib.OpenTable("DEPT"));
			Assert.Equal(eGRetVal.TableOpenedAsReadOnly, m_Lib.SetRecord("1", "Food\t5"));
		}

		[Fact]
		public void ReportIsPrinted()
		{
			Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
			Assert.Equal(eGRetVal.AllOk, m_Lib.MakeReport("DAILY", "day\tz_report", "", ""));
			Assert.Contains(m_Device.Printed, line => line.StartsWith("DAILY Z REPORT"));
			Assert.True(m_Lib.SupportReport("DAILY", "day\tz_report\tmode_r\tprint", "", ""));
			Assert.False(m_Lib.SupportReport("DAILY", "month\tz_report\tmode_r\tprint", "", ""));
		}

		[Fact]
		public void LogoIsSentAndReceived()
		{
			string sent = Path.GetTempFileName(), received = Path.GetTempFileName(), large = Path.GetTempFileName();
			try
			{
				// The 64-pixel-wide logo must come back byte for byte. The 400-pixel one, built
				// the same way, is refused with FileFormatError.
				File.WriteAllBytes(sent, Bitmap(64, 8));
				File.WriteAllBytes(large, Bitmap(400, 8));
				Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
				Assert.Equal(eGRetVal.AllOk, m_Lib.SendGrLogo("LOGO", sent));
				Assert.Equal(eGRetVal.AllOk, m_Lib.ReceiveGrLogo("LOGO", received));
				Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(received));
				Assert.Equal(eGRetVal.FileFormatError, m_Lib.SendGrLogo("LOGO", large));
			}
			finally
			{
				File.Delete(sent);
				File.Delete(received);
				File.Delete(large);
			}
		}

		/* A 1-bpp uncompressed BMP with a 40-byte DIB header, a 2-colour palette and a pattern in its rows. */
		private static byte[] Bitmap(int f_Width, int f_Height)
		{
			// Each row holds one bit per pixel, padded to a multiple of four bytes: width 64 gives
			// (64+31)/32*4 = 8 bytes and width 400 gives 52. Pixel data starts after the 14-byte
			// file header, the 40-byte DIB header and two 4-byte palette entries, at byte 62.
			int rowLength = (f_Width + 31) / 32 * 4, offset = 14 + 40 + 8;
			var stream = new MemoryStream();
			using (var writer = new BinaryWriter(stream))
			{
				// The file header holds the BM signature, the total size (62 + 8*8 = 126 for 64 by
				// 8), a zero reserved field and the pixel offset.
				writer.Write((ushort)0x4D42);
				writer.Write(offset + rowLength * f_Height);
				writer.Write(0);
				writer.Write(offset);
				// The DIB header holds its own size, the width, the height, one plane and one bit
				// per pixel.
				writer.Write(40);
				writer.Write(f_Width);
				writer.Write(f_Height);
				writer.Write((ushort)1);
				writer.Write((ushort)1);
				// These are six zero integers: no compression, then image size, resolution and
				// colour counts all left at zero.
				writer.Write(new byte[24]);
				// The palette entries are in blue, green, red, reserved order: black first, then
				// white.
				writer.Write(new byte[] { 0, 0, 0, 0, 255, 255, 255, 0 });
				// The row bytes are i*37 truncated to a byte, so the pixels are not uniform, and a
				// round trip that lost or reordered bytes would show up.
				writer.Write(Enumerable.Range(0, rowLength * f_Height).Select(i => (byte)(i * 37)).ToArray());
			}
			// ToArray still works after the writer has closed the MemoryStream.
			return stream.ToArray();
		}

		[Fact]
		public void DateTimeAndFunctionsAreNotSupported()
		{
			// Neither call is preceded by Connect. SupportFunction answers false for an unknown
			// function name.
			Assert.Equal(eGRetVal.NotSupportedOperation, m_Lib.SetDateTime());
			Assert.False(m_Lib.SupportFunction("X"));
		}

		[Fact]
		public void ReceiptIsPrinted()
		{
			Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
			Assert.Equal(eGRetVal.AllOk, m_Lib.OpenReceipt(null, null));
			Assert.Equal(eGRetVal.AllOk, m_Lib.GetReceiptHeader("SALE", out string header));
			Assert.Equal("plu\tqty\tprice\t", header);
			Assert.Equal(eGRetVal.AllOk, m_Lib.ReceiptCommand("SALE", "1\t2\t1.50"));
			Assert.Equal(eGRetVal.AllOk, m_Lib.ReceiptCommand("TOTAL", null));
			Assert.Equal(eGRetVal.NotSupportedReceiptCommand, m_Lib.ReceiptCommand("VOID", "1"));
			Assert.Equal(eGRetVal.AllOk, m_Lib.CloseReceipt());
			// Printed holds exactly these two lines: the SALE for PLU 1 names Cola and multiplies
			// 2 by 1.50, and the refused VOID adds nothing.
			Assert.Equal(new[] { "Cola 2 x 1.50 = 3.00", "TOTAL 3.00" }, m_Device.Printed);
		}

		[Fact]
		public void LinkAndApplicationLogsGoToTheConsole()
		{
			// Console output is process-wide, so it is captured only around these calls and
			// restored in finally. The value con sends the link log and the application log there,
			// and Connect's exchange shows the GETDEVINFO request and the received lines.
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Assert.Equal(eGRetVal.AllOk, m_Lib.SetConfigValue("link_log", "con"));
				Assert.Equal(eGRetVal.AllOk, m_Lib.SetConfigValue("app_log", "con"));
				Assert.Equal(eGRetVal.AllOk, m_Lib.Connect(null, null));
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("<-- (received)", output.ToString());
			Assert.Contains("GETDEVINFO", output.ToString());
			Assert.Contains("Connect(", output.ToString());
		}
	}
}
