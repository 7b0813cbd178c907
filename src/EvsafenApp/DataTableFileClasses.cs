/*
 * Implements the concrete table file formats: CSV that reads and writes, EDF (a CSV variant whose
 * header line starts with the table name), and XML, raw text and null formats that only write. A
 * caller gets a format object, sets its file name and mode, calls OpenTable, exchanges a header
 * and records one line at a time through the IDataTable, IDataSource and IDataDestination methods,
 * and ends with CloseTable. On the read side, ReceiveHeader checks the first line and, in read
 * mode, scans the rest to count records and collect their IDs. GetDataLine later opens the file on
 * its own and streams it from the top. On the write side, the output opens on the first line
 * written and is flushed every hundred records.
 */
using System;
using System.Text;
using System.IO;
using Telbetec.RalriNex;
using Telbetec.Utils;

namespace Telbetec.EvsafenApp
{
    #region FilDatCsv
    /// <summary>
    /// Reads and writes delimited files whose optional first line is RECORD_ID, the item separator
    /// and the column names. When index testing is on, each record line begins with its ID followed
    /// by one item separator.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("CsvDataFile: ({Mode}): {m_FileName}")]
    class CsvDataFile : DataTableFileReceiveSend, IDataTable, IDataSource, IDataDestination
    {
        /// <summary>
        /// The table name given to OpenTable. CSV only stores it, while EdfDataFile uses it as the
        /// header prefix.
        /// </summary>
        protected string m_TableName;
        /// <summary>
        /// The complete header line: either the line last checked by TestHeader or the line built
        /// by SetHeader, which SetDataLine writes before the first record.
        /// </summary>
        protected string m_FirstDataLine;

        /// <summary>
        /// Counts the records read by GetDataLine or written by SetDataLine. Zero means the header
        /// line still has to be skipped or written.
        /// </summary>
        protected int m_CurrentLine;

        /// <summary>
        /// The first column name a CSV header must carry, compared after upper-casing the start of
        /// the line.
        /// </summary>
        private const string m_RecordID = "RECORD_ID";

        /// <summary>
        /// When a communication library is given, its no_transformation option is set to "0". A
        /// null library is allowed.
        /// </summary>
        internal CsvDataFile(SetErrorCode f_SetError, ICommLib f_EcrClass)
            : base(f_SetError)
        {
            if (f_EcrClass != null)
                f_EcrClass.SetConfigValue("no_transformation", "0");

        }

        #region Common methods

        /// <summary>
        /// Only records the name. No file is opened here, because input and output both open on
        /// first use.
        /// </summary>
        public virtual bool OpenTable(string f_TableName)
        {
            this.m_TableName = f_TableName;
            return true;
        }

        /// <summary>
        /// Closes both the reader and the writer, since either may be open depending on the mode.
        /// Both closers just return false when nothing is open.
        /// </summary>
        public virtual bool CloseTable()
        {
            this.CloseInputFile();
            this.CloseOutputFile();
            return true;
        }

        public override string GetDefaultExtension()
        {
            return "csv";
        }

        #endregion

        /// <summary>
        /// Loads the header on first use through ReceiveHeader. Returns false whenever headers are
        /// disabled, even after a successful load, and f_Header is then the empty string set by
        /// ReceiveHeader. f_Header stays null when the file could not be opened in a mode other
        /// than read.
        /// </summary>
        public virtual bool GetHeader(out string f_Header)
        {
            f_Header = null;
            if (this.m_CurrentHeader == null)
                if (!this.ReceiveHeader())
                    return false;
            // If full header -> true
            f_Header = this.m_CurrentHeader;
            return (!this.m_bDisableHeader);
        }

