/*
 * Holds the cash-register table for one two-letter country code, loaded from the config file named
 * "ProtocolListTable_" plus the code. Each line has four '|' fields: register UID, protocol UID,
 * register name, and a fourth field. That fourth field serves both as the type name for name
 * lookups and as the ident file name. Initialize must succeed first; otherwise the lookups report
 * CountryListNotInitialized or NotSupported. Table positions are 1-based, with 0 meaning not
 * found.
 */
using System.Diagnostics;
using Telbetec.Utils;

namespace Telbetec.RalriNex
{
    [DebuggerDisplay("CProtocolList: {m_CurrentCountry}")]
    class CProtocolList
    {
        /// <summary>
        /// Set only after a successful load; Initialize compares against it to avoid reloading the
        /// same country.
        /// </summary>
        protected string m_CurrentCountry;
        /// <summary>
        /// Raw table lines; null means no country is loaded.
        /// </summary>
        protected string[] m_CashRegisterList;

        public eGRetVal Initialize(string f_CntrCode)
        {
            if (string.IsNullOrEmpty(f_CntrCode))
            {
                m_CashRegisterList = null;
                m_CurrentCountry = null;
                return eGRetVal.InvalidInputZeroData;
            }
            // Uppercased first, so "de" and "DE" count as the same country and reuse the loaded
            // table.
            f_CntrCode = f_CntrCode.ToUpper();
            if (f_CntrCode.Equals(m_CurrentCountry)) return eGRetVal.AllOk;
            // Cleared before loading, so a failed load leaves the object uninitialized rather than
            // holding the previous country.
            m_CashRegisterList = null;
            m_CurrentCountry = null;
            if (f_CntrCode.Length != 2) return eGRetVal.InvalidInputDataValue;
            return LoadProtocolList(f_CntrCode);
        }//Initialize

        public int GetProtocolCount()
        {
            if (m_CashRegisterList == null) return 0;
            return m_CashRegisterList.Length;
        }//GetProtocolCount

        public eGRetVal GetProtocolName(int f_TypeID, out eCashRegisterUID f_UniqueID, out string f_EcrName)
        {
            f_EcrName = null;
            f_UniqueID = eCashRegisterUID.NotSupported;
            if (m_CashRegisterList == null) return eGRetVal.CountryListNotInitialized;
            // Values up to the table length are treated as 1-based line positions, and larger
            // values as register UIDs mapped to a position. With 5 lines, 3 selects the third
            // line, while 120 searches for UID 120; if that UID is absent the position is 0,
            // giving NotSupportedEcrType.
            if (f_TypeID > m_CashRegisterList.Length) f_TypeID = GetProtocolPosFromEcrUID((eCashRegisterUID)f_TypeID);
            if (f_TypeID < 1) return eGRetVal.NotSupportedEcrType;
            f_TypeID--;
            string[] Splitted = m_CashRegisterList[f_TypeID].Split(new char[] { '|' });
            // A line without exactly four fields is reported as ConfigDataError.
            if (Splitted.Length != 4) return eGRetVal.ConfigDataError;
            try
            {
                f_UniqueID = (eCashRegisterUID)int.Parse(Splitted[0]);
            }
            catch
            {
                return eGRetVal.ConfigDataError;
            }
            f_EcrName = Splitted[2];
            return eGRetVal.AllOk;
        }//GetProtocolName

        public eGRetVal GetProtocolName(string f_TypeName, out eCashRegisterUID f_UniqueID, out string f_EcrName)
        {
            if (string.IsNullOrEmpty(f_TypeName) || m_CashRegisterList == null)
            {
                f_EcrName = null;
                f_UniqueID = eCashRegisterUID.NotSupported;
                if (m_CashRegisterList == null) return eGRetVal.CountryListNotInitialized;
                return eGRetVal.NotSupportedEcrType;
            }
            // The first line whose fourth field equals the name exactly, case included, decides
            // the result. A bad UID on that line ends the search with ConfigDataError instead of
            // trying later lines.
            foreach (string RecLine in m_CashRegisterList)
            {
                string[] Splitted = RecLine.Split(new char[] { '|' });
                if (Splitted.Length != 4) continue;
                if (!string.Equals(f_TypeName, Splitted[3])) continue;
                try
                {
                    f_UniqueID = (eCashRegisterUID)int.Parse(Splitted[0]);
                    f_EcrName = Splitted[2];
                    return eGRetVal.AllOk;
                }
                catch
                {
                    f_EcrName = null;
                    f_UniqueID = eCashRegisterUID.NotSupported;
                    return eGRetVal.ConfigDataError;
                }
            }//for
            f_EcrName = null;
            f_UniqueID = eCashRegisterUID.NotSupported;
            return eGRetVal.NotSupportedEcrType;
        }//GetProtocolName

        public eProtocolUID GetAppProtocolID(eCashRegisterUID f_TypeID, out string f_IdentFileName)
        {
            f_IdentFileName = null;
            if (m_CashRegisterList == null) return eProtocolUID.NotSupported;
            // The register UID is converted to a 1-based position; 0 means the UID is not listed.
            int ReadLine = GetProtocolPosFromEcrUID(f_TypeID);
            if (ReadLine < 1) return eProtocolUID.NotSupported;
            ReadLine--;
            string[] Splitted = m_CashRegisterList[ReadLine].Split(new char[] { '|' });
            if (Splitted.Length != 4) return eProtocolUID.NotSupported;
            int RetVal;
            try
            {
                RetVal = int.Parse(Splitted[1]);
            }
            catch
            {
                return eProtocolUID.NotSupported;
            }
            // The fourth field serves as the ident file name, while the second field gives the
            // protocol UID.
            f_IdentFileName = Splitted[3];
            return (eProtocolUID)RetVal;
        }//GetAppProtocolID

        /// <summary>
        /// Requires m_CashRegisterList to be non-null, which its callers check first; lines whose
        /// first field is not an integer are skipped.
        /// </summary>
        protected int GetProtocolPosFromEcrUID(eCashRegisterUID f_TypeUID)
        {
            int ReadLine = 0;
            while (ReadLine < m_CashRegisterList.Length)
            {
                int TypeUID;
                string[] Splitted = m_CashRegisterList[ReadLine].Split(new char[] { '|' });
                // Incremented before parsing, so a skipped line still advances the loop and a
                // match returns its 1-based position.
                ReadLine++;
                try
                {
                    TypeUID = int.Parse(Splitted[0]);
                }
                catch
                {
                    continue;
                }
                if ((int)f_TypeUID != TypeUID) continue;
                return ReadLine;
            }//while
            return 0;
        }//GetProtocolPosFromEcrUID



        protected eGRetVal LoadProtocolList(string f_CntrCode)
        {
            using (CConfigFile ConfigFile = new CConfigFile())
            {
                eGRetVal GRetVal = ConfigFile.OpenFile("ProtocolListTable_" + f_CntrCode);
                // A file that cannot be opened means the country has no table, reported as
                // NotSupportedCountry; other open errors pass through unchanged.
                if (GRetVal == eGRetVal.ErrorOpeningFile) return eGRetVal.NotSupportedCountry;
                if (GRetVal != eGRetVal.AllOk) return GRetVal;
                if (!ConfigFile.ReadWholeArray(out m_CashRegisterList)) return eGRetVal.NotSupportedCountry;
                // Set only here, so a country that failed to load is tried again on the next
                // Initialize.
                m_CurrentCountry = f_CntrCode;
                return eGRetVal.AllOk;
            }
        }//LoadProtocolList
    }//CProtocolList
}//namespace
