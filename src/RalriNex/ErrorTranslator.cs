using System;
using System.Collections.Generic;

namespace Telbetec.RalriNex
{
   using System.Diagnostics;

   /// <summary>
   /// Class that contains information about error translations
   /// </summary>
   internal static class ErrorTranslator
   {
      #region definitions

      [DebuggerDisplay("ErrorMapping: {nErrorNumber} = {ReturnValue}")]
      private struct ErrorListValues
      {
         public readonly UInt32    nErrorNumber;
         public readonly eGRetVal  ReturnValue;

         public ErrorListValues(UInt32 f_nErrorNumber, eGRetVal f_ReturnValue)
         {
            nErrorNumber = f_nErrorNumber;
            ReturnValue = f_ReturnValue;
         }
      }

      [DebuggerDisplay("ErrorLevel: {ErrorCode} = {ErrorLevel}")]
      private struct ErrorLevelList
      {
         public readonly eGRetVal ErrorCode;
         public readonly eErrLevel ErrorLevel;

         public ErrorLevelList(eGRetVal f_ErrorCode, eErrLevel f_ErrorLevel)
         {
            ErrorLevel = f_ErrorLevel;
            ErrorCode = f_ErrorCode;
         }
      }
      #endregion

      #region fields
      /// <summary>
      /// Euro50 error mapping
      /// the find algorithm takes the first
      /// matching entry
      /// </summary>
      private static readonly ErrorListValues[] s_Euro50ErrorList = new ErrorListValues[]
      {
         #region WARNINGS

         new ErrorListValues(0x_00000000, eGRetVal.AllOk),                             // 0 G_retVal = AllOk. aka ACK ecr-reply 
         new ErrorListValues(0x_00000000, eGRetVal.IdenticalNewValues),                // 0 G_retVal = IdenticalNewValues. Not a actually set command but a break command for all ECR. this goes to hardware ok-state
         new ErrorListValues(0x_00000000, eGRetVal.IdenticalNewValues_NoChangeInFM),   // 0 G_retVal = IdenticalNewValues_NoChangeInFM. Not a actually set command but a break command for all ECR. this goes to hardware ok-state
         new ErrorListValues(0x_00000000, eGRetVal.IdenticalNewTextLogo_NoChangeInFM), // 0 G_retVal = IdenticalNewTextLogo_NoChangeInFM. Not a actually set command but a break command for all ECR. this goes to hardware ok-state
         new ErrorListValues(0x_00000000, eGRetVal.IdenticalNewTaxValues_NoChangeInFM),// 0 G_retVal = IdenticalNewTaxValues_NoChangeInFM. Not a actually set command but a break command for all ECR. this goes to hardware ok-state

         new ErrorListValues(0x_0002000B, eGRetVal.ServiceIntervalPassed),             // 131083 + 0x00020000 = ServiceIntervalPassed
         new ErrorListValues(0x_00050002, eGRetVal.FM_Warning_AlmostFull),             // 327682 + 0x00050000 = FM_Warning_AlmostFull
         new ErrorListValues(0x_00050003, eGRetVal.NewFirmwareAvailable_Update),       // 327683 + 0x00050000 = NewFirmwareAvailable_Update
         new ErrorListValues(0x_0006000B, eGRetVal.InvalidValueEcrWarning),            // 393227 + 0x00060000 = InvalidValueEcrWarning
         new ErrorListValues(0x_00060026, eGRetVal.UnsendRegisteredReceiptsFound),     // 393254 + 0x00060000 = UnsendRegisteredReceiptsFound
         new ErrorListValues(0x_00060114, eGRetVal.TaxServerConnectionTestRequired),   // 393492 + 0x00060000 = TaxServerConnectionTestRequired
         new ErrorListValues(0x_00060116, eGRetVal.RestartRequiredToApplyChanges),     // 393494 + 0x00060000 = RestartRequiredToApplyChanges
         new ErrorListValues(0x_00060117, eGRetVal.NetworkInitialisationFailedWarning),// 393495 + 0x00060000 = NetworkInitialisationFailedWarning

         new ErrorListValues(0x_0010010D, eGRetVal.ProtectedStorageUsedCapacityReached80Percent), // 1048845 + 0x00100000 = ProtectedStorageUsedCapacityReached80Percent
         new ErrorListValues(0x_0010010E, eGRetVal.ProtectedStorageUsedCapacityReached95Percent), // 1048846 + 0x00100000 = ProtectedStorageUsedCapacityReached95Percent

         new ErrorListValues(0x_01130015, eGRetVal.CertificateExpired),                // 18022421 + 0x01130000 = CertificateExpired
         new ErrorListValues(0x_01130016, eGRetVal.CertificateValidInFuture),          // 18022422 + 0x01130000 = CertificateValidInFuture

         new ErrorListValues(0x_010A0020, eGRetVal.JournalFullWarning_DocCountLimitNear), // 17432608 + 0x010A0000 = JournalFullWarning_DocCountLimitNear=

         new ErrorListValues(0x_010100E2, eGRetVal.JournalFullWarning_80_percent),     // 16842978 + 0x01010000 = JournalFullWarning_80_percent=
         new ErrorListValues(0x_010A001A, eGRetVal.JournalFullWarning_80_percent),     // 17432602 + 0x010A0000 = JournalFullWarning_80_percent=

         new ErrorListValues(0x_010100E3, eGRetVal.JournalFullWarning_95_percent),     // 16842979 + 0x01010000 = JournalFullWarning_95_percent=
         new ErrorListValues(0x_010A001B, eGRetVal.JournalFullWarning_95_percent),     // 17432603 + 0x010A0000 = JournalFullWarning_95_percent=

         new ErrorListValues(0x_010100E4, eGRetVal.JournalFullWarning_MakeReport),     // 16842980 + 0x01010000 = JournalFullWarning_MakeReport=

         new ErrorListValues(0x_010A000B, eGRetVal.DataJournalFullWarning_80_percent), // 17432587 + 0x010A0000 = DataJournalFullWarning_80_percent
         new ErrorListValues(0x_010A000C, eGRetVal.DataJournalFullWarning_95_percent), // 17432588 + 0x010A0000 = DataJournalFullWarning_95_percent

         #endregion WARNINGS
         
         #region ERRORS

         new ErrorListValues(0x_80010002, eGRetVal.InvalidInputRecordIndexOutOfRange), // 2147549186 0x80010002 = InvalidInputRecordIndexOutOfRange   
         new ErrorListValues(0x_80020005, eGRetVal.InvalidInputMissingDataEcr),        // 2147614725 0x80020005 = InvalidInputMissingDataEcr          
         new ErrorListValues(0x_8002000C, eGRetVal.ParameterContainsNotSuportedValue), // 2147614732 0x8002000C = ParameterContainsNotSuportedValue   

         new ErrorListValues(0x_80040006, eGRetVal.ReceiptError_PurchaseFullEndReceipt),  // 2147745798 + 0x80040000 = ReceiptError_PurchaseFullEndReceipt
         new ErrorListValues(0x_80040009, eGRetVal.ReceiptError_NoSuchItem),              // 2147745801 + 0x80040000 = ReceiptError_NoSuchItem
         new ErrorListValues(0x_8004000B, eGRetVal.ReceiptError_MakeFinalPayment),        // 2147745803 + 0x80040000 = ReceiptError_MakeFinalPayment
         new ErrorListValues(0x_8004000E, eGRetVal.ReceiptError_ValueAdjustmentLimit),    // 2147745806 + 0x80040000 = ReceiptError_ValueAdjustmentLimit
         new ErrorListValues(0x_8004000F, eGRetVal.ReceiptError_PercentAdjustmentLimit),  // 2147745807 + 0x80040000 = ReceiptError_PercentAdjustmentLimit
         new ErrorListValues(0x_80040010, eGRetVal.ReceiptError_InvalidValueForPriceAdjustment),// 2147745808 + 0x80040000 = ReceiptError_InvalidValueForPriceAdjustment
         new ErrorListValues(0x_80040011, eGRetVal.ReceiptError_DuplicatePriceAdjustment),// 2147745809 + 0x80040000 = ReceiptError_DuplicatePriceAdjustment
         new ErrorListValues(0x_80040012, eGRetVal.ReceiptError_NotAdjustableItem),       // 2147745810 + 0x80040000 = ReceiptError_NotAdjustableItem
         new ErrorListValues(0x_80040013, eGRetVal.ReceiptError_Quantity_1_OutOfRange),   // 2147745811 + 0x80040000 = ReceiptError_Quantity_1_OutOfRange 
         new ErrorListValues(0x_80040014, eGRetVal.ReceiptError_Quantity_2_OutOfRange),   // 2147745812 + 0x80040000 = ReceiptError_Quantity_2_OutOfRange 
         new ErrorListValues(0x_80040015, eGRetVal.ReceiptError_TotalQuantityOutOfRange), // 2147745813 + 0x80040000 = ReceiptError_TotalQuantityOutOfRange 
         new ErrorListValues(0x_80040016, eGRetVal.ReceiptError_InvalidQuantity),         // 2147745814 + 0x80040000 = ReceiptError_InvalidQuantity 
         new ErrorListValues(0x_80040017, eGRetVal.ReceiptError_UnitPriceOutOfRange),     // 2147745815 + 0x80040000 = ReceiptError_UnitPriceOutOfRange 
         new ErrorListValues(0x_80040018, eGRetVal.ReceiptError_InvalidUnitPrice),        // 2147745816 + 0x80040000 = ReceiptError_InvalidUnitPrice 
         new ErrorListValues(0x_80040019, eGRetVal.ReceiptError_PurchaseInPayment),       // 2147745817 + 0x80040000 = ReceiptError_PurchaseInPayment
         new ErrorListValues(0x_8004001B, eGRetVal.ReceiptError_PayOutIsNotAllowed),      // 2147745819 + 0x80040000 = ReceiptError_PayOutIsNotAllowed
         new ErrorListValues(0x_8004001C, eGRetVal.ReceiptError_NotEnoughCurrency),       // 2147745820 + 0x80040000 = ReceiptError_NotEnoughCurrency
         new ErrorListValues(0x_8004001E, eGRetVal.ReceiptError_SaleImpossibleInactivePLU),// 2147745822 + 0x80040000 = ReceiptError_SaleImpossibleInactivePLU
         new ErrorListValues(0x_8004001F, eGRetVal.ReceiptError_UnitPriceChangeNotAllowed),// 2147745823 + 0x80040000 = ReceiptError_UnitPriceChangeNotAllowed
         new ErrorListValues(0x_80040020, eGRetVal.ReceiptError_ItemNotFound),            // 2147745824 + 0x80040000 = ReceiptError_ItemNotFound
         new ErrorListValues(0x_80040021, eGRetVal.ReceiptError_ZeroPluTotalPrice),       // 2147745825 + 0x80040000 = ReceiptError_ZeroPluTotalPrice
         new ErrorListValues(0x_80040022, eGRetVal.ReceiptError_NoSaleItems),             // 2147745826 + 0x80040000 = ReceiptError_NoSaleItems
         new ErrorListValues(0x_80040023, eGRetVal.ReceiptError_OperationNotPossible),    // 2147745827 + 0x80040000 = ReceiptError_OperationNotPossible
         new ErrorListValues(0x_80040025, eGRetVal.ReceiptError_NotReturnableContainer),  // 2147745829 + 0x80040000 = ReceiptError_NotReturnableContainer
         new ErrorListValues(0x_80040026, eGRetVal.ReceiptError_NotReturnableContainer),  // 2147745830 + 0x80040000 = ReceiptError_NotReturnableContainer
         new ErrorListValues(0x_80040027, eGRetVal.ReceiptError_UnfinishedEuroStep),      // 2147745831 + 0x80040000 = ReceiptError_UnfinishedEuroStep
         new ErrorListValues(0x_80040028, eGRetVal.ReceiptError_IllegalTenderType),       // 2147745832 + 0x80040000 = ReceiptError_IllegalTenderType
         new ErrorListValues(0x_80040029, eGRetVal.ReceiptError_CanNotUseForeignCurrencyState),// 2147745833 + 0x80040000 = ReceiptError_CanNotUseForeignCurrencyState
         new ErrorListValues(0x_80040030, eGRetVal.ReceiptError_VoidAfterSbtAdjustment),  // 2147745840 + 0x80040000 = ReceiptError_VoidAfterSbtAdjustment          
         new ErrorListValues(0x_8004003A, eGRetVal.ReceiptError_VoidOfDescriptiveItem),   // 2147745850 + 0x80040000 = ReceiptError_VoidOfDescriptiveItem           
         new ErrorListValues(0x_8004003B, eGRetVal.ReceiptError_DescriptiveItemSaleNotAllowed),// 2147745851 + 0x80040000 = ReceiptError_DescriptiveItemSaleNotAllowed            
         new ErrorListValues(0x_8004003C, eGRetVal.ReceiptError_BadTenderValue),          // 2147745852 + 0x80040000 = ReceiptError_BadTenderValue                 
         new ErrorListValues(0x_8004003F, eGRetVal.ReceiptError_InvalidQuantity1_value),  // 2147745855 + 0x80040000 = ReceiptError_InvalidQuantity1_value         
         new ErrorListValues(0x_80040040, eGRetVal.ReceiptError_InvalidQuantity2_value),  // 2147745856 + 0x80040000 = ReceiptError_InvalidQuantity2_value         
         new ErrorListValues(0x_80040041, eGRetVal.ReceiptError_InvalidPaymentValue),     // 2147745857 + 0x80040000 = ReceiptError_InvalidPaymentValue            
         new ErrorListValues(0x_80040042, eGRetVal.ReceiptError_PaymentValueOutOfRange),  // 2147745858 + 0x80040000 = ReceiptError_PaymentValueOutOfRange         
         new ErrorListValues(0x_80040043, eGRetVal.ReceiptError_ChangeTooLarge),          // 2147745859 + 0x80040000 = ReceiptError_ChangeTooLarge                 
         new ErrorListValues(0x_80040044, eGRetVal.ReceiptError_NoItemInPurchase),        // 2147745860 + 0x80040000 = ReceiptError_NoItemInPurchase               
         new ErrorListValues(0x_80040046, eGRetVal.DataJournalFull),                      // 2147745862 + 0x80040000 = DataJournalFull                              
         new ErrorListValues(0x_80040049, eGRetVal.ReceiptError_NotEnoughForeignCurrency),// 2147745865 + 0x80040000 = ReceiptError_NotEnoughForeignCurrency       
         new ErrorListValues(0x_80040050, eGRetVal.ReceiptError_NotEnoughCheck),          // 2147745872 + 0x80040000 = ReceiptError_NotEnoughCheck                 
         new ErrorListValues(0x_80040051, eGRetVal.InsufficientCashierRights),            // 2147745873 + 0x80040000 = InsufficientCashierRights
         new ErrorListValues(0x_80040052, eGRetVal.ReceiptError_NoInvoiceVat),            // 2147745874 + 0x80040000 = ReceiptError_NoInvoiceVat                   
         new ErrorListValues(0x_80040053, eGRetVal.ReceiptError_InvalidItemTax),          // 2147745875 + 0x80040000 = ReceiptError_InvalidItemTax                 
         new ErrorListValues(0x_80040054, eGRetVal.ReceiptError_SaleImpossibleInactiveDPT),// 2147745876 + 0x80040000 = ReceiptError_SaleImpossibleInactiveDPT          
         new ErrorListValues(0x_80040055, eGRetVal.EuroDateMissing),                      // 2147745877 + 0x80040000 = EuroDateMissing                              
         new ErrorListValues(0x_80040056, eGRetVal.EuroRateMissing),                      // 2147745878 + 0x80040000 = EuroRateMissing                              
         new ErrorListValues(0x_80040062, eGRetVal.ReceiptError_Rejected),                // 2147745890 + 0x80040000 = ReceiptError_Rejected                      
         new ErrorListValues(0x_80040057, eGRetVal.ReceiptError_InactiveCurrency),        // 2147745879 + 0x80040000 = ReceiptError_InactiveCurrency
         new ErrorListValues(0x_80040058, eGRetVal.NotAllowedBeforeFirmwareUpdate),       // 2147745880 + 0x80040000 = NotAllowedBeforeFirmwareUpdate
         new ErrorListValues(0x_80040070, eGRetVal.SalePositionNotSet),                   // 2147745904 + 0x80040000 = SalePositionNotSet
         new ErrorListValues(0x_80040071, eGRetVal.ReceiptError_SurchargeNotSupported),   // 2147745905 + 0x80040000 = ReceiptError_SurchargeNotSupported
         new ErrorListValues(0x_80040090, eGRetVal.MissingSaleLicence),                   // 2147745936 + 0x80040000 = MissingSaleLicence
         new ErrorListValues(0x_80040091, eGRetVal.InvalidEmailAddress),                  // 2147745937 + 0x80040000 = InvalidEmailAddress
         new ErrorListValues(0x_80040092, eGRetVal.ReceiptError_NotAllowedInTraining),    // 2147745938 + 0x80040000 = ReceiptError_NotAllowedInTraining

         new ErrorListValues(0x_80050003, eGRetVal.NewFirmwareAvailable_UpgradeNeeded),   // 2147811331 + 0x80050000 = NewFirmwareAvailable_UpgradeNeeded 
         new ErrorListValues(0x_80050009, eGRetVal.NotAllowedInServiceMode),              // 2147811337 + 0x80050000 = NotAllowedInServiceMode             
         new ErrorListValues(0x_8005000A, eGRetVal.ZeroDailyReportNotPossible),           // 2147811338 + 0x80050000 = ZeroDailyReportNotPossible           
         new ErrorListValues(0x_8005000B, eGRetVal.MonthlyReportBeforeDailyReport),       // 2147811339 + 0x80050000 = MonthlyReportBeforeDailyReport       
         new ErrorListValues(0x_8005000C, eGRetVal.ZeroMonthlyReportNotPossible),         // 2147811340 + 0x80050000 = ZeroMonthlyReportNotPossible         
         new ErrorListValues(0x_8005000E, eGRetVal.JournalAutoExportError),               // 2147811342 + 0x80050000 = JournalAutoExportError               
         new ErrorListValues(0x_8005000F, eGRetVal.JournalAutoExportError),               // 2147811343 + 0x80050000 = JournalAutoExportError = SD_card_General_error
         new ErrorListValues(0x_80050010, eGRetVal.NotImplementedFunction),               // 2147811344 + 0x80050000 = NotImplementedFunction               
         new ErrorListValues(0x_80050011, eGRetVal.InvalidJournalCheckSumm),              // 2147811345 + 0x80050000 = InvalidJournalCheckSumm              
         new ErrorListValues(0x_80050012, eGRetVal.TimeSpanBetweenReportsExceeded),       // 2147811346 + 0x80050000 = TimeSpanBetweenReportsExceeded
         new ErrorListValues(0x_80050016, eGRetVal.MonthlyDrawerReportBeforeDailyReport), // 2147811350 + 0x80050000 = MonthlyDrawerReportBeforeDailyReport

         new ErrorListValues(0x_80060007, eGRetVal.Unknown_or_NA_Record),                 // 2147876871 + 0x80060000 = Unknown_or_NA_Record
         new ErrorListValues(0x_80060009, eGRetVal.NotSupportedTable),                    // 2147876873 + 0x80060000 = NotSupportedTable
         new ErrorListValues(0x_8006000A, eGRetVal.UnknownRecordAttribute),               // 2147876874 + 0x80060000 = UnknownRecordAttribute
         new ErrorListValues(0x_8006000B, eGRetVal.InvalidValueEcrError),                 // 2147876875 + 0x80060000 = InvalidValueEcrError
         new ErrorListValues(0x_8006000C, eGRetVal.CanNotSetValue_ROorNoChangeCondtition),// 2147876876 + 0x80060000 = CanNotSetValue_ROorNoChangeCondtition
         new ErrorListValues(0x_8006000F, eGRetVal.CurrencyAutoOperationNotPossible_ParamNotSet), // 2147876879 + 0x80060000 = CurrencyAutoOperationNotPossible_ParamNotSet  
         new ErrorListValues(0x_80060010, eGRetVal.CanNotSetValue_ValueIsInConflict),     // 2147876880 + 0x80060000 = CanNotSetValue_ValueIsInConflict
         new ErrorListValues(0x_80060011, eGRetVal.ValueNotSet_MakeDay_and_MonthFinReport),// 2147876881 + 0x80060000 = ValueNotSet_MakeDay_and_MonthFinReport
         new ErrorListValues(0x_80060012, eGRetVal.ValueNotSet_MakeDailyFinReport),       // 2147876882 + 0x80060000 = ValueNotSet_MakeDailyFinReport
         new ErrorListValues(0x_80060013, eGRetVal.ValueNotSet_MakeMonthlyFinReport),     // 2147876883 + 0x80060000 = ValueNotSet_MakeMonthlyFinReport
         new ErrorListValues(0x_80060014, eGRetVal.EcrOperationConditionError),           // 2147876884 + 0x80060000 = EcrOperationConditionError
         new ErrorListValues(0x_80060018, eGRetVal.CanNotSetValue_DuplicateBarCode),      // 2147876888 + 0x80060000 = CanNotSetValue_DuplicateBarCode. comment = The set of product bar codes has to be unique
         new ErrorListValues(0x_80060019, eGRetVal.InvalidInputDataType),                 // 2147876889 + 0x80060000 = InvalidInputDataType
         new ErrorListValues(0x_8006001A, eGRetVal.NoGraphicsLogo),                       // 2147876890 + 0x80060000 = NoGraphicsLogo
         new ErrorListValues(0x_8006001B, eGRetVal.HeaderNotSet),                         // 2147876891 + 0x80060000 = HeaderNotSet
         new ErrorListValues(0x_80060021, eGRetVal.CanNotSetValue_DuplicateName),         // 2147876897 + 0x80060000 = CanNotSetValue_DuplicateName
         new ErrorListValues(0x_80060022, eGRetVal.CanNotSetValue_TaxGroupIsNotEmpty),    // 2147876898 + 0x80060000 = CanNotSetValue_TaxGroupIsNotEmpty
         new ErrorListValues(0x_80060024, eGRetVal.ValueNotSet_MakeDrawerReport),         // 2147876900 + 0x80060000 = ValueNotSet_MakeDrawerReport
         new ErrorListValues(0x_80060025, eGRetVal.CanNotSetValue_DuplicateUniqueValue),  // 2147876901 + 0x80060000 = CanNotSetValue_DuplicateUniqueValue
         new ErrorListValues(0x_80060026, eGRetVal.RegisteredReceiptsNeedsToBeSendFirst), // 2147876902 + 0x80060000 = RegisteredReceiptsNeedsToBeSendFirst
         new ErrorListValues(0x_8006002C, eGRetVal.CanNotBeChangedInNonPayerMode),        // 2147876908 + 0x80060000 = CanNotBeChangedInNonPayerMode

         new ErrorListValues(0x_80060110, eGRetVal.InvalidVatRegistrationNumber),         // 2147877136 + 0x80060000 = InvalidVatRegistrationNumber
         new ErrorListValues(0x_80060117, eGRetVal.NetworkInitialisationFailed),          // 2147877143 + 0x80060000 = NetworkInitialisationFailed
         new ErrorListValues(0x_80060130, eGRetVal.CanNotSetValue_ActiveService),         // 2147877168 + 0x80060000 = CanNotSetValue_ActiveService

         new ErrorListValues(0x_80070005, eGRetVal.IncorrectParameters),                  // 2147942405 + 0x80070000 = IncorrectParameters
         new ErrorListValues(0x_80070007, eGRetVal.UnknownCommand),                       // 2147942407 + 0x80070000 = UnknownCommand
         new ErrorListValues(0x_80070009, eGRetVal.EcrIsBusy),                            // 2147942409 + 0x80070000 = EcrIsBusy
         new ErrorListValues(0x_8007000A, eGRetVal.RequestRejected),                      // 2147942410 + 0x80070000 = RequestRejected
         new ErrorListValues(0x_8007000B, eGRetVal.BateryIsLow),                          // 2147942411 + 0x80070000 = BateryIsLow
         new ErrorListValues(0x_8007000C, eGRetVal.RequestedFirmwareUpdate),              // 2147942412 + 0x80070000 = RequestedFirmwareUpdate

         new ErrorListValues(0x_80100010, eGRetVal.FinancialReportRequired),              // 2148532240 + 0x80100000 = FinancialReportRequired
         new ErrorListValues(0x_80100011, eGRetVal.MissingVatLicence),                    // 2148532241 + 0x80100000 = MissingVatLicence
         new ErrorListValues(0x_80100012, eGRetVal.MissingQrPaymentLicence),              // 2148532242 + 0x80100000 = MissingQrPaymentLicence
         new ErrorListValues(0x_80100013, eGRetVal.MissingSoftwareUpdateLicence),         // 2148532243 + 0x80100000 = MissingSoftwareUpdateLicence

         new ErrorListValues(0x_80100101, eGRetVal.EcrResponse_MissingDataSignKey),       // 2148532481 + 0x80100000 = missing_DataSignKey
         new ErrorListValues(0x_80100102, eGRetVal.EcrResponse_ExpiredCertificate),       // 2148532482 + 0x80100000 = expired_cetrificate
         new ErrorListValues(0x_80100104, eGRetVal.EcrResponse_MissingSerialNumber),      // 2148532484 + 0x80100000 = missing_SerialNumber
         new ErrorListValues(0x_80100105, eGRetVal.EcrResponse_NotInitialized),           // 2148532485 + 0x80100000 = EcrIsNotInitialized
         new ErrorListValues(0x_80100107, eGRetVal.EcrResponse_MissingTaxIdentifier),     // 2148532487 + 0x80100000 = missing_TaxIdentifier
         new ErrorListValues(0x_80100108, eGRetVal.EcrResponse_MissingCashRegisterCode),  // 2148532488 + 0x80100000 = missing_CashRegisterCode
         new ErrorListValues(0x_80100109, eGRetVal.EcrResponse_MissingCompanyName),       // 2148532489 + 0x80100000 = missing_CompanyName
         new ErrorListValues(0x_8010010A, eGRetVal.EcrResponse_MissingAddress),           // 2148532490 + 0x80100000 = missing_Address
         new ErrorListValues(0x_80100110, eGRetVal.InternalModuleOperatinIsLocked),       // 2148532496 + 0x80100000 = InternalModuleOperatinIsLocked
         new ErrorListValues(0x_80100112, eGRetVal.CertificateLoadFailed),                // 2148532498 + 0x80100000 = CertificateLoadFailed
         new ErrorListValues(0x_80100121, eGRetVal.InactivePaymentTerminal),              // 2148532513 + 0x80100000 = InactivePaymentTerminal
         new ErrorListValues(0x_8010010B, eGRetVal.EcrIsBusy_DownloadingUpdate),          // 2148532491 + 0x80100000 = EcrIsBusy_DownloadingUpdate
         new ErrorListValues(0x_8010010F, eGRetVal.ProtectedStorageCapacityExhausted),    // 2148532495 + 0x80100000 = protectedStoragecapacityExhausted.

         new ErrorListValues(0x_8101006A, eGRetVal.InvalidOrInsupportOperationOrValue),   // 2164326506 + 0x81010000 = InvalidOrInsupportOperationOrValue     
         new ErrorListValues(0x_810100CF, eGRetVal.NotPossibleInCurrentState),            // 2164326607 + 0x81010000 = NotPossibleInCurrentState              
         new ErrorListValues(0x_810100D8, eGRetVal.ReceiptError_ReceiptTotalOverflow),    // 2164326616 + 0x81010000 = ReceiptError_ReceiptTotalOverflow      
         new ErrorListValues(0x_810100D9, eGRetVal.InactiveVatLevel),                     // 2164326617 + 0x81010000 = InactiveVatLevel                       
         new ErrorListValues(0x_810100DB, eGRetVal.IvalidDateOrTime),                     // 2164326619 + 0x81010000 = IvalidDateOrTime                       
         new ErrorListValues(0x_810100DC, eGRetVal.ReceiptError_NegativePurchaseTaxValue),// 2164326620 + 0x81010000 = ReceiptError_NegativePurchaseTaxValue  
         new ErrorListValues(0x_810100E8, eGRetVal.EmptyNIP),                             // 2164326632 + 0x81010000 = EmptyNIP

         new ErrorListValues(0x_81010102, eGRetVal.EmptyTPN_chD),                         // 2164326658 + 0x81010000 = NIP empty. Need NIP number (TPN) in payer mode.
         new ErrorListValues(0x_810100ED, eGRetVal.FullFM_TaxChangeArea),                 // 2164326637 + 0x81010000 = FullFM_TaxChangeArea

         new ErrorListValues(0x_81010100, eGRetVal.DischargedBattery_ConnectAdapter),     // 2164326656 + 0x81010000 = Discharged battery, connect the adapter
         new ErrorListValues(0x_81010103, eGRetVal.UnblockReportRequired),                // 2164326659 + 0x81010000 = 0x81010103 Unblock Report Required (written to journal)

         new ErrorListValues(0x_810100E0, eGRetVal.OpenDay),                              // 2164326624 + 0x81010000 = 0x810100E0 Open Day
         new ErrorListValues(0x_810100E1, eGRetVal.CloseDay),                             // 2164326625 + 0x81010000 = 0x810100E1 Close Day
         new ErrorListValues(0x_810100F7, eGRetVal.FinancialReportRequired),              // 2164326647 + 0x81010000 = 0x810100F7 Financial report required
         new ErrorListValues(0x_810100F7, eGRetVal.DayOpenedMoreThan_24_hours),           // 2164326647 + 0x81010000 = DayOpenedMoreThan_24_hours

         new ErrorListValues(0x_81010200, eGRetVal.EuroTransitionMissing),                // 2164326912 + 0x81010000 = 0x81010200 Euro Transition Missing
         new ErrorListValues(0x_81010201, eGRetVal.EcrResponse_NotInitialized),           // 2164326913 + 0x81010000 = 0x81010201 Ecr is not initialized
         new ErrorListValues(0x_81010204, eGRetVal.EuroTransition),                       // 2164326916 + 0x81010000 = 0x81010204 Euro Transition
         new ErrorListValues(0x_8101020D, eGRetVal.FCU_LockedDueInternalError),           // 2164326925 + 0x81010000 = 0x8101020D = FCU Locked due internal error

         new ErrorListValues(0x_810100F5, eGRetVal.CashRegisterExecutingCancelled),       // 2164326645 + 0x81010000 = Cash Register execution was cancelled

         new ErrorListValues(0x_82020007, eGRetVal.FCU_IsBusy),                           // 2181169159 + 0x82020000 = FCU is busy. Wait for a while and repeat reqeust.
         new ErrorListValues(0x_81010209, eGRetVal.FCU_IsBusy),                           // 2164326921 + 0x81010000 = FCU is busy. Wait for the completion.
         new ErrorListValues(0x_82010008, eGRetVal.FCU_TimeOut),                          // 2181103624 + 0x82010000 = FCU TimeOut
         new ErrorListValues(0x_82010009, eGRetVal.RCU_IsBusy),                           // 2181103625 + 0x82010000 = a command is rejected because RCU is busy.

         new ErrorListValues(0x_C102000B, eGRetVal.FCU_LockedBy_NAV_server),              // 3238133771 + 0xC1020000 = FCU locked by NAV server
         new ErrorListValues(0x_C102000C, eGRetVal.FCU_LockedDueInternalError),           // 3238133772 + 0xC1020000 = FCU locked due internal error
         new ErrorListValues(0x_80050018, eGRetVal.DayIsClosed),                          // 2147811352 + 0x80050000 =  "Day is closed" exception

         new ErrorListValues(0x_810100C9, eGRetVal.HW_Error_HeadIsUp),                    // 2164326601 + 0x81010000 = 0x810100C9 Printer Error: Head is up
         new ErrorListValues(0x_810100CA, eGRetVal.HW_Error_NoPaperJournal),              // 2164326602 + 0x81010000 = 0x810100CA Printer Error: No paper (journal)
         new ErrorListValues(0x_810100CB, eGRetVal.HW_Error_NoPaperReceipt),              // 2164326603 + 0x81010000 = 0x810100CB Printer Error: No paper (receipt)
         new ErrorListValues(0x_810100E2, eGRetVal.JournalFull_80_percent),               // 2164326626 + 0x81010000 = 0x810100E2 Journal is <80% full
         new ErrorListValues(0x_810A001A, eGRetVal.JournalFull_80_percent),               // 2164916250 + 0x810A0000 = 0x810A001A Journal is <80% full
         new ErrorListValues(0x_810100E3, eGRetVal.JournalFull_95_percent),               // 2164326627 + 0x81010000 = 0x810100E3 Journal is <95% full
         new ErrorListValues(0x_810A001B, eGRetVal.JournalFull_95_percent),               // 2164916251 + 0x810A0000 = 0x810A001B Journal is <95% full
         new ErrorListValues(0x_810100E4, eGRetVal.JournalFull_MakeReport),               // 2164326628 + 0x81010000 = 0x810100E4 Journal is full, must make reports
         new ErrorListValues(0x_810100E3, eGRetVal.PersonalisationRequired),              // 2164326627 + 0x81010000 = 0x810100E3 Personalisation Required
         new ErrorListValues(0x_810100E4, eGRetVal.PrinterLostPower),                     // 2164326628 + 0x81010000 = 0x810100E4 Printer has lost power
         new ErrorListValues(0x_810100E5, eGRetVal.JournalFull),                          // 2164326629 + 0x81010000 = 0x810100E5 Journal is full
         new ErrorListValues(0x_810A0004, eGRetVal.AuditMemryNotClaimed),                 // 2164916228 + 0x810A0000 = Audit Memory is not claimed yet.
         new ErrorListValues(0x_810A0009, eGRetVal.JournalFull),                          // 2164916233 + 0x810A0000 = 0x810A0009 Journal is full
         new ErrorListValues(0x_810A000D, eGRetVal.JournalFull),                          // 2164916237 + 0x810A0000 = 0x810A000D Journal is full
         new ErrorListValues(0x_810A0012, eGRetVal.JournalLocked),                        // 2164916242 + 0x810A0000 = 0x810A0012 Journal is locked
         new ErrorListValues(0x_810A0013, eGRetVal.JournalDayLimitReached),               // 2164916243 + 0x810A0000 = 0x810A0013 Max allowed number of receipts per day reached
         new ErrorListValues(0x_810A0014, eGRetVal.JournalDocumentCountLimitReached),     // 2164916244 + 0x810A0000 = 0x810A0014 Max allowed number of documents (per fiscalisation) reached
         new ErrorListValues(0x_810A000B, eGRetVal.DataJournalFull_80_percent),           // 2164916235 + 0x810A0000 = 0x810A000B Journal is <80% full
         new ErrorListValues(0x_810A000C, eGRetVal.DataJournalFull_95_percent),           // 2164916236 + 0x810A0000 = 0x810A000C Journal is <95% full
         new ErrorListValues(0x_810A0020, eGRetVal.JournalDocumentDoesNotExist),          // 2164916256 + 0x810A0000 = 0x810A0020 Flushing a non existing document
         new ErrorListValues(0x_810A0023, eGRetVal.JournalDocumentIsOpened),              // 2164916259 + 0x810A0000 = 0x810A0023 Flushing an opened document
         new ErrorListValues(0x_810100FB, eGRetVal.JoudnalCorruptedMakeRepair),           // 2164326651 + 0x81010000 = Journal is corrupted make repair 
         new ErrorListValues(0x_810A0043, eGRetVal.DataMedium_Corrupted),                 // 2164916291 + 0x810A0000 = 0x810A0043 Data storage medium is corrupted
         new ErrorListValues(0x_810A0047, eGRetVal.DataMedium_WriteError),                // 2164916295 + 0x810A0000 = 0x810A0047 Write to Data storage HW error
         new ErrorListValues(0x_810100D2, eGRetVal.CanNotSetFiscalMemoryFull),            // 2164326610 + 0x81010000 = Can not set fiscal memory full, soft or hard is set
         new ErrorListValues(0x_810100EC, eGRetVal.CanNotChangeAfterFiscalization),       // 2164326636 + 0x81010000 = Can not change after fiscalization (mandatory)
         new ErrorListValues(0x_810100F0, eGRetVal.AfterMidnight_MakeReport),             // 2164326640 + 0x81010000 = Printer Error: more than 24 hours since printout of day report
         new ErrorListValues(0x_810100F2, eGRetVal.TwoReportsInOneDayAreNoAllowed),       // 2164326642 + 0x81010000 = Two reports within 24 hours are not allowed

         new ErrorListValues(0x_810D0070, eGRetVal.GPRS_modem_TimeOut),                   // 2165112944 + 0x810D0000 = Printer Error: GPRS modem timeout
         new ErrorListValues(0x_810D0071, eGRetVal.GPRS_modem_IsBusy),                    // 2165112945 + 0x810D0000 = Printer Error: GPRS modem is busy, could not process the request
         new ErrorListValues(0x_810D0074, eGRetVal.GPRS_modem_ReceiveError),              // 2165112948 + 0x810D0000 = Printer Error: GPRS modem Receive Error
         new ErrorListValues(0x_810D0075, eGRetVal.GPRS_modem_TransmitionFailed),         // 2165112949 + 0x810D0000 = Printer Error: GPRS modem Transmition Failed
         new ErrorListValues(0x_810D0076, eGRetVal.GPRS_modem_IMEI_mismatch),             // 2165112950 + 0x810D0000 = Printer Error: GPRS modem IMEI_mismatch
         new ErrorListValues(0x_810D0077, eGRetVal.GPRS_modem_ICCID_mismatch),            // 2165112951 + 0x810D0000 = Printer Error: GPRS modem ICCID_mismatch

         new ErrorListValues(0x_81120019, eGRetVal.JournalMemoryFull),                    // 2165440537 + 0x81120000 = Journal Memory is Full. It was not possible to add an entry in the Journal memory.
         new ErrorListValues(0x_8113000D, eGRetVal.BadPrivateKey),                        // 2165506061 + 0x81130000 = Printer Error: Cannot open Private key
         new ErrorListValues(0x_8113000E, eGRetVal.BadCertificate),                       // 2165506062 + 0x81130000 = Printer Error: Cannot open Certificate
         new ErrorListValues(0x_81130016, eGRetVal.CertificateNotValid),                  // 2165506070 + 0x81130000 = Printer Error: Cert is Not Valid

         new ErrorListValues(0x_81140104, eGRetVal.InternalModuleCommunicationTimeOut),   // 2165571844 + 0x81140000 = Cannot establish internal module communication in defined time interval
         new ErrorListValues(0x_81140201, eGRetVal.InternalModuleCommunicationTimeOut),   // 2165572097 + 0x81140000 = Cannot establish internal module communication in defined time interval
         new ErrorListValues(0x_81140302, eGRetVal.InternalModuleCommunicationTimeOut),   // 2165572354 + 0x81140000 = Cannot establish internal module communication in defined time interval
         new ErrorListValues(0x_81140108, eGRetVal.NoInternetConnection),                 // 2165571848 + 0x81140000 = No internet connection
         new ErrorListValues(0x_81140401, eGRetVal.ActivePortalAcountRequired),           // 2165572609 + 0x81140000 = An active account on the Portal is required
         new ErrorListValues(0x_81140402, eGRetVal.NoWiFiAccess)                          // 2165572610 + 0x81140000 = No internet connection via WiFi access
         #endregion
      };

