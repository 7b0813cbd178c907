/*
 * Base of all table file formats. It holds the file name, separators, encoding and header options,
 * and it owns the output StreamWriter. CreateFileClass maps a format name to its subclass. Output
 * opens on the first WriteLine, which replaces any existing file, and stays open until
 * CloseOutputFile runs, directly or through SetFileName or Dispose. Format and data problems go to
 * the SetErrorCode delegate, with long or binary text shortened, while I/O exceptions are kept in
 * LastError.
 */
using System;
using System.Text;
using System.IO;

namespace Telbetec.EvsafenApp
{
    [System.Diagnostics.DebuggerDisplay("AbstractFile: ({Mode}): {m_FileName}")]
    abstract class DataTableFileReceive
    {
        /// <summary>
        /// None until a subclass or SetDataMode chooses reading or writing.
        /// </summary>
        public enum FileMode
        {
            None = 0,
            Read = 1,
            Write = 2
        };

        /// <summary>
        /// These names appear in the error text built by SetLastError(FileReadError, int).
        /// </summary>
        protected enum FileReadError
        {
            NoError = 0,
            MissingHeader = 1,
            WrongHeader,
            EmptyLine,
            IncorrectData
        };

        protected string m_FileName;
        protected readonly SetErrorCode m_SetError;
        protected StreamWriter m_WriteFile;

        protected readonly string m_StringSeparator;
        /// <summary>
        /// The defaults are a tab between items and CRLF between lines. SetSeparator and subclass
        /// constructors can replace them.
        /// </summary>
        protected string m_ItemSeparator = "\t";
        protected string m_LineSeparator = "\r\n";
        protected string m_DecimalSeparator = ".";

        protected string m_CurrentHeader;
        protected Encoding m_Encoding;
        /// <summary>
        /// When true, data lines start with an ID and the header starts with RECORD_ID or the table
        /// name. Set through the test_add_index option.
        /// </summary>
        protected bool m_bTestAddInputIndexes = true;
        /// <summary>
        /// Set through the disable_header option. When true, every line is treated as data and no
        /// header line is written.
        /// </summary>
        protected bool m_bDisableHeader;

        public abstract string GetDefaultExtension();
        public abstract void GetInterfaces(out IDataTable f_DataTableI, out IDataSource f_DataSrcI, out IDataDestination f_DataDstI);

        #region Functions

        /// <summary>
        /// File class
        /// </summary>
        /// <param name="f_FileMode">File type (edf, csv, csv_h, xml, raw, nul)</param>
        public static DataTableFileReceive CreateFileClass(string f_FileMode, SetErrorCode f_SetError, string f_Encoding, Telbetec.RalriNex.ICommLib f_EcrClass)
        {
            // Matching ignores case. An unknown name returns null, and a null name throws at
            // ToLower.
            switch (f_FileMode.ToLower())
            {
                case "edf":
                    return new EdfDataFile(f_SetError, f_Encoding, f_EcrClass);
                case "csv":
                case "csv_h":
                    return new CsvDataFile(f_SetError, f_EcrClass);
                case "xml":
                    return new XmlDataFile(f_SetError, f_EcrClass);
                case "raw":
                    return new RawDataFile(f_SetError, f_Encoding);
                case "nul":
                case "null":
                    return new NulDataFile(f_SetError);
            }
            return null;
        }
        public DataTableFileReceive.FileMode Mode
        {
            get;
            protected set;
        }
        protected DataTableFileReceive(SetErrorCode f_SetError)
        {
            this.m_SetError = f_SetError;
        }

        public Encoding FileEncoding
        {
            get
            {
                return this.m_Encoding;
            }
        }
        /// <summary>
        /// Closes any open output first, so later writes go to the new name. Returns false for an
        /// empty name. A trailing "*" is replaced by the default extension: "export.*" gives
        /// "export.csv" for CSV, but "export*" gives "exportcsv" because no dot is added.
        /// </summary>
        internal virtual Boolean SetFileName(String f_FileName)
        {
            CloseOutputFile();
            this.m_FileName = f_FileName;
            if (string.IsNullOrEmpty(this.m_FileName))
                return false;
            if (f_FileName.EndsWith("*", StringComparison.Ordinal))
            {
                this.m_FileName = f_FileName.Substring(0, f_FileName.Length - 1) + GetDefaultExtension();
            }
            return true;
        }

        /// <summary>
        /// Recognises only disable_header and test_add_index; any other name returns false.
        /// </summary>
        public virtual Boolean SetConfigValue(String f_Variable, String f_Value)
        {
            if (String.IsNullOrEmpty(f_Variable)) return false;

            switch (f_Variable)
            {
                case "disable_header":
                    this.m_bDisableHeader = Telbetec.RalriNex.InOutConvNumTxt.IsTrue(f_Value);
                    return true;

                case "test_add_index":
                    this.m_bTestAddInputIndexes = Telbetec.RalriNex.InOutConvNumTxt.IsTrue(f_Value);
                    return true;
            }
            return false;
        }

        public Exception LastError { get; private set; }

        /// <summary>
        /// Deletes an existing file so the output always starts empty. Any exception is stored in
        /// LastError and null is returned.
        /// </summary>
        protected virtual StreamWriter OpenOutputFile(String f_FileName)
        {
            try
            {
                StreamWriter writeFile;

                if (System.IO.File.Exists(f_FileName))
                    System.IO.File.Delete(f_FileName);
                if (this.m_Encoding != null)
                    writeFile = new StreamWriter(f_FileName, false, this.m_Encoding);
                else writeFile = new StreamWriter(f_FileName);
                writeFile.BaseStream.Position = 0;
                // Applied when the writer opens, so a line separator changed later does not affect
                // a writer that is already open.
                writeFile.NewLine = this.m_LineSeparator;
                return writeFile;
            }
            catch (Exception ex)
            {
                LastError = ex;
                return null;
            }
        }

