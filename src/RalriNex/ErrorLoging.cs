namespace Telbetec.RalriNex {
   /// <summary>
   /// Interfejs za rad sa vise ErrorLogove
   /// </summary>
   interface IErrorLoging {
      void SetError(eGRetVal f_ErrorNumber, params string[] f_AdditionalInfo);
      bool GetErrorAddInfo(eGRetVal f_ErrorNumber, out string f_AdditionalInfo);
   }
}
