/*
 * Declares conversions between text and bool, ID or decimal values, with eGRetVal status codes,
 * plus separator settings that move number strings between an internal '.'-decimal form and the
 * user and ECR sides; InOutConvNumTxt has a matching public method for each member.
 */
using Telbetec.RalriNex;

namespace Telbetec.RalriNex {
   //---------------------------------------
   // Interface for conversion class
   //---------------------------------------
   internal interface IInOutConvNumTxt {            
      eGRetVal BoolStrToByte(string f_Input, out byte f_Output);
      /// <summary>
      /// In InOutConvNumTxt, f_Min and f_Max both 0 skip the range check. Otherwise an out-of-range
      /// value becomes the nearest bound if f_SetMinMax is set, else f_ErrorValue.
      /// </summary>
      eGRetVal StrToID(string f_StrNum, out int f_Number, int f_Min, int f_Max, int f_ErrorValue, bool f_SetMinMax);
      eGRetVal StrToID(string f_StrNum, out uint f_Number, uint f_Min, uint f_Max, uint f_ErrorValue, bool f_SetMinMax);
      eGRetVal UserStrToNum(string f_StrNum, out decimal f_Number, decimal f_Min, decimal f_Max, decimal f_ErrorValue, bool f_SetMinMax);
      string NumToStr(decimal f_Number);

      // Number format settings
      void ResetUserConfigValues();
      eGRetVal SetUserInterfaceDecimalSeparator(char f_DecimalSeparator);
      eGRetVal SetUserInterfaceThousandSeparator(char f_ThousandSeparator);
      char GetUserInterfaceDecimalSeparator();
      char GetUserInterfaceThousandSeparator();
      eGRetVal SetUserInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator);
      eGRetVal SetEcrInterfaceSeparators(char f_DecimalSeparator, char f_ThousandSeparator);

      string ConvNumToUser(string f_InternalNumber);
      /// <summary>
      /// In InOutConvNumTxt, text sent to the ECR side never gets thousand separators, while
      /// ConvNumFromEcr strips them.
      /// </summary>
      string ConvNumToEcr(string f_InternalNumber);
      string ConvNumFromEcr(string f_EcrNumber);
   }
}
