// Example host of the library's C entry points: it calls the exported functions of StaticExport as a native
// program would, with buffers of a fixed capacity, and prints what each call returned.
// Usage: StaticExportHost <port of the cash register at 127.0.0.1>
using System;
using System.Text;
using Telbetec.RalriNex;
using Telbetec.RalriNex.PublicInterface;

namespace Telbetec.StaticExportHost
{
	internal static class Program
	{
		/// <summary>
		/// Capacity and maximum capacity of every StringBuilder here, so each buffer holds at most
		/// 256 characters and cannot grow past that.
		/// </summary>
		private const int BufferSize = 256;

		/// <summary>
		/// Exits with 2 on a wrong argument count, 1 when ConnectA does not return AllOk, and 0
		/// otherwise, even if a later call fails.
		/// </summary>
		private static int Main(string[] f_Args)
		{
			if (f_Args.Length != 1)
			{
				Console.Error.WriteLine("usage: StaticExportHost <port>");
				return 2;
			}
			StringBuilder buffer = new StringBuilder(BufferSize, BufferSize);
			StringBuilder index = new StringBuilder(BufferSize, BufferSize);

			Show("InitializeA(SK)", StaticExport.InitializeA("SK"), null);
			Console.WriteLine("GetCashRegisterCount() = " + StaticExport.GetCashRegisterCount());
			// The uid returned for entry 1 becomes the active cash register on the next call.
			Show("GetCashRegisterNameA(1)", StaticExport.GetCashRegisterNameA(1, out eCashRegisterUID uid, buffer), buffer);
			Show("SetActiveCashRegister(" + uid + ")", StaticExport.SetActiveCashRegister(uid), null);
			Show("SetConfigValueA(port)", StaticExport.SetConfigValueA("port", "tcp://127.0.0.1:" + f_Args[0]), null);
			Show("GetConfigValueA(port)", StaticExport.GetConfigValueA("port", buffer), buffer);
			eGRetVal retVal = StaticExport.ConnectA(null, null);
			Show("ConnectA()", retVal, null);
			if (retVal != eGRetVal.AllOk)
				return 1;
			Show("OpenTableA(PLU)", StaticExport.OpenTableA("PLU"), null);
			Show("GetHeaderA()", StaticExport.GetHeaderA(buffer), buffer);
			retVal = StaticExport.GetFirstRecordA(index, buffer);
			// The loop stops at the first result other than AllOk, and that result is printed
			// after the loop.
			while (retVal == eGRetVal.AllOk)
			{
				Show("record " + index, retVal, buffer);
				retVal = StaticExport.GetNextRecordA(index, buffer);
			}
			Show("GetNextRecordA()", retVal, null);
			Show("CloseTable()", StaticExport.CloseTable(), null);
			Show("Disconnect()", StaticExport.Disconnect(), null);
			return 0;
		}

		/// <summary>
		/// Prints the call label, the error text for its return value and, when a buffer is given,
		/// the buffer contents with tabs shown as '|'.
		/// </summary>
		private static void Show(string f_Call, eGRetVal f_RetVal, StringBuilder f_Buffer)
		{
			StringBuilder text = new StringBuilder(BufferSize, BufferSize);
			StaticExport.GetErrorTextA(f_RetVal, text);
			Console.WriteLine(f_Call + " == " + text + ((f_Buffer != null) ? ": " + f_Buffer.ToString().Replace('\t', '|') : ""));
		}
	}
}