        /// <summary>
        /// A null line returns false without opening the file. The first non-null line opens it,
        /// and exceptions are kept in LastError.
        /// </summary>
        protected virtual Boolean WriteLine(String f_Line)
        {
            if (f_Line == null)
                return false;

            try
            {
                if (this.m_WriteFile == null)
                {
                    this.m_WriteFile = this.OpenOutputFile(this.m_FileName);
                    if (this.m_WriteFile == null)
                        return false;
                }
                this.m_WriteFile.WriteLine(f_Line);
                return true;
            }
            catch (Exception E)
            {
                this.LastError = E;
                return false;
            }
        }

        protected virtual void FlushDataFile()
        {
            if (m_WriteFile != null)
                this.m_WriteFile.Flush();
        }

        /// <summary>
        /// Returns false when no writer is open, so it can be called repeatedly.
        /// </summary>
        protected virtual bool CloseOutputFile()
        {
            if (this.m_WriteFile == null)
                return false;

            this.m_WriteFile.Flush();
            this.m_WriteFile.Close();
            this.m_WriteFile.Dispose();
            this.m_WriteFile = null;
            return true;
        }

        public virtual void Dispose()
        {
            CloseOutputFile();
        }

        /// <summary>
        /// The decimal and item separators must be exactly one character. GetDataLine and
        /// AnalyzeDataToSend depend on the item separator having this length.
        /// </summary>
        public virtual eSeparatorsError SetSeparator(eSeparatorType f_SeparatorType, String f_NewSeparator)
        {
            switch (f_SeparatorType)
            {
                // The value is only checked for length here and is not stored.
                case eSeparatorType.StringSeparator: //SeparatoryTekstu:
                    if (f_NewSeparator == null)
                        return eSeparatorsError.OK;
                    if (f_NewSeparator.Length > 1)
                        return eSeparatorsError.CharacterOnly;
                    return eSeparatorsError.OK;

                case eSeparatorType.DecimalSeparator://SeparatoryMiejscDzies.:
                    if (f_NewSeparator.Length != 1)
                        return eSeparatorsError.CharacterOnly;
                    this.m_DecimalSeparator = f_NewSeparator;
                    return eSeparatorsError.OK;

                case eSeparatorType.ItemSeparator://SeparatoryPol:
                    if (f_NewSeparator.Length != 1)
                        return eSeparatorsError.CharacterOnly;
                    this.m_ItemSeparator = f_NewSeparator;
                    return eSeparatorsError.OK;

                // Any string is accepted, including multi-character ones such as "\r\n".
                case eSeparatorType.LineSeparator://SeparatoryRekordw:
                    this.m_LineSeparator = f_NewSeparator;
                    return eSeparatorsError.OK;

                case eSeparatorType.ThousandSeparator://SeparatoryTysi.:
                    break;
            }

            return eSeparatorsError.NotSupported;
        }

        public virtual void SetFileEncoding(Encoding f_Encoding)
        {
            this.m_Encoding = f_Encoding;
        }

        public virtual eSeparatorsError GetSeparator(eSeparatorType f_SeparatorType, out String f_Separator)
        {
            switch (f_SeparatorType)
            {
                case eSeparatorType.StringSeparator: //SeparatoryTekstu:
                    f_Separator = this.m_StringSeparator;
                    return eSeparatorsError.OK;

                case eSeparatorType.DecimalSeparator://SeparatoryMiejscDzies.:
                    f_Separator = this.m_DecimalSeparator;
                    return eSeparatorsError.OK;

                case eSeparatorType.ItemSeparator://SeparatoryPol:
                    f_Separator = this.m_ItemSeparator;
                    return eSeparatorsError.OK;

                case eSeparatorType.LineSeparator://SeparatoryRekordw:
                    f_Separator = this.m_LineSeparator;
                    return eSeparatorsError.OK;

                case eSeparatorType.ThousandSeparator://SeparatoryTysiêcy:
                    break;
            }
            f_Separator = null;
            return eSeparatorsError.NotSupported;
        }
        #endregion

        /// <summary>
        /// Binary text is replaced by its length, for example "Binary data (12 B)". Text longer
        /// than 250 characters is cut to its first 250 characters plus "...". Nothing happens when
        /// no delegate was given.
        /// </summary>
        protected virtual void SetLastError(AppErrors f_ErrorCode, String f_AddText)
        {
            if (this.m_SetError != null)
            {
                if (f_AddText == null)
                {
                    this.m_SetError(f_ErrorCode, null);
                    return;
                }

                String addText = f_AddText;
                if (Telbetec.Utils.SupportUtil.IsTextBinary(f_AddText))
                {
                    this.m_SetError(f_ErrorCode, "Binary data (" + f_AddText.Length.ToString(System.Globalization.CultureInfo.CurrentCulture) + " B)");
                }
                else if (addText.Length > 250)
                {
                    this.m_SetError(f_ErrorCode, addText.Substring(0, 250) + "...");
                }
                else
                {
                    this.m_SetError(f_ErrorCode, addText);
                }
            }
        }

        protected virtual void SetLastError(AppErrors f_ErrorCode)
        {
            if (this.m_SetError != null)
                this.m_SetError(f_ErrorCode, null);
        }

        protected virtual void SetLastError(FileReadError f_FileError, int f_LineNumber)
        {
            this.SetLastError(AppErrors.DataFileDataError, f_FileError.ToString() + " (" + f_LineNumber.ToString() + ")");
        }
    }
}
