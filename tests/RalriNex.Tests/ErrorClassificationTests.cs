/*
 * Checks how the library sorts return codes into error types and levels, translates device reply
 * numbers from the Euro50reply list into return codes, and answers a call made before
 * initialisation. Each library instance sits in a using block, so it is disposed after its checks.
 */
using Telbetec.RalriNex;
using Xunit;

// The library keeps its configuration data and language texts in static caches: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telbetec.RalriNex.Tests
{
	public class ErrorClassificationTests
	{
		[Fact]
		public void ErrorWarningAndOkAreClassified()
		{
			using (var lib = new CCommLib())
			{
				Assert.Equal(eErrTypes.AllOk, lib.GetErrorType(eGRetVal.AllOk));
				// A return code other than AllOk can still count as AllOk in type.
				Assert.Equal(eErrTypes.AllOk, lib.GetErrorType(eGRetVal.TableOpenReadOneWriteOne));
				Assert.Equal(eErrTypes.Warning, lib.GetErrorType(eGRetVal.UnknownSomeHeaderItems));
				Assert.Equal(eErrTypes.DataError, lib.GetErrorType(eGRetVal.InvalidInputMissingData));
				Assert.Equal(eErrTypes.CriticalError, lib.GetErrorType(eGRetVal.NotConnected));
				// Level is asked separately from type: NotConnected has type CriticalError but
				// level UnknownError.
				Assert.Equal(eErrLevel.Warning_NotFullSupport, lib.GetErrorLevel(eGRetVal.UnknownSomeHeaderItems));
				Assert.Equal(eErrLevel.UnknownError, lib.GetErrorLevel(eGRetVal.NotConnected));
			}
		}

		[Fact]
		public void DeviceErrorNumbersAreTranslated()
		{
			Assert.True(ErrorTranslator.FindError(ErrorListType.Euro50reply, 0x810100E3, out eGRetVal error));
			Assert.Equal(eGRetVal.JournalFull_95_percent, error);
			Assert.True(ErrorTranslator.FindError(ErrorListType.Euro50reply, 0x810100E4, out error));
			Assert.Equal(eGRetVal.JournalFull_MakeReport, error);
			Assert.True(ErrorTranslator.FindError(ErrorListType.Euro50reply, 0x810100F7, out error));
			Assert.Equal(eGRetVal.FinancialReportRequired, error);
			// Reply number zero is expected to be found and to map to AllOk.
			Assert.True(ErrorTranslator.FindError(ErrorListType.Euro50reply, 0, out error));
			Assert.Equal(eGRetVal.AllOk, error);
		}

		[Fact]
		public void CallOnUninitialisedLibraryIsRefused()
		{
			using (var lib = new CCommLib())
			{
				// A fresh instance that was never initialised is expected to return
				// EcrNotInitialised, not to throw, even with null arguments.
				Assert.Equal(eGRetVal.EcrNotInitialised, lib.Connect(null, null));
			}
		}
	}
}
