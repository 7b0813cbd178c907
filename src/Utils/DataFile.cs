using System;
using System.Text;
using System.IO;
using Telbetec.RalriNex;

namespace Telbetec.Utils
{
    /// <summary>
    /// A class that handles processing of data files in text mode.
    /// </summary>
    internal sealed class DataFile : AbstractDataFile
    {
        /// <summary>
        /// Object that is used to read from a file.
        /// </summary>
        private StreamReader m_DataFile = null;

        /// <summary>
        /// Opens a file for input processing.
        /// </summary>
        /// <param name="f_FileName">Name of a file to be opened.</param>
        public override eGRetVal OpenFile(string f_FileName)
        {
            // A missing file returns ErrorOpeningFile without throwing. Every other failure
            // returns the same code.
            try
            {
                if (!File.Exists(f_FileName)) return eGRetVal.ErrorOpeningFile;
                // With no encoding given, StreamReader detects a byte order mark and otherwise
                // reads UTF-8.
                m_DataFile = new StreamReader(f_FileName);
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.ErrorOpeningFile; 
            }
        }
        /// <summary>
        /// Opens a file for input processing.
        /// </summary>
        /// <param name="f_FileName">Name of a file to be opened.</param>
        /// <param name="f_Encoding">The type of expected encoding.</param>
        public eGRetVal OpenFile(string f_FileName, Encoding f_Encoding)
        {
            if (f_Encoding == null) return OpenFile(f_FileName);
            try
            {
                if (!File.Exists(f_FileName)) return eGRetVal.ErrorOpeningFile;
                // Byte order mark detection is off, so the given encoding is never replaced by one
                // detected from the file.
                m_DataFile = new StreamReader(f_FileName, f_Encoding, false);
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.ErrorOpeningFile;
            }
        }

        /// <summary>
        /// Opens a file for input processing.
        /// </summary>
        /// <param name="f_FileName">Name of a file to be opened.</param>
        /// <param name="f_Encoding">The type of expected encoding.</param>
        public eGRetVal OpenFile(string f_FileName, string f_Encoding)
        {
            // Encoding.GetEncoding throws for an unknown name, and nothing here catches it.
            if (f_Encoding == null) return OpenFile(f_FileName); else return OpenFile(f_FileName, Encoding.GetEncoding(f_Encoding));
        }

        /// <summary>
        /// Reads a line from a data file.
        /// </summary>
        /// <param name="f_Line">[out] string variable where the read line will be stored.</param>
        /// <returns>FALSE if no other lines can be read.</returns>
        public bool ReadLine(out string f_Line)
        {
            f_Line = null;
            try
            {
                if (m_DataFile == null) return false;
                f_Line = m_DataFile.ReadLine();
                // Returns false at end of file, before any OpenFile, and after a read error.
                // f_Line is then null.
                return f_Line != null;
            }
            catch
            {
                return false; 
            }
        }
        public override bool ReadWholeStr(out string f_Data)
        {
            f_Data = null;
            try
            {
                // Before OpenFile, m_DataFile is null. The resulting exception is caught and gives
                // false.
                f_Data = m_DataFile.ReadToEnd();
                return f_Data != null;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Closes a file for input processing.
        /// </summary>
        public override eGRetVal Close()
        {
            try
            {
                // Closing when nothing was opened counts as success.
                if (m_DataFile == null) return eGRetVal.AllOk;
                m_DataFile.Close();
            }
            catch
            {
                return eGRetVal.ErrorOpeningFile;
            }
            return eGRetVal.AllOk;
        }
    }
}