        /// <summary>
        /// Opens the file once to check the header and, in read mode, to scan the records. This
        /// handle is separate from the one GetDataLine keeps open.
        /// </summary>
        protected virtual bool ReceiveHeader()
        {
            using (DataFile data_file = this.OpenInputFile(this.m_FileName))
            {
                // A file that cannot be opened is an error only in read mode. In the other modes
                // the file is about to be written, so success is returned.
                if (data_file == null)
                {
                    // Create new file for writing
                    if (this.Mode != FileMode.Read)
                        return (true);
                    this.SetLastError(AppErrors.DataFileOpeningError, this.m_FileName);
                    return false;
                }
                // Cleared so that a failed check leaves no header from an earlier file.
                this.m_CurrentHeader = null;
                try
                {
                    // With headers disabled every line is data, so the header becomes empty and
                    // the read-mode scan starts at the first line.
                    if (!this.m_bDisableHeader)
                    {
                        string s;
                        // An empty file ends the check successfully, with m_CurrentHeader still
                        // null.
                        if (!data_file.ReadLine(out s)) return true;
                        // A blank first line is an error when reading. In other modes it is
                        // accepted only if no further line follows it.
                        if (String.IsNullOrEmpty(s))
                        {
                            if (this.Mode == FileMode.Read)
                            {
                                this.SetLastError(AppErrors.IncorrectHeader);
                                return false;
                            }
                            return !data_file.ReadLine(out s);
                        }

                        // TestHeader has already reported IncorrectHeader when it fails.
                        if (!TestHeader(s)) return false;
                    }
                    else this.m_CurrentHeader = "";

                    // Test first row
                    if (this.Mode == FileMode.Read)
                        return this.AnalyzeDataToSend(data_file);
                }
                finally { data_file.Close(); }
            }
            // Reached outside read mode after a valid or disabled header, so no record scan is
            // done.
            return (true);
        }

        /// <summary>
        /// CSV, and EdfDataFile through inheritance, acts as table, source and destination at once.
        /// </summary>
        public override void GetInterfaces(out IDataTable f_DataTableI, out IDataSource f_DataSrcI, out IDataDestination f_DataDstI)
        {
            f_DataTableI = this;
            f_DataSrcI = this;
            f_DataDstI = this;
        }

        /// <summary>
        /// Accepts a line that starts with RECORD_ID in any letter case, optionally preceded by the
        /// string separator, followed by the item separator. The rest of the line becomes
        /// m_CurrentHeader. Example with a tab: "record_id\tNAME\tPRICE" gives rid "RECORD_ID",
        /// then hdr "\tNAME\tPRICE", then the header "NAME\tPRICE".
        /// </summary>
        protected virtual bool TestHeader(String f_HeaderLine)
        {
            bool sp1 = false;
            // sp1 is true only when a string separator is set and the line starts with it. In that
            // case the same separator must also follow RECORD_ID.
            if (this.m_StringSeparator != null) sp1 = f_HeaderLine.StartsWith(this.m_StringSeparator);
            string hdr = f_HeaderLine;
            if (sp1) hdr = hdr.Substring(this.m_StringSeparator.Length);
            // A line shorter than RECORD_ID gets null here, so it fails the comparison below
            // without a substring exception.
            string rid = hdr.Length >= CsvDataFile.m_RecordID.Length ? hdr.Substring(0, CsvDataFile.m_RecordID.Length).ToUpper() : null;
            bool bError = true;
            // Stored even when the check fails, so this field always holds the last line tested.
            this.m_FirstDataLine = f_HeaderLine;

            if (rid == CsvDataFile.m_RecordID)
            {
                hdr = hdr.Substring(CsvDataFile.m_RecordID.Length);
                bool bSeparatorOk = true;
                if (sp1)
                {
                    bSeparatorOk = hdr.StartsWith(this.m_StringSeparator);
                    if (bSeparatorOk)
                        hdr = hdr.Substring(this.m_StringSeparator.Length);
                }
                if (bSeparatorOk && hdr.StartsWith(this.m_ItemSeparator))
                {
                    bError = false;
                    this.m_CurrentHeader = hdr.Substring(this.m_ItemSeparator.Length);
                }
            }
            if (!bError) return true;

            // Check header
            this.m_CurrentHeader = null;
            this.SetLastError(AppErrors.IncorrectHeader, f_HeaderLine);
            return false;
        }

