/*
 * Loads a device definition file from the Capabilities folder into an array of text lines and
 * answers lookups of "name|value" entries from it. OpenCashRegisterList and
 * OpenCashRegisterDefinition each build a file name and pass it to OpenDefinitionFile, which
 * replaces the shared m_CapabilitiesList. OpenCashRegisterDefinition then runs VersionFix, which
 * turns each line starting with "!" into a plain entry or into null, depending on the device's
 * firmware or protocol version. GetValue and the enumerator read that array afterwards, so an open
 * must succeed first: while the list is null, GetValue returns UnknownVariable and creating an
 * enumerator throws.
 */
using System;

using Telbetec.Utils;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

namespace Telbetec.RalriNex
{
	//****************************************************************************
    [DebuggerTypeProxy(typeof(CCashRegCapabilitiesDebuger))]
    [DebuggerDisplayAttribute("ECR definition file = {m_DefinitionFileName}")]        	
	internal sealed class CCashRegCapabilities : ICashRegList, ICapabilitiesList, ICapabilities, IEnumerable<KeyValuePair<string, string>>
	{
        /// <summary>
        /// Shown by the DebuggerDisplay attribute. It is assigned before the file is opened, so it
        /// holds the requested name even when opening fails.
        /// </summary>
        private string m_DefinitionFileName;
        /// <summary>
        /// Holds one entry per file line and is replaced on every open. VersionFix may set entries
        /// to null, and GetValue and the enumerator skip those.
        /// </summary>
        private string[] m_CapabilitiesList;
		/// <summary>
		/// Зарежда устройствения файл от папка Capabilities.
		/// </summary>
		/// <param name="f_FileName">Име на подходящия за използване устройствен файл.</param>
        /// <returns>AllOk или грешка</returns>
        private eGRetVal OpenDefinitionFile(string f_FileName)
        {
            // The name is rejected before the list is cleared, so a call with an empty name leaves
            // the previously loaded contents in place.
            if (string.IsNullOrEmpty(f_FileName))
                return eGRetVal.InvalidInputZeroData;

            // The list is cleared before opening so that a failed open cannot leave entries from
            // an earlier file behind.
            m_CapabilitiesList = null;
            using (CConfigFile lInputFile = new CConfigFile())
            {
                m_DefinitionFileName = f_FileName;

                // For example, the name "ABC_BG" is opened as "Capabilities\ABC_BG".
                string lDefName = "Capabilities\\" + f_FileName;
                eGRetVal lRes = lInputFile.OpenFile(lDefName);
                if (lRes != eGRetVal.AllOk)
                    return lRes;

                try
                {
                    // A false result from ReadWholeArray and a file with no lines are both
                    // reported as ErrorOpeningFile.
                    if (!lInputFile.ReadWholeArray(out m_CapabilitiesList))
                        return eGRetVal.ErrorOpeningFile;
                    if (m_CapabilitiesList == null || m_CapabilitiesList.Length < 1)
                        return eGRetVal.ErrorOpeningFile;

                    return eGRetVal.AllOk;
                }
                finally
                {
                    // Because this is in a finally block, the file is closed on every return from
                    // the try block, including both failure returns.
                    lInputFile.Close();
                }
            }
        }

        //****************************************************************************
        /// <summary>
        /// Open the definition file named [f_EcrTypeName]_[f_CountryCode]
        /// </summary>
        /// <param name="f_CountryCode"></param>
        /// <param name="f_EcrTypeName"></param>
        /// <returns></returns>	
        public eGRetVal OpenCashRegisterList(string f_CountryCode, string f_EcrTypeName)
        {
            // For example, country "BG" and type "ABC" give "ABC_BG". No version filtering runs
            // here, so lines starting with "!" stay as written.
            return OpenDefinitionFile(f_EcrTypeName + "_" + f_CountryCode);
        }