      /// <summary>
      /// Error to error level mapping
      /// the find algorithm takes the first
      /// matching entry
      /// </summary>
      private static readonly ErrorLevelList[] s_GlobalErrorLevelList = new ErrorLevelList[]
      {
         new ErrorLevelList(eGRetVal.AllOk,                                 eErrLevel.AllOk),

         new ErrorLevelList(eGRetVal.CommandAccepted,                       eErrLevel.AllOk),

         new ErrorLevelList(eGRetVal.NoMoreDataToRead,                      eErrLevel.AllOk),
         
         new ErrorLevelList(eGRetVal.UnknownSomeHeaderItems,                eErrLevel.Warning_NotFullSupport),

         new ErrorLevelList(eGRetVal.InvalidInputMissingData,               eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.InvalidInputTooMuchData,               eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.InvalidInputRecordIndexOutOfRange,     eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.CanNotSetValue_ROorNoChangeCondtition, eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.CanNotSetValue_ValueIsInConflict,      eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.CanNotSetValue_DuplicateBarCode,       eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.InvalidInputDataType,                  eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.CanNotSetValue_DuplicateName,          eErrLevel.DataError),

         new ErrorLevelList(eGRetVal.IntValueOutOfRangeWarning,             eErrLevel.Warning_DataChange),

         new ErrorLevelList(eGRetVal.DataValueOutOfRangeWarning,            eErrLevel.Warning_DataChange),

         new ErrorLevelList(eGRetVal.InvalidInputZeroDataWarning,           eErrLevel.Warning_DataChange),

         new ErrorLevelList(eGRetVal.InvalidInputValueWarning,              eErrLevel.Warning_DataChange),

         new ErrorLevelList(eGRetVal.InvalidValueEcrWarning,                eErrLevel.Warning_DataChange),
      };
         