        /// <summary>
        /// Works only in write mode. An empty header is still stored, but false is returned and
        /// m_FirstDataLine keeps its earlier value.
        /// </summary>
        public virtual bool SetHeader(string f_Header)
        {
            if (this.Mode != FileMode.Write)
                return false;

            this.m_CurrentHeader = f_Header;
            if (String.IsNullOrEmpty(f_Header))
                return false;

            this.m_FirstDataLine = "";
            // With index testing on, the line is built in the form TestHeader accepts. For header
            // "NAME\tPRICE" and a tab this gives "RECORD_ID\tNAME\tPRICE".
            if (this.m_bTestAddInputIndexes)
            {
                this.m_FirstDataLine += CsvDataFile.m_RecordID;
                this.m_FirstDataLine += this.m_ItemSeparator;
            }
            this.m_FirstDataLine += f_Header;
            return true;
        }

        /// <summary>
        /// Works only in read mode. The header is loaded on first use, and the count is the number
        /// of lines after the header that AnalyzeDataToSend found.
        /// </summary>
        public virtual bool GetDataCount(out int f_DataCount)
        {
            f_DataCount = 0;
            if (this.Mode != FileMode.Read)
                return false;

            if (this.m_CurrentHeader == null)
                if (!this.ReceiveHeader())
                    return false;

            f_DataCount = this.m_LinesCount;
            return (true);
        }
        /// <summary>
        /// Record counts are not written to CSV, so the value is ignored.
        /// </summary>
        public virtual void SetDataCount(int f_DataCount) { }

        /// <summary>
        /// Returns one record per call, splitting each line at its first item separator into ID and
        /// data. At end of file it returns false without setting an error. An unopenable file, a
        /// missing header or a bad line also return false, but with an error.
        /// </summary>
        public virtual bool GetDataLine(out string f_RecordIndex, out string f_RecordData)
        {
            // If !m_bDisableHeader - in received record is data including header
            if (this.m_CurrentLine == 0)
            {
                // The input opens only before the first record and stays in m_ReadDataFile until
                // CloseTable, SetFileName or Dispose closes it.
                if (this.m_ReadDataFile == null)
                    this.m_ReadDataFile = this.OpenInputFile(this.m_FileName);
            }
            f_RecordIndex = null;
            f_RecordData = null;
            if (m_ReadDataFile == null)
            {
                this.SetLastError(AppErrors.DataFileOpeningError);
                return false;
            }
            // The header line is consumed here and not checked; only its presence is required.
            if (this.m_CurrentLine == 0 && !this.m_bDisableHeader)
            {
                if (!this.m_ReadDataFile.ReadLine(out f_RecordData))
                    f_RecordData = null;
                if (String.IsNullOrEmpty(f_RecordData))
                {
                    this.SetLastError(AppErrors.DataFileDataError);
                    return false;
                }
            }
            if (!this.m_ReadDataFile.ReadLine(out f_RecordData)) return false;

            // Counted before the null check below, so the header skip is not repeated on the next
            // call.
            this.m_CurrentLine++;
            if (f_RecordData == null)
            {
                this.SetLastError(AppErrors.DataFileDataError);
                return false;
            }

            // Example with a tab: "17\tApple\t2.50" gives i1 = 2, index "17" and data
            // "Apple\t2.50". Removing i1 + 1 characters relies on the item separator being one
            // character long, which SetSeparator enforces.
            int i1 = f_RecordData.IndexOf(this.m_ItemSeparator);
            // i1 < 1 covers both a missing separator (-1) and an empty ID (separator at position
            // 0).
            if (i1 < 1)
            {
                // We need receive index !!!
                if (!this.m_bTestAddInputIndexes)
                {
                    // Without index testing, such a line is returned whole as the index, with null
                    // data.
                    f_RecordIndex = f_RecordData;
                    f_RecordData = null;
                    return true;
                }
                this.SetLastError(AppErrors.DataFileDataError, f_RecordData);
                return false;
            }
            f_RecordIndex = f_RecordData.Substring(0, i1);
            f_RecordData = f_RecordData.Remove(0, i1 + 1);

            return true;
        }

        /// <summary>
        /// Before the first record, writes the header line if a header was set and headers are
        /// enabled. With index testing on, each record is then written as its ID, the item
        /// separator and the data.
        /// </summary>
        public virtual bool SetDataLine(string f_RecordIndex, string f_RecordData)
        {
            if (this.m_CurrentLine == 0)
                if (this.m_CurrentHeader != null && !this.m_bDisableHeader)
                {
                    if (!this.WriteLine(this.m_FirstDataLine)) return (false);
                }

            Boolean b_Res;
            if (this.m_bTestAddInputIndexes)
            {
                b_Res = this.WriteLine(f_RecordIndex + this.m_ItemSeparator + f_RecordData);
            }
            else b_Res = this.WriteLine(f_RecordData);

            // Tests the count before it is incremented, so the flush runs after the 1st, 101st,
            // 201st record and so on.
            if ((this.m_CurrentLine % 100) == 0)
                this.FlushDataFile();
            this.m_CurrentLine++;

            return b_Res;
        }

