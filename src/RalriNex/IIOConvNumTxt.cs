namespace Telbetec.RalriNex
{
    internal interface IIOConvNumTxt
    {
        eGRetVal BoolStrToByte(string f_Input, out byte f_Output);

        /// <summary>
        /// The int and uint overloads take limits and an error value of the same type as f_Number.
        /// </summary>
        eGRetVal StrToID(string f_StrNum, out int f_Number, int f_Min, int f_Max, int f_ErrorValue, bool f_SetMinMax);

        eGRetVal StrToID(string f_StrNum, out uint f_Number, uint f_Min, uint f_Max, uint f_ErrorValue, bool f_SetMinMax);

        /// <summary>
        /// Converts string to decimal number regarding localisation settings
        /// </summary>
        /// <param name="f_StrNum">[in] User text for numerical value</param>
        /// <param name="f_Number">[out] Converted decimal number</param>
        /// <param name="f_Min">[in] Minimal value according to the standard</param>
        /// <param name="f_Max">[in] Maximal value according to the standard</param>
        /// <param name="f_ErrorValue">[in] If error was encontered write this value to output, have to be in range min/max</param>
        /// <param name="f_SetMinMax">[in] Put number outside min/max to corresponding edge value </param>
        /// <returns>Result of operation</returns>
        eGRetVal UserStrToNum(string f_StrNum, out decimal f_Number, decimal f_Min, decimal f_Max, decimal f_ErrorValue, bool f_SetMinMax);

        string NumToStr(decimal f_Number);

        /// <summary>
        /// Separators for the user interface and for the ECR are kept apart, so a value shown to
        /// the user and one sent to the printer can use different characters.
        /// </summary>
        void ResetUserConfigValues();
        eGRetVal SetUserInterfaceDecimalSeparator(char f_DecimalSeparator);
        eGRetVal SetUserInterfaceThousandSeparator(char f_ThousandSeparator);
        char GetUserInterfaceDecimalSeparator();
        char GetUserInterfaceThousandSeparator();
        eGRetVal SetUserInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator);
        eGRetVal SetEcrInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator);
        /// <summary>
        /// Internal numbers are converted to either the user pair or the ECR pair; ConvNumFromEcr
        /// converts back from the ECR form.
        /// </summary>
        string ConvNumToUser(string f_InternalNumber);
        string ConvNumToEcr(string f_InternalNumber);
        string ConvNumFromEcr(string f_EcrNumber);
    }

}
