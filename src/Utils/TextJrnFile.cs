/*
 * Writes a line-based text journal to a file whose name is built in stages. SetFileName fixes a
 * template, replacing "<CDT>" with the current time. SetCurrentDate derives the current name from
 * that template, substituting or appending a date and an export number. A change of either value
 * closes any open file first. CreateFile opens a StreamWriter either on that name, deleting an
 * existing file, or on the first free numbered variant. WriteLine appends lines with the
 * configured separator, and Close flushes the file and clears the current name so the next
 * CreateFile rebuilds it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using bool_t                             = System.Boolean;
using uint8_t                            = System.Byte;
using uint16_t                           = System.UInt16;
using uint32_t                           = System.UInt32;
using int8_t                             = System.SByte;
using int16_t                            = System.Int16;
using int32_t                            = System.Int32;
using BYTE                               = System.Byte;
using DWORD                              = System.UInt32;
using Telbetec.RalriNex;

namespace Telbetec.Utils
{
    internal sealed class TextJrnFile : IRawTxtJrnFile
    {
        /// <summary>
        /// Template after "&lt;CDT&gt;" substitution. Null means journaling is disabled, which
        /// IsEnabled reports.
        /// </summary>
        private string m_DefaultFileName;
        /// <summary>
        /// Name derived by SetCurrentDate. Null makes GetFileName rebuild it from the template with
        /// no date or export number.
        /// </summary>
        private string m_CurrentFileName;

        private StreamWriter m_WriteFile;

        private readonly string m_LineSeparator;
        private readonly Encoding m_Encoding;

        private string m_CurrentFileDate;
        private string m_CurrentFileExport;
 
        public TextJrnFile(Encoding f_Encoding, string f_LineSeparator)
        {
            m_LineSeparator = f_LineSeparator;
            m_Encoding = f_Encoding;
        }

        /// <summary>
        /// An unknown encoding name leaves m_Encoding null, and CreateFile then uses the
        /// StreamWriter default encoding.
        /// </summary>
        public TextJrnFile(string f_Encoding, string f_LineSeparator)
        {
            m_LineSeparator = f_LineSeparator;
            try
            {
                m_Encoding = Encoding.GetEncoding(f_Encoding);
            }
            catch
            {
                m_Encoding = null; 
            }
        }

        public void SetFileName(string f_DefaultFileName)
        {
            if (String.IsNullOrEmpty(f_DefaultFileName))
            {
                m_DefaultFileName = null;
                return;
            }
            const string c_CdtLabel = "<CDT>";
            // Only the first "<CDT>", matched case-insensitively, is replaced, by local time
            // formatted as yyyy-MM-dd_HH-mm-ss.
            int i = f_DefaultFileName.IndexOf(c_CdtLabel, StringComparison.InvariantCultureIgnoreCase);
            if (i < 0)
            {
                m_DefaultFileName = f_DefaultFileName;
                return;
            }
            string l_Date = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            m_DefaultFileName = f_DefaultFileName.Remove(i, c_CdtLabel.Length).Insert(i, l_Date);
        }

        public eGRetVal SetCurrentDate(string f_Date, string f_ExportNumber)
        {
            // A file opened for the old date or export number is closed before the name changes.
            if (m_CurrentFileDate != f_Date || m_CurrentFileExport != f_ExportNumber)
            {
                if (IsOpen() == true)
                {
                    eGRetVal l_Ret = Close();
                    if (l_Ret != eGRetVal.AllOk)
                    {
                        // On a failed close the new values are still stored, so repeating the call
                        // with the same values returns AllOk at the check below.
                        m_CurrentFileDate = f_Date;
                        m_CurrentFileExport = f_ExportNumber;
                        return l_Ret; 
                    }
                }
            }

            // Unchanged values are a no-op, unless both are null. In that case the name is always
            // rebuilt, which GetFileName relies on.
            if (f_Date != null || f_ExportNumber != null)
            {
                if (m_CurrentFileDate == f_Date && m_CurrentFileExport == f_ExportNumber) return eGRetVal.AllOk;
            }
            m_CurrentFileDate = f_Date;
            m_CurrentFileExport = f_ExportNumber;
            m_CurrentFileName = m_DefaultFileName;

            // IsEnabled guarantees m_CurrentFileName is non-null for the string operations that
            // follow.
            if (IsEnabled() == false) return eGRetVal.AllOk;
            bool l_EscapePossible = (m_CurrentFileName.IndexOf("<d>", StringComparison.InvariantCultureIgnoreCase) >= 0);
            bool l_EscapePossible2 = (m_CurrentFileName.IndexOf("<n>", StringComparison.InvariantCultureIgnoreCase) >= 0);
            // A name containing a space gets its added parts joined with a space; otherwise an
            // underscore is used.
            bool l_NoExtension = (m_CurrentFileName.IndexOf(' ') >= 0);
            // A dot counts as the extension only when it comes after the last path separator. In
            // "logs.v2\journal" the index becomes -1, so parts are appended at the end.
            int l_ExtensionIndex = m_CurrentFileName.LastIndexOf('.');
            if (m_CurrentFileName.LastIndexOf('\\') > l_ExtensionIndex) l_ExtensionIndex = -1;
            if (m_CurrentFileName.LastIndexOf('/') > l_ExtensionIndex) l_ExtensionIndex = -1;

            if (l_EscapePossible == true)
            {
                m_CurrentFileName = m_CurrentFileName.Replace("<d>", f_Date);
                m_CurrentFileName = m_CurrentFileName.Replace("<D>", f_Date);
                // Replacing "<d>" shifts the dot, so its index is recomputed. This is skipped when
                // "<n>" will be replaced in place instead.
                if (l_ExtensionIndex >= 0 && l_EscapePossible2 == false) l_ExtensionIndex = m_CurrentFileName.LastIndexOf('.');
            }
            else
            {
                if (String.IsNullOrEmpty(f_Date) == false)
                {
                    // For "journal.txt" with date "d1", the result is "journal_d1.txt".
                    if (l_NoExtension == true) f_Date = " " + f_Date; else f_Date = "_" + f_Date;
                    if (l_ExtensionIndex < 0)
                    {
                        m_CurrentFileName = m_CurrentFileName + f_Date;
                    }
                    else
                    {
                        m_CurrentFileName = m_CurrentFileName.Insert(l_ExtensionIndex, f_Date);
                        // Moving the index past the inserted date puts the export number after it.
                        // Export "7" then gives "journal_d1_7.txt".
                        l_ExtensionIndex += f_Date.Length;
                    }
                }
            }
            // Like the date, the export number replaces "<n>" or "<N>" in place; otherwise it is
            // inserted before the extension or appended.
            if (l_EscapePossible2 == true)
            {
                m_CurrentFileName = m_CurrentFileName.Replace("<n>", f_ExportNumber);
                m_CurrentFileName = m_CurrentFileName.Replace("<N>", f_ExportNumber);
            }
            else
            {
                if (String.IsNullOrEmpty(f_ExportNumber) == false)
                {
                    if (l_NoExtension == true) f_ExportNumber = " " + f_ExportNumber; else f_ExportNumber = "_" + f_ExportNumber;
                    if (l_ExtensionIndex < 0)
                    {
                        m_CurrentFileName = m_CurrentFileName + f_ExportNumber;
                    }
                    else
                    {
                        m_CurrentFileName = m_CurrentFileName.Insert(l_ExtensionIndex, f_ExportNumber);
                    }
                }
            }

            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Returns file name to open.
        /// </summary>
        private string GetFileName(int f_nFileId)
        {
            // A null name is rebuilt from the template. If journaling is disabled, it stays null
            // and is returned as is.
            if (m_CurrentFileName == null) SetCurrentDate(null, null); //ensures that m_CurrentFileName is initialized
            if (String.IsNullOrEmpty(m_CurrentFileName)) return m_CurrentFileName;
            if (f_nFileId == 0)  return m_CurrentFileName;

            // Nonzero ids insert a suffix before the extension. For "journal.txt" with id 3, the
            // name becomes "journal_[3].txt".
            string l_Addon = String.Format(CultureInfo.CurrentCulture, "_[{0}]", f_nFileId);
            int l_ExtensionIndex = m_CurrentFileName.LastIndexOf('.');
            // A backslash is preferred as the folder boundary; "/" is only checked when the name
            // has no backslash.
            int l_FolderIndex = m_CurrentFileName.LastIndexOf('\\');
            if (l_FolderIndex < 0) l_FolderIndex = m_CurrentFileName.LastIndexOf('/');
            // A dot that is not after the folder boundary is not an extension, so the suffix is
            // appended.
            if (l_ExtensionIndex > l_FolderIndex) return m_CurrentFileName.Insert(l_ExtensionIndex, l_Addon);
            else return m_CurrentFileName + l_Addon;
        }
        /// <summary>
        /// Opens a raw archive. 
        /// </summary>
        /// <param name="f_bCanBeOwerWritten">TRUE if an existing file may be overwritten</param>
        public eGRetVal CreateFile(bool f_bCanBeOwerWritten)
        {
            if (IsEnabled() == false) return eGRetVal.InvalidCallOrder;

            try
            {
                int i = 0;
                if (f_bCanBeOwerWritten)
                {
                    // In overwrite mode i stays 0, so the base name is reused after any old file
                    // is deleted.
                    if (File.Exists(GetFileName(0))) File.Delete(GetFileName(0));
                }
                else
                {
                    // Picks the first id from 0 to 999 whose file does not exist. Id 0 is the base
                    // name. If all 1000 are taken, nothing is created.
                    for (; i < 1000 && File.Exists(GetFileName(i)); i++) ;
                    if (i > 999) return eGRetVal.RawFileCanNotBeOverwritten;
                }


                if (m_Encoding != null)
                {
                    m_WriteFile = new StreamWriter(GetFileName(i), false, m_Encoding);
                }
                else
                {
                    m_WriteFile = new StreamWriter(GetFileName(i));
                }
                m_WriteFile.BaseStream.Position = 0;
                // Sets the separator that each WriteLine call appends.
                m_WriteFile.NewLine = m_LineSeparator;
                return eGRetVal.AllOk; 
            }
            catch
            {
                // A failed open leaves no writer, so IsOpen reports false and WriteLine refuses.
                m_WriteFile = null;
                return eGRetVal.FileSaveError;
            }
        }


        /// <summary>
        /// Writes a line to a text archive.
        /// </summary>
        /// <param name="f_Line">The line to save.</param>
        public eGRetVal WriteLine(string f_Line)
        {
            if (m_WriteFile == null) return eGRetVal.CanNotSaveFileNotOpen;
            // A null line is rejected instead of being written as an empty line.
            if (f_Line == null) return eGRetVal.InvalidInputZeroData;
            try
            {
                m_WriteFile.WriteLine(f_Line);
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.FileSaveError;
            }

        }

        /// <summary>
        /// Closes the raw protocol archive.
        /// </summary>
        public eGRetVal Close()
        {
            // Without an open writer, the current name, date and export are kept unchanged.
            if (m_WriteFile == null) return eGRetVal.CanNotSaveFileNotOpen;
            try
            {
                m_WriteFile.Flush();
                m_WriteFile.Close();
                m_WriteFile.Dispose();
                m_WriteFile = null;
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.FileSaveError;
            }
            finally
            {
                // These run even when closing fails, so the next file name is rebuilt and
                // SetCurrentDate treats any values as changed.
                m_CurrentFileDate = null;
                m_CurrentFileName = null;
                m_CurrentFileExport = null;
            }
        }

        /// <summary>
        /// Obtains a value that indicates if there is an opened file.
        /// </summary>
        /// <returns>TRUE if file operating is open, FALSE otherwise</returns>

        public bool IsOpen()
        {
            return m_WriteFile != null;
        }
        /// <summary>
        /// Obtains a value that indicates if there is a file to save to.
        /// </summary>
        /// <returns>TRUE if protocol is enabled, FALSE otherwise</returns>

        public bool IsEnabled()
        {
            // Enabled depends only on the template; the file itself may or may not be open.
            return m_DefaultFileName != null;
        }
    
    }
}