        /// <summary>
        /// Returns the IDs that AnalyzeDataToSend collected, joined by the item separator (for
        /// example "5\t7"). Returns false when none were collected, as happens with index testing
        /// off or when no read-mode scan ran.
        /// </summary>
        public virtual bool GetIdToClearList(out string f_IdsToClear)
        {
            f_IdsToClear = this.m_ItemsIdList;
            return (this.m_ItemsIdList != null);
        }
    }
    #endregion

    #region FilDatXml
    /// <summary>
    /// Output only: records are written verbatim between an opening and a closing tag named after
    /// the lower-cased table. The record index is ignored.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("XmlDataFile: ({Mode}): {m_FileName}")]
    sealed class XmlDataFile : DataTableFileReceive, IDataDestination
    {
        private string m_TableName;

        private int m_CurrentLine;

        internal XmlDataFile(SetErrorCode f_SetError, ICommLib f_EcrClass)
            : base(f_SetError)
        {
            if (f_EcrClass != null)
                f_EcrClass.SetConfigValue("no_transformation", "0");
            this.Mode = FileMode.Read;
        }

        #region Common methods

        public override string GetDefaultExtension()
        {
            return "xml";
        }

        #endregion

        #region Interface TABLE
        /// <summary>
        /// Lower-casing keeps the opening and closing tags identical, for example "PLU" gives
        /// "&lt;plu&gt;" and "&lt;/plu&gt;". Resetting the counter makes the next record write a
        /// fresh opening tag.
        /// </summary>
        public bool OpenTable(string f_TableName)
        {
            this.m_TableName = f_TableName.ToLower();
            this.m_CurrentLine = 0;
            return true;
        }
        /// <summary>
        /// The closing tag is written only when a writer is open, which means at least one line was
        /// written since the last close. After the close, a later write reopens the file, and
        /// OpenOutputFile deletes the existing file first.
        /// </summary>
        public bool CloseTable()
        {
            if (this.m_WriteFile != null)
                this.WriteLine("</" + this.m_TableName + ">");
            this.CloseOutputFile();
            return true;
        }
        #endregion

        #region Interface DataSource
        public override void GetInterfaces(out IDataTable f_DataTableI, out IDataSource f_DataSrcI, out IDataDestination f_DataDstI)
        {
            f_DataTableI = null;
            f_DataSrcI = null;
            f_DataDstI = this;
        }
        #endregion

        #region Interface DataDestination
        /// <summary>
        /// Header calls are accepted and ignored, since the XML output carries no header line.
        /// </summary>
        public bool GetHeader(out string f_Header)
        {
            f_Header = null;
            return (true);
        }
        public bool SetHeader(string f_Header)
        {
            return (true);
        }
        public void SetDataCount(int f_DataCount) { }
        public bool SetDataLine(string f_RecordIndex, string f_RecordData)
        {
            if (this.m_CurrentLine == 0)
            {
                if (!this.WriteLine("<" + this.m_TableName + ">"))
                    return (false);
            }
            Boolean b_Res = this.WriteLine(f_RecordData);
            // The flush runs after the opening tag plus the 1st, 101st, 201st record and so on.
            if ((this.m_CurrentLine % 100) == 0)
                this.FlushDataFile();
            this.m_CurrentLine++;
            return (b_Res);
        }
        #endregion
    }
    #endregion

    #region RawDataFile
    /// <summary>
    /// Plain text output only: each record's data becomes one line ending in "\n", with no header,
    /// ID or tags.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("RawDataFile: ({Mode}): {m_FileName}")]
    sealed class RawDataFile : DataTableFileReceive, IDataDestination
    {
        private int m_CurrentLine;

