/*
 * Resolves numbered UI texts with a language fallback chain, turns error codes into readable text,
 * writes packet and call-trace logs, and reads a country's protocol table. Text lookups first try
 * a .lang file beside the assembly, then embedded resources per language. Each language's file can
 * name its own fallback language. Loaded languages are kept in a static cache, and missing ones
 * are cached too. LibLang builds words from the enum name when no text exists. GeneralLog keeps
 * the packet direction and call depth between calls, and ProtocolList keeps one country's
 * '|'-separated entries between Initialize and the lookup calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Telbetec.Utils;

namespace Telbetec.RalriNex
{
	[DebuggerDisplay("Language: texts[{TextCount}] (fallback: {FalbackTranslationLanguage,nq})")]
	internal sealed class Language
	{
		/// <summary>
		/// Used when no language is given, and as the last step of any fallback chain.
		/// </summary>
		private const string DefaultFallbackLanguage = "EN";
		private const int expectedMaximalTranslations = 5;

		/// <summary>
		/// Texts from the file beside the assembly are tried first in every lookup, whatever
		/// language is requested.
		/// </summary>
		private static Language external;

		private readonly Dictionary<uint, string> messagesList;
		/// <summary>
		/// Keyed by the language string exactly as passed, using the default case-sensitive
		/// comparer, so "de" and "DE" are cached separately. A null value records a language with
		/// no resource, so the assembly is not searched again.
		/// </summary>
		private static readonly Dictionary<string, Language> translations = new Dictionary<string, Language>(expectedMaximalTranslations);

		private Language()
		{
			messagesList = new Dictionary<uint, string>(901);
		}

		public string FalbackTranslationLanguage { get; private set; }

		public int TextCount => messagesList.Count;


		public static eGRetVal GetText(string language, InternalTexts textMessage, out string message)
		{
			// Sets the high bit so internal text IDs sit apart from the plain eGRetVal values
			// LibLang looks up. For example, text 5 is looked up as 0x80000005.
			return GetTextByID(language, (uint)textMessage + 0x80000000u, out message);
		}

		public static eGRetVal GetTextByID(string language, uint messageIndex, out string message)
		{
			string translationLanguage;
			Language translation = GetExternalTranslation();

			// True while "EN" has not yet been tried, so a missing language can still drop back to
			// it.
			bool checkFallback;
			if (string.IsNullOrEmpty(language))
			{
				checkFallback = false;
				translationLanguage = DefaultFallbackLanguage;
			}
			else
			{
				checkFallback = !string.Equals(language, DefaultFallbackLanguage, StringComparison.OrdinalIgnoreCase);
				translationLanguage = language;
			}

			// Example with "DE": the external file misses, so DE is loaded and tried on the next
			// pass. If DE misses, DE's Fallback language is loaded next. If no DE resource exists,
			// EN is loaded instead and checkFallback is cleared. The loop stops once a language
			// has no fallback name.
			while (true)
			{
				eGRetVal ret = translation.GetTextByID(messageIndex, out message);
				if (ret == eGRetVal.AllOk)
					return eGRetVal.AllOk;

				// A null or empty name means the last language named no Fallback line, so there is
				// nowhere further to go.
				if (string.IsNullOrEmpty(translationLanguage))
					break;

				translation = GetRequestedLanguage(translationLanguage);
				if (translation == null)
				{
					if (checkFallback == false)
						break;

					translationLanguage = DefaultFallbackLanguage;
					translation = GetRequestedLanguage(translationLanguage);
					checkFallback = false;
				}
				else
				{
					translationLanguage = translation.FalbackTranslationLanguage;
					checkFallback = !string.Equals(translationLanguage, DefaultFallbackLanguage, StringComparison.OrdinalIgnoreCase);
				}
			}

			// Reached when the chain runs out. The caller gets ErrorOpeningFile rather than
			// DescriptionTextNotFound.
			message = null;
			return eGRetVal.ErrorOpeningFile;
		}

		/// <summary>
		/// Searches only this instance's texts and never follows a fallback.
		/// </summary>
		public eGRetVal GetTextByID(uint messageIndex, out string message)
		{
			if (messagesList.TryGetValue(messageIndex, out message))
				return eGRetVal.AllOk;

			return eGRetVal.DescriptionTextNotFound;
		}

		private static Language GetExternalTranslation()
		{
			// Built once on first use. If the file cannot be opened, the empty instance is still
			// kept, so the file is not retried.
			if (external == null)
			{
				external = new Language();
				external.LoadExternalTexts();
			}

			return external;
		}

		private static Stream GetLanguageStream(string language)
		{
			// Matches by case-insensitive suffix, so "EN" finds a resource named
			// "Some.Namespace.EN.lang". The first match in resource order wins.
			string resourceName = language + ".lang";
			Assembly assembly = typeof(Language).Assembly;

			foreach (string res in assembly.GetManifestResourceNames())
			{
				if (res.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase))
				{
					return assembly.GetManifestResourceStream(res);
				}
			}

			return null;
		}

		private static Language GetRequestedLanguage(string language)
		{
			if (translations.TryGetValue(language, out Language value))
				return value;

			using (Stream langData = GetLanguageStream(language))
			{
				if (langData == null)
				{
					// Caches the miss so later lookups for this language return null without
					// scanning resources.
					translations.Add(language, null);
					return null;
				}

				value = new Language();
				value.LoadTexts(langData);
				translations.Add(language, value);
				return value;
			}
		}

		private void LoadExternalTexts()
		{
			using (DataFile file = new DataFile())
			{
				// Same folder and base name as the assembly, with the extension replaced by .lang.
				string fileName = Path.ChangeExtension(typeof(Language).Assembly.Location, ".lang");

				if (file.OpenFile(fileName) != eGRetVal.AllOk)
				{
					return;
				}

				while (file.ReadLine(out string line))
				{
					ProcessLine(line);
				}

				file.Close();
			}
		}

		/// <summary>
		/// Reads the embedded resource as UTF-8, one line at a time, until the end of the stream.
		/// </summary>
		private void LoadTexts(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				while (!reader.EndOfStream)
				{
					ProcessLine(reader.ReadLine());
				}
			}
		}

		/// <summary>
		/// Accepts "ID=text" lines, for example "42=Ready" stores text "Ready" under 42. It also
		/// accepts "Fallback:xx" lines, which set the fallback language. Empty lines are skipped. A
		/// line like "42=" has an empty value and goes down the Fallback branch, where it is
		/// ignored.
		/// </summary>
		private void ProcessLine(string line)
		{
			if (string.IsNullOrEmpty(line))
				return;

			string value = line;

			// Everything after the first '=' stays in value, so the text itself may contain
			// further '=' characters.
			string lineNumber = Support.SplitOnce(ref value, '=');
			// SplitOnce sets value to null when the line has no '='. Trace for "Fallback:de": the
			// split on ':' gives token "Fallback" and value "de", stored as "DE".
			if (string.IsNullOrEmpty(value))
			{
				value = line;
				string token = Support.SplitOnce(ref value, ':');

				if (string.Equals(token, "Fallback", StringComparison.OrdinalIgnoreCase) && IsValidCountryCode(value))
				{
					FalbackTranslationLanguage = value.ToUpperInvariant();
				}

				return;
			}

			// Whitespace around the number is allowed. Lines whose key is not an unsigned number
			// are dropped. A repeated ID makes Dictionary.Add throw.
			if (uint.TryParse(lineNumber, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out uint propertyValue))
			{
				messagesList.Add(propertyValue, value);
			}
		}

		private static bool IsValidCountryCode(string line)
		{
			// Only the length is checked, so any two characters pass.
			return !string.IsNullOrEmpty(line) && line.Length == 2;
		}
	}

	internal static class LibLang
	{
		/// <summary>
		/// Uses the error code itself as the text ID, with no high bit added, so error texts and
		/// internal texts share the dictionary in separate ranges.
		/// </summary>
		public static eGRetVal GetText(string language, eGRetVal f_ErrVal, out string f_Text)
		{
			eGRetVal retVal = Language.GetTextByID(language, (uint)f_ErrVal, out f_Text);
			if (retVal == eGRetVal.AllOk)
				return eGRetVal.AllOk;

			// An enum value with no named member formats as digits, which the first-character test
			// below rejects.
			f_Text = f_ErrVal.ToString();
			return GetTextFromEnum(ref f_Text, retVal);
		}

		private static eGRetVal GetTextFromEnum(ref string f_Text, eGRetVal f_PrevError)
		{
			// A leading digit or minus sign (a number, not a name) yields an empty text and passes
			// on the lookup's own error code.
			if (f_Text[0] < 'A' || f_Text[0] > 'z')
			{
				f_Text = "";
				return f_PrevError;
			}

			StringBuilder text = new StringBuilder(f_Text.Length * 2);
			text.Append(f_Text);

			bool upperLeft = false;
			bool upper = false;

			// Splits a PascalCase or underscore name into words. For example, "ConfigDataError"
			// becomes "Config Data Error": a space goes before each capital that follows a
			// non-capital.
			for (int pos = 0; pos < text.Length; pos++)
			{
				char c = text[pos];
				if (c == '_')
				{
					text[pos] = ' ';
					upper = false;
				}
				else if (c >= 'A' && c <= 'Z')
				{
					if (pos > 0 && upper == false)
					{
						// Moves past the inserted space so the same capital is not handled twice.
						text.Insert(pos, ' ');
						pos++;
					}

					upperLeft = upper;
					upper = true;
				}
				else
				{
					if (upperLeft)
					{
						text.Insert(pos, ' ');
						pos++;
						upperLeft = false;
					}

					upper = false;
				}
			}

			// An underscore followed by a capital yields two spaces, for example "Not_Found" gives
			// "Not  Found", so doubled spaces are collapsed here.
			f_Text = text.ToString().Replace("  ", " ");

			return eGRetVal.AllOk;
		}
	}

	/// <summary>
	/// Base for all text logs. Subclasses supply only the output primitives, while this class
	/// formats packet headers, data dumps and indented call traces. It keeps the last packet
	/// direction and the current call depth between calls.
	/// </summary>
	internal abstract class GeneralLog : ITextAppPacketLog, IAppCallLog, ICallInterfaceLog
	{
		protected enum LastLogOperation { None = 0, Sent, Received };

		/// <summary>
		/// Compared on each packet so a blank line separates a change between sent and received.
		/// </summary>
		protected LastLogOperation m_LastOperation = LastLogOperation.None;
		/// <summary>
		/// Call-trace depth. Each level adds two spaces of indent.
		/// </summary>
		protected int m_CurrentLevel = 0;
		/// <summary>
		/// When true, trailing CR and LF bytes are dropped before packet data is converted.
		/// </summary>
		protected readonly bool m_RemoveLastLineEd;

		/// <summary>
		/// Without a converter, only the direction headers are logged and the packet bytes are not
		/// printed.
		/// </summary>
		protected ITextBinConvert m_DataConvertor = null;

		protected GeneralLog()
		{
		}

		/// <summary>
		/// The match is case-insensitive, so "CON" gives a console log. An empty setting returns
		/// null with AllOk, which means logging is off. Any other value returns null with
		/// NotSupportedOperationParam.
		/// </summary>
		public static GeneralLog GenerateLogClass(string f_ConfigValue, out eGRetVal f_RetVal)
		{
			f_RetVal = eGRetVal.AllOk;

			if (string.IsNullOrEmpty(f_ConfigValue))
				return null;

			f_ConfigValue = f_ConfigValue.ToLower();

			if (f_ConfigValue == "con")
			{
				return new ConsoleLog();
			}
			else
			{
				f_RetVal = eGRetVal.NotSupportedOperationParam;
				return null;
			}
		}

		public abstract bool SendToLog(string f_DataToLog);
		public abstract bool FreeLineToLog();
		public abstract string GetCurrentConfig();

		public void SetDataConvertor(ITextBinConvert f_DataConvertor)
		{
			m_DataConvertor = f_DataConvertor;
		}

		#region ITextAppPacketLog implementation
		public virtual void ReadedLinkPacket(byte[] f_Data, int f_DataLength)
		{
			if (m_LastOperation == LastLogOperation.Sent)
			{
				FreeLineToLog();
			}

			SendToLog("<-- (received)");
			m_LastOperation = LastLogOperation.Received;
			if (m_DataConvertor == null)
			{
				return;
			}

			if (m_RemoveLastLineEd && f_DataLength > 0)
			{
				while (f_Data[f_DataLength - 1] == '\n' || f_Data[f_DataLength - 1] == '\r')
				{
					f_DataLength--;
				}
			}

			// Converts the whole received buffer from offset 0.
			if (f_Data != null && f_DataLength > 0)
			{
				m_DataConvertor.BinToStr(f_Data, 0, f_DataLength, out string printString);
				SendToLog(printString);
			}
		}

		public virtual void SentLinkPacket(byte[] f_Data, int f_DataStart, int f_DataLength)
		{
			if (m_LastOperation == LastLogOperation.Received)
			{
				FreeLineToLog();
			}

			SendToLog("--> (sent)");
			m_LastOperation = LastLogOperation.Sent;
			if (m_DataConvertor == null)
			{
				return;
			}

			if (m_RemoveLastLineEd)
			{
				while (f_Data[f_DataLength - 1] == '\n' || f_Data[f_DataLength - 1] == '\r')
				{
					f_DataLength--;
				}
			}

			if (f_Data != null && f_DataLength > 0)
			{
				// Unlike the received case, this conversion starts at the caller's offset.
				m_DataConvertor.BinToStr(f_Data, f_DataStart, f_DataLength, out string printString);
				SendToLog(printString);
			}
		}

		public virtual void ErrorState(eGRetVal f_GlobalErrorType)
		{
			SendToLog(f_GlobalErrorType.ToString());
		}

		public virtual void AdditionalInfo(string f_AddDeription)
		{
			SendToLog(f_AddDeription);
		}
		#endregion // ITextAppPacketLog implementation

		#region IAppCallLog implementation
		/// <summary>
		/// Two spaces per level, so level 3 gives six spaces.
		/// </summary>
		protected virtual string GetCurrentLevelSring()
		{
			int level = m_CurrentLevel;
			StringBuilder ret = new StringBuilder(80);
			while (level > 0)
			{
				ret.Append("  ");
				level--;
			}

			return ret.ToString();
		}

		/// <summary>
		/// For example, at level 1, EnterFunction("Open", "a", "b") logs "  →Open(a, b)" and raises
		/// the level to 2. The level rises after the line is written, so nested calls indent one
		/// step deeper.
		/// </summary>
		public virtual void EnterFunction(string f_FunctionName, params string[] f_Params)
		{
			string line = GetCurrentLevelSring() + "→" + f_FunctionName + "(";
			if (f_Params != null && f_Params.Length > 0)
			{
				for (int param = 0; param < f_Params.Length; param++)
				{
					if (param == 0)
						line += f_Params[param];
					else
						line += ", " + f_Params[param];
				}
			}
			line += ")";

			SendToLog(line);
			m_CurrentLevel++;
		}

		public virtual void LeaveFunction(params string[] values)
		{
			// Lowered before the line is built, so the return line lines up with its matching
			// enter line. The level never goes below zero.
			if (m_CurrentLevel > 0)
			{
				m_CurrentLevel--;
			}

			string line = GetCurrentLevelSring();
			// The first value is written as "← = v1" and later ones as "← v2", all on the same
			// line.
			if (values != null && values.Length > 0)
			{
				for (int param = 0; param < values.Length; param++)
				{
					if (param == 0)
						line += "← = " + values[param];
					else
						line += "← " + values[param];
				}
			}

			SendToLog(line);
		}

		public virtual void LeaveFunction(object firstParam, params string[] values)
		{
			if (m_CurrentLevel > 0)
			{
				m_CurrentLevel--;
			}

			StringBuilder sb = new StringBuilder(GetCurrentLevelSring());
			// A null result is printed as the word "null".
			sb.Append("← = ").Append(firstParam ?? "null");

			if (values != null && values.Length > 0)
			{
				for (int param = 0; param < values.Length; param++)
				{
					sb.Append("← ").Append(values[param]);
				}
			}

			SendToLog(sb.ToString());
		}
		#endregion // IAppCallLog implementation

		#region ICallInterfaceLog implementation
		/// <summary>
		/// Indented at the current call depth so the data appears under the call that received it.
		/// </summary>
		public virtual void ReceivedData(string f_ReceivedData)
		{
			SendToLog(GetCurrentLevelSring() + "<-- Data: " + f_ReceivedData);
		}

		public virtual void ReceivedError(string f_ReceivedError)
		{
			SendToLog(GetCurrentLevelSring() + "<-- Error: " + f_ReceivedError);
		}
		#endregion // ICallInterfaceLog implementation
	}

	internal sealed class ConsoleLog : GeneralLog
	{
		public ConsoleLog() : base()
		{
		}

		public override bool SendToLog(string f_DataToLog)
		{
			// The text passes through ConUtils.ConsoleOut.TextToCon before being printed. The
			// method always reports success.
			Console.WriteLine(ConUtils.ConsoleOut.TextToCon(f_DataToLog));
			return true;
		}

		public override bool FreeLineToLog()
		{
			Console.WriteLine();
			return true;
		}

		public override string GetCurrentConfig()
		{
			// Returns the same key GenerateLogClass accepts, so a saved setting recreates a
			// ConsoleLog.
			return "con";
		}
	}

	[DebuggerDisplay("CProtocolList: {m_CurrentCountry}")]
	internal sealed class ProtocolList
	{
		private string m_CurrentCountry;
		private string[] m_CashRegisterList;

		public bool ExpiredLicence { get; private set; }

		#region Public functions
		/// <summary>
		/// The code is uppercased first. Asking again for the loaded country returns AllOk without
		/// reloading the table or rechecking the licence. Otherwise the old table is cleared, the
		/// code must be two characters, and the table is loaded before the licence is checked.
		/// </summary>
		public eGRetVal Initialize(string f_CntrCode)
		{
			if (string.IsNullOrEmpty(f_CntrCode))
			{
				m_CashRegisterList = null;
				m_CurrentCountry = null;
				return eGRetVal.InvalidInputZeroData;
			}

			f_CntrCode = f_CntrCode.ToUpper();
			if (f_CntrCode.Equals(m_CurrentCountry))
			{
				return eGRetVal.AllOk;
			}

			// Cleared before validation so a failed call leaves no table and no country.
			m_CashRegisterList = null;
			m_CurrentCountry = null;

			if (f_CntrCode.Length != 2)
			{
				return eGRetVal.InvalidInputDataValue;
			}

			eGRetVal retVal = LoadProtocolList(f_CntrCode);
			if (retVal != eGRetVal.AllOk)
			{
				return retVal;
			}

			CheckLicenceExpiration();

			if (ExpiredLicence == false)
				return eGRetVal.AllOk;

			return eGRetVal.LicenceExpired;
		}

		private void CheckLicenceExpiration()
		{
			// Every "LicenceExpirationDays=" line is evaluated, so the last one decides
			// ExpiredLicence.
			foreach (string lines in m_CashRegisterList)
			{
				if (lines.StartsWith("LicenceExpirationDays="))
				{
					string daysToExpiration = lines.Remove(0, "LicenceExpirationDays=".Length);
					CheckLicenceExpiration(daysToExpiration);
				}
			}
		}

		private void CheckLicenceExpiration(string daysToExpirationString)
		{
			// NumberStyles.None allows only digits, with no sign or spaces, and an unparsable
			// value counts as expired. For example, "30" expires 30 days after the configuration
			// build date.
			if (int.TryParse(daysToExpirationString, NumberStyles.None, CultureInfo.InvariantCulture, out int daysToExpiration) == false)
			{
				ExpiredLicence = true;
				return;
			}

			DateTime expirationDate = CCommLib.ConfigurationBuildDate.AddDays(daysToExpiration);
			ExpiredLicence = DateTime.Today > expirationDate;
		}

		public int GetProtocolCount()
		{
			if (m_CashRegisterList == null)
			{
				return 0;
			}

			return m_CashRegisterList.Length;
		}

		/// <summary>
		/// f_TypeID is a 1-based line position. A value larger than the line count is treated as an
		/// ECR id instead. With 5 lines, 3 picks the third line and 120 is searched as an id, but
		/// an id of 5 or less is read as a position.
		/// </summary>
		public eGRetVal GetProtocolName(int f_TypeID, out eCashRegisterUID f_UniqueID, out string f_EcrName)
		{
			f_EcrName = null;
			f_UniqueID = eCashRegisterUID.NotSupported;

			if (m_CashRegisterList == null)
			{
				return eGRetVal.CountryListNotInitialized;
			}

			if (f_TypeID > m_CashRegisterList.Length)
			{
				f_TypeID = GetProtocolPosFromEcrUID((eCashRegisterUID)f_TypeID);
			}

			if (f_TypeID < 1)
			{
				return eGRetVal.NotSupportedEcrType;
			}

			f_TypeID--;
			// Lines without exactly four fields are reported as ConfigDataError rather than
			// skipped.
			string[] parts = m_CashRegisterList[f_TypeID].Split(new[] { '|' });
			if (parts.Length != 4)
			{
				return eGRetVal.ConfigDataError;
			}

			try
			{
				f_UniqueID = (eCashRegisterUID)int.Parse(parts[0]);
			}
			catch
			{
				return eGRetVal.ConfigDataError;
			}

			f_EcrName = parts[2];
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Matches the fourth field with an ordinal, case-sensitive compare. Malformed lines are
		/// skipped and the first match wins.
		/// </summary>
		public eGRetVal GetProtocolName(string f_TypeName, out eCashRegisterUID f_UniqueID, out string f_EcrName)
		{
			if (string.IsNullOrEmpty(f_TypeName) || m_CashRegisterList == null)
			{
				f_EcrName = null;
				f_UniqueID = eCashRegisterUID.NotSupported;

				if (m_CashRegisterList == null)
				{
					return eGRetVal.CountryListNotInitialized;
				}

				return eGRetVal.NotSupportedEcrType;
			}

			foreach (string item in m_CashRegisterList)
			{
				string[] parts = item.Split(new[] { '|' });
				if (parts.Length != 4)
				{
					continue;
				}

				if (string.Equals(f_TypeName, parts[3]))
				{
					try
					{
						f_UniqueID = (eCashRegisterUID)int.Parse(parts[0]);
						f_EcrName = parts[2];
						return eGRetVal.AllOk;
					}
					catch
					{
						f_EcrName = null;
						f_UniqueID = eCashRegisterUID.NotSupported;
						return eGRetVal.ConfigDataError;
					}
				}
			}

			f_EcrName = null;
			f_UniqueID = eCashRegisterUID.NotSupported;
			return eGRetVal.NotSupportedEcrType;
		}

		public ProtocolUid GetAppProtocolID(eCashRegisterUID f_TypeID, out string f_IdentFileName)
		{
			f_IdentFileName = null;

			if (m_CashRegisterList == null)
			{
				return ProtocolUid.NotSupported;
			}

			// Returns a 1-based position, where 0 means not found, so it is converted to an index
			// below.
			int typePos = GetProtocolPosFromEcrUID(f_TypeID);
			if (typePos < 1)
			{
				return ProtocolUid.NotSupported;
			}

			typePos--;
			string[] parts = m_CashRegisterList[typePos].Split(new[] { '|' });
			if (parts.Length != 4)
			{
				return ProtocolUid.NotSupported;
			}

			int protocolUID;
			try
			{
				protocolUID = int.Parse(parts[1]);
			}
			catch
			{
				return ProtocolUid.NotSupported;
			}

			f_IdentFileName = parts[3];
			return (ProtocolUid)protocolUID;
		}

		/// <summary>
		/// Scans in file order and returns the 1-based position of the first line whose first field
		/// parses to the id. Lines that do not parse are passed over.
		/// </summary>
		private int GetProtocolPosFromEcrUID(eCashRegisterUID f_TypeUID)
		{
			int listCount = 0;

			while (listCount < m_CashRegisterList.Length)
			{
				int ecrId;
				string[] parts = m_CashRegisterList[listCount].Split(new[] { '|' });
				listCount++;

				try
				{
					ecrId = int.Parse(parts[0]);

					if ((int)f_TypeUID == ecrId)
					{
						return listCount;
					}
				}
				catch
				{
				}
			}

			return 0;
		}
		#endregion // Public functions

		#region Private functions
		/// <summary>
		/// Opens the config "ProtocolListTable_" plus the code, for example "ProtocolListTable_CZ".
		/// A file that cannot be opened is reported as NotSupportedCountry.
		/// </summary>
		eGRetVal LoadProtocolList(string f_CntrCode)
		{
			using (Telbetec.Utils.ConfigFile cashRegisterList = new Telbetec.Utils.ConfigFile())
			{
				eGRetVal retVal = cashRegisterList.OpenFile($"ProtocolListTable_{f_CntrCode}");
				if (retVal == eGRetVal.ErrorOpeningFile)
				{
					return eGRetVal.NotSupportedCountry;
				}

				if (retVal != eGRetVal.AllOk)
				{
					return retVal;
				}

				if (cashRegisterList.ReadWholeArray(out m_CashRegisterList) == false)
				{
					return eGRetVal.NotSupportedCountry;
				}

				// The country is recorded only after the table is read, so Initialize's early
				// return matches only a loaded table.
				m_CurrentCountry = f_CntrCode;
				return eGRetVal.AllOk;
			}
		}
		#endregion // Private functions
	}
}
