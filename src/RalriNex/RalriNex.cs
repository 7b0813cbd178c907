/*
 * Defines the library's COM-facing contract and the value types it passes: the dual interface
 * ICommLib, the public enums exchanged through it, and internal enums and call-log contracts used
 * behind it. Every ICommLib call that returns eGRetVal packs the result class into bits 28–30 and
 * the detail into the lower 28 bits, so one mask classifies any code. Record indexes, record data,
 * report ranges and config values cross the interface as strings, while register models travel as
 * eCashRegisterUID. The Guid attributes fix the COM identity of the public interface and of each
 * public enum.
 */
using System;
using System.Windows.Forms;
using Telbetec.RalriNex;
using RGiesecke.DllExport;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Telbetec.RalriNex.LinkComm;
using Telbetec.Utils.Platform;
using Telbetec.Utils;

namespace Telbetec.RalriNex {
  /// <summary>
  /// Numbered 0 to 13 without gaps; Unknown is 0, so a field of this type that was never assigned
  /// reads as Unknown.
  /// </summary>
  internal enum DataTypes {
    Unknown         = 0,
    String          = 1,
    ID              = 2,
    Number          = 3,
    BarCode         = 4,
    Date            = 5,
    Time            = 6,
    Bool            = 7,
    SubstituteTexts = 8,
    ListID          = 9,
    ItemList        = 10,
    IP              = 11,
    ProgKeyNumber   = 12,
    Stock           = 13,
  }

  /// <summary>
  /// Ordinary states run 0 to 3, and Abort (255) and UnknownState (256) sit far above them, so a
  /// new state can take 4 without renumbering either. UnknownState exceeds 255, so this enum does
  /// not narrow to a byte without loss.
  /// </summary>
  internal enum EcrState {
    NotConnected = 0,
    Connected    = 1,
    TableOpen    = 2,
    ReceiptOpen  = 3,
    Abort        = 255,
    UnknownState = 256,
  }

  /// <summary>
  /// NotSupported is 0, the value a field of this type holds before assignment.
  /// </summary>
  internal enum ErrorListType {
    NotSupported = 0,
    Euro50reply  = 1,
  }

  /// <summary>
  /// Exposed to COM as a dual interface, so clients can call through the vtable or through
  /// IDispatch. Vtable slots follow declaration order, so reordering, inserting or removing
  /// members, or changing the Guid, breaks clients built against the current layout.
  /// </summary>
  [Guid("3FB2F51F-4891-3679-9F65-54EA3D9EAE57")]
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface ICommLib : IDisposable {
    /// <summary>
    /// The country code arrives as free text; NotSupportedCountry (0x60000001) is the
    /// not-supported-class code named for a country that is not handled.
    /// </summary>
    eGRetVal Initialize(string f_CntrCode);
    /// <summary>
    /// The count and the lookup by position form an enumeration of the register list; the
    /// eCashRegisterUID that a position yields is the same type SetActiveCashRegister takes, so an
    /// enumerated entry can be selected directly.
    /// </summary>
    int GetCashRegisterCount();
    eGRetVal GetCashRegisterName(int f_Position,
      out eCashRegisterUID f_UniqueID, out string f_Name);
    eGRetVal SetActiveCashRegister(eCashRegisterUID f_UniqueID);

    /// <summary>
    /// Settings are name and value string pairs in both directions, so a numeric setting is passed
    /// as its text; ConfigValueOutOfRange (0x4114000B) is the code named for a value outside its
    /// range.
    /// </summary>
    eGRetVal GetConfigValue(string f_Name, out string f_Value);
    eGRetVal ResetConfigValues();
    eGRetVal SetConfigValue(string f_Name, string f_Value);

    /// <summary>
    /// NotConnected, CanNotApplyCommand_DisconnectFirst, CanNotDisconnect, AlreadyConnected,
    /// CommunicationInProgress and IncorrectEcrState occupy the contiguous details
    /// 0x00300101–0x00300106, so that group can be recognised as 0x40300100 plus 1 to 6.
    /// </summary>
    eGRetVal Connect(string f_Name, string f_Password);
    eGRetVal Disconnect();
    eGRetVal Abort();

    /// <summary>
    /// ReceiveDeviceInfo takes a header and returns text, whereas GetDeviceInfo returns one named
    /// property; IDeviceInfo.GetDeviceInfo has the same header-in, text-out shape plus an
    /// addUnknown flag.
    /// </summary>
    eGRetVal ReceiveDeviceInfo(string f_Header, out string f_ReceivedData);
    eGRetVal GetDeviceInfo(string f_PropertyName, out string f_PropertyValue);

    bool IsTableSupported(string f_TableName);
    /// <summary>
    /// A success result need not equal AllOk: each TableOpenRead…Write… code has zero class bits
    /// and a non-zero detail, so the check result == AllOk rejects it, while (result &amp;
    /// MainResultTypeMask) == 0 accepts it.
    /// </summary>
    eGRetVal OpenTable(string f_TableName);
    eGRetVal SetTableParam(string f_Name, string f_Value);
    eGRetVal CloseTable();
    eGRetVal FlushRecords();
    /// <summary>
    /// ClearTable names its table itself, unlike SetTableParam, CloseTable and FlushRecords, which
    /// take no table name.
    /// </summary>
    eGRetVal ClearTable(string f_TableName);
    eGRetVal GetTableInfo(string f_PropertyName, out string f_PropertyValue);

    eGRetVal GetHeader(out string f_Header);
    eGRetVal SetHeader(string f_Header);
    /// <summary>
    /// Index bounds are strings, so the interface puts no numeric type on record indexes;
    /// eClearRecord picks the deletion mode and is StandardMode (0) when left at its default.
    /// </summary>
    eGRetVal ClearRecords(string f_LowerRecordIndex, string f_UpperRecordIndex, eClearRecord f_DeleteMode);

    int GetRecordCount();
    /// <summary>
    /// FilterNotSupportNZeroSale (0x20001002) is a warning, while FilterNotSupported (0x40001002)
    /// is an error; both carry detail 0x1002 and differ only in class bits, so only the class
    /// decides whether the filter call failed.
    /// </summary>
    eGRetVal SetFilter(string f_LowerIndex, string f_UpperIndex, bool f_NonZeroSale);
    /// <summary>
    /// Reading walks the records with GetFirstRecord and then GetNextRecord;
    /// ReadNextBeforeReadFirst (0x40301005) is the error named for calling GetNextRecord first, and
    /// NoMoreDataToRead is success class.
    /// </summary>
    eGRetVal GetFirstRecord(out string f_RecordIndex, out string f_RecordData);
    eGRetVal GetNextRecord(out string f_RecordIndex, out string f_RecordData);
    eGRetVal GetRecord(string f_RecordIndex, out string f_RecordData);
    eGRetVal SetRecord(string f_RecordIndex, string f_RecordData);

    /// <summary>
    /// These calls map a code to eErrLevel and eErrTypes, but the class bits already give a first
    /// cut: TimeOut = 0x40000000 | 0x02000004 = 0x42000004, and 0x42000004 &amp; 0x70000000 =
    /// 0x40000000, the error class.
    /// </summary>
    eErrLevel GetErrorLevel(eGRetVal f_ErrorCode);
    eErrTypes GetErrorType(eGRetVal f_ErrorCode);
    eGRetVal GetErrorText(eGRetVal f_ErrorCode, out string f_ErrorText);

    eGRetVal MakeReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax);
    /// <summary>
    /// Takes the same four arguments as MakeReport, so a caller can ask about exactly the call it
    /// is about to make; because the ranges are strings, the types do not reject an empty or
    /// non-numeric bound.
    /// </summary>
    bool SupportReport(string f_ReportName, string f_Mode, string f_RangeMin, string f_RangeMax);

