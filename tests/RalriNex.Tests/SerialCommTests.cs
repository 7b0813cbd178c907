using System.Diagnostics;
using System.IO;
using System.Threading;
using EcrStandIn;
using Xunit;

namespace Telbetec.RalriNex.Tests
{
	/// <summary>The library over a serial line (SerialComm) against the cash register stand-in (stubs/EcrStandIn),
	/// through a socat pseudo-terminal pair: the library on /dev/ttyECR0, the stand-in on /dev/ttyECR1.</summary>
	public sealed class SerialCommTests
	{
		private const string c_Socat = "/usr/bin/socat";
		private const string c_LibEnd = "/dev/ttyECR0", c_DeviceEnd = "/dev/ttyECR1";

		[Fact]
		public void JobsRunOverASerialLine()
		{
			if (!File.Exists(c_Socat))
			{
				return; // no socat (Debian package, .ci/run installs it): no serial line to test on
			}
			// raw and echo=0 make the pair pass bytes through unchanged, without echoing them
			// back.
			Process socat = Process.Start(new ProcessStartInfo(c_Socat,
				"pty,raw,echo=0,link=" + c_LibEnd + " pty,raw,echo=0,link=" + c_DeviceEnd) { UseShellExecute = false });
			try
			{
				// socat creates the links on its own schedule, so this waits at most 50 times 100
				// ms, five seconds in all, and then goes on whether the links exist or not.
				for (int i = 0; i < 50 && !(File.Exists(c_LibEnd) && File.Exists(c_DeviceEnd)); i++)
				{
					Thread.Sleep(100);
				}
				using (var device = new CashRegisterStandIn())
				using (var lib = new CCommLib())
				{
					device.StartSerial(c_DeviceEnd);
					Assert.Equal(eGRetVal.AllOk, lib.Initialize("SK"));
					Assert.Equal(eGRetVal.AllOk, lib.SetActiveCashRegister(eCashRegisterUID.Euro50TE));
					// A bare device path is refused with NotSupportedLinkProctocolType. The path
					// followed by :38400 is accepted.
					Assert.Equal(eGRetVal.NotSupportedLinkProctocolType, lib.SetConfigValue("port", "/dev/null"));
					Assert.Equal(eGRetVal.AllOk, lib.SetConfigValue("port", c_LibEnd + ":38400"));
					Assert.Equal(eGRetVal.AllOk, lib.Connect(null, null));
					Assert.Equal(eGRetVal.AllOk, lib.GetDeviceInfo("serial_number", out string serial));
					Assert.Equal("12345678", serial);
					Assert.Equal(eGRetVal.TableOpenReadOneWriteOne, lib.OpenTable("PLU"));
					Assert.Equal(eGRetVal.AllOk, lib.GetHeader(out string header));
					Assert.Equal("NUMBER\tNAME\tPRICE\tACTIVE", header);
					Assert.Equal(eGRetVal.AllOk, lib.GetFirstRecord(out string index, out string record));
					Assert.Equal(("1", "1\tCola\t1.50\t1\t"), (index, record));
					Assert.Equal(eGRetVal.AllOk, lib.GetNextRecord(out index, out record));
					Assert.Equal(("2", "2\tWater\t0.90\t1\t"), (index, record));
					Assert.Equal(eGRetVal.AllOk, lib.GetNextRecord(out index, out record));
					Assert.Equal(("3", "3\tBread\t2.20\t0\t"), (index, record));
					Assert.Equal(eGRetVal.NoMoreDataToRead, lib.GetNextRecord(out index, out record));
					Assert.Equal(eGRetVal.AllOk, lib.Disconnect());
				}
			}
			finally
			{
				socat.Kill(); // SIGKILL leaves socat's links behind
				socat.WaitForExit();
				socat.Dispose();
				// The links are removed here so that the next run's wait loop does not find stale
				// ones.
				File.Delete(c_LibEnd);
				File.Delete(c_DeviceEnd);
			}
		}
	}
}
