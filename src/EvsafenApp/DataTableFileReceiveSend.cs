/*
 * Adds the reading side used by the CSV formats: a DataFile input handle, a scan that counts
 * record lines and gathers their IDs, and SetDataMode to choose reading or writing. The input
 * handle is closed on a new file name and on Dispose, together with the base class's output
 * writer.
 */
using System;
using System.IO;
using Telbetec.Utils;

namespace Telbetec.EvsafenApp
{
    [System.Diagnostics.DebuggerDisplay("StandardFile: ({Mode}): {m_FileName}")]
    abstract class DataTableFileReceiveSend : DataTableFileReceive
    {
        protected DataFile m_ReadDataFile;

        protected int m_LinesCount;
        protected string m_ItemsIdList;

        protected DataTableFileReceiveSend(SetErrorCode f_SetError)
            : base(f_SetError)
        {
            this.Mode = FileMode.None;
        }

        internal override bool SetFileName(string f_FileName)
        {
            this.CloseInputFile();
            return base.SetFileName(f_FileName);
        }
        /// <summary>
        /// Returns null when DataFile cannot open the file in the current encoding.
        /// </summary>
        protected virtual DataFile OpenInputFile(string f_FileName)
        {
            DataFile dataFile = new DataFile();
            if (dataFile.OpenFile(f_FileName, this.m_Encoding) != Telbetec.RalriNex.eGRetVal.AllOk) return null;
            return dataFile;
        }

        /// <summary>
        /// Reads every remaining line, counting from 1 for error messages. An empty line stops the
        /// scan with an error, and so does a line without an ID before its first separator when
        /// index testing is on. Example: "5\tA" and "7\tB" give m_LinesCount 2 and m_ItemsIdList
        /// "5\t7".
        /// </summary>
        protected virtual bool AnalyzeDataToSend(DataFile f_DataFile)
        {
            this.m_LinesCount = 0;
            this.m_ItemsIdList = null;
            if (f_DataFile == null) return false;

            String data;
            while (f_DataFile.ReadLine(out data))
            {
                this.m_LinesCount++;
                if (data.Length == 0)
                {
                    this.SetLastError(DataTableFileReceive.FileReadError.EmptyLine, this.m_LinesCount);
                    return false;
                }
                if (this.m_bTestAddInputIndexes)
                {
                    int n = data.IndexOf(this.m_ItemSeparator);
                    if (n < 1)
                    {
                        this.SetLastError(DataTableFileReceive.FileReadError.IncorrectData, this.m_LinesCount);
                        return false;
                    }
                    if (this.m_ItemsIdList == null)
                        this.m_ItemsIdList = data.Substring(0, n);
                    else this.m_ItemsIdList += this.m_ItemSeparator + data.Substring(0, n);
                }
            }
            // Closed here only on success; after an early return, the finally block in
            // ReceiveHeader closes it.
            f_DataFile.Close();
            return true;
        }

        protected virtual bool CloseInputFile()
        {
            if (this.m_ReadDataFile == null)
                return false;
            this.m_ReadDataFile.Close();
            this.m_ReadDataFile.Dispose();
            this.m_ReadDataFile = null;

            return true;
        }

        /// <summary>
        /// Chooses whether the file is read from (true) or written to (false).
        /// </summary>
        public virtual bool SetDataMode(bool f_IsSource)
        {
            this.Mode = f_IsSource ? FileMode.Read : FileMode.Write;
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            CloseInputFile();
        }
    }
}