      #endregion fields

      /// <summary>
      /// Find the specific error from global error list
      /// </summary>
      /// <param name="f_EcrType">Ecr type</param>
      /// <param name="f_ErrorNumber"> Ecr error number</param>
      /// <param name="f_GlobalReturnValue">Global error number</param>
      /// <returns>True if found</returns>
      public static bool FindError(ErrorListType f_EcrType, UInt32 f_ErrorNumber, out eGRetVal f_GlobalReturnValue)
      {
         if(f_EcrType == ErrorListType.Euro50reply)
         {
            return FindErrorFromList(s_Euro50ErrorList, f_ErrorNumber, out f_GlobalReturnValue, 0x7FFFFFFF);
         }

         f_GlobalReturnValue = eGRetVal.UnknownError;
         return false;
      }

      /// <summary>
      /// Find error from given list
      /// </summary>
      /// <param name="f_ErrorList">List to search from</param>
      /// <param name="f_ErrorNumber">Error number</param>
      /// <param name="f_GlobalReturnValue">Out value to store the equal error</param>
      /// <param name="f_WarningMask">Warning bit mask</param>
      /// <returns>True if found</returns>
      private static bool FindErrorFromList(ErrorListValues[] f_ErrorList, UInt32 f_ErrorNumber, out eGRetVal f_GlobalReturnValue, UInt32 f_WarningMask)
      {
         foreach (ErrorListValues item in f_ErrorList)
         {
            if(item.nErrorNumber == f_ErrorNumber)
            {
               f_GlobalReturnValue = item.ReturnValue;
               return true;
            }
         }

         if((f_ErrorNumber & f_WarningMask) == f_ErrorNumber)
         {
            f_GlobalReturnValue = eGRetVal.UnknownWarning;
         }
         else
         {
            f_GlobalReturnValue = eGRetVal.UnknownError;
         }
         return false;
      }
      
