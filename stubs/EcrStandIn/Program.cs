// Stand-in for the Euro-50 cash register device, not part of the product: the command line.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace EcrStandIn
{
	public static class Program
	{
		private const string c_Usage = "usage: EcrStandIn <port> [--type E50TE] [--country SK] [--serial /dev/ttyECR1]";

		/// <summary>EcrStandIn &lt;port&gt; [--type T] [--country CC] [--serial DEVICE]: serves 127.0.0.1:port (and the serial line DEVICE,
		/// e.g. a socat pty end) until killed or stdin closes.</summary>
		public static int Main(string[] f_Args)
		{
			string type = "E50TE", country = "SK", serial = null;
			if (f_Args.Length == 0 || !int.TryParse(f_Args[0], out int port) || f_Args.Length % 2 == 0)
			{
				Console.Error.WriteLine(c_Usage);
				return 2;
			}
			for (int i = 1; i < f_Args.Length; i += 2)
			{
				switch (f_Args[i])
				{
					case "--type": type = f_Args[i + 1]; break;
					case "--country": country = f_Args[i + 1]; break;
					case "--serial": serial = f_Args[i + 1]; break;
					default:
						Console.Error.WriteLine(c_Usage);
						return 2;
				}
			}
			using (CashRegisterStandIn standIn = new CashRegisterStandIn(type, country) { Log = Console.Out })
			{
				port = standIn.Start(port);
				if (serial != null)
				{
					standIn.StartSerial(serial);
				}
				Console.WriteLine("EcrStandIn: Euro-50 cash register stand-in, type " + type + ", country " + country + ", on 127.0.0.1:" + port
					+ (serial != null ? " and " + serial : ""));
				if (WatchStandardInput())
				{
					while (Console.In.Read() >= 0)
					{
					}
					Console.WriteLine("EcrStandIn: stdin closed, stopping");
				}
				else
				{
					Thread.Sleep(Timeout.Infinite);
				}
			}
			return 0;
		}

		[DllImport("libc")]
		private static extern int readlink(string f_Path, byte[] f_Buffer, int f_Size);
		[DllImport("libc")]
		private static extern int tcgetpgrp(int f_Fd);
		[DllImport("libc")]
		private static extern int getpgrp();

		/* Started in the background, stdin is /dev/null (ends at once) or a terminal we may not read: then run until killed. */
		private static bool WatchStandardInput()
		{
			try
			{
				if (!Console.IsInputRedirected)
				{
					return tcgetpgrp(0) == getpgrp();
				}
				byte[] path = new byte[64];
				int length = readlink("/proc/self/fd/0", path, path.Length);
				return length < 0 || Encoding.ASCII.GetString(path, 0, length) != "/dev/null";
			}
			catch (Exception)
			{
				return true; // no libc (Windows)
			}
		}
	}
}