        internal RawDataFile(SetErrorCode f_SetError, string f_Encoding)
            : base(f_SetError)
        {
            // A null encoding name falls back to Windows-1250. An unknown name makes
            // Encoding.GetEncoding throw.
            if (f_Encoding == null)
                f_Encoding = "Windows-1250";
            m_Encoding = System.Text.Encoding.GetEncoding(f_Encoding);
            // Set here so that what is written matches the fixed "\n" that GetSeparator reports.
            m_LineSeparator = "\n";
        }

        #region Common methods

        public override string GetDefaultExtension()
        {
            return "txt";
        }

        #endregion

        #region Interface TABLE
        /// <summary>
        /// Only resets the flush counter; the table name is not used.
        /// </summary>
        public bool OpenTable(string f_TableName)
        {
            this.m_CurrentLine = 0;
            return true;
        }
        #endregion

        #region Interface DataSource
        public override void GetInterfaces(out IDataTable f_DataTableI, out IDataSource f_DataSrcI, out IDataDestination f_DataDstI)
        {
            f_DataTableI = null;
            f_DataSrcI = null;
            f_DataDstI = this;
        }

        public bool CloseTable()
        {
            this.CloseOutputFile();
            return true;
        }
        #endregion

        #region Interface DataDestination
        public bool GetHeader(out string f_Header)
        {
            f_Header = null;
            return (true);
        }
        public bool SetHeader(string f_Header)
        {
            return (true);
        }
        public void SetDataCount(int f_DataCount) { }
        /// <summary>
        /// The record index is ignored and only the data is written.
        /// </summary>
        public bool SetDataLine(string f_RecordIndex, string f_RecordData)
        {
            Boolean b_Res = this.WriteLine(f_RecordData);
            if ((this.m_CurrentLine % 100) == 0) this.FlushDataFile();
            this.m_CurrentLine++;
            return (b_Res);
        }
        #endregion

        #region Interface for separators
        /// <summary>
        /// All separators are fixed. The four listed types report ReadOnly and any other type
        /// reports NotSupported.
        /// </summary>
        public override eSeparatorsError SetSeparator(eSeparatorType f_SeparatorType, String f_NewSeparator)
        {
            switch (f_SeparatorType)
            {
                case eSeparatorType.StringSeparator:
                case eSeparatorType.DecimalSeparator:
                case eSeparatorType.ItemSeparator:
                case eSeparatorType.LineSeparator:
                    return eSeparatorsError.ReadOnly;
            }
            return eSeparatorsError.NotSupported;
        }

        /// <summary>
        /// Reports no item, string or decimal separator, because records are written whole, and
        /// "\n" as the line separator. The thousands separator is not supported.
        /// </summary>
        public override eSeparatorsError GetSeparator(eSeparatorType f_SeparatorType, out String f_Separator)
        {
            switch (f_SeparatorType)
            {
                case eSeparatorType.ItemSeparator:
                case eSeparatorType.StringSeparator:
                case eSeparatorType.DecimalSeparator:
                    f_Separator = null;
                    return eSeparatorsError.OK;

                case eSeparatorType.LineSeparator:
                    f_Separator = "\n";
                    return eSeparatorsError.OK;

                case eSeparatorType.ThousandSeparator:
                    f_Separator = null;
                    return eSeparatorsError.NotSupported;
            }
            f_Separator = null;
            return eSeparatorsError.NotSupported;
        }
        #endregion
    }
    #endregion