    eGRetVal ReceiveGrLogo(string f_LogoType, string f_FileName);
    eGRetVal SendGrLogo(string f_LogoType, string f_FileName);

    eGRetVal SetDateTime();

    /// <summary>
    /// The function is named by a string, so any spelling compiles and an unknown name shows up
    /// only at run time.
    /// </summary>
    bool SupportFunction(string f_FnctName);

    /// <summary>
    /// A receipt runs OpenReceipt, then ReceiptCommand calls, then CloseReceipt; ReceiptIsOpen
    /// (0x40302001) and ReceiptIsNotOpen (0x40302002) are named for calls out of that order.
    /// ReceiptModeIsIgnored (0x21102001, warning) and ReceiptModeNotGiven (0x41102001, error) share
    /// a detail and differ only in class.
    /// </summary>
    eGRetVal OpenReceipt(string f_ReceiptMode, string f_ReceiptType);
    eGRetVal GetReceiptHeader(string f_Command, out string f_Header);
    eGRetVal ReceiptCommand(string f_Command, string f_Parameters);
    eGRetVal CloseReceipt();
  }

  internal enum InternalTexts {
    Warning = 0x03215601,
    Error = 0x03215602
  }

  /// <summary>
  /// Ordered 0 to 10 with AllOk at 0; the values are plain numbers, not bit flags, so levels are
  /// told apart by equality, not by masking.
  /// </summary>
  [Guid("C8F8C1C2-E079-3F85-AA08-42D9CADB8FFD")]
  public enum eErrLevel {
    AllOk = 0,
    Warning_DataChange = 1,
    Warning_NotSupported = 2,
    NoData = 3,
    Warning_NotFullSupport = 4,
    DataError = 5,
    ErrorSend = 6,
    CrititalError = 7,
    UnknownError = 8,
    UnknownWarning = 9,
    UnknownExeption = 10,
  }

  /// <summary>
  /// Coarser than eErrLevel and numbered independently: AllOk is 0 in both, but DataError is 2 here
  /// and 5 in eErrLevel, and 1 is Warning here but Warning_DataChange there, so converting between
  /// the two needs an explicit mapping, not a cast.
  /// </summary>
  [Guid("8F6965AE-6C69-35A4-BCED-B269CF36E4EE")]
  public enum eErrTypes {
    AllOk = 0,
    Warning = 1,
    DataError = 2,
    CriticalError = 3,
    Unknown = 4
  }

  /// <summary>
  /// Numbered 0 to 6 without gaps; StandardMode is 0, the value of an unassigned field of this
  /// type.
  /// </summary>
  [Guid("00CA3681-47D1-3A46-8D55-6BD41DC7EE04")]
  public enum eClearRecord {
    StandardMode = 0,
    PrefferImmediately = 1,
    OrderImmediately = 2,
    PrefferDelayed = 3,
    StartRequest = 4,
    StartOrder = 5,
    DeleteItemsToClearList = 6,
  }

  /// <summary>
  /// The model codes are sparse: Euro50 models use 0x0149–0x0154, Euro150 0x0169–0x016E, Euro155
  /// 0x0179–0x017E and Euro80 0x0189–0x018C, then come Euro70B at 0x019A and Euro2100i at 0x01A9.
  /// In the Euro150 and Euro155 lines, equal suffixes share the low nibble (T 9, TE A, TX B, FP C,
  /// TEi E). Numbers between members, such as 0x014F, are undefined, so walking the members by a
  /// counter hits values that have no name.
  /// </summary>
  [Guid("F2CABBC0-93C6-3B70-BD66-46F0AC77C8E2")]
  public enum eCashRegisterUID {
    NotSupported = 0,
    Euro50T      = 0x0149,
    Euro50TE     = 0x014A,
    Euro50TX     = 0x014B,
    Euro50FP     = 0x014C,
    Euro50MEDI   = 0x014D,
    Euro50SMART  = 0x014E,
    Euro50TEi    = 0x0152,
    Euro50iFP    = 0x0154,

    Euro150T     = 0x0169,
    Euro150TE    = 0x016A,
    Euro150TX    = 0x016B,
    Euro150FP    = 0x016C,
    Euro150TEi   = 0x016E,

    Euro155T     = 0x0179,
    Euro155TE    = 0x017A,
    Euro155TX    = 0x017B,
    Euro155FP    = 0x017C,
    Euro155TEi   = 0x017E,

    Euro80A      = 0x0189,
    Euro80B      = 0x018A,
    Euro80L      = 0x018B,
    Euro80W      = 0x018C,

    Euro70B      = 0x019A,

    Euro2100i    = 0x01A9,
  }



  /// <summary>
  /// Each value is a result class in bits 28–30 OR-ed with a 28-bit detail, built from the class
  /// constants below, so the same detail can appear under several classes with different meanings.
  /// </summary>
  [Guid("67891B5D-5222-36D2-A66C-F29E4ED7228E")]
  public enum eGRetVal {

    /// <summary>
    /// Masking a value yields its class: 0 for success (AllOk, CommandAccepted and every AllOk | x
    /// code), 0x20000000 for a warning, 0x40000000 for an error and 0x60000000 for not supported.
    /// No member sets bit 31, so every value is non-negative as an int.
    /// </summary>
    MainResultTypeMask  = unchecked((int) 0x70000000),

    AnyError            = unchecked((int) 0x40000000),
    AnyWarning          = unchecked((int) 0x20000000),
    /// <summary>
    /// Equals AnyError | AnyWarning, so not-supported codes carry both bits: NotSupportedTable =
    /// 0x60001001, and both 0x60001001 &amp; AnyError and 0x60001001 &amp; AnyWarning are non-zero.
    /// A single-bit test therefore counts these codes as errors and as warnings, while comparing
    /// the masked class with each constant separates the four classes.
    /// </summary>
    AnyNotSupported     = unchecked((int) 0x60000000),

    /// <summary>
    /// 0x40000000 | 0x0FFFFFFF = 0x4FFFFFFF, the error class with every detail bit set; every other
    /// member's detail is below 0x08000000, so this value cannot coincide with a named error.
    /// </summary>
    UnknownError        = unchecked((int) (0x40000000 | 0x0FFFFFFF)),

    /// <summary>
    /// 0x2FFFFFFF, the warning counterpart built the same way.
    /// </summary>
    UnknownWarning      = unchecked((int) (0x20000000 | 0x0FFFFFFF)),

    /// <summary>
    /// Zero; CommandAccepted and the AllOk | x codes share its class but not its value, so equality
    /// with AllOk is stricter than a success test.
    /// </summary>
    AllOk = 0,

    CommandAccepted = 0x00000001,

    /// <summary>
    /// 0x00001000 has zero class bits, so a GetNextRecord loop that stops only on error-class
    /// results does not stop here.
    /// </summary>
    NoMoreDataToRead               = AllOk         | 0x00001000,
    TableIsReadOnly                = AllOk         | 0x00001001,

    /// <summary>
    /// The detail has the form 0x00001WR0: bits 8–11 give write access and bits 4–7 read access,
    /// with 0 none, 1 one, 2 block and F all. TableOpenReadBlockWriteOne = 0x00001120, so the write
    /// nibble is 1 (one) and the read nibble is 2 (block). No member encodes none for both;
    /// 0x00001000 is NoMoreDataToRead.
    /// </summary>
    TableOpenReadAllWriteNone      = AllOk         | 0x000010F0,
    TableOpenReadOneWriteNone      = AllOk         | 0x00001010,
    TableOpenReadBlockWriteNone    = AllOk         | 0x00001020,

    TableOpenReadNoneWriteOne      = AllOk         | 0x00001100,
    TableOpenReadAllWriteOne       = AllOk         | 0x000011F0,
    TableOpenReadOneWriteOne       = AllOk         | 0x00001110,
    TableOpenReadBlockWriteOne     = AllOk         | 0x00001120,

    TableOpenReadNoneWriteBlock    = AllOk         | 0x00001200,
    TableOpenReadAllWriteBlock     = AllOk         | 0x000012F0,
    TableOpenReadOneWriteBlock     = AllOk         | 0x00001210,
    TableOpenReadBlockWriteBlock   = AllOk         | 0x00001220,

    TableOpenReadNoneWriteAll      = AllOk         | 0x00001F00,
    TableOpenReadAllWriteAll       = AllOk         | 0x00001FF0,
    TableOpenReadOneWriteAll       = AllOk         | 0x00001F10,
    TableOpenReadBlockWriteAll     = AllOk         | 0x00001F20,

    /// <summary>
    /// Success class (0x04601001 &amp; 0x70000000 = 0), whereas the NoChangeInFM variants below,
    /// such as IdenticalNewValues_NoChangeInFM = 0x46065002, are error class; the class bits, not
    /// the similar names, decide whether a caller sees a failure.
    /// </summary>
    IdenticalNewValues             = AllOk         | 0x04601001,

    InactivePaymentTerminal        = AnyError      | 0x06065001,
    IdenticalNewValues_NoChangeInFM= AnyError      | 0x06065002,
    IdenticalNewTextLogo_NoChangeInFM= AnyError    | 0x06065003,
    IdenticalNewTaxValues_NoChangeInFM= AnyError   | 0x06065004,
 
    /// <summary>
    /// Details repeat across classes: UnknownSomeHeaderItems is 0x20001001 and TableIsReadOnly is
    /// 0x00001001, the same detail under warning and success, so whole values are compared, not the
    /// detail alone.
    /// </summary>
    UnknownSomeHeaderItems         = AnyWarning    | 0x00001001,
    FilterNotSupportNZeroSale      = AnyWarning    | 0x00001002,
    FilterNotSupportRangeNZeroSale = AnyWarning    | 0x00001003,
    FilterOutOfRange               = AnyWarning    | 0x01101000,

    RestartRequiredToApplyChanges  = AnyWarning | 0x04025001,

    /// <summary>
    /// These warnings use details 0x04070001–0x0407000F, the same range as the journal errors
    /// further down, but with different meanings per detail: JournalFullWarning_80_percent is
    /// 0x24070001, while the error with detail 0x04070001 is InvalidJournalCheckSumm (0x44070001)
    /// and JournalFull_80_percent is 0x44070002.
    /// </summary>
    CertificateExpired                       = AnyWarning | 0x00140001,
    CertificateValidInFuture                 = AnyWarning | 0x00140002,
    JournalFullWarning_80_percent            = AnyWarning | 0x04070001,
    JournalFullWarning_95_percent            = AnyWarning | 0x04070002,
    TextJournalFullWarning_80_percent        = AnyWarning | 0x04070003,
    TextJournalFullWarning_95_percent        = AnyWarning | 0x04070004,
    DataJournalFullWarning_80_percent        = AnyWarning | 0x04070005,
    DataJournalFullWarning_95_percent        = AnyWarning | 0x04070006,
    JournalFullWarning_MakeReport            = AnyWarning | 0x04070007,
    DataJournalFullWarning_MakeReport        = AnyWarning | 0x04070008,
    TextJournalFullWarning_MakeReport        = AnyWarning | 0x04070009,
    JournalFullWarning_DocCountLimitNear     = AnyWarning | 0x0407000A,
    JournalFullWarning_TextDocCountLimitNear = AnyWarning | 0x0407000B,
    JournalFullWarning_DataDocCountLimitNear = AnyWarning | 0x0407000C,
    JournalFullWarning_LastDocument          = AnyWarning | 0x0407000D,
    JournalFullWarning_LastTextDocument      = AnyWarning | 0x0407000E,
    JournalFullWarning_LastDataDocument      = AnyWarning | 0x0407000F, 

    /// <summary>
    /// These are 0x27000001 and 0x27000002; NoInternetConnection reuses detail 0x07000001 in the
    /// error class as 0x47000001.
    /// </summary>
    ProtectedStorageUsedCapacityReached80Percent = AnyWarning | 0x07000001,
    ProtectedStorageUsedCapacityReached95Percent = AnyWarning | 0x07000002,
    
    ReceiptModeIsIgnored                 = AnyWarning    | 0x01102001,
    DescriptionTextNotFound              = AnyWarning    | 0x03400001,
    ServiceIntervalPassed                = AnyWarning    | 0x04600001,
    NewFirmwareAvailable_Update          = AnyWarning | 0x04600002,
    FM_Warning_AlmostFull                = AnyWarning | 0x04604001,
    TaxServerConnectionTestRequired      = AnyWarning | 0x04605001,

    /// <summary>
    /// 0x24660001; the error DayOpenedMoreThan_24_hours carries the same detail as 0x44660001.
    /// </summary>
    UnsendRegisteredReceiptsFound        = AnyWarning | 0x04660001,

    /// <summary>
    /// 0x25000001; NetworkInitialisationFailed in the error class is 0x45000007, while detail
    /// 0x05000001 in the error class is HW_Error_HeadIsUp.
    /// </summary>
    NetworkInitialisationFailedWarning   = AnyWarning | 0x05000001,

    /// <summary>
    /// A warning and its matching error need not share a detail: InvalidInputZeroDataWarning is
    /// 0x21140001 but InvalidInputZeroData is 0x41140002, and 0x41140001 is
    /// InvalidInputMissingData, so swapping class bits does not turn one into the other.
    /// </summary>
    InvalidInputZeroDataWarning          = AnyWarning | 0x01140001,

    IntValueOutOfRangeWarning            = AnyWarning | 0x01140002,
    InvalidInputValueWarning             = AnyWarning | 0x01140003,
    DataValueOutOfRangeWarning           = AnyWarning | 0x01140004,

    /// <summary>
    /// Here swapping the class bits does match: 0x24140003 and InvalidValueEcrError (0x44140003)
    /// share detail 0x04140003.
    /// </summary>
    InvalidValueEcrWarning               = AnyWarning | 0x04140003,

    FilterNotSupported                   = AnyError | 0x00001002,
    TableRecordIsReadOnly                = AnyError | 0x00001003,

    /// <summary>
    /// Error class (0x40005001), not the not-supported class, so a class test yields 0x40000000 for
    /// it.
    /// </summary>
    NotSupportedValue                    = AnyError | 0x00005001,

    InternalErrorTableInfo               = AnyError | 0x00090001,

    /// <summary>
    /// Details 0x00300001–0x00300302 cover lifecycle errors: initialisation at 0x003000xx,
    /// connection at 0x003001xx, file state at 0x003002xx, and call order or disposal at
    /// 0x003003xx.
    /// </summary>
    CountryListNotInitialized            = AnyError | 0x00300001,
    EcrNotInitialised                    = AnyError | 0x00300002,
    NotConnected                         = AnyError | 0x00300101,
    CanNotApplyCommand_DisconnectFirst   = AnyError | 0x00300102,
    CanNotDisconnect                     = AnyError | 0x00300103,
    AlreadyConnected                     = AnyError | 0x00300104,
    CommunicationInProgress              = AnyError | 0x00300105,
    IncorrectEcrState                    = AnyError | 0x00300106,

    CanNotSaveFileNotOpen                = AnyError | 0x00300201,

    InvalidCallOrder                     = AnyError | 0x00300301,
    Disposed                             = AnyError | 0x00300302,

    /// <summary>
    /// Receipt state errors use 0x003020xx and table state errors use 0x003010xx, next to the
    /// lifecycle block above.
    /// </summary>
    ReceiptIsOpen                        = AnyError | 0x00302001,
    ReceiptIsNotOpen                     = AnyError | 0x00302002,
    TableIsOpen                          = AnyError | 0x00301001,
    TableNotOpen                         = AnyError | 0x00301002,
    TableOpenedAsReadOnly                = AnyError | 0x00301003,

    HeaderNotSet                         = AnyError | 0x00301004,
    ReadNextBeforeReadFirst              = AnyError | 0x00301005,

    /// <summary>
    /// Input validation errors run contiguously from 0x01140001 to 0x0114000D; ReceiptModeNotGiven
    /// sits apart at 0x01102001.
    /// </summary>
    InvalidInputMissingData              = AnyError | 0x01140001,
    InvalidInputZeroData                 = AnyError | 0x01140002,
    IntValueOutOfRange                   = AnyError | 0x01140003,
    InvalidValue                         = AnyError | 0x01140004,
    InvalidInputDataValue                = AnyError | 0x01140005,
    InvalidInputDataType                 = AnyError | 0x01140006,
    InvalidInputTooMuchData              = AnyError | 0x01140007,
    InvalidInputDuplicateData            = AnyError | 0x01140008,
    ItemIndexValueOutOfRange             = AnyError | 0x01140009,
    DataValueOutOfRange                  = AnyError | 0x0114000A,
    ConfigValueOutOfRange                = AnyError | 0x0114000B,
    InvalidParameter                     = AnyError | 0x0114000C,
    InvalidBufferSize                    = AnyError | 0x0114000D,
    ReceiptModeNotGiven                  = AnyError | 0x01102001,


    /// <summary>
    /// Starts at 0x40140001; detail 0x00140001 is also CertificateExpired in the warning class
    /// (0x20140001).
    /// </summary>
    Unknown_or_NA_Record                 = AnyError | 0x00140001,
    InvalidVatNo                         = AnyError | 0x00140002,
    
    BadPrivateKey                        = AnyError | 0x00140003,
    BadCertificate                       = AnyError | 0x00140004,
    CertificateNotValid                  = AnyError | 0x00140005,
    InvalidEmailAddress                  = AnyError | 0x00140006,
    
    ParameterContainsNotSuportedValue    = AnyError | 0x00140007,
    
    /// <summary>
    /// Details 0x04660001–0x0466000F run contiguously in this block, and the same prefix returns
    /// for receipt errors at 0x04662001 and later.
    /// </summary>
    DayOpenedMoreThan_24_hours           = AnyError | 0x04660001,
    ReceiptError_UnfinishedEuroStep      = AnyError | 0x04660002,
    NotAllowedInServiceMode              = AnyError | 0x04660003,
    TimeSpanBetweenReportsExceeded       = AnyError | 0x04660004,
    OpenDay                              = AnyError | 0x04660005,
    CloseDay                             = AnyError | 0x04660006,
    PersonalisationRequired              = AnyError | 0x04660007,
    DayIsClosed                          = AnyError | 0x04660008,
    EuroTransitionMissing                = AnyError | 0x04660009,
    EuroTransition                       = AnyError | 0x0466000A,
    NewFirmwareAvailable_UpgradeNeeded   = AnyError | 0x0466000B,
    FM_Initialised                       = AnyError | 0x0466000C,

    RegisteredReceiptsNeedsToBeSendFirst = AnyError | 0x0466000D,

    OperatorNotLoggedIn                  = AnyError | 0x0466000E,
    ActivePortalAcountRequired           = AnyError | 0x0466000F,

    CashRegisterExecutingCancelled       = AnyError | 0x04700001,

    NoInternetConnection                 = AnyError | 0x07000001,

    /// <summary>
    /// These errors run 0x07660001–0x0766000D; BateryIsLow sits apart at 0x06650001, and the
    /// storage errors continue at 0x07663001–0x07663004.
    /// </summary>
    FCU_IsBusy                           = AnyError | 0x07660001,
    FCU_TimeOut                          = AnyError | 0x07660002,
    RCU_IsBusy                           = AnyError | 0x07660003,
    FCU_LockedBy_NAV_server              = AnyError | 0x07660004,
    FCU_LockedDueInternalError           = AnyError | 0x07660005,
    InternalModuleCommunicationTimeOut   = AnyError | 0x07660006,
    RequestedFirmwareUpdate              = AnyError | 0x07660007,
    NotAllowedBeforeFirmwareUpdate       = AnyError | 0x07660008,
    InternalModuleOperatinIsLocked       = AnyError | 0x07660009,
    CertificateLoadFailed                = AnyError | 0x0766000A,
    NewTaxRates_ChangeNeeded             = AnyError | 0x0766000B,
    TransitionToEuroCurrencyNeeded       = AnyError | 0x0766000C,

    FCU_LowBattery                       = AnyError | 0x0766000D,
    BateryIsLow                          = AnyError | 0x06650001,

    ProtectedStorageCapacityExhausted    = AnyError | 0x07663001,
    MemoryOfFcuIsAlmostFull              = AnyError | 0x07663002,
    MemoryOfFcuIsFull                    = AnyError | 0x07663003,

    ReplaceFcu                           = AnyError | 0x07663004,
    
    NotImplementedFunction               = AnyError | 0x04480001,
    UnknownCommand                       = AnyError | 0x04480002,
    IncorrectParameters                  = AnyError | 0x04480003,

    EmptyNIP                             = AnyError | 0x00145001,
    IvalidDateOrTime                     = AnyError | 0x00145002,
    InactiveVatLevel                     = AnyError | 0x00145003,
    InvalidVatRegistrationNumber         = AnyError | 0x00145004,
    EmptyTPN                             = AnyError | 0x00145005,
    EmptyTPN_chD                         = AnyError | 0x00145006,

    InvalidOrInsupportOperationOrValue   = AnyError | 0x00180001,

    CanNotSetReadOnlyValue               = AnyError | 0x01150001,
    
    UnknownVariable                      = AnyError | 0x01400001,
    UnknownHeaderItem                    = AnyError | 0x01401001,

    InvalidInputDataMismatch             = AnyError | 0x01240001,
    InvalidInputNothingToSend            = AnyError | 0x01240002,

    InvalidInputValueOutOfRange          = AnyError | 0x01240003,
    
    /// <summary>
    /// Connection errors use 0x02000001–0x02000009; NoWiFiAccess sits apart at 0x02600000.
    /// </summary>
    UnknownConnectingError               = AnyError | 0x02000001,
    PortOpeningError                     = AnyError | 0x02000002,
    PortInitalisationError               = AnyError | 0x02000003,

    TimeOut                              = AnyError | 0x02000004,
    ConnectionTimeOut                    = AnyError | 0x02000005,
    CommunicationTimeOut                 = AnyError | 0x02000006,
    ConnectionLost                       = AnyError | 0x02000007,
    CommunicationAborted                 = AnyError | 0x02000008,
    HostConnectingError                  = AnyError | 0x02000009,
    NoWiFiAccess                         = AnyError | 0x02600000, 

    /// <summary>
    /// Detail 0x00050001 is WrongEcrTypeConnected here (0x40050001) and
    /// NotSupportedEcrProtocolVersion in the not-supported class (0x60050001); detail 0x00050002
    /// likewise pairs DisabledEcrProtocolVersion with NotSupportedEcrType.
    /// </summary>
    WrongEcrTypeConnected                = AnyError | 0x00050001,
    DisabledEcrProtocolVersion           = AnyError | 0x00050002,

    /// <summary>
    /// File errors run 0x03000000–0x0300000A; ErrorOpeningFile has detail 0x03000000, with its low
    /// 24 bits all zero.
    /// </summary>
    ErrorOpeningFile                     = AnyError | 0x03000000,
    FileSaveError                        = AnyError | 0x03000001,
    FileReadError                        = AnyError | 0x03000002,
    FileFormatError                      = AnyError | 0x03000003,
    ConfigFileNotFound                   = AnyError | 0x03000004,
    ConfigDataError                      = AnyError | 0x03000005,
    ErrorSavingDataFile                  = AnyError | 0x03000006,
    ConfigFileVersionError_OldVersion    = AnyError | 0x03000007,
    ConfigFileVersionError_NewerVersion  = AnyError | 0x03000008,
    ConfigFileVersionError_DataMismatch  = AnyError | 0x03000009,
    RawFileCanNotBeOverwritten           = AnyError | 0x0300000A,

    IntReqValueOutOfRange                = AnyError | 0x03100001,
    
    LicenceExpired                       = AnyError | 0x03095001,

    /// <summary>
    /// Value-setting errors run 0x04000001–0x04000010; CanNotSetValue (0x0400000D) is the plain
    /// form, and the suffixed members carry a reason in their names.
    /// </summary>
    CanNotSetValue_ROorNoChangeCondtition= AnyError | 0x04000001,
    CanNotChangeAfterFiscalization       = AnyError | 0x04000002,
    EcrOperationConditionError           = AnyError | 0x04000003,
    CanNotSetValue_DuplicateBarCode      = AnyError | 0x04000004,
    NoGraphicsLogo                       = AnyError | 0x04000005,
    EcrIsBusy                            = AnyError | 0x04000006,
    NotSupportedEcrOperation             = AnyError | 0x04000007,
    OperationNotPossibleInServiceMode    = AnyError | 0x04000008,
    CanNotSetValue_DuplicateName         = AnyError | 0x04000009,
    CanNotSetValue_DuplicateValue        = AnyError | 0x0400000A,
    CanNotSetValue_ActiveService         = AnyError | 0x0400000B,
    CanNotSetValue_DuplicateUniqueValue  = AnyError | 0x0400000C,
    CanNotSetValue                       = AnyError | 0x0400000D,
    CanNotSetValue_TaxGroupIsNotEmpty    = AnyError | 0x0400000E,
    CanNotBeChangedInNonPayerMode        = AnyError | 0x0400000F,
    EcrIsBusy_DownloadingUpdate          = AnyError | 0x04000010,

    NotPossibleInCurrentState            = AnyError | 0x04060001,
    EcrResponse_MissingDataSignKey       = AnyError | 0x04060002,
    EcrResponse_ExpiredCertificate       = AnyError | 0x04060003,
    EcrResponse_MissingSerialNumber      = AnyError | 0x04060004,
    EcrResponse_MissingTaxIdentifier     = AnyError | 0x04060005,
    EcrResponse_MissingCashRegisterCode  = AnyError | 0x04060006,
    EcrResponse_MissingCompanyName       = AnyError | 0x04060007,
    EcrResponse_MissingAddress           = AnyError | 0x04060008,

    JournalMemoryFull                    = AnyError | 0x00673001,
    ReceiptError_Rejected                = AnyError | 0x00702001,
    AfterMidnight_MakeReport             = AnyError | 0x00660001,
    FinancialReportRequired              = AnyError | 0x00660002,
    UnblockReportRequired                = AnyError | 0x00660003,
    NegativeDailyTotalValueNotAllowed    = AnyError | 0x00660004,
    NegativeDailyTurnoverGroupTotalValueNotAllowed = AnyError | 0x00660005,
    BadOperationType                     = AnyError | 0x00660006,

    InvalidInputMissingDataEcr           = AnyError | 0x04140001,
    InvalidInputRecordIndexOutOfRange    = AnyError | 0x04140002,
    InvalidValueEcrError                 = AnyError | 0x04140003,

    CurrencyAutoOperationNotPossible_ParamNotSet = AnyError | 0x04361001,

    ZeroDailyReportNotPossible                   = AnyError | 0x04364001,
    MonthlyReportBeforeDailyReport               = AnyError | 0x04364002,
    ZeroMonthlyReportNotPossible                 = AnyError | 0x04364003,
    TwoReportsInOneDayAreNoAllowed               = AnyError | 0x04364004,
    MonthlyDrawerReportBeforeDailyReport         = AnyError | 0x04364005,

    /// <summary>
    /// Details 0x04665001–0x04665005 form one contiguous block.
    /// </summary>
    CanNotSetFiscalMemoryFull                    = AnyError | 0x04665001,

    MissingVatLicence                            = AnyError | 0x04665002,
    MissingSaleLicence                           = AnyError | 0x04665003,
    MissingQrPaymentLicence                      = AnyError | 0x04665004,
    MissingSoftwareUpdateLicence                 = AnyError | 0x04665005,
    
    CanNotSetValue_ValueIsInConflict             = AnyError | 0x04065001,


    /// <summary>
    /// Receipt item and payment errors run 0x04142001–0x0414201B, then continue under a second
    /// prefix at 0x04662001–0x0466200A.
    /// </summary>
    ReceiptError_NoSuchItem                 = AnyError | 0x04142001,
    ReceiptError_SaleImpossibleInactivePLU  = AnyError | 0x04142002,
    
    ReceiptError_ValueAdjustmentLimit       = AnyError | 0x04142003,
    ReceiptError_PercentAdjustmentLimit     = AnyError | 0x04142004,
    ReceiptError_MakeFinalPayment           = AnyError | 0x04142005,
    ReceiptError_ChangeTooLarge             = AnyError | 0x04142006,
    ReceiptError_Quantity_1_OutOfRange      = AnyError | 0x04142007,
    ReceiptError_Quantity_2_OutOfRange      = AnyError | 0x04142008,
    ReceiptError_TotalQuantityOutOfRange    = AnyError | 0x04142009,
    ReceiptError_UnitPriceOutOfRange        = AnyError | 0x0414200A,
    ReceiptError_ItemNotFound               = AnyError | 0x0414200B,
    ReceiptError_ZeroPluTotalPrice          = AnyError | 0x0414200C,
    ReceiptError_IllegalTenderType          = AnyError | 0x0414200D,
    ReceiptError_DescriptiveItemSaleNotAllowed= AnyError | 0x0414200E,
    ReceiptError_BadTenderValue             = AnyError | 0x0414200F,
    ReceiptError_InvalidQuantity1_value     = AnyError | 0x04142010,
    ReceiptError_InvalidQuantity2_value     = AnyError | 0x04142011,
    ReceiptError_InvalidPaymentValue        = AnyError | 0x04142012,
    ReceiptError_PaymentValueOutOfRange     = AnyError | 0x04142013,
    ReceiptError_InvalidQuantity            = AnyError | 0x04142014,
    ReceiptError_InvalidUnitPrice           = AnyError | 0x04142015,
    ReceiptError_CanNotUseForeignCurrencyState = AnyError | 0x04142016,
    ReceiptError_SaleImpossibleInactiveDPT  = AnyError | 0x04142017,
    ReceiptError_InactiveCurrency           = AnyError | 0x04142018,
    ReceiptError_ItemLimit                  = AnyError | 0x04142019,
    ReceiptError_BillLimit                  = AnyError | 0x0414201A,
    ReceiptError_DailyLimit                 = AnyError | 0x0414201B,
    ReceiptError_NotEnoughCurrency          = AnyError | 0x04662001,
    ReceiptError_NotEnoughForeignCurrency   = AnyError | 0x04662002,
    ReceiptError_NotEnoughCheck             = AnyError | 0x04662003,
    ReceiptError_NoInvoiceVat               = AnyError | 0x04662004,
    ReceiptError_InvalidItemTax             = AnyError | 0x04662005,
    InsufficientCashierRights               = AnyError | 0x04662006,
    EuroDateMissing                         = AnyError | 0x04662007,
    EuroRateMissing                         = AnyError | 0x04662008,
    ReceiptError_PayOutIsNotAllowed         = AnyError | 0x04662009,
    SalePositionNotSet                      = AnyError | 0x0466200A,
    
    ReceiptError_SurchargeNotSupported      = AnyError | 0x00082001,
    ReceiptError_DiscountNotSupported       = AnyError | 0x00082002,
    ReceiptError_ReceiptTotalOverflow       = AnyError | 0x04062001,
    
    ReceiptError_DuplicatePriceAdjustment   = AnyError | 0x04302001,
    ReceiptError_NotAdjustableItem          = AnyError | 0x04302002,

    ReceiptError_NoSaleItems                = AnyError | 0x04302003,
    
    ReceiptError_PurchaseIsFullEndReceipt   = AnyError | 0x04302004,
    ReceiptError_NegativePurchaseTotalValue = AnyError | 0x04302005,
    ReceiptError_NegativePurchaseTaxValue   = AnyError | 0x04302006,
    ReceiptError_InvalidValueForPriceAdjustment = AnyError | 0x04302007,
    ReceiptError_BadReceiptType             = AnyError | 0x04302008,
    ReceiptError_BadReasonNumber            = AnyError | 0x04302009,
    ReceiptError_BadOriginalReceiptId       = AnyError | 0x0430200A,
    ReceiptError_BadOriginalReceiptDate     = AnyError | 0x0430200B,
    ReceiptError_OriginalReceiptDateInFuture= AnyError | 0x0430200C,
    ReceiptError_BadOriginalReceiptApNumber = AnyError | 0x0430200D,
    ReceiptError_BadOriginalReceiptType     = AnyError | 0x0430200E,
    ReceiptError_BadCustomerAddress_ZipCode = AnyError | 0x0430200F,
    ReceiptError_BadCustomerTpn             = AnyError | 0x04302010,
    ReceiptError_DuplicateVoidReceiptIdentifier = AnyError | 0x04302011,

    ReceiptError_VoidOfDescriptiveItem      = AnyError | 0x04262001,
    ReceiptError_NotAllowedInTraining       = AnyError | 0x04262002,

    ReceiptError_OperationNotPossible       = AnyError | 0x04362001,
    ReceiptError_VoidAfterSbtAdjustment     = AnyError | 0x04362002,
    ReceiptError_PurchaseInPayment          = AnyError | 0x04362003,
    ReceiptError_NoItemInPurchase           = AnyError | 0x04362004,
    ReceiptError_PurchaseFullEndReceipt     = AnyError | 0x04362005,

    ReceiptError_UnitPriceChangeNotAllowed  = AnyError | 0x04162001,
    ReceiptError_NotReturnableContainer     = AnyError | 0x04162002,

    RequestRejected                         = AnyError | 0x04300001,

    IncorrectEcrReply                       = AnyError | 0x04500001,


    /// <summary>
    /// Journal errors run contiguously 0x04070001–0x04070024 and overlap the detail range of the
    /// JournalFullWarning members, whose numbering differs.
    /// </summary>
    InvalidJournalCheckSumm              = AnyError | 0x04070001,
    
    JournalFull_80_percent               = AnyError | 0x04070002,
    JournalFull_95_percent               = AnyError | 0x04070003,
    JournalFull_MakeReport               = AnyError | 0x04070004,
    JournalFull                          = AnyError | 0x04070005,
    JournalAutoExportError               = AnyError | 0x04070006,
    TextJournalAutoExportError          = AnyError | 0x04070007,
    DataJournalAutoExportError          = AnyError | 0x04070008,

    TextJournalFull_80_percent          = AnyError | 0x04070009,
    TextJournalFull_95_percent          = AnyError | 0x0407000A,
    TextJournalFull_MakeReport          = AnyError | 0x0407000B,
    TextJournalFull                     = AnyError | 0x0407000C,

    DataJournalFull_80_percent          = AnyError | 0x0407000D,
    DataJournalFull_95_percent          = AnyError | 0x0407000E,
    DataJournalFull_MakeReport          = AnyError | 0x0407000F,
    DataJournalFull                     = AnyError | 0x04070010,

    JournalLocked                        = AnyError | 0x04070011,
    DataJournalLocked                    = AnyError | 0x04070012,
    TextJournalLocked                    = AnyError | 0x04070013,

    JournalDayLimitReached               = AnyError | 0x04070014,
    TextJournalDayLimitReached           = AnyError | 0x04070015,
    DataJournalDayLimitReached           = AnyError | 0x04070016,

    JournalDocumentCountLimitReached     = AnyError | 0x04070017,
    TextJournalDocumentCountLimitReached = AnyError | 0x04070018,
    DataJournalDocumentCountLimitReached = AnyError | 0x04070019,

    JournalDocumentCorrupted             = AnyError | 0x0407001A,
    TextJournalDocumentCorrupted         = AnyError | 0x0407001B,
    DataJournalDocumentCorrupted         = AnyError | 0x0407001C,

    JoudnalCorruptedMakeRepair           = AnyError | 0x0407001D,
    TextJoudnalCorruptedMakeRepair       = AnyError | 0x0407001E,
    DataJoudnalCorruptedMakeRepair       = AnyError | 0x0407001F,

    DataMedium_Corrupted                 = AnyError | 0x04070020,
    DataMedium_WriteError                = AnyError | 0x04070021,

    JournalDocumentDoesNotExist          = AnyError | 0x04070022,
    JournalDocumentIsOpened              = AnyError | 0x04070023,

    AuditMemryNotClaimed                 = AnyError | 0x04070024,

    ValueNotSet_MakeDay_and_MonthFinReport= AnyError | 0x04360001,
    ValueNotSet_MakeDailyFinReport        = AnyError | 0x04360002,
    ValueNotSet_MakeMonthlyFinReport      = AnyError | 0x04360003,
    ValueNotSet_MakeDrawerReport          = AnyError | 0x04360004,

    EcrResponse_NotInitialized            = AnyError | 0x04360005,

    FullFM_TaxChangeArea                  = AnyError | 0x04661001,

    /// <summary>
    /// Hardware errors run 0x05000001–0x05000007; the warning NetworkInitialisationFailedWarning
    /// reuses 0x05000001.
    /// </summary>
    HW_Error_HeadIsUp                    = AnyError | 0x05000001,
    HW_Error_NoPaper                     = AnyError | 0x05000002,
    HW_Error_NoPaperJournal              = AnyError | 0x05000003,
    HW_Error_NoPaperReceipt              = AnyError | 0x05000004,

    DischargedBattery_ConnectAdapter     = AnyError | 0x05000005,
    PrinterLostPower                     = AnyError | 0x05000006,

    NetworkInitialisationFailed          = AnyError | 0x05000007,

    /// <summary>
    /// Modem errors run 0x06000001–0x06000007, and JournalMemoryDataMediumError follows at
    /// 0x06000008 in the same block.
    /// </summary>
    GPRS_modem_TimeOut                   = AnyError | 0x06000001,
    GPRS_modem_IsBusy                    = AnyError | 0x06000002,
    GPRS_modem_ReceiveError              = AnyError | 0x06000003,
    GPRS_modem_TransmitionFailed         = AnyError | 0x06000004,
    GPRS_modem_IMEI_mismatch             = AnyError | 0x06000005,
    GPRS_modem_ICCID_mismatch            = AnyError | 0x06000006,
    GPRS_modem_NotInstalled              = AnyError | 0x06000007,
    JournalMemoryDataMediumError         = AnyError | 0x06000008,

    /// <summary>
    /// Not-supported codes (class 0x60000000) group by detail: general 0x01–0x04, tables
    /// 0x1001–0x1005, receipts 0x2001–0x2004, reports 0x4001–0x4002, ECR type and protocol
    /// 0x00050001–0x00050002, and link settings 0x01005001–0x01005003.
    /// </summary>
    NotSupportedCountry                  = AnyNotSupported | 0x01,
    NotSupportedOperation                = AnyNotSupported | 0x02,

    NotSupportedOperationParam           = AnyNotSupported | 0x03,
    NotSupportedForCurrentSettings       = AnyNotSupported | 0x04,

    NotSupportedTable                    = AnyNotSupported | 0x1001,

    UnknownAllHeaderItems                = AnyNotSupported | 0x1002,

    TableClearNotPossible                = AnyNotSupported | 0x1003,
    TableClearOutOfRange                 = AnyNotSupported | 0x1004,
    UnknownRecordAttribute               = AnyNotSupported | 0x1005,

    ReceiptNotSupported                  = AnyNotSupported | 0x2001,
    NotSupportedReceiptMode              = AnyNotSupported | 0x2002,
    NotSupportedReceiptType              = AnyNotSupported | 0x2003,
    NotSupportedReceiptCommand           = AnyNotSupported | 0x2004,

    ReportNotSupported                   = AnyNotSupported | 0x4001,

    NotSupportedReportParams             = AnyNotSupported | 0x4002,

    NotSupportedEcrProtocolVersion       = AnyNotSupported | 0x00050001,
    NotSupportedEcrType                  = AnyNotSupported | 0x00050002,

    NotSupportedLinkProctocolSetting     = AnyNotSupported | 0x01005001,
    NotSupportedLinkProctocolType        = AnyNotSupported | 0x01005002,
    NotSupportedLinkProctocolParams      = AnyNotSupported | 0x01005003,
  }

  /// <summary>
  /// Euro50 is 0x0147, which is not an eCashRegisterUID value (that line starts at 0x0149); only
  /// NotSupported (0) matches between the two, so casting one type to the other yields a number
  /// with no member.
  /// </summary>
  internal enum ProtocolUid {
    NotSupported  = 0x0000,
    Euro50        = 0x0147,
  }



  internal interface ICallInterfaceLog {
    void EnterFunction(string f_FunctionName, params string[] f_Params);
    void LeaveFunction(params string[] values);
    /// <summary>
    /// C# overload resolution prefers the params string[] overload when every argument is a string,
    /// because string to string beats string to object, so LeaveFunction of two strings binds
    /// there; a non-string first argument, such as an eGRetVal, reaches this overload.
    /// </summary>
    void LeaveFunction(object firstParam, params string[] values);
    string GetCurrentConfig();
  }

  /// <summary>
  /// Adds received data and received error texts, both as strings, to the call log.
  /// </summary>
  internal interface IAppCallLog : ICallInterfaceLog {
    void ReceivedData(string f_ReceivedData);
    void ReceivedError(string f_ReceivedError);
  }
}
