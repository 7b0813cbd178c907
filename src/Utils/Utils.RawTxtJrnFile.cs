/*
 * Declares a line-based text journal file: naming, dated creation with an overwrite flag, line
 * writes and close, with open and enabled checks.
 */
using System.Windows.Forms;
using Telbetec.Utils.Platform;
using Telbetec.RalriNex;

namespace Telbetec.Utils {
  internal interface IRawTxtJrnFile {
    void SetFileName(string f_DefaultFileName);
    eGRetVal SetCurrentDate(string f_Date, string f_ExportNumber);
    eGRetVal CreateFile(bool f_bCanBeOwerWritten);
    eGRetVal WriteLine(string f_Line);
    eGRetVal Close();
    bool     IsOpen();
    bool     IsEnabled();
  }
}
