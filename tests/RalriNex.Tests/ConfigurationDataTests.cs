/*
 * Covers set-up and configuration on a library that never connects: choosing the country and the
 * register, reading, changing and resetting settings, and the language text for an error code.
 */
using System;
using System.IO;
using Xunit;

namespace Telbetec.RalriNex.Tests
{
	public class ConfigurationDataTests
	{
		[Fact]
		public void InitialiseAndSelectTheCashRegister()
		{
			using (var lib = new CCommLib())
			{
				// The country code is accepted in lower case. The register list holds one entry
				// and is indexed from 1.
				Assert.Equal(eGRetVal.AllOk, lib.Initialize("sk"));
				Assert.Equal(1, lib.GetCashRegisterCount());
				Assert.Equal(eGRetVal.AllOk, lib.GetCashRegisterName(1, out eCashRegisterUID uid, out string name));
				Assert.Equal(eCashRegisterUID.Euro50TE, uid);
				Assert.Equal("Euro-50TE", name);
				Assert.Equal(eGRetVal.AllOk, lib.SetActiveCashRegister(uid));
			}
		}

		[Fact]
		public void CountryWithoutDataOrEmptyIsRefused()
		{
			using (var lib = new CCommLib())
			{
				// An unknown country and an empty string fail with different codes.
				Assert.Equal(eGRetVal.NotSupportedCountry, lib.Initialize("XX"));
				Assert.Equal(eGRetVal.InvalidInputZeroData, lib.Initialize(""));
			}
		}

		[Fact]
		public void ConfigurationValuesAreSetResetAndLogged()
		{
			using (var lib = new CCommLib())
			{
				Assert.Equal(eGRetVal.AllOk, lib.Initialize("SK"));
				Assert.Equal(eGRetVal.AllOk, lib.SetActiveCashRegister(eCashRegisterUID.Euro50TE));
				// The default is read first, so the test relies only on ResetConfigValues
				// restoring it and not on what the default is. An unknown setting name gives
				// UnknownVariable.
				Assert.Equal(eGRetVal.AllOk, lib.GetConfigValue("item_sep", out string defaultSeparator));
				Assert.Equal(eGRetVal.AllOk, lib.SetConfigValue("item_sep", ";"));
				Assert.Equal(eGRetVal.AllOk, lib.GetConfigValue("item_sep", out string separator));
				Assert.Equal(";", separator);
				Assert.Equal(eGRetVal.AllOk, lib.ResetConfigValues());
				Assert.Equal(eGRetVal.AllOk, lib.GetConfigValue("item_sep", out separator));
				Assert.Equal(defaultSeparator, separator);
				Assert.Equal(eGRetVal.UnknownVariable, lib.SetConfigValue("no_such_value", "1"));

				// With call_log set to con, each library call is written to Console.Out, which is
				// captured here and restored in finally.
				TextWriter console = Console.Out;
				var output = new StringWriter();
				Console.SetOut(output);
				try
				{
					Assert.Equal(eGRetVal.AllOk, lib.SetConfigValue("call_log", "con"));
					lib.GetCashRegisterCount();
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Contains("GetCashRegisterCount", output.ToString());
			}
		}

		[Fact]
		public void ErrorTextComesFromTheLanguageTexts()
		{
			using (var lib = new CCommLib())
			{
				lib.Initialize("SK");
				Assert.Equal(eGRetVal.AllOk, lib.GetErrorText(eGRetVal.NotSupportedCountry, out string text));
				Assert.Equal("Country is not supported", text);
			}
		}
	}
}
