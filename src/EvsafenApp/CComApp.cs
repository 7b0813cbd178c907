/*
 * Runs a console tool that copies one cash register table between the device library and a data
 * file, or shows the device info. Execute keeps a fixed order: parse the command line, read the
 * settings file, Initialize and select the register, create and configure the file class, open the
 * file, Connect (skipped for /info), open the table, then run the read, write or info step. Shared
 * fields hold the parsed arguments and the first lasting error, which becomes the process exit
 * code. SetError is also handed to the file class, so its errors land in the same code. Check
 * turns each library return value into success or failure and closes the progress entry that
 * StartFunction opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telbetec.RalriNex;
using Telbetec.Utils;

namespace Telbetec.EvsafenApp
{
    /// <summary>
    /// Console application: reads a cash register table into a file, writes a file into a table or shows the device info.
    /// EvsafenConsole "ECR" TABLE FILE /read|/write /type:TYPE [/set:SETTINGS]  or  EvsafenConsole "ECR" /info [/set:SETTINGS]
    /// </summary>
    internal sealed class CComApp
    {
        /// <summary>
        /// Console progress display; each StartFunction is closed by an EndFunction, mostly through
        /// Check.
        /// </summary>
        private readonly CommProgressInfoCon m_Progress = new CommProgressInfoCon();
        /// <summary>
        /// Settings-file lines other than country, kept as raw name=value text until Prepare
        /// applies them.
        /// </summary>
        private readonly List<string> m_Settings = new List<string>();
        /// <summary>
        /// First non-warning error; it stays AllOk while only warnings occur.
        /// </summary>
        private AppErrors m_ErrorCode = AppErrors.AllOk;
        private string m_EcrName;
        private string m_TableName;
        private string m_FileName;
        /// <summary>
        /// Holds "read", "write" or "info" in lowercase, so the later string compares can be exact.
        /// </summary>
        private string m_Operation;
        private string m_FileType;
        private string m_SettingsFile;
        private string m_Country;

        public int Execute(string[] f_Args)
        {
            // With no arguments, prints the usage and exits with MissingCmdLineParams.
            if (f_Args.Length == 0)
            {
                Console.WriteLine("EvsafenConsole \"<ECR>\" <TABLE> <FILE> /read  /type:<edf|csv|csv_h|xml|raw|nul> [/set:<settings file>]");
                Console.WriteLine("EvsafenConsole \"<ECR>\" <TABLE> <FILE> /write /type:<edf|csv|csv_h> [/set:<settings file>]");
                Console.WriteLine("EvsafenConsole \"<ECR>\" /info [/set:<settings file>]");
                SetError(AppErrors.MissingCmdLineParams, null);
                return (int)m_ErrorCode;
            }
            // Short-circuit: the settings file is read only after the command line parsed, and
            // each step reports its own error.
            if (!ParseCommandLine(f_Args) || !ReadSettings())
                return (int)m_ErrorCode;

            bool done;
            using (CCommLib lib = new CCommLib())
            {
                // These are declared outside the try so the finally block can close whatever was
                // opened before a failure.
                DataTableFileReceive file = null;
                IDataSource src = null;
                IDataDestination dst = null;
                try
                {
                    // Each step runs only if every earlier one succeeded; done carries that chain.
                    done = Prepare(lib, ref file);
                    if (done && file != null)
                        done = OpenFile(file, out src, out dst);
                    // /info reaches ShowDeviceInfo without the Connect call made here.
                    if (done && m_Operation != "info")
                    {
                        m_Progress.StartFunction("Connect", null, true);
                        done = Check(lib, lib.Connect(null, null));
                    }
                    if (done)
                    {
                        m_Progress.InfoText(eInfoText.EcrName, m_EcrName);
                        m_Progress.InfoText(eInfoText.TableName, m_TableName);
                        m_Progress.InfoText(eInfoText.Operation, m_Operation);
                        if (m_Operation == "info")
                            done = ShowDeviceInfo(lib);
                        else if (m_Operation == "read")
                            done = OpenTable(lib, dst) && ReadTable(lib, dst);
                        else
                            done = OpenTable(lib, src) && WriteTable(lib, src);
                    }
                }
                finally
                {
                    // Runs on success, failure or exception. It closes the file-side table
                    // (destination when reading, source when writing), then the library table and
                    // connection, then the file object.
                    m_Progress.EnterFinallyBlock();
                    if (dst != null)
                        dst.CloseTable();
                    else if (src != null)
                        src.CloseTable();
                    lib.CloseTable();
                    lib.Disconnect();
                    if (file != null)
                        file.Dispose();
                }
            }
            // A step can fail through Check alone, which shows the error but leaves m_ErrorCode
            // unset; -1 marks that case. For example, a failed Connect gives done false and code
            // AllOk, so the result is -1.
            if (!done && m_ErrorCode == AppErrors.AllOk)
                return -1;
            return (int)m_ErrorCode;
        }

        /// <summary>
        /// Target of SetErrorCode: displays the error and keeps the first one as the exit code
        /// </summary>
        private void SetError(AppErrors f_ErrorCode, string f_AddText)
        {
            // IncorrectHeaderIgnored is only shown as a warning and never becomes the exit code.
            bool warning = f_ErrorCode == AppErrors.IncorrectHeaderIgnored;
            m_Progress.DisplayError(f_ErrorCode.ToString() + ((f_AddText != null) ? ": " + f_AddText : ""), warning);
            if (!warning && m_ErrorCode == AppErrors.AllOk)
                m_ErrorCode = f_ErrorCode;
        }

        /// <summary>
        /// Returns false so callers can write return Failed(...) or condition || Failed(...).
        /// </summary>
        private bool Failed(AppErrors f_ErrorCode, string f_AddText)
        {
            SetError(f_ErrorCode, f_AddText);
            return false;
        }

        /// <summary>
        /// Ends the current progress function with the library result; true for success or a warning
        /// </summary>
        private bool Check(ICommLib f_Lib, eGRetVal f_RetVal)
        {
            // A Warning counts as success but is shown as a warning; every other non-AllOk type is
            // shown as an error.
            eErrTypes errType = f_Lib.GetErrorType(f_RetVal);
            f_Lib.GetErrorText(f_RetVal, out string text);
            m_Progress.EndFunction(text, errType != eErrTypes.AllOk && errType != eErrTypes.Warning, errType == eErrTypes.Warning);
            return errType == eErrTypes.AllOk || errType == eErrTypes.Warning;
        }

        private bool ParseCommandLine(string[] f_Args)
        {
            List<string> positional = new List<string>();
            foreach (string arg in f_Args)
            {
                // Only an argument starting with '/' can be an option. For "/type:csv" the name
                // becomes "type" and the value "csv". "/read" has no ':', so the ?? keeps "read"
                // as the name.
                string name = arg.StartsWith("/", StringComparison.Ordinal) ? arg.Substring(1) : "";
                string value = name;
                name = Support.SplitOnce(ref value, ':') ?? name;
                // A name with non-letters is treated as positional. For example, "/tmp/a.csv"
                // contains '/' and '.', so it becomes TABLE or FILE, not an option.
                if (string.IsNullOrEmpty(name) || !name.All(char.IsLetter))
                {
                    positional.Add(arg);
                    continue;
                }
                // Option names are case-insensitive; values keep their case.
                switch (name.ToLowerInvariant())
                {
                    // The operations exclude each other; a second one, even the same one, counts
                    // as a duplicate.
                    case "read":
                    case "write":
                    case "info":
                        if (m_Operation != null)
                            return Failed(AppErrors.DuplicateCmdLineParams, arg);
                        m_Operation = name.ToLowerInvariant();
                        break;
                    case "type":
                        if (m_FileType != null)
                            return Failed(AppErrors.DuplicateCmdLineParams, arg);
                        if (string.IsNullOrEmpty(value))
                            return Failed(AppErrors.IncorrectCmdLineParams, arg);
                        m_FileType = value;
                        break;
                    case "set":
                        if (m_SettingsFile != null)
                            return Failed(AppErrors.DuplicateCmdLineParams, arg);
                        if (string.IsNullOrEmpty(value))
                            return Failed(AppErrors.IncorrectCmdLineParams, arg);
                        m_SettingsFile = value;
                        break;
                    default:
                        return Failed(AppErrors.UnknownCmdLineParam, arg);
                }
            }
            // Only ECR, TABLE and FILE are allowed; a fourth positional argument is reported as a
            // duplicate and named in the message.
            if (positional.Count > 3)
                return Failed(AppErrors.DuplicateCmdLineParams, positional[3]);
            m_EcrName = (positional.Count > 0) ? positional[0] : null;
            m_TableName = (positional.Count > 1) ? positional[1] : null;
            m_FileName = (positional.Count > 2) ? positional[2] : null;
            if (m_EcrName == null || m_Operation == null)
                return Failed(AppErrors.MissingCmdLineParams, null);
            // /info takes only the ECR, so any TABLE argument is rejected.
            if (m_Operation == "info")
                return (m_TableName == null) || Failed(AppErrors.IncorrectCmdLineParams, m_TableName);
            if (m_TableName == null)
                return Failed(AppErrors.MissingCmdLineParams, null);
            // FILE is not checked here; OpenFile deals with a missing name.
            return (m_FileType != null) || Failed(AppErrors.MisingDataIO_Type, null);
        }

        /// <summary>
        /// Settings file: name=value lines; country goes to Initialize, the others to the file class or the library
        /// </summary>
        private bool ReadSettings()
        {
            // Without /set, the settings file is the entry assembly path with a .cfg extension,
            // e.g. EvsafenConsole.exe gives EvsafenConsole.cfg.
            string fileName = m_SettingsFile ?? Path.ChangeExtension(System.Reflection.Assembly.GetEntryAssembly().Location, ".cfg");
            using (DataFile settings = new DataFile())
            {
                if (settings.OpenFile(fileName) != eGRetVal.AllOk)
                    return Failed(AppErrors.IncorrectSettingsFile, fileName);
                while (settings.ReadLine(out string line))
                {
                    line = line.Trim();
                    // Blank lines and lines starting with ';' or '#' are skipped.
                    if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                        continue;
                    string value = line;
                    string name = Support.SplitOnce(ref value, '=');
                    // A line with no name or no '=' stops reading with IncorrectSettingsFile.
                    if (string.IsNullOrEmpty(name) || value == null)
                        return Failed(AppErrors.IncorrectSettingsFile, line);
                    if (name.Trim().Equals("country", StringComparison.OrdinalIgnoreCase))
                        m_Country = value.Trim();
                    else
                        m_Settings.Add(line);
                }
            }
            // country is required because Prepare passes it to Initialize.
            return (m_Country != null) || Failed(AppErrors.IncorrectSettingsFile, "country");
        }

        /// <summary>
        /// Initialize, select the cash register, create the file class and apply the settings (all before Connect)
        /// </summary>
        private bool Prepare(ICommLib f_Lib, ref DataTableFileReceive f_File)
        {
            m_Progress.StartFunction("Initialize", m_Country, true);
            if (!Check(f_Lib, f_Lib.Initialize(m_Country)))
                return false;

            eCashRegisterUID uid = eCashRegisterUID.NotSupported;
            // Positions are 1-based. The loop stops at the first register whose name equals ECR
            // exactly (case-sensitive), and skips entries whose lookup fails.
            for (int pos = 1; pos <= f_Lib.GetCashRegisterCount() && uid == eCashRegisterUID.NotSupported; pos++)
            {
                if (f_Lib.GetCashRegisterName(pos, out eCashRegisterUID posUid, out string name) == eGRetVal.AllOk && name == m_EcrName)
                    uid = posUid;
            }
            if (uid == eCashRegisterUID.NotSupported)
                return Failed(AppErrors.IncorrectCmdLineParams, m_EcrName);
            m_Progress.StartFunction("SetActiveCashRegister", m_EcrName, true);
            if (!Check(f_Lib, f_Lib.SetActiveCashRegister(uid)))
                return false;

            // For /info no file class is made, so f_File stays null and every setting goes to the
            // library.
            if (m_Operation != "info")
            {
                f_File = DataTableFileReceive.CreateFileClass(m_FileType, SetError, null, f_Lib);
                if (f_File == null)
                    return Failed(AppErrors.MisingDataIO_Type, m_FileType);
                // Plain csv gets disable_header=1 before the settings loop, so a settings line can
                // still change it.
                if (m_FileType.Equals("csv", StringComparison.OrdinalIgnoreCase))
                    f_File.SetConfigValue("disable_header", "1");
            }
            // Each setting is offered to the file class first. Only a setting it rejects goes to
            // the library, and a library failure stops Prepare.
            foreach (string line in m_Settings)
            {
                string value = line;
                string name = Support.SplitOnce(ref value, '=').Trim();
                value = value.Trim();
                if (f_File != null && f_File.SetConfigValue(name, value))
                    continue;
                m_Progress.StartFunction("SetConfigValue", line, false);
                if (!Check(f_Lib, f_Lib.SetConfigValue(name, value)))
                    return Failed(AppErrors.IncorrectSettingsFile, line);
            }
            // The item separator is read back after the settings are applied. Its first character
            // splits the device-info output, and the whole string goes to the file class.
            if (f_Lib.GetConfigValue("item_sep", out string separator) == eGRetVal.AllOk && !string.IsNullOrEmpty(separator))
            {
                m_Progress.SetDevInfoSplitChar(separator[0]);
                if (f_File != null)
                    f_File.SetSeparator(eSeparatorType.ItemSeparator, separator);
            }
            return true;
        }

        private bool OpenFile(DataTableFileReceive f_File, out IDataSource f_Source, out IDataDestination f_Destination)
        {
            // Writing reads from the file, which is then the source; reading writes to it.
            bool isSource = m_Operation == "write";
            f_File.GetInterfaces(out IDataTable table, out f_Source, out f_Destination);
            if (isSource && f_Source == null)
                return Failed(AppErrors.MissingDataSource, m_FileType);
            // A rejected file name is tolerated only for NulDataFile.
            if (!f_File.SetFileName(m_FileName) && !(f_File is NulDataFile))
                return Failed(isSource ? AppErrors.MissingDataSource : AppErrors.MissingDataDestination, null);
            if (table != null)
                table.SetDataMode(isSource);
            return true;
        }

        private bool OpenTable(ICommLib f_Lib, IDataTableCore f_FileTable)
        {
            // The file-side table is opened with the same name before the library table.
            f_FileTable.OpenTable(m_TableName);
            m_Progress.StartFunction("OpenTable", m_TableName, true);
            // The xml type asks the library for the table with ":xml" appended, e.g. PLU becomes
            // "PLU:xml".
            eGRetVal retVal = f_Lib.OpenTable(m_FileType.Equals("xml", StringComparison.OrdinalIgnoreCase) ? m_TableName + ":xml" : m_TableName);
            if (!Check(f_Lib, retVal))
                return Failed((retVal == eGRetVal.NotSupportedTable) ? AppErrors.TableNotSupported : AppErrors.ErrorOpeningTable, m_TableName);
            // This bit test runs on a value that already passed Check. Read fails when 0x1000 is
            // set and none of 0x00F0 is: 0x1000 fails, 0x1010 passes. Write fails when 0x1000 is
            // set and none of 0x0F00 is: 0x1000 fails, 0x1100 passes.
            if (m_Operation == "read" && ((int)retVal & 0x10F0) == 0x1000)
                return Failed(AppErrors.WriteOnlyData, m_TableName);
            if (m_Operation == "write" && ((int)retVal & 0x1F00) == 0x1000)
                return Failed(AppErrors.ReadOnlyData, m_TableName);
            return true;
        }

        private bool ReadTable(ICommLib f_Lib, IDataDestination f_Destination)
        {
            // A header the destination supplies is first sent to the library, where unknown items
            // only warn. The library header is then read back, so the destination gets the columns
            // the library actually returns.
            if (f_Destination.GetHeader(out string header) && !string.IsNullOrEmpty(header))
            {
                m_Progress.StartFunction("SetHeader", header, false);
                if (f_Lib.SetHeader(header) == eGRetVal.UnknownSomeHeaderItems)
                    SetError(AppErrors.IncorrectHeaderIgnored, header);
                m_Progress.EndFunction();
            }
            m_Progress.StartFunction("GetHeader", null, false);
            if (!Check(f_Lib, f_Lib.GetHeader(out header)))
                return false;
            f_Destination.SetHeader(header);
            // The record count only sizes the destination and the progress display. The loop runs
            // until the library stops returning AllOk, not up to the count.
            int count = f_Lib.GetRecordCount();
            f_Destination.SetDataCount(count);
            m_Progress.SetupProgressCount(count);
            m_Progress.StartOperationBlock(m_TableName);

            int position = 0;
            m_Progress.StartFunction("GetFirstRecord", null, false);
            eGRetVal retVal = f_Lib.GetFirstRecord(out string index, out string data);
            // Each pass closes the pending Get*Record entry before writing the line, and opens the
            // next entry before the call.
            while (retVal == eGRetVal.AllOk)
            {
                m_Progress.EndFunction();
                if (!f_Destination.SetDataLine(index, data))
                    return Failed(AppErrors.DataFileWritingError, (f_Destination.LastError != null) ? f_Destination.LastError.Message : m_FileName);
                m_Progress.DisplayProgress(++position);
                m_Progress.StartFunction("GetNextRecord", null, false);
                retVal = f_Lib.GetNextRecord(out index, out data);
            }
            // The return value that ended the loop goes through Check, which closes the last
            // Get*Record entry and decides success.
            bool done = Check(f_Lib, retVal);
            m_Progress.EndOperationBlock();
            return done;
        }

        private bool WriteTable(ICommLib f_Lib, IDataSource f_Source)
        {
            // If GetHeader returns false with a null header, the write aborts. False with a
            // non-null header uses the library's current header instead. True uses the file's
            // header.
            if (!f_Source.GetHeader(out string header))
            {
                if (header == null)
                    return false;
                m_Progress.StartFunction("GetHeader", null, false);
                if (!Check(f_Lib, f_Lib.GetHeader(out header)))
                    return false;
            }
            m_Progress.StartFunction("SetHeader", header, false);
            if (!Check(f_Lib, f_Lib.SetHeader(header)))
                return false;
            // The count only drives the progress display; the loop runs until the source has no
            // more lines.
            f_Source.GetDataCount(out int count);
            m_Progress.SetupProgressCount(count);
            m_Progress.StartOperationBlock(m_TableName);

            int position = 0;
            while (f_Source.GetDataLine(out string index, out string data))
            {
                m_Progress.StartFunction("SetRecord", index, false);
                eGRetVal retVal = f_Lib.SetRecord(index, data);
                if (!Check(f_Lib, retVal))
                {
                    // A DataError records CorruptedData for that index and the loop continues.
                    // WriteTable still returns true, but the exit code carries the error. Any
                    // other error type aborts.
                    if (f_Lib.GetErrorType(retVal) != eErrTypes.DataError)
                        return false;
                    SetError(AppErrors.CorruptedData, index);
                }
                m_Progress.DisplayProgress(++position);
            }
            m_Progress.EndOperationBlock();
            return true;
        }

        private bool ShowDeviceInfo(ICommLib f_Lib)
        {
            m_Progress.StartFunction("ReceiveDeviceInfo", null, true);
            // Makes two calls: a null request returns the header, then sending that header back
            // returns the matching data.
            if (!Check(f_Lib, f_Lib.ReceiveDeviceInfo(null, out string header)))
                return false;
            m_Progress.StartFunction("ReceiveDeviceInfo", header, false);
            if (!Check(f_Lib, f_Lib.ReceiveDeviceInfo(header, out string data)))
                return false;
            m_Progress.InfoText(eInfoText.EcrInfoHeader, header);
            m_Progress.InfoText(eInfoText.EcrInfoData, data);
            return true;
        }
    }
}