      /// <summary>
      /// Get error level from given error
      /// </summary>
      /// <param name="f_ErrVal">Global error value</param>
      /// <returns>Error level</returns>
      public static eErrLevel GetErrorLevel(eGRetVal f_ErrVal)
      {
         foreach (var item in s_GlobalErrorLevelList)
         {
            if(item.ErrorCode == f_ErrVal)
            {
               return item.ErrorLevel;
            }
         }

         switch (f_ErrVal & eGRetVal.MainResultTypeMask)
         {
            case eGRetVal.AllOk:    // No error or warning, OK
               return eErrLevel.AllOk;

            case eGRetVal.AnyWarning:// Any warning
               return eErrLevel.UnknownWarning;

            case eGRetVal.AnyError: // Any local error
            case eGRetVal.AnyNotSupported: // Any not supported
               return eErrLevel.UnknownError;

            default:
               break;
         }

         return eErrLevel.CrititalError;
      }

      /// <summary>
      /// Get error type from given error
      /// </summary>
      /// <param name="f_ErrorCode">Global error value</param>
      /// <returns>Error type</returns>
      public static eErrTypes GetErrorType(eGRetVal f_ErrorCode)
      {
         switch (GetErrorLevel(f_ErrorCode))
         {
            case eErrLevel.AllOk:
               return eErrTypes.AllOk;

            case eErrLevel.Warning_DataChange:
            case eErrLevel.Warning_NotSupported:
            case eErrLevel.Warning_NotFullSupport:
            case eErrLevel.UnknownWarning:
               return eErrTypes.Warning;

            case eErrLevel.DataError:
               return eErrTypes.DataError;

            // Bad return because actual error could be sent to device
            // but we can not recover from it
            case eErrLevel.NoData:
            case eErrLevel.ErrorSend:
            case eErrLevel.CrititalError:
            case eErrLevel.UnknownError:
            case eErrLevel.UnknownExeption:
               return eErrTypes.CriticalError;

            default:
               break;
         }

         return eErrTypes.Unknown;
      }
   }
}