        //****************************************************************************
        /// <summary>
        /// Open the definition file, by definition file name
        /// and check if there are limitations by firmware or protocol version
        /// </summary>
        /// <param name="f_DefinitionFileName">Definition file name</param>
        /// <param name="f_DeviceInfo">the device/cash register/ family and versions</param>
        /// <returns>AllOk or error</returns>
        public eGRetVal OpenCashRegisterDefinition(string f_DefinitionFileName, IDeviceInfo f_DeviceInfo)
        {
            // When f_DeviceInfo is null, the null-conditional yields null, which concatenates as
            // an empty string. The path then starts with the separator, and VersionFix is skipped.
            string lDefName = f_DeviceInfo?.FamilyType + "\\" + f_DefinitionFileName;
            eGRetVal lRetVal = OpenDefinitionFile(lDefName);
            if (lRetVal != eGRetVal.AllOk || f_DeviceInfo == null)
                return lRetVal;

            VersionFix(m_CapabilitiesList, f_DeviceInfo);
            return lRetVal;
        }

        /// <summary>
        /// Edits the array in place. It strips the leading "!" from each conditional line and
        /// splits the rest on any of '/', '#' or '@'. Fields 0 and 1 are a minimum version and a
        /// sub-level. With more than three fields, fields 2 and 3 form a second, firmware-only
        /// condition and field 4 is kept; otherwise field 2 is kept. Any exception, such as too few
        /// fields or a non-numeric sub-level, nulls the line. Lines without "!" are left untouched.
        /// </summary>
        internal static void VersionFix(string[] f_DefinitionList, IDeviceInfo f_DeviceInfo)
        {
            if (f_DeviceInfo == null)
                return;

            for (int i = 0; i < f_DefinitionList.Length; i++)
            {
                string l_Line = f_DefinitionList[i];
                if (!string.IsNullOrEmpty(l_Line) && l_Line.StartsWith("!"))
                {
                    try
                    {
                        // All three separators are treated alike, so the kept text must not itself
                        // contain '/', '#' or '@'.
                        string[] l_EcrControl = l_Line.Substring(1).Split('/', '#', '@');
                        bool l_DeletePassed = false;

                        // A '#' anywhere in the line makes the first condition test the protocol
                        // version; otherwise it tests the firmware version.
                        if (l_Line.Contains("#"))
                            l_DeletePassed = CompareVersion(l_EcrControl[0], l_EcrControl[1], f_DeviceInfo.ProtocolVersion);
                        else
                            l_DeletePassed = CompareVersion(l_EcrControl[0], l_EcrControl[1], f_DeviceInfo.FirmwareVersion);

                        if (l_DeletePassed && l_EcrControl.Length > 3)
                            l_DeletePassed = CompareVersion(l_EcrControl[2], l_EcrControl[3], f_DeviceInfo.FirmwareVersion);

                        if (l_DeletePassed)
                        {
                            // For example, "!2.10/0@Rate|5" splits into "2.10", "0" and "Rate|5",
                            // so with firmware 2.10 or later the entry becomes "Rate|5". Exactly
                            // four fields make index 4 throw, and the catch nulls the line.
                            if (l_EcrControl.Length > 3)
                                f_DefinitionList[i] = l_EcrControl[4];
                            else
                                f_DefinitionList[i] = l_EcrControl[2];
                        }
                        else
                            f_DefinitionList[i] = null;
                    }
                    catch
                    {
                        f_DefinitionList[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the sub-level first; a parse exception propagates to VersionFix's catch. A
        /// sub-level of 0 only tests ordering. A positive sub-level additionally requires
        /// Equals(MyVersion, subV - 1) to hold.
        /// </summary>
        private static bool CompareVersion(string minVersion, string subLevel, IVersionInfo compareTo)
        {
            int subV = int.Parse(subLevel);
            IVersionInfo MyVersion = new VersionInfo(minVersion, true);
            if (subV > 0)
            {
                if (!compareTo.Equals(MyVersion, subV - 1))
                    return false;
            }
            // Passes when the device version is not lower than the minimum version.
            return compareTo.CompareTo(MyVersion) >= 0;
        }

        //****************************************************************************	
        /// <summary>
        /// Връща стринг с атрибутна стойност от устройствения файл.
        /// Ако атрибута не е намерен в устройствения файл връща UnknownVariable.
        /// </summary>
        /// <param name="f_CapabilityName">Име на атрибута</param>
        /// <param name="f_CapabilityValue">Стойност на атрибута</param>
        /// <returns>AllOk или грешка</returns>
        public eGRetVal GetValue(string f_CapabilityName, out string f_CapabilityValue)
        {
            f_CapabilityValue = null;
            try
            {
                if (string.IsNullOrEmpty(f_CapabilityName))
                    return eGRetVal.InvalidInputZeroData;
                // The separator itself cannot be part of a name, so such a name is reported as
                // unknown.
                if (f_CapabilityName.IndexOf('|') >= 0)
                    return eGRetVal.UnknownVariable;

                // Appending the separator makes the match exact, so "Rate" does not match
                // "RateMax|3". When names repeat, the first matching line wins.
                f_CapabilityName += "|";
                foreach (string l_Line in m_CapabilitiesList)
                {
                    if (!string.IsNullOrEmpty(l_Line) && l_Line.StartsWith(f_CapabilityName))
                    {
                        // A line such as "Rate|" with nothing after the separator counts as
                        // unknown, not as an empty value.
                        if (l_Line.Length > f_CapabilityName.Length)
                            f_CapabilityValue = l_Line.Substring(f_CapabilityName.Length);
                        else
                            return eGRetVal.UnknownVariable;
                        return eGRetVal.AllOk;
                    }
                }
            }
            catch
            { }

            // Also reached when the list is null, because the exception thrown by foreach is
            // swallowed above.
            return eGRetVal.UnknownVariable;
        }

        //****************************************************************************
        public eGRetVal GetValue(string f_CapabilityName, out int f_CapabilityValue)
        {
            f_CapabilityValue = 0;
            eGRetVal lRetVal = GetValue(f_CapabilityName, out string l_Val);
            if (lRetVal != eGRetVal.AllOk)
                return lRetVal;

            try
            {
                // "Rate|12" gives 12. A non-numeric value or one outside the int range gives
                // UnknownVariable and leaves the output at 0.
                f_CapabilityValue = int.Parse(l_Val);
            }
            catch
            {
                return eGRetVal.UnknownVariable;
            }
            return eGRetVal.AllOk;
        }

		//****************************************************************************
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
            // Each enumerator works on its own copy of the lines, so reopening a file does not
            // change a running enumeration.
            return new MyEnum(this);
		}

		//****************************************************************************
		IEnumerator IEnumerable.GetEnumerator()
		{
            return new MyEnum(this);
        }

        //****************************************************************************
        /// <summary>
        /// Internal class to be used for statust debugging only in VisualStudio.
        /// </summary>
        private class CCashRegCapabilitiesDebuger
        {
            private CCashRegCapabilities m_RootClass;
            public CCashRegCapabilitiesDebuger(CCashRegCapabilities f_RootClass)
            {
                m_RootClass = f_RootClass;
            }

            /// <summary>
            /// RootHidden makes the debugger show the array elements directly under the object.
            /// </summary>
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.RootHidden)]
            public string[] Capabilities
            {
                get
                {
                    return m_RootClass.m_CapabilitiesList;
                }
            }
        }

        //****************************************************************************
        /// <summary>
        /// Enumerator over the name|value pairs of the definition file.
        /// </summary>
        private class MyEnum : IEnumerator<KeyValuePair<string, string>>
        {
            int position;
            string[] data;
            public KeyValuePair<string, string> Current { get; private set; }

            public MyEnum(CCashRegCapabilities rootClass)
            {
                // Copies the line references; this throws when no file has been loaded.
                int lLen = rootClass.m_CapabilitiesList.Length;
                data = new string[lLen];
                for (int i = 0; i < lLen; i++)
                    data[i] = rootClass.m_CapabilitiesList[i];

                Current = new KeyValuePair<string, string>();
                Reset();
            }

            public void Dispose() { }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                while (position < data.Length)
                {
                    string l_Line = data[position];
                    // Lines starting with ';' are skipped as comments.
                    if (!string.IsNullOrEmpty(l_Line) && !l_Line.StartsWith(";"))
                    {
                        // Splits at the first '|' and requires at least one character before and
                        // after it: "A|b|c" gives ("A", "b|c"), while "|x" and "A|" are skipped.
                        int l_Len = l_Line.IndexOf('|');
                        if (l_Len >= 1 && l_Len <= l_Line.Length - 2)
                        {
                            Current = new KeyValuePair<string, string>(l_Line.Substring(0, l_Len), l_Line.Substring(l_Len + 1));
                            position++;
                            return true;
                        }
                    }
                    position++;
                }
                return false;
            }

            public void Reset()
            {
                // Rewinds to the first line but leaves Current holding the last returned pair.
                position = 0;
            }
        }		
	}
}
