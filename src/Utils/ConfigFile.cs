/*
 * Serves named text entries out of one packed configuration file with the ".bdc" extension. The
 * file is looked up first among the manifest resources of this assembly, then among those of the
 * entry assembly, then on disk beside this assembly. All instances share one static stream, reader
 * and directory. These are loaded lazily by the first OpenFile and released only by CloseCfgFile.
 * OpenConfigFile checks the header and CRC, parses the trailing "name|length" directory, then
 * reads the "#" entry to set FileVersion. Each instance only remembers where its own entry starts
 * and how long it is. ReadWholeStr then reads that byte range from the shared stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Telbetec.RalriNex;


namespace Telbetec.Utils
{
    /// <summary>
    /// A class that handles processing of data files in binary mode.
    /// </summary>
    internal sealed class ConfigFile : AbstractDataFile
    {
        /// <summary>
        /// Static, so every instance reads through the same stream position; each read first sets
        /// Position to the needed offset.
        /// </summary>
        private static BinaryReader s_BinaryFile = null;
        private static Stream s_FileStream = null;
        private static string[] s_FileListArray = null;

        /// <summary>
        /// Absolute byte offset of the opened entry. Real entries start at 0x10 or later, so 0
        /// marks an instance with nothing opened.
        /// </summary>
        private int m_CurrentFileStart;
        private int m_CurrentFileLength;
        /// <summary>
        /// Header format number. While it is 0, ReadBytes returns bytes unchanged; that is how the
        /// header signature is read raw.
        /// </summary>
        private static ushort s_FileVersion;
        private const byte c_ConstXor = 0x55;

        /// <summary>
        /// Obtains an integer representation of the data configuration file version.
        /// </summary>
        public static int FileVersion { get; private set; }

        static ConfigFile()
        {
            // Stays -1 until a "#" entry with a valid "FileVersion=" line has been parsed.
            FileVersion = -1;
        }

        /// <summary>
        /// Disposes the resources of this instance
        /// </summary>
        public static void SDispose()
        {
            CloseCfgFile();
        }

        public override eGRetVal OpenFile(string f_FileName)
        {
            m_CurrentFileStart = 0;
            m_CurrentFileLength = 0;
            // The directory is loaded only once; later calls reuse it until CloseCfgFile clears
            // it.
            if (s_FileListArray == null)
            {
                eGRetVal l_Ret = OpenConfigFile();
                // Clearing the directory makes the next OpenFile retry the whole load and check.
                if (l_Ret != eGRetVal.AllOk) { s_FileListArray = null; return l_Ret; }
            }


            try
            {
                // Entries lie back to back right after the 16-byte header, in directory order. For
                // the directory "a|10", "b|20", opening "b" gives start 0x10 + 10 = 26 and length
                // 20.
                m_CurrentFileStart = 0x10;
                foreach (string s in s_FileListArray)
                {
                    string[] l_FileItem = s.Split('|');
                    // Lengths are parsed before the name is compared, so a malformed entry ahead
                    // of the match throws, lands in the catch, and turns into ErrorOpeningFile.
                    int l_Length = int.Parse(l_FileItem[1]);
                    if (l_FileItem[0].Equals(f_FileName))
                    {
                        m_CurrentFileLength = l_Length;
                        break;
                    }
                    else m_CurrentFileStart += l_Length;
                }
            }
            catch
            {
                m_CurrentFileStart = 0;
                m_CurrentFileLength = 0;
            }
            // An entry listed with length 0 is treated the same as a missing name.
            if (m_CurrentFileLength != 0) return eGRetVal.AllOk;
            m_CurrentFileStart = 0;
            return eGRetVal.ErrorOpeningFile;
        }

        private static Stream LoadResourceStream(System.Reflection.Assembly assembly, string name)
        {
            if (assembly == null) return null;
            string suffix = "." + name;
            foreach (string resourceName in assembly.GetManifestResourceNames())
            {
                // The suffix test matches names prefixed by a namespace. For example, "Lib.bdc"
                // matches "Some.Namespace.Lib.bdc". The first match in enumeration order wins.
                if (resourceName.Equals(name, StringComparison.OrdinalIgnoreCase) || resourceName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    return assembly.GetManifestResourceStream(resourceName);
            }
            return null;
        }
        private static Stream GetConfigFileStream()
        {
            var assembly = typeof(ConfigFile).Assembly;
            // The file name is derived from the module name, for example "Lib.dll" becomes
            // "Lib.bdc".
            string fileName = Path.ChangeExtension(assembly.ManifestModule.ScopeName, ".bdc");

            string fullname = assembly.Location;
            Stream stream = LoadResourceStream(assembly, fileName);
            if (stream != null)
                return stream;

            // GetEntryAssembly can return null; LoadResourceStream then returns null and the disk
            // lookup follows.
            stream = LoadResourceStream(System.Reflection.Assembly.GetEntryAssembly(), fileName);
            if (stream != null)
                return stream;

            // Location is empty for assemblies loaded without a file on disk, so only the resource
            // lookups apply there.
            if (string.IsNullOrEmpty(fullname))
                return null;
            fullname = Path.ChangeExtension(fullname, ".bdc");
            if (!File.Exists(fullname))
                return null;

            try
            {
                return new FileStream(fullname, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens a configuration file.
        /// </summary>
        private static eGRetVal OpenConfigFile()
        {
            if (s_FileStream == null)
            {
                s_FileStream = GetConfigFileStream();
            }
            if (s_FileStream == null) return eGRetVal.ConfigFileNotFound;
            if (s_BinaryFile == null)
            {
                try
                {
                    // The BinaryReader constructor throws for a stream that cannot be read; the
                    // stream is then dropped so a later call starts over.
                    s_BinaryFile = new BinaryReader(s_FileStream);
                }
                catch
                {
                    s_FileStream.Dispose();
                    s_FileStream = null;
                    return eGRetVal.ConfigFileNotFound;
                }
            }
            // TestConfigFile fills s_FileListArray. This must happen before OpenFile("#") below,
            // because an empty directory would make that nested OpenFile re-enter OpenConfigFile.
            eGRetVal l_Ret = TestConfigFile();
            if (l_Ret != eGRetVal.AllOk)
            {
                s_FileStream.Close();
                s_BinaryFile.Close();
                s_FileStream = null;
                s_BinaryFile = null;
                return l_Ret;
            }

            string[] l_VersionFileData;
            // Disposing this temporary instance only resets its entry range; the shared stream
            // stays open.
            using (ConfigFile l_VersionFile = new ConfigFile())
            {
                l_Ret = l_VersionFile.OpenFile("#");
                if (l_Ret != eGRetVal.AllOk) return eGRetVal.ConfigFileVersionError_OldVersion;
                if (!l_VersionFile.ReadWholeArray(out l_VersionFileData)) return eGRetVal.ConfigFileVersionError_DataMismatch;
                if (l_VersionFileData == null || l_VersionFileData.Length == 0) return eGRetVal.ConfigFileVersionError_DataMismatch;
            }


            string l_Version = l_VersionFileData != null ? l_VersionFileData[0] : null;
            if (String.IsNullOrEmpty(l_Version) || !l_Version.StartsWith("FileVersion=")) return eGRetVal.ConfigFileVersionError_DataMismatch;
            int l_FileVersion;
            // NumberStyles.None accepts digits only. "FileVersion=12" yields 12, while a sign, a
            // space or a decimal point is rejected.
            if (!int.TryParse(l_Version.Remove(0, "FileVersion=".Length), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out l_FileVersion)) return eGRetVal.ConfigFileVersionError_DataMismatch;
            FileVersion = l_FileVersion;
            if (FileVersion > CCommLib.s_MAX_CONFIG_VERSION) return eGRetVal.ConfigFileVersionError_NewerVersion;
            if (FileVersion < CCommLib.s_MIN_CONFIG_VERSION) return eGRetVal.ConfigFileVersionError_OldVersion;

            // A false result from the build-date parse of the version lines is reported as an old
            // version.
            if (!CCommLib.SetDateAndTimeOfBuildFromProtocolFile(l_VersionFileData)) return eGRetVal.ConfigFileVersionError_OldVersion;
            return l_Ret;
        }


        /// <summary>
        /// Closes a configuration file.
        /// Must be called before application termination!
        /// </summary>
        public static eGRetVal CloseCfgFile()
        {
            // If nothing is open, the null stream throws and the method returns ErrorOpeningFile.
            try
            {
                s_FileStream.Close();
                s_BinaryFile.Close();
                s_FileStream = null;
                s_BinaryFile = null;
                s_FileListArray = null;
            }
            catch
            {
                return eGRetVal.ErrorOpeningFile;
            }
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Closes a data file.
        /// </summary>
        public override eGRetVal Close()
        {
            // Only forgets this instance's entry; the shared stream remains open for other
            // instances.
            m_CurrentFileStart = 0;
            m_CurrentFileLength = 0;
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Performs the basic test of file integrity. Checks for file editing.
        /// </summary>
        private static eGRetVal TestConfigFile()
        {
            eGRetVal l_Ret = eGRetVal.ErrorOpeningFile;
            try
            {
                // Header layout is a 6-byte signature, a UInt16 format, a UInt32 CRC and a UInt32
                // data-area length, 16 bytes in all, which is where the constant 0x10 comes from.
                s_FileStream.Seek(0, SeekOrigin.Begin);
                s_FileStream.Position = 0;
                // From here on a failed check or an exception reports ConfigDataError instead of
                // ErrorOpeningFile.
                l_Ret = eGRetVal.ConfigDataError;
                s_FileVersion = 0;
                byte[] l_Data = ReadBytes(6);
                s_FileVersion = s_BinaryFile.ReadUInt16();
                uint l_CRC32 = s_BinaryFile.ReadUInt32();
                uint l_StringLength = s_BinaryFile.ReadUInt32();

                // The CRC covers everything from 0x10 to the end of the stream, after the XOR
                // decoding selected by the format just read.
                if (CalculateCRC32() != l_CRC32) return l_Ret;
                if (!Encoding.UTF8.GetString(l_Data).Equals("E50cfg")) return l_Ret;
                if (s_FileVersion != 1) return eGRetVal.ConfigFileVersionError_NewerVersion;
                // The directory sits after the data area. With a 100-byte file and a data length
                // of 30, it is the 100 - 16 - 30 = 54 bytes starting at offset 46.
                if (l_StringLength >= s_FileStream.Length) return l_Ret;
                s_FileStream.Position = 0x10 + l_StringLength;
                l_Data = ReadBytes((int)(s_FileStream.Length - 0x10 - l_StringLength));
                s_FileListArray = SplitStringToLines(Encoding.UTF8.GetString(l_Data));
                int l_IndexSum = 0;
                foreach (string s in s_FileListArray)
                {
                    string[] l_FileItem = s.Split('|');
                    l_IndexSum += int.Parse(l_FileItem[1]);
                }
                // The directory lengths must add up exactly to the header's data length; otherwise
                // the file is rejected.
                if (l_IndexSum == l_StringLength) l_Ret = eGRetVal.AllOk;
            }
            catch
            {
            }
            return l_Ret;
        }

        /// <summary>
        /// Calculates CRC32 for the configuration file.
        /// </summary>
        private static uint CalculateCRC32()
        {
            Crc32 l_Code = new Crc32();
            s_FileStream.Position = 0x10;
            byte[] l_Array;
            do
            {
                // Reads in 10240-byte chunks until a shorter chunk signals the end. When the size
                // is an exact multiple, a final empty chunk adds nothing. The stream is left at
                // its end, so callers reposition it afterwards.
                l_Array = ReadBytes(1024 * 10);
                l_Code.CalculateDataBlock(l_Array);
            } while (l_Array.Length == 1024 * 10);
            return l_Code.GetCRC32Value();
        }

        public override  bool ReadWholeStr(out string f_Data)
        {
            f_Data = null;
            // Nothing is returned unless OpenFile found a non-empty entry.
            if (m_CurrentFileStart == 0 || m_CurrentFileLength == 0) return false;
            try
            {
                s_FileStream.Position = m_CurrentFileStart;
                int l_BytesToRead = m_CurrentFileLength;
                // Reads exactly the entry's byte range, XOR-decoded, and decodes it as UTF-8.
                f_Data = Encoding.UTF8.GetString(ReadBytes(l_BytesToRead));
                return f_Data != null;
            }
            catch
            {
                return false; 
            }
        }

        /// <summary>
        /// Reads raw data from the configuration file.
        /// </summary>
        /// <param name="f_BytesToRead">Obtains number of bytes to read.</param>
        private static byte[] ReadBytes(int f_BytesToRead)
        {
            // BinaryReader.ReadBytes may return fewer bytes than asked near the end of the stream;
            // only the bytes returned are decoded.
            byte[] l_Array = s_BinaryFile.ReadBytes(f_BytesToRead);
            switch (s_FileVersion)
            {
                case 0: break;
                // Any nonzero format XORs every byte with 0x55; format 0 passes bytes through
                // unchanged.
                default: for (int i = 0; i < l_Array.Length; i++) l_Array[i] ^= c_ConstXor;  break;
            }
            return l_Array;
        }

    }
}