    #region FilEdf
    /// <summary>
    /// A CSV variant whose header starts with the table name instead of RECORD_ID. Its encoding and
    /// its decimal and thousands separators come from the communication library's configuration,
    /// and its lines end with "\n".
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("EdfDataFile: ({Mode}): {m_FileName}")]
    sealed class EdfDataFile : CsvDataFile
    {
        private readonly string m_Th_Separator;
        private readonly ICommLib m_EcrClass;

        /// <summary>
        /// The base constructor sets no_transformation to "0", and when a library is given it is
        /// set to "1" here afterwards. A configured ecr_encoding overrides f_Encoding, and
        /// Windows-1250 is used when neither gives a value.
        /// </summary>
        internal EdfDataFile(SetErrorCode f_SetError, string f_Encoding, ICommLib f_EcrClass)
            : base(f_SetError, f_EcrClass)
        {
            this.m_LineSeparator = "\n";
            this.m_DecimalSeparator = ".";
            m_EcrClass = f_EcrClass;

            if (f_EcrClass != null)
            {
                string s_value;
                if (f_EcrClass.GetConfigValue(@"ecr_encoding", out s_value) == eGRetVal.AllOk)
                    f_Encoding = s_value;

                if (f_EcrClass.GetConfigValue(@"dec_sep", out s_value) == eGRetVal.AllOk)
                    this.m_DecimalSeparator = s_value;

                if (f_EcrClass.GetConfigValue(@"th_sep", out s_value) == eGRetVal.AllOk)
                    this.m_Th_Separator = s_value;

                m_EcrClass.SetConfigValue("no_transformation", "1");
            }

            if (String.IsNullOrEmpty(f_Encoding))
                f_Encoding = "Windows-1250";
            m_Encoding = System.Text.Encoding.GetEncoding(f_Encoding);
        }

        /// <summary>
        /// Ignores the call, so the encoding chosen in the constructor stays in effect.
        /// </summary>
        public override void SetFileEncoding(Encoding f_Encoding)
        {

        }

        #region Common methods

        /// <summary>
        /// With headers enabled, the name can be replaced by the configured
        /// table_comm_name_&lt;name&gt; value. For example, OpenTable("plu") with
        /// table_comm_name_plu set to "ART" makes TestHeader expect, and SetHeader write, headers
        /// starting with ART.
        /// </summary>
        public override bool OpenTable(string f_TableName)
        {
            this.m_TableName = f_TableName;
            if (this.m_bDisableHeader)
                return true;
            // Check system preferences for table name
            if (m_EcrClass != null)
            {
                String s;
                if (m_EcrClass.GetConfigValue("table_comm_name_" + this.m_TableName, out s) == eGRetVal.AllOk)
                    this.m_TableName = s;
            }
            return true;
        }
        #endregion

        #region Interface for separators
        /// <summary>
        /// Item, line and decimal separators are read-only. Every other type, including the
        /// thousands separator, reports NotSupported.
        /// </summary>
        public override eSeparatorsError SetSeparator(eSeparatorType f_SeparatorType, String f_NewSeparator)
        {
            switch (f_SeparatorType)
            {
                case eSeparatorType.ItemSeparator:
                case eSeparatorType.LineSeparator:
                case eSeparatorType.DecimalSeparator://SeparatoryMiejscDzies:
                    return eSeparatorsError.ReadOnly;

                case eSeparatorType.ThousandSeparator://SeparatoryTysiêcy:
                    break;
            }

            return eSeparatorsError.NotSupported;
        }

        /// <summary>
        /// The thousands separator comes from th_sep and reports NotSupported when th_sep was not
        /// configured. The string separator is not supported.
        /// </summary>
        public override eSeparatorsError GetSeparator(eSeparatorType f_SeparatorType, out String f_Separator)
        {
            switch (f_SeparatorType)
            {
                case eSeparatorType.DecimalSeparator:
                    f_Separator = ".";
                    return eSeparatorsError.OK;

                case eSeparatorType.ItemSeparator:
                    f_Separator = this.m_ItemSeparator;
                    return eSeparatorsError.OK;

                case eSeparatorType.LineSeparator:
                    f_Separator = "\n";
                    return eSeparatorsError.OK;

                case eSeparatorType.ThousandSeparator:
                    f_Separator = this.m_Th_Separator;
                    if (this.m_Th_Separator == null)
                        return eSeparatorsError.NotSupported;
                    return eSeparatorsError.OK;

                case eSeparatorType.StringSeparator:
                    break;
            }
            f_Separator = null;
            return eSeparatorsError.NotSupported;
        }
        #endregion

        public override string GetDefaultExtension()
        {
            return "edf";
        }
        /// <summary>
        /// Accepts a line that starts with the table name in any letter case, followed by the item
        /// separator. For example, table "ART" with the line "art\tA\tB" gives the header "A\tB".
        /// OpenTable must have set m_TableName first, since its length is read here.
        /// </summary>
        protected override Boolean TestHeader(String f_HeaderLine)
        {
            string hdr = f_HeaderLine;
            string ecr_name = hdr.Length >= this.m_TableName.Length ? hdr.Substring(0, this.m_TableName.Length).ToUpper() : null;
            bool bError = true;
            this.m_FirstDataLine = f_HeaderLine;
            if (String.Equals(ecr_name, this.m_TableName, StringComparison.OrdinalIgnoreCase))
            {
                hdr = hdr.Substring(this.m_TableName.Length);
                if (hdr.StartsWith(this.m_ItemSeparator))
                {
                    bError = false;
                    this.m_CurrentHeader = hdr.Substring(this.m_ItemSeparator.Length);
                }
            }

            if (!bError) return true;

            // Check header
            this.m_CurrentHeader = null;
            this.SetLastError(AppErrors.IncorrectHeader, f_HeaderLine);
            return false;
        }

        /// <summary>
        /// Builds the line TestHeader accepts: the upper-cased table name, the item separator, then
        /// the header, for example "ART\tA\tB". When there is no table name, the line starts with
        /// the separator.
        /// </summary>
        public override bool SetHeader(string f_Header)
        {
            if (this.Mode != FileMode.Write)
                return false;

            this.m_CurrentHeader = f_Header;
            if (String.IsNullOrEmpty(f_Header))
                return false;

            this.m_FirstDataLine = "";
            if (this.m_bTestAddInputIndexes)
            {
                if (!String.IsNullOrEmpty(this.m_TableName))
                    this.m_FirstDataLine += this.m_TableName.ToUpper();
                this.m_FirstDataLine += this.m_ItemSeparator;
            }
            this.m_FirstDataLine += f_Header;
            return true;
        }
    }
    #endregion

    #region FilNul
    /// <summary>
    /// A destination that accepts every call and discards all records. It serves the "nul" and
    /// "null" modes.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("NulDataFile: ({Mode}): {m_FileName}")]
    sealed class NulDataFile : DataTableFileReceive, IDataDestination
    {
        public NulDataFile(SetErrorCode f_SetError)
            : base(f_SetError)
        {
            Mode = FileMode.Read;
        }

        #region Common methods

        /// <summary>
        /// There is no extension, so a trailing "*" in the file name is simply dropped.
        /// </summary>
        public override string GetDefaultExtension()
        {
            return null;
        }
        #endregion

        #region Interface DataSource
        public override void GetInterfaces(out IDataTable f_DataTableI, out IDataSource f_DataSrcI, out IDataDestination f_DataDstI)
        {
            f_DataTableI = null;
            f_DataSrcI = null;
            f_DataDstI = this;
        }
        #endregion

        #region Interface TABLE
        public bool OpenTable(string f_TableName)
        {
            return true;
        }
        #endregion

        #region Interface DataDestination
        public bool CloseTable()
        {
            return true;
        }
        #endregion

        #region Interface for separators
        public override eSeparatorsError SetSeparator(eSeparatorType f_SeparatorType, String f_NewSeparator)
        {
            return eSeparatorsError.NotSupported;
        }

        /// <summary>
        /// Reports the base defaults (tab, CRLF, ".") and returns OK for every type, even when the
        /// value is null.
        /// </summary>
        public override eSeparatorsError GetSeparator(eSeparatorType f_SeparatorType, out String f_Separator)
        {
            switch (f_SeparatorType)
            {
                case eSeparatorType.DecimalSeparator:
                    f_Separator = ".";
                    break;

                case eSeparatorType.ItemSeparator:
                    f_Separator = "\t";
                    break;

                case eSeparatorType.LineSeparator:
                    f_Separator = "\r\n";
                    break;
                case eSeparatorType.StringSeparator:
                case eSeparatorType.ThousandSeparator:
                default:
                    f_Separator = null;
                    break;
            }
            return eSeparatorsError.OK;
        }
        #endregion

        #region Interface DataDestination
        public bool GetHeader(out string f_Header)
        {
            f_Header = null;
            return (true);
        }
        public bool SetHeader(string f_Header)
        {
            return (true);
        }
        public void SetDataCount(int f_DataCount) { }
        /// <summary>
        /// Records are dropped and success is always reported.
        /// </summary>
        public bool SetDataLine(string f_RecordIndex, string f_RecordData)
        {
            return (true);
        }
        #endregion
    }
    #endregion
}
