// Stand-in for the Euro-50 cash register device, not part of the product.
// It answers the library's text protocol (CMD\tREQ[\tDATA]\n -> CMD\tRSP\t<code>[\tDATA]\n) from in-memory tables
// and prints what a real device would print (reports, receipt lines) on its console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EcrStandIn
{
	/// <summary>A Euro-50 cash register stand-in: tables PLU, DEPT and LOGO, reports and receipts, served over TCP or a serial line.</summary>
	public sealed class CashRegisterStandIn : IDisposable
	{
		/* Device error codes, as ErrorTranslator maps them */
		private const string c_IndexOutOfRange = "0x80010002";   // InvalidInputRecordIndexOutOfRange
		private const string c_MissingData = "0x80020005";       // InvalidInputMissingDataEcr
		private const string c_ItemNotFound = "0x80040020";      // ReceiptError_ItemNotFound
		private const string c_NoRecord = "0x80060007";          // Unknown_or_NA_Record
		private const string c_UnknownTable = "0x80060009";      // NotSupportedTable
		private const string c_BadParameters = "0x80070005";     // IncorrectParameters
		private const string c_UnknownCommand = "0x80070007";    // UnknownCommand
		private const string c_Logo = "LOGO";

		/// <summary>The device's text encoding.</summary>
		public static readonly Encoding TextEncoding = Encoding.GetEncoding(1250);

		private sealed class Table
		{
			public readonly string[] Columns;
			public readonly int MaxIndex;
			public readonly SortedDictionary<int, string[]> Records = new SortedDictionary<int, string[]>();
			public string[] Current;
			public string[] Empty; // an unused or reset slot below the count: empty texts, zero numbers

			public Table(int f_MaxIndex, params string[] f_Columns)
			{
				MaxIndex = f_MaxIndex;
				Columns = f_Columns;
				Current = f_Columns;
				Empty = f_Columns.Select(name => "").ToArray();
			}
		}

		private readonly object m_Sync = new object();
		private readonly string m_Type;
		private readonly string m_Country;
		private readonly Dictionary<string, Table> m_Tables = new Dictionary<string, Table>();
		private readonly List<string> m_Printed = new List<string>();
		private readonly List<TcpClient> m_Clients = new List<TcpClient>();
		private string m_LogoHead;
		private decimal m_Receipt, m_DaySales;
		private int m_DayReceipts, m_ZCount;
		private TcpListener m_Listener;
		private Thread m_AcceptThread;
		private Stream m_Line;

		/// <summary>Where requests and replies are logged (null: not logged).</summary>
		public TextWriter Log { get; set; }

		/// <summary>A device that identifies itself as <paramref name="f_Type"/> of <paramref name="f_Country"/>.</summary>
		public CashRegisterStandIn(string f_Type = "E50TE", string f_Country = "SK")
		{
			m_Type = f_Type;
			m_Country = f_Country;
			Table plu = new Table(1000, "NUMBER", "NAME", "PRICE", "ACTIVE") { Empty = new[] { "0", "", "0", "0" } };
			plu.Records[1] = new[] { "1", "Cola", "1.50", "1" };
			plu.Records[2] = new[] { "2", "Water", "0.90", "1" };
			plu.Records[3] = new[] { "3", "Bread", "2.20", "0" };
			Table dept = new Table(99, "NAME", "VAT") { Empty = new[] { "", "0" } };
			dept.Records[1] = new[] { "Food", "10" };
			dept.Records[2] = new[] { "Drinks", "20" };
			m_Tables["PLU"] = plu;
			m_Tables["DEPT"] = dept;
			m_Tables[c_Logo] = new Table(96, "ROW");
		}

		/// <summary>Listens on 127.0.0.1:<paramref name="f_Port"/> (0: a free port) and returns the port.</summary>
		public int Start(int f_Port)
		{
			m_Listener = new TcpListener(IPAddress.Loopback, f_Port);
			m_Listener.Start();
			m_AcceptThread = new Thread(AcceptConnections) { IsBackground = true, Name = "EcrStandIn" };
			m_AcceptThread.Start();
			return ((IPEndPoint)m_Listener.LocalEndpoint).Port;
		}

		/// <summary>Serves the serial line <paramref name="f_Device"/> (e.g. a socat pty end) on a background thread until it ends.</summary>
		public void StartSerial(string f_Device)
		{
			m_Line = new FileStream(f_Device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			Log?.WriteLine("serving the serial line " + f_Device);
			new Thread(() => { ServeLine(m_Line); Log?.WriteLine("serial line closed"); }) { IsBackground = true, Name = "EcrStandIn " + f_Device }.Start();
		}

		/// <summary>Stops listening and closes every open connection.</summary>
		public void Stop()
		{
			m_Listener?.Stop();
			m_Line?.Close();
			lock (m_Clients)
			{
				m_Clients.ForEach(client => client.Close());
			}
			m_AcceptThread?.Join();
			m_Listener = null;
			m_AcceptThread = null;
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>The stored record <paramref name="f_Index"/> of a table, values TAB-joined in the table's full column order
		/// (LOGO: the row as hex, index 0 the bitmap header); null when there is none.</summary>
		public string GetRecord(string f_Table, int f_Index)
		{
			lock (m_Sync)
			{
				if (f_Table == c_Logo && f_Index == 0) return m_LogoHead;
				return m_Tables.TryGetValue(f_Table, out Table table) && table.Records.TryGetValue(f_Index, out string[] values)
					? string.Join("\t", values) : null;
			}
		}

		/// <summary>The lines the device printed so far (reports, receipt lines).</summary>
		public IList<string> Printed
		{
			get { lock (m_Sync) return m_Printed.ToArray(); }
		}

		private void AcceptConnections()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = m_Listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return; // stopped
				}
				client.NoDelay = true;
				lock (m_Clients)
				{
					m_Clients.Add(client);
				}
				new Thread(() => ServeClient(client)) { IsBackground = true }.Start();
			}
		}

		private void ServeClient(TcpClient f_Client)
		{
			Log?.WriteLine("connection from " + f_Client.Client.RemoteEndPoint);
			ServeLine(f_Client.GetStream());
			f_Client.Close();
			lock (m_Clients)
			{
				m_Clients.Remove(f_Client);
			}
			Log?.WriteLine("connection closed");
		}

		private void ServeLine(Stream f_Stream)
		{
			try
			{
				Serve(f_Stream);
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
			}
		}

		/// <summary>Answers the request lines read from a stream (a socket or a serial line) until it ends;
		/// each reply is written in one piece.</summary>
		public void Serve(Stream f_Stream)
		{
			MemoryStream line = new MemoryStream();
			byte[] buffer = new byte[4096];
			int count;
			while ((count = f_Stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				for (int i = 0; i < count; i++)
				{
					if (buffer[i] != '\n')
					{
						line.WriteByte(buffer[i]);
						continue;
					}
					byte[] reply = TextEncoding.GetBytes(Handle(TextEncoding.GetString(line.ToArray())) + "\n");
					line.SetLength(0);
					f_Stream.Write(reply, 0, reply.Length);
					f_Stream.Flush();
				}
			}
		}

		/// <summary>One request line (without its '\n') to its reply line (without '\n').</summary>
		public string Handle(string f_Request)
		{
			string[] parts = f_Request.Split('\t');
			string reply;
			Log?.WriteLine("> " + f_Request.Replace('\t', ' '));
			lock (m_Sync)
			{
				reply = parts.Length < 2 || parts[1] != "REQ" ? c_BadParameters : Execute(parts[0], parts.Skip(2).ToArray());
			}
			reply = parts[0] + "\tRSP\t" + reply;
			Log?.WriteLine("< " + reply.Replace('\t', ' '));
			return reply;
		}

		private string Execute(string f_Command, string[] f_Args)
		{
			switch (f_Command)
			{
				case "CONNECT":
					foreach (Table table in m_Tables.Values)
					{
						table.Current = table.Columns;
					}
					return "0";
				case "DISCONNECT":
				case "GETDEVSTATE":
					return "0";
				case "GETDEVINFO":
					return "0\t" + m_Type + "\t" + m_Country + "\t1.0\t2.1\tF\t12345678";
				case "MAKEREPORT":
					return MakeReport(f_Args);
				case "SALE":
					return Sale(f_Args);
				case "TOTAL":
					Print("TOTAL " + Money(m_Receipt));
					m_DaySales += m_Receipt;
					m_DayReceipts++;
					m_Receipt = 0;
					return "0";
				case "GETHEAD":
				case "SETHEAD":
				case "GETCOUNT":
				case "GETREC":
				case "SETREC":
				case "RESETREC":
				case "CLEAR":
					if (f_Args.Length == 0 || !m_Tables.TryGetValue(f_Args[0], out Table tab))
					{
						return c_UnknownTable;
					}
					return TableCommand(f_Command, f_Args[0] == c_Logo, tab, f_Args.Skip(1).ToArray());
				default:
					return c_UnknownCommand;
			}
		}

		private string TableCommand(string f_Command, bool f_Logo, Table f_Table, string[] f_Args)
		{
			SortedDictionary<int, string[]> records = f_Table.Records;
			switch (f_Command)
			{
				case "GETHEAD":
					if (f_Logo)
					{
						return m_LogoHead == null ? c_NoRecord : "0\t" + m_LogoHead;
					}
					return "0\t" + string.Join("\t", f_Table.Current);
				case "SETHEAD":
					if (f_Args.Length == 0)
					{
						return c_MissingData;
					}
					if (f_Logo)
					{
						m_LogoHead = f_Args[0]; // a new bitmap: its rows follow
						records.Clear();
						return "0";
					}
					string[] columns = f_Args.Select(name => name.ToUpperInvariant()).ToArray();
					if (columns.Any(name => !f_Table.Columns.Contains(name)))
					{
						return c_BadParameters;
					}
					f_Table.Current = columns;
					return "0";
				case "GETCOUNT":
					return "0\t" + (records.Count == 0 ? 0 : records.Keys.Max());
				case "CLEAR":
					records.Clear();
					if (f_Logo)
					{
						m_LogoHead = null;
					}
					return "0";
			}
			if (f_Args.Length == 0 || !int.TryParse(f_Args[0], NumberStyles.None, CultureInfo.InvariantCulture, out int index))
			{
				return c_BadParameters;
			}
			if (index < 1 || index > f_Table.MaxIndex)
			{
				return c_IndexOutOfRange;
			}
			switch (f_Command)
			{
				case "GETREC":
					if (!records.TryGetValue(index, out string[] stored))
					{
						if (records.Count == 0 || index > records.Keys.Max())
						{
							return c_NoRecord;
						}
						stored = f_Table.Empty;
					}
					return "0\t" + string.Join("\t", f_Table.Current.Select(name => stored[Array.IndexOf(f_Table.Columns, name)]));
				case "SETREC":
					if (f_Args.Length - 1 != f_Table.Current.Length)
					{
						return f_Args.Length - 1 < f_Table.Current.Length ? c_MissingData : c_BadParameters;
					}
					if (!records.TryGetValue(index, out string[] record))
					{
						record = f_Table.Columns.Select(name => "").ToArray();
					}
					for (int i = 0; i < f_Table.Current.Length; i++)
					{
						record[Array.IndexOf(f_Table.Columns, f_Table.Current[i])] = f_Args[i + 1];
					}
					records[index] = record;
					return "0";
				default: // RESETREC start count
					if (f_Args.Length < 2 || !int.TryParse(f_Args[1], NumberStyles.None, CultureInfo.InvariantCulture, out int count))
					{
						return c_BadParameters;
					}
					foreach (int key in records.Keys.Where(key => key >= index && key < index + count).ToArray())
					{
						records.Remove(key);
					}
					return "0";
			}
		}

		private string MakeReport(string[] f_Args)
		{
			bool zReport = f_Args.Length > 0 && f_Args[0] == "DAILY_Z";
			if (!zReport && (f_Args.Length == 0 || f_Args[0] != "DAILY_X"))
			{
				return c_BadParameters;
			}
			Print((zReport ? "DAILY Z REPORT " + (m_ZCount + 1) : "DAILY X REPORT") + ": receipts " + m_DayReceipts + ", sales " + Money(m_DaySales));
			if (zReport)
			{
				m_ZCount++;
				m_DayReceipts = 0;
				m_DaySales = 0;
			}
			return "0";
		}

		private string Sale(string[] f_Args)
		{
			if (f_Args.Length != 3
				|| !decimal.TryParse(f_Args[1], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal quantity)
				|| !decimal.TryParse(f_Args[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal price))
			{
				return c_BadParameters;
			}
			string[] plu = m_Tables["PLU"].Records.Values.FirstOrDefault(record => record[0] == f_Args[0]);
			if (plu == null)
			{
				return c_ItemNotFound;
			}
			decimal amount = quantity * price;
			m_Receipt += amount;
			Print(plu[1] + " " + quantity.ToString(CultureInfo.InvariantCulture) + " x " + Money(price) + " = " + Money(amount));
			return "0";
		}

		private static string Money(decimal f_Value)
		{
			return f_Value.ToString("0.00", CultureInfo.InvariantCulture);
		}

		private void Print(string f_Line)
		{
			m_Printed.Add(f_Line);
			Console.WriteLine("PRINT | " + f_Line);
		}
	}
}
