/*
 * Defines the application's error codes and a callback type that reports one of them along with
 * extra text.
 */
namespace Telbetec.EvsafenApp
{
  delegate void SetErrorCode(AppErrors f_ErrorCode, string f_AddText);

  enum AppErrors
  {
    /// <summary>
    /// AllOk is the first member, so it is the zero default of any AppErrors value.
    /// </summary>
    AllOk,
    IncorrectSettingsFile,
    MisingDataIO_Type,
    MissingDataSource,
    MissingDataDestination,
    DuplicateCmdLineParams,
    MissingCmdLineParams,
    UnknownCmdLineParam,
    IncorrectCmdLineParams,
    IncorrectHeader,
    IncorrectHeaderIgnored,
    DataFileOpeningError,
    DataFileWritingError,
    HeaderFileOpeningError,
    DataFileDataError,
    ReadOnlyData,	// destination table
    WriteOnlyData,	// source table
    CorruptedData,
    TableNotSupported,
    ErrorOpeningTable,
    CommandNotSupported,
  }

}	// namespace
