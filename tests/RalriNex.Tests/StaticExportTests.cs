using System;
using System.Text;
using EcrStandIn;
using Telbetec.RalriNex.PublicInterface;
using Xunit;

namespace Telbetec.RalriNex.Tests
{
	/// <summary>The C entry points (StaticExport, one static CCommLib) with fixed-capacity buffers, against the stand-in.</summary>
	public sealed class StaticExportTests : IDisposable
	{
		private readonly CashRegisterStandIn m_Device = new CashRegisterStandIn();
		private readonly string m_Port;

		public StaticExportTests()
		{
			m_Port = "tcp://127.0.0.1:" + m_Device.Start(0);
		}

		public void Dispose()
		{
			StaticExport.Disconnect();
			m_Device.Dispose();
		}

		/// <summary>
		/// Capacity and MaxCapacity are both set, so the builder acts as a fixed buffer of that
		/// many characters.
		/// </summary>
		private static StringBuilder Buffer(int f_Capacity) => new StringBuilder(f_Capacity, f_Capacity);

		private void Configure()
		{
			// Sets the country, the register and this test's port on the shared instance,
			// replacing any port a previous test left behind.
			Assert.Equal(eGRetVal.AllOk, StaticExport.InitializeA("SK"));
			Assert.Equal(eGRetVal.AllOk, StaticExport.SetActiveCashRegister(eCashRegisterUID.Euro50TE));
			Assert.Equal(eGRetVal.AllOk, StaticExport.SetConfigValueA("port", m_Port));
		}

		[Fact]
		public void InitialiseAndSelectTheCashRegister()
		{
			StringBuilder name = Buffer(64);
			Assert.Equal(eGRetVal.AllOk, StaticExport.InitializeA("SK"));
			Assert.Equal(1, StaticExport.GetCashRegisterCount());
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetCashRegisterNameA(1, out eCashRegisterUID uid, name));
			Assert.Equal((eCashRegisterUID.Euro50TE, "Euro-50TE"), (uid, name.ToString()));
			Assert.Equal(eGRetVal.AllOk, StaticExport.SetActiveCashRegister(uid));
		}

		[Fact]
		public void ConfigureConnectAndReadTheTable()
		{
			StringBuilder index = Buffer(8), buffer = Buffer(64);
			Configure();
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetConfigValueA("port", buffer));
			Assert.Equal(m_Port, buffer.ToString());
			Assert.Equal(eGRetVal.AllOk, StaticExport.ConnectA(null, null));
			Assert.Equal(eGRetVal.TableOpenReadOneWriteOne, StaticExport.OpenTableA("PLU"));
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetHeaderA(buffer));
			Assert.Equal("NUMBER\tNAME\tPRICE\tACTIVE", buffer.ToString());
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetFirstRecordA(index, buffer));
			Assert.Equal(("1", "1\tCola\t1.50\t1\t"), (index.ToString(), buffer.ToString()));
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetNextRecordA(index, buffer));
			Assert.Equal(("2", "2\tWater\t0.90\t1\t"), (index.ToString(), buffer.ToString()));
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetNextRecordA(index, buffer));
			Assert.Equal(eGRetVal.NoMoreDataToRead, StaticExport.GetNextRecordA(index, buffer));
			Assert.Equal(eGRetVal.AllOk, StaticExport.CloseTable());
			Assert.Equal(eGRetVal.AllOk, StaticExport.Disconnect());
		}

		[Fact]
		public void BuffersTooSmallOrNullAreRefused()
		{
			Configure();
			// A buffer of exactly the value's length is enough, with no room needed for a
			// terminator. One character less gives InvalidBufferSize, yet the buffer still
			// receives the value truncated to fit.
			StringBuilder exact = Buffer(m_Port.Length), small = Buffer(m_Port.Length - 1);
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetConfigValueA("port", exact));
			Assert.Equal(m_Port, exact.ToString());
			Assert.Equal(eGRetVal.InvalidBufferSize, StaticExport.GetConfigValueA("port", small));
			Assert.Equal(m_Port.Substring(0, m_Port.Length - 1), small.ToString());
			// A builder with the same short capacity but no maximum is refused too, even though it
			// could grow.
			Assert.Equal(eGRetVal.InvalidBufferSize, StaticExport.GetConfigValueA("port", new StringBuilder(m_Port.Length - 1)));
			// A null name buffer counts as too small and still sets uid to NotSupported. A null
			// record buffer below gives InvalidParameter instead.
			Assert.Equal(eGRetVal.InvalidBufferSize, StaticExport.GetCashRegisterNameA(1, out eCashRegisterUID uid, null));
			Assert.Equal(eCashRegisterUID.NotSupported, uid);
			Assert.Equal(eGRetVal.InvalidParameter, StaticExport.GetFirstRecordA(Buffer(8), null));
		}

		[Fact]
		public void RecordIsWritten()
		{
			Configure();
			Assert.Equal(eGRetVal.AllOk, StaticExport.ConnectA(null, null));
			Assert.Equal(eGRetVal.TableOpenReadOneWriteOne, StaticExport.OpenTableA("PLU"));
			Assert.Equal(eGRetVal.AllOk, StaticExport.SetHeaderA("number\tname\tprice\tactive"));
			Assert.Equal(eGRetVal.AllOk, StaticExport.SetRecordA("4", "7\tTea\t1.20\t1"));
			// As through the managed API, a price written as 1.20 is stored as 1.2.
			Assert.Equal("7\tTea\t1.2\t1", m_Device.GetRecord("PLU", 4));
			Assert.Equal(eGRetVal.AllOk, StaticExport.CloseTable());
			Assert.Equal(eGRetVal.AllOk, StaticExport.Disconnect());
		}

		[Fact]
		public void ErrorCodeGivesItsText()
		{
			StringBuilder text = Buffer(64);
			Assert.Equal(eGRetVal.AllOk, StaticExport.InitializeA("SK"));
			Assert.Equal(eGRetVal.AllOk, StaticExport.GetErrorTextA(eGRetVal.NotSupportedCountry, text));
			Assert.Equal("Country is not supported", text.ToString());
		}
	}
}
