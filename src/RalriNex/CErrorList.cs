/*
 * Translates the numeric status words in cash register replies into the program's global return
 * values, then sorts those return values into an error level and a broader error type. FindError
 * picks a table by reply kind and passes it to FindErrorFromList. FindErrorFromList scans for an
 * exact match, and if none is found it falls back to a generic warning or error depending on the
 * number's top bit. GetErrorLevel checks a short level table first, then derives a level from the
 * bits kept by MainResultTypeMask, and GetErrorType reduces that level to a type. Both tables are
 * static arrays read by linear scans, and no method here writes to them, so nothing is kept
 * between calls.
 */
using System;
using System.Collections.Generic;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// This is the error list to convert error numbers to global return values and from return values to ErrorLever and ErrorType.
    /// It is internal becourse its low level information to handle in outer world.
    /// Table from documentation Doc-J0008-1-R21.0c_CASH_PROTOCOL_EURO_-_15082012-1451.pdf. page 211.
    /// </summary>
    internal static class SCErrorList
    {

        #region List of Variables
        /// <summary>
        /// One row of the reply table, pairing a raw status word from the device with the global
        /// return value FindError reports for it. The debugger attribute shows each row as number =
        /// value when the array is inspected.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("ErrorMapping: {nErrorNumber} = {ReturnValue}")]
        private struct sErrorList
        {
            /// <summary>
            /// Compared only for exact equality, so every bit must match, including the top bit
            /// that FindErrorFromList uses for its fallback when no row matches.
            /// </summary>
            public UInt32 nErrorNumber;
            /// <summary>
            /// Value handed back through FindError's out parameter when this row matches. Several
            /// rows may share one value: 0x8005000E and 0x8005000F both give
            /// JournalAutoExportError.
            /// </summary>
            public eGRetVal ReturnValue;

            /// <summary>
            /// Called by the table initialiser for every row. Both fields are assigned, so a row is
            /// fully defined as soon as it is built.
            /// </summary>
            public sErrorList(UInt32 f_nErrorNumber, eGRetVal f_ReturnValue)
            {
                nErrorNumber = f_nErrorNumber;
                ReturnValue = f_ReturnValue;
            }
        }


        /// <summary>
        /// One row of the level table. It ties a single global return value to an explicit error
        /// level, so GetErrorLevel can give that value a level other than the generic one derived
        /// from its mask bits.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("ErrorLevel: {ErrorCode} = {ErrorLevel}")]
        private struct sErrorLevelList
        {
            /// <summary>
            /// Key searched by GetErrorLevel. It is compared as the whole enum value, not after
            /// masking, so only that exact value gets this row's level.
            /// </summary>
            public eGRetVal ErrorCode;
            /// <summary>
            /// Level returned on a match. GetErrorType then maps it to a type, so changing it here
            /// also changes the reported error type.
            /// </summary>
            public eErrLevel ErrorLevel;

            /// <summary>
            /// Parameters come in key, level order, matching how the rows in s_GlobalErrorLevelList
            /// are written. The body assigns level first, but the order of the two assignments has
            /// no effect.
            /// </summary>
            public sErrorLevelList(eGRetVal f_ErrorCode, eErrLevel f_ErrorLevel)
            {
                ErrorLevel = f_ErrorLevel;
                ErrorCode = f_ErrorCode;
            }
        }

        //Euro 5.0 error numbers list. base on Table 3.127. Steuerword
        private static sErrorList[] s_Euro50ErrorList ={
                                                           new sErrorList(0x00000000,eGRetVal.AllOk),

                                                           new sErrorList(0x0002000B,eGRetVal.ServiceIntervalPassed),
                                                           new sErrorList(0x00050002,eGRetVal.FM_Warning_AlmostFull),
                                                           new sErrorList(0x00050003,eGRetVal.NewFirmwareAvailable_Update),
                                                           new sErrorList(0x0006000B,eGRetVal.InvalidValueEcrWarning),
                                                           new sErrorList(0x00060026,eGRetVal.UnsendRegisteredReceiptsFound),
                                                           new sErrorList(0x00060114,eGRetVal.TaxServerConnectionTestRequired),
                                                           new sErrorList(0x00060116,eGRetVal.RestartRequiredToApplyChanges),
                                                           new sErrorList(0x00060117,eGRetVal.NetworkInitialisationFailedWarning),

                                                           new sErrorList(0x01130015 , eGRetVal.CertificateExpired),
                                                           new sErrorList(0x01130016 , eGRetVal.CertificateValidInFuture),

                                                           new sErrorList(0x010A0020 , eGRetVal.JournalFullWarning_DocCountLimitNear),
                                                           new sErrorList(0x010100E2 , eGRetVal.JournalFullWarning_80_percent),
                                                           new sErrorList(0x010A001A,eGRetVal.JournalFullWarning_80_percent),
                                                           new sErrorList(0x010100E3 , eGRetVal.JournalFullWarning_95_percent),
                                                           new sErrorList(0x010A001B,eGRetVal.JournalFullWarning_95_percent),
                                                           new sErrorList(0x010100E4 , eGRetVal.JournalFullWarning_MakeReport),
                                                           new sErrorList(0x010A000B,eGRetVal.DataJournalFullWarning_80_percent),
                                                           new sErrorList(0x010A000C,eGRetVal.DataJournalFullWarning_95_percent),

                                                           new sErrorList(0x80010002,eGRetVal.InvalidInputRecordIndexOutOfRange),
                                                           new sErrorList(0x80020005,eGRetVal.InvalidInputMissingDataEcr),
                                                           
                                                          new sErrorList(0x80040006 , eGRetVal.ReceiptError_PurchaseFullEndReceipt),
                                                          new sErrorList(0x80040009 , eGRetVal.ReceiptError_NoSuchItem),
                                                          new sErrorList(0x8004000B , eGRetVal.ReceiptError_MakeFinalPayment),
                                                          new sErrorList(0x8004000E , eGRetVal.ReceiptError_ValueAdjustmentLimit),
                                                          new sErrorList(0x8004000F , eGRetVal.ReceiptError_PercentAdjustmentLimit),
                                                          new sErrorList(0x80040010 , eGRetVal.ReceiptError_InvalidValueForPriceAdjustment),
                                                          new sErrorList(0x80040011 , eGRetVal.ReceiptError_DuplicatePriceAdjustment),
                                                          new sErrorList(0x80040012 , eGRetVal.ReceiptError_NotAdjustableItem),
                                                          new sErrorList(0x80040013 , eGRetVal.ReceiptError_Quantity_1_OutOfRange),
                                                          new sErrorList(0x80040014 , eGRetVal.ReceiptError_Quantity_2_OutOfRange),
                                                          new sErrorList(0x80040015 , eGRetVal.ReceiptError_TotalQuantityOutOfRange),
                                                          new sErrorList(0x80040016 , eGRetVal.ReceiptError_InvalidQuantity),
                                                          new sErrorList(0x80040017 , eGRetVal.ReceiptError_UnitPriceOutOfRange),
                                                          new sErrorList(0x80040018 , eGRetVal.ReceiptError_InvalidUnitPrice),
                                                          new sErrorList(0x80040019 , eGRetVal.ReceiptError_PurchaseInPayment),
                                                          new sErrorList(0x8004001B , eGRetVal.ReceiptError_PayOutIsNotAllowed),
                                                          new sErrorList(0x8004001C , eGRetVal.ReceiptError_NotEnoughCurrency),
                                                          new sErrorList(0x8004001E , eGRetVal.ReceiptError_SaleImpossibleInactivePLU),
                                                          new sErrorList(0x8004001F , eGRetVal.ReceiptError_UnitPriceChangeNotAllowed),
                                                          new sErrorList(0x80040020 , eGRetVal.ReceiptError_ItemNotFound),
                                                          new sErrorList(0x80040021 , eGRetVal.ReceiptError_ZeroPluTotalPrice),
                                                          new sErrorList(0x80040022 , eGRetVal.ReceiptError_NoSaleYet),
                                                          new sErrorList(0x80040023 , eGRetVal.ReceiptError_OperationNotPossible),
                                                          new sErrorList(0x80040025 , eGRetVal.ReceiptError_NotReturnableContainer),
                                                          new sErrorList(0x80040026 , eGRetVal.ReceiptError_NotReturnableContainer),
                                                          new sErrorList(0x80040027 , eGRetVal.ReceiptError_UnfinishedEuroStep),
                                                          new sErrorList(0x80040028 , eGRetVal.ReceiptError_IllegalTenderType),
                                                          new sErrorList(0x80040029 , eGRetVal.ReceiptError_CanNotUseForeignCurrencyState),
                                                          new sErrorList(0x80040030 , eGRetVal.ReceiptError_VoidAfterSbtAdjustment),
                                                          new sErrorList(0x8004003A , eGRetVal.ReceiptError_VoidOfDescriptiveItem),
                                                          new sErrorList(0x8004003B , eGRetVal.ReceiptError_DescriptiveItemSaleNotAllowed),
                                                          new sErrorList(0x8004003C , eGRetVal.ReceiptError_BadTenderValue),
                                                          new sErrorList(0x8004003F , eGRetVal.ReceiptError_InvalidQuantity1_value),
                                                          new sErrorList(0x80040040 , eGRetVal.ReceiptError_InvalidQuantity2_value),
                                                          new sErrorList(0x80040041 , eGRetVal.ReceiptError_InvalidPaymentValue),
                                                          new sErrorList(0x80040042 , eGRetVal.ReceiptError_PaymentValueOutOfRange),
                                                          new sErrorList(0x80040043 , eGRetVal.ReceiptError_ChangeTooLarge),
                                                          new sErrorList(0x80040044 , eGRetVal.ReceiptError_NoItemInPurchase),
                                                          new sErrorList(0x80040046 , eGRetVal.DataJournalFull),
                                                          new sErrorList(0x80040049 , eGRetVal.ReceiptError_NotEnoughForeignCurrency),
                                                          new sErrorList(0x80040050 , eGRetVal.ReceiptError_NotEnoughCheck),
                                                          new sErrorList(0x80040051 , eGRetVal.InsufficientCashierRights ),
                                                          new sErrorList(0x80040052 , eGRetVal.ReceiptError_NoInvoiceVat),
                                                          new sErrorList(0x80040053 , eGRetVal.ReceiptError_InvalidItemTax),

                                                          new sErrorList(0x80040054 , eGRetVal.ReceiptError_SaleImpossibleInactiveDPT),

                                                          new sErrorList(0x80040055 , eGRetVal.EuroDateMissing),
                                                          new sErrorList(0x80040056 , eGRetVal.EuroRateMissing),
                                                          new sErrorList(0x80040057 , eGRetVal.ReceiptError_InactiveCurrency),

                                                          new sErrorList(0x80050003 , eGRetVal.NewFirmwareAvailable_UpgradeNeeded),
                                                          new sErrorList(0x80050009 , eGRetVal.NotAllowedInServiceMode),
                                                          new sErrorList(0x8005000A , eGRetVal.ZeroDailyReportNotPossible),
                                                          new sErrorList(0x8005000B , eGRetVal.MonthlyReportBeforeDailyReport),
                                                          new sErrorList(0x8005000C , eGRetVal.ZeroMonthlyReportNotPossible),
                                                          new sErrorList(0x8005000E , eGRetVal.JournalAutoExportError),
                                                          new sErrorList(0x8005000F , eGRetVal.JournalAutoExportError),
                                                          new sErrorList(0x80050010 , eGRetVal.NotImplementedFunction),
                                                          new sErrorList(0x80050011 , eGRetVal.InvalidJournalCheckSumm),
                                                          new sErrorList(0x80050012 , eGRetVal.TimeSpanBetweenReportsExceeded),
                                                          new sErrorList(0x80050016 , eGRetVal.MonthlyDrawerReportBeforeDailyReport),

                                                          new sErrorList(0x80060007 , eGRetVal.Unknown_or_NA_Record),
                                                          new sErrorList(0x80060009 , eGRetVal.NotSupportedTable),
                                                          new sErrorList(0x8006000A , eGRetVal.UnknownRecordAttribute),
                                                          new sErrorList(0x8006000B , eGRetVal.InvalidValueEcrError),
                                                          new sErrorList(0x8006000C , eGRetVal.CanNotSetValue_ROorNoChangeCondtition),
                                                          new sErrorList(0x8006000F , eGRetVal.CurrencyAutoOperationNotPossible_ParamNotSet),
                                                          new sErrorList(0x80060010 , eGRetVal.CanNotSetValue_ValueIsInConflict),
                                                          new sErrorList(0x80060011 , eGRetVal.ValueNotSet_MakeDay_and_MonthFinReport),
                                                          new sErrorList(0x80060012 , eGRetVal.ValueNotSet_MakeDailyFinReport),
                                                          new sErrorList(0x80060013 , eGRetVal.ValueNotSet_MakeMonthlyFinReport),
                                                          new sErrorList(0x80060014 , eGRetVal.EcrOperationConditionError),
                                                          new sErrorList(0x80060018 , eGRetVal.CanNotSetValue_DuplicateBarCode),
                                                          new sErrorList(0x80060019 , eGRetVal.InvalidInputDataType),
                                                          new sErrorList(0x8006001A , eGRetVal.NoGraphicsLogo),
                                                          new sErrorList(0x8006001B , eGRetVal.HeaderNotSet),

                                                          new sErrorList(0x80060021 , eGRetVal.CanNotSetValue_DuplicateName),
                                                          new sErrorList(0x80060022 , eGRetVal.CanNotSetValue_TaxGroupIsNotEmpty),

                                                          new sErrorList(0x80060024 , eGRetVal.ValueNotSet_MakeDrawerReport),

                                                          new sErrorList(0x80060025 , eGRetVal.CanNotSetValue_DuplicateUniqueValue),
                                                          new sErrorList(0x80060026 , eGRetVal.RegisteredReceiptsNeedsToBeSendFirst),
                                                          new sErrorList(0x8006002C , eGRetVal.CanNotBeChangedInNonPayerMode),
                                                          new sErrorList(0x80060110 , eGRetVal.InvalidVatRegistrationNumber),
                                                          new sErrorList(0x80060117 , eGRetVal.NetworkInitialisationFailed),
                                                          new sErrorList(0x80060130 , eGRetVal.CanNotSetValue_ActiveService),              

                                                          new sErrorList(0x80070007,eGRetVal.UnknownCommand),
                                                          new sErrorList(0x80070009,eGRetVal.EcrIsBusy),
                                                          new sErrorList(0x8007000A,eGRetVal.RequestRejected),

                                                          new sErrorList(0x8101006A, eGRetVal.InvalidOrInsupportOperationOrValue),
                                                          new sErrorList(0x810100CF, eGRetVal.NotPossibleInCurrentState),

                                                          new sErrorList(0x810100D8 , eGRetVal.ReceiptError_ReceiptTotalOverflow),
                                                          new sErrorList(0x810100D9 , eGRetVal.InactiveVatLevel),
                                                          new sErrorList(0x810100DB , eGRetVal.IvalidDateOrTime),
                                                          new sErrorList(0x810100DC , eGRetVal.ReceiptError_NegativePurchaseTaxValue),

                                                          new sErrorList(0x810100E8 , eGRetVal.EmptyNIP),
                                                          new sErrorList(0x81010102 , eGRetVal.EmptyTPN_chD),

                                                          new sErrorList(0x810100ED , eGRetVal.FullFM_TaxChangeArea),

                                                          new sErrorList(0x81010100 , eGRetVal.DischargedBattery_ConnectAdapter),

                                                          new sErrorList(0x81010103 , eGRetVal.UnblockReportRequired),

                                                          new sErrorList(0x810100E0 , eGRetVal.OpenDay),
                                                          new sErrorList(0x810100E1 , eGRetVal.CloseDay),
                                                          new sErrorList(0x810100F7 , eGRetVal.FinancialReportRequired),
                                                          new sErrorList(0x810100F7 , eGRetVal.DayOpenedMoreThan_24_hours),

                                                          new sErrorList(0x81010200 , eGRetVal.EuroTransitionMissing),
                                                          new sErrorList(0x81010201 , eGRetVal.EcrResponse_NotInitialized),
                                                          new sErrorList(0x81010204 , eGRetVal.EuroTransition),
                                                          new sErrorList(0x8101020D , eGRetVal.FCU_LockedDueInternalError),

                                                          new sErrorList(0x810100F5 , eGRetVal.CashRegisterExecutingCanceled),

                                                          new sErrorList(0x82020007 , eGRetVal.FCU_IsBusy),
                                                          new sErrorList(0x81010209 , eGRetVal.FCU_IsBusy),
                                                          new sErrorList(0x82010008 , eGRetVal.FCU_TimeOut),     //from Documentation
                                                          new sErrorList(0x82010009 , eGRetVal.RCU_IsBusy),      //from Documentation

                                                          new sErrorList(0xC102000B , eGRetVal.FCU_LockedBy_NAV_server),
                                                          new sErrorList(0xC102000C , eGRetVal.FCU_LockedDueInternalError),

                                                          new sErrorList(0x80050018 , eGRetVal.DayIsClosed),

                                                          new sErrorList(0x810100C9 , eGRetVal.HW_Error_HeadIsUp),
                                                          new sErrorList(0x810100CA , eGRetVal.HW_Error_NoPaperJournal),
                                                          new sErrorList(0x810100CB , eGRetVal.HW_Error_NoPaperReceipt),

                                                          new sErrorList(0x810100E2 , eGRetVal.JournalFull_80_percent),
                                                          new sErrorList(0x810A001A , eGRetVal.JournalFull_80_percent),
                                                          new sErrorList(0x810100E3 , eGRetVal.JournalFull_95_percent),
                                                          new sErrorList(0x810A001B , eGRetVal.JournalFull_95_percent),
                                                          new sErrorList(0x810100E4 , eGRetVal.JournalFull_MakeReport),
                                                          new sErrorList(0x810100E3 , eGRetVal.PersonalisationRequired),
                                                          new sErrorList(0x810100E4 , eGRetVal.PrinterLostPower),
                                                          new sErrorList(0x810100E5 , eGRetVal.JournalFull),
                                                          new sErrorList(0x810A0004 , eGRetVal.AuditMemryNotClaimed),
                                                          new sErrorList(0x810A0009 , eGRetVal.JournalFull),
                                                          new sErrorList(0x810A000D , eGRetVal.JournalFull),
                                                          new sErrorList(0x810A0012 , eGRetVal.JournalLocked),
                                                          new sErrorList(0x810A0013 , eGRetVal.JournalDayLimitReached),
                                                          new sErrorList(0x810A0014 , eGRetVal.JournalDocumentCountLimitReached),
                                                          new sErrorList(0x810A000B , eGRetVal.DataJournalFull_80_percent),
                                                          new sErrorList(0x810A000C , eGRetVal.DataJournalFull_95_percent),
                                                          new sErrorList(0x810A0020 , eGRetVal.JournalDocumentDoesNotExist),
                                                          new sErrorList(0x810A0023 , eGRetVal.JournalDocumentIsOpened),

                                                          new sErrorList(0x810100FB , eGRetVal.JoudnalCorruptedMakeRepair),
                                                          new sErrorList(0x810A0043 , eGRetVal.DataMedium_Corrupted),
                                                          new sErrorList(0x810A0047 , eGRetVal.DataMedium_WriteError),

                                                          new sErrorList(0x810100D2 , eGRetVal.CanNotSetFiscalMemoryFull),
                                                          new sErrorList(0x810100EC , eGRetVal.CanNotChangeAfterFiscalization),
                                                          new sErrorList(0x810100F0 , eGRetVal.AfterMidnight_MakeReport),
                                                          new sErrorList(0x810100F2 , eGRetVal.TwoReportsInOneDayAreNoAllowed),

                                                          new sErrorList(0x810D0070 , eGRetVal.GPRS_modem_TimeOut),
                                                          new sErrorList(0x810D0071 , eGRetVal.GPRS_modem_IsBusy),
                                                          new sErrorList(0x810D0074 , eGRetVal.GPRS_modem_ReceiveError),
                                                          new sErrorList(0x810D0075 , eGRetVal.GPRS_modem_TransmitionFailed),
                                                          new sErrorList(0x810D0076 , eGRetVal.GPRS_modem_IMEI_mismatch),
                                                          new sErrorList(0x810D0077 , eGRetVal.GPRS_modem_ICCID_mismatch),

                                                          new sErrorList(0x81120019 , eGRetVal.JournalMemoryFull),

                                                          new sErrorList(0x8113000D , eGRetVal.BadPrivateKey),
                                                          new sErrorList(0x8113000E , eGRetVal.BadCertificate),
                                                          new sErrorList(0x81130016 , eGRetVal.CertificateNotValid)
                                                          };

        //Global list of error numbers and descriptions
        private static sErrorLevelList[] s_GlobalErrorLevelList = {
                                                                    new sErrorLevelList(eGRetVal.AllOk,                eErrLevel.AllOk),
                                                                    new sErrorLevelList(eGRetVal.CommandAccepted,      eErrLevel.AllOk),
                                                                    new sErrorLevelList(eGRetVal.NoMoreDataToRead,     eErrLevel.AllOk),

                                                                    new sErrorLevelList(eGRetVal.UnknownSomeHeaderItems, eErrLevel.Warning_NotFullSupport),

                                                                    new sErrorLevelList(eGRetVal.InvalidInputMissingData,                      eErrLevel.DataError),
                                                                    new sErrorLevelList(eGRetVal.InvalidInputTooMuchData   ,                   eErrLevel.DataError),
                                                                    new sErrorLevelList(eGRetVal.InvalidInputRecordIndexOutOfRange,            eErrLevel.DataError),
                                                                    new sErrorLevelList(eGRetVal.CanNotSetValue_ROorNoChangeCondtition,        eErrLevel.DataError),
                                                                    new sErrorLevelList(eGRetVal.CanNotSetValue_ValueIsInConflict,             eErrLevel.DataError),
                                                                    new sErrorLevelList(eGRetVal.CanNotSetValue_DuplicateBarCode,              eErrLevel.DataError),
                                                                    new sErrorLevelList(eGRetVal.InvalidInputDataType,                         eErrLevel.DataError),
                                                                    new sErrorLevelList(eGRetVal.CanNotSetValue_DuplicateName,                 eErrLevel.DataError),

                                                                    new sErrorLevelList(eGRetVal.IntValueOutOfRangeWarning,                    eErrLevel.Warning_DataChange),
                                                                    new sErrorLevelList(eGRetVal.DataValueOutOfRangeWarning,                   eErrLevel.Warning_DataChange),
                                                                    new sErrorLevelList(eGRetVal.InvalidInputZeroDataWarning,                  eErrLevel.Warning_DataChange),
                                                                    new sErrorLevelList(eGRetVal.InvalidInputValueWarning,                     eErrLevel.Warning_DataChange),
                                                                    new sErrorLevelList(eGRetVal.InvalidValueEcrWarning,                       eErrLevel.Warning_DataChange),
                                                                  };
        #endregion

        //  Routines for handling error conditions and converting them from one form to another
        public static Boolean FindError(eErrorList f_EcrType, UInt32 f_ErrorNumber, out eGRetVal f_GlobalReturnValue)
        {
            // Only Euro50reply has a table. Any other reply kind skips the lookup and gives
            // UnknownError with false, and unlike the table path it never yields UnknownWarning,
            // even when the number's top bit is clear.
            if (f_EcrType == eErrorList.Euro50reply)
            {
                // The warning mask clears only the top bit. An unlisted number with that bit clear
                // therefore becomes a warning, and one with it set becomes an error. Example:
                // 0x0002000C is not in the table, and 0x0002000C & 0x7FFFFFFF equals itself,
                // giving UnknownWarning. 0x8004FFFF is not listed and loses its top bit under the
                // mask, giving UnknownError.
                return FindErrorFromList(s_Euro50ErrorList, f_ErrorNumber, out f_GlobalReturnValue, 0x7FFFFFFFu, 0x80000000u);
            }

            // The out parameter must be set on every path before returning, so a default is
            // assigned here even though no lookup ran.
            f_GlobalReturnValue = eGRetVal.UnknownError;
            // false means no specific mapping was found. f_GlobalReturnValue still holds a usable
            // generic result that callers can pass on to GetErrorLevel.
            return false;
        }

        #region Private Members
        //  Routines for handling error conditions and converting them from one form to another
        private static Boolean
        FindErrorFromList(
        sErrorList[] f_ErrorList,
        UInt32 f_ErrorNumber,
        out eGRetVal f_GlobalReturnValue,
        UInt32 f_WarningMask,
        UInt32 f_Errormask)
        {

            // Linear scan in table order, where the first row whose number equals f_ErrorNumber
            // wins. When a number appears in more than one row, as 0x810100F7 does, the earlier
            // row decides the result. Inserting a row above an existing one with the same number
            // therefore changes what that number maps to.
            foreach (sErrorList s in f_ErrorList)
            {
                // Exact equality on all 32 bits, with no masking. Numbers that differ only in the
                // top bit match different rows and can give different values: 0x010A001A gives
                // JournalFullWarning_80_percent, while 0x810A001A gives JournalFull_80_percent.
                if (s.nErrorNumber == f_ErrorNumber)
                {
                    // The loop variable is a copy of the struct row, so reading the value from it
                    // leaves the table untouched.
                    f_GlobalReturnValue = s.ReturnValue;
                    // true signals a specific table match. The fallback below also sets a value
                    // but returns false, and that return value is the only way for callers to tell
                    // the two apart.
                    return true;
                }
            }

            //  This section sets the a "General" error or warning.
            if ((f_ErrorNumber & f_WarningMask) == f_ErrorNumber)
            {
                // Reached when no row matched and masking left the number unchanged, meaning no
                // bit outside the mask is set. With the mask FindError passes, this covers every
                // number below 0x80000000. Example: 0x00060118 is not listed, so it ends here as
                // UnknownWarning, while its neighbour 0x00060117 has its own row.
                f_GlobalReturnValue = eGRetVal.UnknownWarning;

            }
            else
            {
                // A bit outside the warning mask is set, so the number counts as an error.
                // Example: 0xC1020010 is not listed, has the top bit set, and becomes
                // UnknownError, whereas 0xC102000B and 0xC102000C have rows of their own.
                f_GlobalReturnValue = eGRetVal.UnknownError;
            }

            //  This flag indicates that no specific error was found.
            return false;

            //  End of method FindErrorFromList
        }

        #endregion


        #region ErrorLevelList
        /// <summary>
        /// Works in two stages. An explicit row in s_GlobalErrorLevelList takes priority, and only
        /// values not listed there fall through to a generic level derived from their main result
        /// bits. Adding a row therefore overrides the generic level for that one value without
        /// affecting any other value.
        /// </summary>
        public static eErrLevel GetErrorLevel(eGRetVal f_ErrVal)
        {
            // Linear scan where the first match wins, so a value listed twice would always take
            // its earliest level.
            foreach (sErrorLevelList s in s_GlobalErrorLevelList)
            {
                // Whole-value comparison. The mask is applied only after this scan finds nothing.
                if (s.ErrorCode == f_ErrVal)
                {
                    // An explicit level skips the masked fallback below. For example,
                    // InvalidValueEcrWarning yields Warning_DataChange here, and
                    // CanNotSetValue_DuplicateName yields DataError, whatever their result bits
                    // would give.
                    return s.ErrorLevel;
                }
            }

            // Keeps only the bits selected by MainResultTypeMask and compares them with the
            // category values. A value whose masked bits equal none of the cases ends up in
            // default.
            switch (f_ErrVal & eGRetVal.MainResultTypeMask)
            {
                // Masked bits equal to AllOk give the AllOk level, the same level the explicit row
                // gives AllOk itself.
                case eGRetVal.AllOk:
                    {
                        return eErrLevel.AllOk;
                    }
                // Any warning-category value not listed in the table becomes UnknownWarning, which
                // GetErrorType then reports as a Warning.
                case eGRetVal.AnyWarning:
                    {
                        return eErrLevel.UnknownWarning;
                    }
                // Errors and not-supported results share the same generic level. The not-supported
                // category has no separate fallback level, so callers cannot tell the two apart
                // from the level alone.
                case eGRetVal.AnyError:
                case eGRetVal.AnyNotSupported:
                    {
                        return eErrLevel.UnknownError;
                    }
                // Any other masked combination is reported as CrititalError rather than as ok, so
                // an unexpected bit pattern is never passed off as success.
                default:
                    {
                        return eErrLevel.CrititalError;
                    }
            }

        }

        /// <summary>
        /// Reduces the detailed level from GetErrorLevel to a coarser type. It never looks at
        /// f_ErrorCode directly, so it follows both the explicit table and the mask fallback.
        /// </summary>
        public static eErrTypes GetErrorType(eGRetVal f_ErrorCode)
        {
            // All of this method's classification rests on this call. Editing a row in
            // s_GlobalErrorLevelList changes the type returned here too.
            eErrLevel eErrorLevel = GetErrorLevel(f_ErrorCode);
            switch (eErrorLevel)
            {
                // Only the AllOk level maps to the AllOk type. CommandAccepted and
                // NoMoreDataToRead arrive here through their explicit rows, and unlisted values
                // whose masked bits equal AllOk arrive through the fallback.
                case eErrLevel.AllOk:
                    {
                        return eErrTypes.AllOk;
                    }
                // Every warning level, including UnknownWarning from the mask fallback, collapses
                // into one Warning type. The difference between data-change, not-supported and
                // partial-support warnings is visible only at the level, not the type.
                case eErrLevel.Warning_DataChange:
                case eErrLevel.Warning_NotSupported:
                case eErrLevel.Warning_NotFullSupport:
                case eErrLevel.UnknownWarning:
                    {
                        return eErrTypes.Warning;
                    }
                // DataError stays a separate type, so callers can tell input problems such as
                // InvalidInputDataType or CanNotSetValue_DuplicateBarCode apart from critical
                // failures.
                case eErrLevel.DataError:
                    {
                        return eErrTypes.DataError;
                    }
                // Every failure level that is not a data error becomes CriticalError, including
                // the UnknownError fallback used for unlisted error and not-supported values.
                case eErrLevel.NoData:
                case eErrLevel.ErrorSend:
                case eErrLevel.CrititalError:
                case eErrLevel.UnknownError:
                case eErrLevel.UnknownExeption:
                    {
                        return eErrTypes.CriticalError;
                    }
                // Levels not named above map to Unknown. Every level that GetErrorLevel's table
                // rows and fallback return is named in the cases above, so only a table row using
                // some other eErrLevel member would lead here.
                default:
                    {
                        return eErrTypes.Unknown;
                    }
            }
        }

        #endregion


    }
}
