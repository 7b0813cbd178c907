/*
 * Loads a cash register capability definition file into an array of text lines and answers lookups
 * on it. OpenCashRegisterList and OpenCashRegisterDefinition build a relative path, and
 * OpenDefinitionFile reads that file into m_CapabilitiesList. For a specific register, VersionFix
 * then rewrites conditional lines in place to suit the device's versions. GetValue and the
 * enumerator both read that shared array as "name|value" lines, so a successful open has to come
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telbetec.Utils;

namespace Telbetec.RalriNex
{
	using System.Diagnostics;

	[DebuggerDisplay("ECR definition file = {m_DefinitionFileName}")]
	[DebuggerTypeProxy(typeof(CashRegCapabilitiesDebuger))]
	internal sealed class CashRegCapabilities : ICashRegList
	{
		#region IDebuggerProxy for our precious private members
		/// <summary>
		/// Debugger proxy that shows the capability lines directly, hiding the proxy's own wrapper
		/// level.
		/// </summary>
		private sealed class CashRegCapabilitiesDebuger
		{
			private readonly CashRegCapabilities m_RootClass;
			public CashRegCapabilitiesDebuger(CashRegCapabilities f_RootClass)
			{ m_RootClass = f_RootClass; }

			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public string[] Capabilities
			{ get { return m_RootClass.m_CapabilitiesList; } }
		}
		#endregion

		//-----------------------------------------------
		private string m_DefinitionFileName;
		private string[] m_CapabilitiesList;

		private eGRetVal OpenDefinitionFile(string f_FileName)
		{
			// All paths are relative and get the "Capabilities\" prefix, so OpenCashRegisterList
			// reads "Capabilities\A_B" for type "A" and country "B".
			if (String.IsNullOrEmpty(f_FileName))
				return eGRetVal.InvalidInputZeroData;

			// Cleared first so that a failed open leaves no list from an earlier file.
			m_CapabilitiesList = null;

			using (ConfigFile file = new ConfigFile())
			{
				// Stored before the open is attempted, so the debugger display shows the requested
				// name even if loading fails.
				m_DefinitionFileName = f_FileName;
				string fileName = @"Capabilities\" + f_FileName;
				eGRetVal retVal = file.OpenFile(fileName);
				if (retVal != eGRetVal.AllOk)
					return retVal;

				try
				{
					if (!file.ReadWholeArray(out m_CapabilitiesList))
						return eGRetVal.ErrorOpeningFile;
					// A file that opens but yields no lines counts as a failure.
					if (m_CapabilitiesList == null || m_CapabilitiesList.Length < 1)
						return eGRetVal.ErrorOpeningFile;

					return eGRetVal.AllOk;
				}
				finally
				{
					file.Close();
				}
			}
		}


		//---------------------------------------------------
		//	Returns list of known ECRs by type
		//---------------------------------------------------
		public eGRetVal OpenCashRegisterList(string f_CountryCode, string f_EcrTypeName)
		{
			string fileName = f_EcrTypeName + '_' + f_CountryCode;
			return OpenDefinitionFile(fileName);
		}


		//---------------------------------------------------
		//	Opens the definition file of specific ECR
		//---------------------------------------------------
		public eGRetVal OpenCashRegisterDefinition(string f_DefinitionFileName, IDeviceInfo f_DeviceInfo)
		{
			// Adds the device family folder in front of the name, giving
			// "Capabilities\<FamilyType>\<name>".
			string fileName = f_DeviceInfo.FamilyType + @"\" + f_DefinitionFileName;
			eGRetVal retVal = OpenDefinitionFile(fileName);
			if (retVal != eGRetVal.AllOk)
				return retVal;

			// Apply version specific properties
			VersionFix(m_CapabilitiesList, f_DeviceInfo);

			return retVal;
		}
		internal static void VersionFix(string[] f_DefinitionList, IDeviceInfo f_DeviceInfo)
		{
			if (f_DeviceInfo == null)
				return;

			for (int i = 0; i < f_DefinitionList.Length; i++)
			{
				ref string definitionLine = ref f_DefinitionList[i];
				if (String.IsNullOrEmpty(definitionLine))
					continue;
				if (definitionLine[0] != '!')
					continue;

				// Found conditional item
				try
				{
					string[] conditionArray = definitionLine.Substring(1).Split(new char[] { '/', '#', '@' });
					bool isGoodVersion;
					if (definitionLine.IndexOf('#') >= 0)
						isGoodVersion = CompareVersion(conditionArray[0], conditionArray[1], f_DeviceInfo.ProtocolVersion);
					else
						isGoodVersion = CompareVersion(conditionArray[0], conditionArray[1], f_DeviceInfo.FirmwareVersion);
					if (isGoodVersion && conditionArray.Length > 3)
						isGoodVersion = CompareVersion(conditionArray[2], conditionArray[3], f_DeviceInfo.FirmwareVersion);

					if (isGoodVersion)
					{
						if (conditionArray.Length > 3)
							definitionLine = conditionArray[4];
						else
							definitionLine = conditionArray[2];
					}
					else
						definitionLine = null;
				}
				catch
				{
					definitionLine = null;
				}
			}
		}
		/// <summary>
		/// With subLevel "0", only compareTo &gt;= minVersion is tested. A positive value also
		/// requires compareTo.Equals(min, sub - 1) to hold first.
		/// </summary>
		private static bool CompareVersion(string minVersion, string subLevel, IVersionInfo compareTo)
		{
			int sub = Int32.Parse(subLevel);
			VersionInfo min = new VersionInfo(minVersion, true);
			if (sub > 0 && !compareTo.Equals(min, sub - 1))
				return false;
			return (compareTo.CompareTo(min) >= 0);
		}


		//--------------
		//	values
		//--------------
		public eGRetVal GetValue(string f_CapabilityName, out string f_CapabilityValue)
		{
			f_CapabilityValue = null;

			try
			{
				// Any exception, including one from searching before a list is loaded, ends in
				// UnknownVariable through the catch below.
				if (String.IsNullOrEmpty(f_CapabilityName))
					return eGRetVal.InvalidInputZeroData;
				if (f_CapabilityName.IndexOf('|') >= 0)
					return eGRetVal.UnknownVariable;

				// The separator is appended so that "Speed" matches "Speed|5" but not
				// "SpeedMax|9". The first matching line wins.
				f_CapabilityName += '|';
				foreach (string definition in m_CapabilitiesList)
				{
					if (String.IsNullOrEmpty(definition))
						continue;
					if (!definition.StartsWith(f_CapabilityName))
						continue;

					// Found;
					if (definition.Length > f_CapabilityName.Length)
						f_CapabilityValue = definition.Substring(f_CapabilityName.Length);
					else
						return eGRetVal.UnknownVariable;
					return eGRetVal.AllOk;
				}
			}
			catch
			{ }
			return eGRetVal.UnknownVariable;
		}
		public eGRetVal GetValue(string f_CapabilityName, out int f_CapabilityValue)
		{
			f_CapabilityValue = 0;

			string stringValue;
			eGRetVal retVal = GetValue(f_CapabilityName, out stringValue);
			if (retVal != eGRetVal.AllOk)
				return retVal;

			try
			{
				// A value that is present but not a valid integer is reported as UnknownVariable,
				// with the out value left at 0.
				f_CapabilityValue = Int32.Parse(stringValue);
			}
			catch
			{
				return eGRetVal.UnknownVariable;
			}

			return eGRetVal.AllOk;
		}


		//---------------------------
		//	The enumerator
		//---------------------------
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return new MyEnum(this);
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return new MyEnum(this);
		}
		/// <summary>
		/// Copies the lines when it is created, so reopening a file later does not change an
		/// enumeration that is already running.
		/// </summary>
		private sealed class MyEnum : IEnumerator<KeyValuePair<string, string>>
		{
			private int position;
			private readonly string[] data;
			public MyEnum(CashRegCapabilities rootClass)
			{
				int count = rootClass.m_CapabilitiesList.Length;
				data = new string[count];
				for (int i = 0; i < count; i++)
					data[i] = rootClass.m_CapabilitiesList[i];

				Current = default(KeyValuePair<string, string>);
				Reset();
			}

			public KeyValuePair<string, string> Current { get; private set; }

			public void Dispose()
			{ }

			object IEnumerator.Current
			{ get { return Current; } }

			public bool MoveNext()
			{
				if (position >= data.Length)
					return false;

				while (true)
				{
					string line = data[position];
					// Skips null and empty lines, lines nulled by VersionFix, and comment lines
					// that start with ';'.
					if (!String.IsNullOrEmpty(line) && !line.StartsWith(";", StringComparison.Ordinal))
					{
						int myInd = line.IndexOf('|');
						// Needs at least one character before the '|' and one after it. "A|1"
						// gives ('A', "1"), while "|1" and "A|" are skipped.
						if (myInd >= 1 && myInd <= line.Length - 2)
						{
							Current = new KeyValuePair<string, string>(
								line.Substring(0, myInd),
								line.Substring(myInd + 1)
							);
							position++;
							return true;
						}
					}

					// Next
					position++;
					if (position >= data.Length)
						return false;
				}
			}

			public void Reset()
			{ position = 0; }
		}
	}
}
