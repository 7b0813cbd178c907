using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;


namespace Telbetec.RalriNex
{
	/// <summary>Základní třída hlavičkových proměnných.</summary>
	[DebuggerDisplay("HeaderItem{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
	internal abstract class DataHeadItem
	{
		protected string m_DataValue;
		protected string m_AdvancedErrorMessage;
		protected bool m_CanBeEmpty;
		/// <summary>
		/// When set, m_DefaultValue is what the ECR holds for an empty user value.
		/// </summary>
		protected bool m_EmptyDefault;
		protected string m_DefaultValue;

		/// <summary>HEX kód aktuálního typu hlavičkové proměnné.</summary>
		public string EcrHeader { get; protected set; }
		/// <summary>Název proměnné, tak jak se zobrazuje uživateli.</summary>
		public string UserHeader { get; protected set; }
		/// <summary>Aktuální typ proměnné.</summary>
		public DataTypes Type { get; protected set; }
		/// <summary>Značí, že ta hlavička je pouze pro čtení.</summary>
		public bool ReadOnly { get; protected set; }
		/// <summary>Značí, že hlavička je defaultně fixní - uživatel ji nemůže měnit.</summary>
		public bool IsFixed { get; protected set; }
		/// <summary>Je povoleno zadat pro tuto hlavičku prázdnou hodnotu.</summary>
		public bool CanBeEmpty { get { return m_CanBeEmpty; } }

		/// <summary>Příznak pouze pro čtení pro zobrazení v debuggeru.</summary>
		private string DispROflg { get { if (ReadOnly) return " RO"; return ""; } }
		/// <summary>Příznak fixní hodnoty pro zobrazení v debuggeru.</summary>
		private string DispFixFlg { get { if (IsFixed) return " Fix"; return ""; } }
	

		/// <summary><para>Převezme hodnotu z ECR a nastaví interní aktuální hodnotu hlavičkové proměnné.</para>
		/// <para>Případná chybová hláška je uložena dovnitř a vrací se přes GetErrorMessage.</para>
		/// <para>Převzetí hodnoty z ECR nemusí selhat.</para><para>Hodnota ponechaná v proměnné musí projít SetDataFromUser.</para></summary>
		/// <param name="f_UserValue">Hodnota k převzetí, ve formátu jaký zná ECR.</param>
		/// <returns>AllOk nebo hrubá chyba programu.</returns>
		public abstract eGRetVal SetDataFromUser(string f_UserValue);
		/// <summary>Nastaví vstupní hodnotu dat podle rámečku EDF záznamu.</summary>
		/// <param name="f_UserValue">Hodnota k převzetí.</param>
		/// <returns>AllOk nebo hrubá chyba programu.</returns>
		public virtual eGRetVal SetDataFromEDF(string f_UserValue)
		{ SetDataFromEcr(f_UserValue); return eGRetVal.AllOk; }
		/// <summary>Vrací hodnotu pro uživatele, ve stylu, jaký by odpovídal uživateli přečíst.</summary>
		/// <returns>Hodnota vstupu, nikdy null.</returns>
		public abstract string GetDataForUser();
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public virtual void GetDataForUser(StringBuilder f_OutputSting)
		{ f_OutputSting.Append(GetDataForUser()); }
		/// <summary>Nastaví hodnotu ze ECR. Musí projít GetDataForUser pro převzetí uživatelem.</summary>
		/// <param name="f_EcrValue">Hodnota z ECR.</param>
		public virtual void SetDataFromEcr(string f_EcrValue) { 			 
			// With DefaultEmpty set, an ECR value equal to the configured default is shown to the
			// user as empty. SetEmptyUserData writes the default back, so an empty user entry and
			// the default map onto each other.
			if (m_EmptyDefault && string.Equals(m_DefaultValue, f_EcrValue)) {
				m_DataValue = string.Empty;
				return;
			}
			m_DataValue = f_EcrValue; }
		/// <summary>Pokusí se nastavit aktuální hodnotu jako hodnotu, která není uživatelem definována, je-li to chtěné a možné.</summary>
		/// <remarks>Jinak vrací FALSE jako že hodnota není prázdná.</remarks>
		public virtual bool SetEmptyUserData()
		{
			if (!m_CanBeEmpty) return false;
			// When the header may not be empty, this returns false without touching the value.
			// With DefaultEmpty the empty state is stored as the default value, and that is what
			// the ECR receives.
			if (m_EmptyDefault) {
				m_DataValue = m_DefaultValue;
			} else {
				m_DataValue = "";
			}
			return true;
		}
		
		/// <summary>Vrací hodnotu pro ECR, podle jeho zaužívaného formátu.</summary>
		/// <returns>Hodnota vstupu, null v případě potřeby posílat prázdnou hlavičku.</returns>
		public virtual string GetDataForEcr() { return m_DataValue; }
		/// <summary>Vrací podrobnou chybovou hlášku b už o převzetí hodnoty ze ECR či od uživatele.</summary>
		/// <returns>Textová hláška, když má být.</returns>
		public string GetAdvancedErrorMessage() { return m_AdvancedErrorMessage; }
		/// <summary>Vygeneruje hlášku o nemožnosti zapisovat do proměnné a vrátí chybu.</summary>
		/// <returns>Vždy vrací CanNotSetReadOnlyValue.</returns>
		public eGRetVal SetErrorReadOnly() {
			m_AdvancedErrorMessage = UserHeader;
			return eGRetVal.CanNotSetReadOnlyValue;
		}

		/// <summary>Postará se o nastavení zprávy pro nesprávná data a vrácení chyby.</summary>
		/// <param name="f_ErrorType">Hodnota, která je vrácena zpět.</param>
		/// <param name="f_DataValue">Data, která způsobila chybu.</param>
		/// <returns>Vrací vstupní hodnotu chyby.</returns>
		protected eGRetVal SetErrorTextInvalidData(eGRetVal f_ErrorType, string f_DataValue) {
			// Zero-data errors and empty input report just the header name. Otherwise the
			// offending value is appended, e.g. "Price = abc".
			if (f_ErrorType == eGRetVal.InvalidInputZeroData || string.IsNullOrEmpty(f_DataValue))
				m_AdvancedErrorMessage = UserHeader;
			else
				m_AdvancedErrorMessage = UserHeader + " = " + f_DataValue;
			return f_ErrorType;
		}
		/// <summary>Nastaví chybovou hlášku podle aktuální hodnot a daného typu.</summary>
		public void SetErrorTextInvalidData() {
			// This uses the user-formatted value, so text types include their separators in the
			// message.
			SetErrorTextInvalidData(eGRetVal.AnyError, GetDataForUser());
		}
		/// <summary>Umožní změnit hlavičku na základě nastavení hodnot v konfiguračním souboru.</summary>
		/// <param name="f_NewConfigValues">Nová konfigurace hodnoty.</param>
		/// <param name="f_RefValues">Referenční hodnoty pro použití ve výpočtech.</param>
		/// <returns>NotSupportedOperation.</returns>
		public virtual eGRetVal ChangeConfigValues(string f_NewConfigValues, IGetValueByType f_RefValues) {
			// Only the ID and Number headers override this; every other type refuses config
			// changes.
			return	 eGRetVal.NotSupportedOperation;
		}

		/// <summary>Pomocná metoda pro vytvoření třídy hlavičkové proměnné.</summary>
		/// <param name="f_Header">Vstupní název hlavičky.</param>
		/// <param name="f_TableInfo">Data aktuální záložky.</param>
		/// <param name="f_HeaderFromUser">Je-li f_Header vstupní parametr od uživatele nebo ECR.</param>
		/// <param name="f_NumConv">Knihovna převodu čísel, pro funkci proměnných.</param>
		/// <param name="f_StringSeparator">Separátor textu uživatele.</param>
		/// <param name="f_RefValues">Referenční hodnoty konfigurace, aktuální záložky.</param>
		/// <param name="f_DataHeadItemClass">Převzatá třída, pokud se povede alokovat.</param>
		/// <returns>Chyba, pokud chybí data k vyplnění.</returns>
		public static eGRetVal CreateHeaderItemClass(string f_Header, TableInfo f_TableInfo, bool f_HeaderFromUser, InOutConvNumTxt f_NumConv, string f_StringSeparator, IGetValueByType f_RefValues, out DataHeadItem f_DataHeadItemClass) {
			// Najdu si vstupní data
			eGRetVal retval; string cfgValue;
			DataTypes dtyp;
			string		 UserName, EcrName;
			// Hledám podle vstupní hlavičky
			if (f_HeaderFromUser) {
				// From the user side the typed name is kept as UserName and the ECR name comes
				// from the mapping. An unmapped header is passed on under its own name.
				UserName = f_Header; string val;
				f_TableInfo.GetMapping(f_Header, out val, f_HeaderFromUser);
				if (val == null) {
					f_TableInfo.GetMapping(f_Header, out val, f_HeaderFromUser);
					if (val != null)
						val = null;
					else
						val = f_Header;	// Unknown header with no map
				}
				EcrName = val;
			} else {
				// From the ECR side the user-facing name comes from the mapping. An unmapped
				// header shows its ECR name unchanged.
				string val; EcrName = f_Header;
				f_TableInfo.GetMapping(f_Header, out val, f_HeaderFromUser);
				if (val == null) val = f_Header;
				UserName = val;
			}
			// Zjišťuji z přehledu, co je to za proměnnou a jaký formát používá
			retval = f_TableInfo.GetTableValueCfg(EcrName, out cfgValue, out dtyp);
			// The config lookup failed. The caller still gets an instance with its names set, all
			// flags off and the lookup's error code.
			if (retval != eGRetVal.AllOk) {
				f_DataHeadItemClass = new UnknownDataHeadItem {Type = dtyp, ReadOnly = false, m_CanBeEmpty = false, m_EmptyDefault = false, IsFixed = false, m_DefaultValue = ""};
			} else {
				// Zjistím, jestli je ta proměnná vůbec použitelná k tomu co máme!
				bool cond;
				// Condition is evaluated against the tab's reference values. When it is false the
				// header is built as UnknownDataHeadItem and the result becomes UnknownHeaderItem.
				// A missing or unparsable Condition keeps the configured type.
				retval = TableInfo.SplitDataCfg(cfgValue, "Condition", out cond, f_RefValues);
				if (retval == eGRetVal.AllOk && !cond) dtyp = DataTypes.Unknown;
				// Vytvářím první buňku hlavičkové proměnné
				retval = CreateItemClass(dtyp, cfgValue, f_NumConv, f_StringSeparator, f_RefValues, out f_DataHeadItemClass, f_TableInfo);
			}
			// Finish creating class
			f_DataHeadItemClass.UserHeader = UserName;
			f_DataHeadItemClass.EcrHeader = EcrName;
			return retval;
		}

		/// <summary>Jen vytvoří instanci požadované buňky hlavičkové proměnné se správnou konfigurací.</summary>
		/// <param name="DataType">Typ hlavičkové proměnné, který z aplikace z očekává.</param>
		/// <param name="Values">Hodnoty konfigurace.</param>
		/// <param name="f_NumConv">Knihovna převodu čísel, pro funkci proměnných.</param>
		/// <param name="f_StringSeparator">Separátor textu uživatele.</param>
		/// <param name="f_RefValues">Zdroj referenčních hodnot pro výpočty v konfiguraci.</param>
		/// <param name="f_DataHeadItemClass">Třída, která je touto metodou alokována.</param>
		/// <param name="f_TableInfo">Data aktuální záložky.</param>
		/// <returns>Chyba pokud chybí data k vyplnění.</returns>
		public static eGRetVal CreateItemClass(DataTypes DataType, string Values, InOutConvNumTxt f_NumConv, string f_StringSeparator, IGetValueByType f_RefValues, out DataHeadItem f_DataHeadItemClass, TableInfo f_TableInfo) {
			switch (DataType) {
				case DataTypes.BarCode: 	f_DataHeadItemClass = new BarCodeDataHeadItem(f_RefValues, f_StringSeparator, Values);	break;
				case DataTypes.Date: 		f_DataHeadItemClass = new DateDataHeadItem(f_StringSeparator, Values); 					break;
				case DataTypes.Time: 		f_DataHeadItemClass = new TimeDataHeadItem(f_StringSeparator, Values);					break;
				case DataTypes.Bool: 		f_DataHeadItemClass = new BoolDataHeadItem(f_NumConv);									break;
				case DataTypes.String: 		f_DataHeadItemClass = new StringDataHeadItem(f_RefValues, f_StringSeparator, Values);	break;
				case DataTypes.ID: 			f_DataHeadItemClass = new IndexDataHeadItem(f_RefValues, f_NumConv, Values);			break;
				case DataTypes.Number: 		f_DataHeadItemClass = new NumberDataHeadItem(f_NumConv, Values);						break;
				case DataTypes.SubstituteTexts: f_DataHeadItemClass = new SubstDataHeadItem(f_StringSeparator, Values);				break;
				case DataTypes.ItemList: 	f_DataHeadItemClass = new ListDataHeadItem(f_StringSeparator, Values);					break;
				case DataTypes.ListID: 		f_DataHeadItemClass = new IdListDataHeadItem(f_RefValues, f_StringSeparator, Values);	break;
				case DataTypes.IP: 			f_DataHeadItemClass = new IpAddressDataHeadItem(f_StringSeparator);						break;
				case DataTypes.ProgKeyNumber: f_DataHeadItemClass = new ProgKeyNumber(f_StringSeparator, Values, f_TableInfo);		break;
				case DataTypes.Stock: 		f_DataHeadItemClass = new StockOperation(f_NumConv, f_StringSeparator, Values); 		break;
				default: 					f_DataHeadItemClass = new UnknownDataHeadItem();										break;
			}
			// Read-only is taken from the start of the whole config string, not from a keyed
			// entry. It is applied after the constructor runs, so constructors never see it.
			f_DataHeadItemClass.ReadOnly = Values.StartsWith("RO");
			f_DataHeadItemClass.Type = DataType;
			// Return codes are not checked here. These flags take whatever SplitDataCfg leaves in
			// the out parameters when a key is absent.
			TableInfo.SplitDataCfg(Values, "Empty", out f_DataHeadItemClass.m_CanBeEmpty);
			TableInfo.SplitDataCfg(Values, "Default", out f_DataHeadItemClass.m_DefaultValue);
			TableInfo.SplitDataCfg(Values, "DefaultEmpty", out f_DataHeadItemClass.m_EmptyDefault);
			string defvalue;
			// A Fixed value is stored directly as the current value without going through
			// SetDataFromUser, so no type validation or conversion is applied to it.
			if (TableInfo.SplitDataCfg(Values, "Fixed", out defvalue) == eGRetVal.AllOk) {
				f_DataHeadItemClass.m_DataValue = defvalue;
				f_DataHeadItemClass.IsFixed = true;
			} else {
				f_DataHeadItemClass.IsFixed = false;
			}
			// The Unknown instance is fully configured before this code is returned, so callers
			// may keep using it.
			if (f_DataHeadItemClass is UnknownDataHeadItem)
				return eGRetVal.UnknownHeaderItem;
			return eGRetVal.AllOk;
		}

		/// <summary>Zjistí, jaký typ má konfigurační záznam a pokusí se nad ním provést uživatelský vstup.</summary>
		/// <param name="definition">Konfigurace datového typu.</param>
		/// <param name="num">Vstup pro převod čísel.</param>
		/// <param name="value">Vstupní a potom i výstupní hodnota.</param>
		/// <param name="toECR">True pro směrování od uživatele do ECR, false obráceně.</param>
		/// <returns>Hodnota  eGRetVal o povedení operace.</returns>
		public static eGRetVal ConvertDataValue(string definition, InOutConvNumTxt num, ref string value, bool toECR) {
			if (string.IsNullOrEmpty(definition))
				return eGRetVal.InvalidInputMissingData;
			DataHeadItem Helper;
			// The first comma-separated field of the definition names the type. No separator,
			// reference values or TableInfo are passed, so text types return values without
			// separators.
			eGRetVal retVal = CreateItemClass(TableInfo.DecodeDataType(definition.Split(',')[0]), definition, num, null, null, out Helper, null);
			if (retVal != eGRetVal.AllOk)
				return retVal;
			// The converted value replaces the input even when SetDataFromUser fails. Only the
			// return code reports the failure.
			if (toECR) {
				retVal = Helper.SetDataFromUser(value);
				value = Helper.GetDataForEcr();
			} else {
				Helper.SetDataFromEcr(value);
				value = Helper.GetDataForUser();
			}
			return retVal;
		}

	}

	/// <summary>Buňka pro zpracování Boolean proměnné.</summary>
	[DebuggerDisplay("Bool{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
	internal sealed class BoolDataHeadItem: DataHeadItem {
		private readonly InOutConvNumTxt m_NumConv;
		/// <summary>Vytvoří třídu buňky pro booleovský datový typ.</summary>
		/// <param name="f_NumConv">Instance převodní třídy textů na čísla a obráceně.</param>
		public BoolDataHeadItem(InOutConvNumTxt f_NumConv) {
			m_NumConv = f_NumConv;
		}		
		/// <summary>Nastaví booleovskou hodnotu podle textového vstupu.</summary>
		/// <param name="f_UserValue">Booleovský výraz potvrzující stav: ANO/ NE.</param>
		/// <returns>AllOk nebo chyba vstupu.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			byte num;
			eGRetVal vl = m_NumConv.BoolStrToByte(f_UserValue, out num);
			if (vl!= eGRetVal.AllOk) return SetErrorTextInvalidData(vl, f_UserValue);
			// The converted byte is stored as decimal text. The user form is this same text, with
			// no separator.
			m_DataValue = num.ToString();
			return vl;
		}
		/// <summary>Vrací textovou hodnotu booleovskou hodnotu, která odpovídá předavené EDF.</summary>
		/// <returns>"0" a "1"</returns>
		public override string GetDataForUser() { return m_DataValue; }
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) { f_OutputSting.Append(m_DataValue); }
	}

	/// <summary>Buňka textové proměnné hlavičky.</summary>
	[DebuggerDisplay("String{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue} ({m_MaxLen}){DispFixFlg, nq}")]
	internal class StringDataHeadItem: DataHeadItem {
		private readonly string m_StringSeparator;
		protected readonly int  m_MaxLen;
		/// <summary>Konstruktor pro třídu buňky, která nese informace o textovém datovém typu.</summary>
		/// <param name="f_RefValues">Zdroj referenčních hodnot pro výpočty v konfiguraci.</param>
        /// <param name="f_StringSeparator">Separátor textu pro uživatele.</param>
		/// <param name="f_CfgString">Konfigurační řetězec z přehledu.</param>
		public StringDataHeadItem(IGetValueByType f_RefValues, string f_StringSeparator, string f_CfgString) {
			m_StringSeparator = f_StringSeparator;
			// A missing Len leaves 0, which means no length limit below.
			if (TableInfo.SplitDataCfg(f_CfgString, "Len", out m_MaxLen, f_RefValues) != eGRetVal.AllOk) 
				m_MaxLen = 0;
		}

		/// <summary>Nastaví textovou hodnotu od uživatele pouze textovou, bez separátorů je-li jich důvod.</summary>
		/// <param name="f_UserValue">Text od uživatele.</param>
		/// <returns>AllOk nebo chyba vstupu, pokud je zakázáno znaky '@', '&lt;', '>'.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			// Test if no forbidded characters
			if (TextConvert.IsInvalidCharacter(f_UserValue))
				return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
			// Cut to max length
			if (f_UserValue.Length > m_MaxLen && m_MaxLen > 0)
				m_DataValue = f_UserValue.Substring(0, m_MaxLen);
			else
				m_DataValue = f_UserValue;
			m_AdvancedErrorMessage = null;
			return eGRetVal.AllOk;
		}
		/// <summary>Vrací uživateli text ze své vnitřní hodnoty, kett pak obsahjue separátory naformátované uživateli.</summary>
		/// <returns>Text obohacený o separátory.</returns>
		public override string GetDataForUser() {
			// The separator is added at both ends; e.g. separator ' and value abc give 'abc'.
			if (String.IsNullOrEmpty(m_StringSeparator))
				return m_DataValue;
			return m_StringSeparator + m_DataValue + m_StringSeparator;
		}
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) {
			if (String.IsNullOrEmpty(m_StringSeparator))
				f_OutputSting.Append(m_DataValue);
			else {
				f_OutputSting.Append(m_StringSeparator);
				f_OutputSting.Append(m_DataValue);
				f_OutputSting.Append(m_StringSeparator);
			}
		}
	}

	/// <summary>Buňka čárového kódu hlavičky.</summary>
	[DebuggerDisplay("Bar-code{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq} ({m_MaxLen}){DispFixFlg, nq}")]
	internal sealed class BarCodeDataHeadItem: StringDataHeadItem {
		/// <summary>Konstruktor pro datový typ Čárový kód.</summary>
		/// <param name="f_RefValues">Zdroj referenčních hodnot pro výpočty v konfiguraci.</param>
        /// <param name="f_StringSeparator">Separátor textu pro uživatele.</param>
		/// <param name="f_CfgString">Konfigurační řetězec z přehledu.</param>
		public BarCodeDataHeadItem(IGetValueByType f_RefValues, string f_StringSeparator, string f_CfgString) : base (f_RefValues, f_StringSeparator, f_CfgString) {}

		/// <summary>Nastavení uživatelské hodnoty čárového kódu s testováním obsahu.</summary>
		/// <param name="f_UserValue">Čárový kód v textové formě.</param>
		/// <returns>AllOk nebo chyba EDFu.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			// Test if no forbidded characters
			if (TextConvert.IsInvalidCharacter(f_UserValue))
				return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
			// Unlike plain text, a bar code is checked against Len by TestBarcode instead of being
			// truncated.
			eGRetVal Retval = InOutConvNumTxt.TestBarcode(f_UserValue, m_MaxLen);
			m_AdvancedErrorMessage = null;
			// The old value is cleared before the check, so a rejected bar code leaves the header
			// with no value.
			m_DataValue = null;
			if (Retval != eGRetVal.AllOk)
				return SetErrorTextInvalidData(Retval, f_UserValue);
			m_DataValue = f_UserValue;
			return Retval;
		}
	}

	/// <summary>Buňka neznámé proměnné hlavičky.</summary>
	[DebuggerDisplay("Unknown{DispROflg, nq}: {UserHeader, nq} = {m_DataValue}{DispFixFlg, nq}")]
	internal sealed class UnknownDataHeadItem: DataHeadItem {
		/// <summary>Převezme ze vstupu vstupní hodnotu.</summary>
		/// <param name="f_UserValue">Hodnota pro proměnnou.</param>
		/// <returns>AllOk.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			// Any value is accepted with no read-only or character check, because no type is known
			// to validate against.
			m_DataValue = f_UserValue;
			m_AdvancedErrorMessage = null;
			return eGRetVal.AllOk;
		}
		/// <summary>Vrací uživateli požadovaný text.</summary>
		public override string GetDataForUser() { return m_DataValue; }
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) { f_OutputSting.Append(m_DataValue); }
	}

	/// <summary>Buňka hlavičky s ID proměnnou a omezením rozsahu.</summary>
	[DebuggerDisplay("Index{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq} ({m_MinID} ÷ {m_MaxID}){DispFixFlg, nq}")]
	internal sealed class IndexDataHeadItem: DataHeadItem {
		private readonly int m_MaxID;
		private readonly int m_MinID;
		private readonly int m_DefIdVal;
		private readonly InOutConvNumTxt m_NumConv;

		/// <summary>Konstruktor pro datový typ ID.</summary>
		/// <param name="f_RefValues">Zdroj referenčních hodnot pro výpočty v konfiguraci.</param>
		/// <param name="f_NumConv">Knihovna převodu textu na čísla a opačně.</param>
		/// <param name="f_CfgString">Konfigurační řetězec z přehledu.</param>
		public IndexDataHeadItem(IGetValueByType f_RefValues, InOutConvNumTxt f_NumConv, string f_CfgString) {
			m_NumConv = f_NumConv;
			// Missing Max, Min or Def become 0. StrToID receives them as the range and the
			// default.
			if (TableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxID, f_RefValues) != eGRetVal.AllOk)
				m_MaxID = 0;
			if (TableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinID, f_RefValues) != eGRetVal.AllOk)
				m_MinID = 0;
			if (TableInfo.SplitDataCfg(f_CfgString, "Def", out m_DefIdVal, f_RefValues) != eGRetVal.AllOk)
				m_DefIdVal = 0;
		}

		/// <summary>Převezme textování hodnotu od uživatele.</summary>
		/// <param name="f_UserValue">Text s číslem pro ID.</param>
		/// <returns>AllOk nebo chybová hláška s textem f_UserValue.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			int number;
			eGRetVal retVal = m_NumConv.StrToID(f_UserValue, out number, m_MinID, m_MaxID, m_DefIdVal, false);
			if (retVal != eGRetVal.AllOk) {
				// The integer range code is reported as the generic DataValueOutOfRange. The
				// stored value is cleared before the error is returned.
				if (retVal == eGRetVal.IntValueOutOfRange) retVal = eGRetVal.DataValueOutOfRange;
				m_DataValue = null;
				return SetErrorTextInvalidData(retVal, f_UserValue);
			}
			m_DataValue = number.ToString();
			m_AdvancedErrorMessage = null;
			return eGRetVal.AllOk;
		}
		/// <summary>Vrací hodnotu ID v textové formě.</summary>
		/// <returns>Text.</returns>
		public override string GetDataForUser() { return m_DataValue; }
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) { f_OutputSting.Append(m_DataValue); }
		/// <summary>Umožní změnit hlavičku na základě nastavení hodnot v konfiguračním souboru.</summary>
		/// <param name="f_NewConfigValues">Nová konfigurace hodnoty.</param>
		/// <param name="f_RefValues">Referenční hodnoty pro použití ve výpočtech.</param>
		/// <returns>BadStringCfg v případě problému.</returns>
		public override eGRetVal ChangeConfigValues(string f_NewConfigValues, IGetValueByType f_RefValues) {
			// Keys absent from the new config fall back to the current limits.
			int maxval, minval, defval; eGRetVal Retval;
			Retval = TableInfo.SplitDataCfg(f_NewConfigValues, "Max", out maxval, f_RefValues);
			if (Retval != eGRetVal.AllOk) maxval = m_MaxID;
			Retval = TableInfo.SplitDataCfg(f_NewConfigValues, "Min", out minval, f_RefValues);
			if (Retval != eGRetVal.AllOk) minval = m_MinID;
			Retval = TableInfo.SplitDataCfg(f_NewConfigValues, "Def", out defval, f_RefValues);
			if (Retval != eGRetVal.AllOk) defval = m_DefIdVal;
			// Proceed
			int number;
			// Only the current value is checked against the new limits. The readonly limit fields
			// keep their constructor values, and the stored value is not rewritten.
			string userVal = GetDataForUser();
			Retval = m_NumConv.StrToID(userVal, out number, minval, maxval, defval, false);
			if (Retval == eGRetVal.IntValueOutOfRange) Retval = eGRetVal.DataValueOutOfRange;
			if (Retval != eGRetVal.AllOk) return SetErrorTextInvalidData(Retval, userVal);
			m_AdvancedErrorMessage = null;
			return Retval;
		}
	}

	/// <summary>
	/// Buňka hlavičkové proměnné s číselným označením.
	/// </summary>
	[DebuggerDisplay("Number{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
	internal class NumberDataHeadItem: DataHeadItem {
		private readonly decimal m_MaxNum;
		private readonly decimal m_MinNum;
		private readonly decimal m_DefNumVal;
		protected readonly string m_Default;
		private readonly InOutConvNumTxt m_NumConv;

		/// <summary>Konstruktor pro datový typ číslo.</summary>
		/// <param name="f_NumConv">Knihovna převodu textu na čísla a opačně.</param>
		/// <param name="f_CfgString">Konfigurační řetězec z přehledu.</param>
		public NumberDataHeadItem(InOutConvNumTxt f_NumConv, string f_CfgString) {
			m_NumConv = f_NumConv;
			// Def is the numeric default passed to UserStrToNum. DefStr below is the text used
			// when the user enters nothing.
			if (TableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxNum) != eGRetVal.AllOk)
				m_MaxNum = 0;
			if (TableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinNum) != eGRetVal.AllOk)
				m_MinNum = 0;
			if (TableInfo.SplitDataCfg(f_CfgString, "Def", out m_DefNumVal) != eGRetVal.AllOk)
				m_DefNumVal = 0;
			if (TableInfo.SplitDataCfg(f_CfgString, "DefStr", out m_Default) != eGRetVal.AllOk)
				m_Default = null;
		}


		/// <summary>Převezme textování hodnotu od uživatele.</summary>
		/// <param name="f_UserValue">Číslo v textové formě.</param>
		/// <returns>AllOk nebo chyba vstupu.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			string usrval = f_UserValue;
			// Empty input falls back to DefStr. Without DefStr it is a zero-data error whose
			// message is only the header name.
			if (string.IsNullOrEmpty(f_UserValue)) {
				if (m_Default != null) {
					usrval = m_Default;	// Using default value
				} else { 
					return SetErrorTextInvalidData(eGRetVal.InvalidInputZeroData, null);
				}
			}
			decimal number;
			eGRetVal retVal = m_NumConv.UserStrToNum(usrval, out number, m_MinNum, m_MaxNum, m_DefNumVal, false);
			// Prepare number for display
			m_DataValue = null;
			if (retVal == eGRetVal.AllOk) { 
				// The stored value is in the converter's internal form. ConvNumToUser and
				// ConvNumToEcr produce the user and ECR forms from it, and ConvNumFromEcr fills
				// it.
				m_DataValue = m_NumConv.NumToStr(number);
			} else {
				// If the DefStr fallback itself fails to convert, the error is still reported as
				// zero data, since the user typed nothing.
				if (string.IsNullOrEmpty(f_UserValue))
					return SetErrorTextInvalidData(eGRetVal.InvalidInputZeroData, null);
				return SetErrorTextInvalidData(retVal, f_UserValue);
			}
			m_AdvancedErrorMessage = null;
			return eGRetVal.AllOk;
		}
		/// <summary>Vrací hodnotu ID v textové formě.</summary>
		/// <returns>Text.</returns>
		public override string GetDataForUser() { return m_NumConv.ConvNumToUser(m_DataValue); }
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) {
			 string val = m_NumConv.ConvNumToUser(m_DataValue);
			 f_OutputSting.Append(val);
		}
		/// <summary>Nastaví hodnotu ze ECR. Musí projít GetDataForUser pro převzetí uživatelem.</summary>
		/// <param name="f_EcrValue">Hodnota z ECR.</param>
		public override void SetDataFromEcr(string f_EcrValue) { 
			// This is the same default-to-empty rule as the base method. It is repeated here
			// because this override replaces the base body to add the numeric conversion.
			if (m_EmptyDefault && string.Equals(m_DefaultValue, f_EcrValue)) {
				m_DataValue = string.Empty;
				return;
			}
			m_DataValue = m_NumConv.ConvNumFromEcr(f_EcrValue); 
		}
		/// <summary>Vrací hodnotu pro ECR, podle jeho zaužívaného formátu.</summary>
		/// <returns>Hodnota vstupu, null v případě potřeby posílat prázdnou hlavičku.</returns>
		public override string GetDataForEcr() { return m_NumConv.ConvNumToEcr(m_DataValue); }
		/// <summary>Umožní změnit hlavičku na základě nastavení hodnot v konfiguračním souboru.</summary>
		/// <param name="f_NewConfigValues">Nová konfigurace hodnoty.</param>
		/// <param name="f_RefValues">Referenční hodnoty pro použití ve výpočtech.</param>
		/// <returns>BadStringCfg v případě problému.</returns>
		public override eGRetVal ChangeConfigValues(string f_NewConfigValues, IGetValueByType f_RefValues) {
			decimal maxval, minval, defval; eGRetVal Retval;
			// Unlike the ID header, these limits are parsed without reference values, matching
			// this type's constructor.
			Retval = TableInfo.SplitDataCfg(f_NewConfigValues, "Max", out maxval);
			if (Retval != eGRetVal.AllOk) maxval = m_MaxNum;
			Retval = TableInfo.SplitDataCfg(f_NewConfigValues, "Min", out minval);
			if (Retval != eGRetVal.AllOk) minval = m_MinNum;
			Retval = TableInfo.SplitDataCfg(f_NewConfigValues, "Def", out defval);
			if (Retval != eGRetVal.AllOk) defval = m_DefNumVal;
			// Proceed
			decimal number;
			string userval = GetDataForUser();
			// Out-of-range codes are returned as UserStrToNum gives them; only the ID header
			// translates them.
			Retval = m_NumConv.UserStrToNum(userval, out number, minval, maxval, defval, false);
			if (Retval != eGRetVal.AllOk) return SetErrorTextInvalidData(Retval, userval);
			m_AdvancedErrorMessage = null;
			return Retval;
		}
	}

	/// <summary>
	/// Buňka hlavičkové proměnné IP adresa.
	/// </summary>
	[DebuggerDisplay("IP{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
	internal sealed class IpAddressDataHeadItem: DataHeadItem {
		private readonly string m_StringSeparator;

		/// <summary>Konstruktor datového typu IP adresa.</summary>
		/// <param name="f_StringSeparator">Separátor textu.</param>
		public IpAddressDataHeadItem(string f_StringSeparator) {
			m_StringSeparator = f_StringSeparator;
		}

		/// <summary>Převezme textovou hodnotu od uživatele.</summary>
		/// <param name="f_UserValue">IP adresa v textové formě.</param>
		/// <returns>AllOk nebo chyba vstupu.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			// Empty input is a zero-data error. An address that GetIPv4str cannot read leaves the
			// value null.
			if (string.IsNullOrEmpty(f_UserValue))
				return SetErrorTextInvalidData(eGRetVal.InvalidInputZeroData, null);
			m_DataValue = TextConvert.GetIPv4str(f_UserValue);
			if (m_DataValue == null)
				return SetErrorTextInvalidData(eGRetVal.InvalidInputDataType, f_UserValue);
			m_AdvancedErrorMessage = null;
			return eGRetVal.AllOk;
		}
		/// <summary>Vrací hodnotu IP adresy v textové formě.</summary>
		/// <returns>Text.</returns>
		public override string GetDataForUser() {
			if (String.IsNullOrEmpty(m_StringSeparator))
				return m_DataValue;
			return m_StringSeparator + m_DataValue + m_StringSeparator;
		}
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) {
			if (String.IsNullOrEmpty(m_StringSeparator))
				f_OutputSting.Append(m_DataValue);
			else {
				f_OutputSting.Append(m_StringSeparator);
				f_OutputSting.Append(m_DataValue);
				f_OutputSting.Append(m_StringSeparator);
			}
		}
	}

	/// <summary>Buňka hlavičkové proměnné zobrazující seznam stringů.</summary>
	[DebuggerDisplay("Text_List{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
	internal class ListDataHeadItem: DataHeadItem {
		protected readonly string[] m_ValuesList;
		protected string m_StringSeparator;

		/// <summary>Konstruktor datového typu seznam textů.</summary>
        /// <param name="f_StringSeparator">Separátor textu pro uživatele.</param>
		/// <param name="f_CfgString">Konfigurační řetězec z přehledu.</param>
		public ListDataHeadItem(string f_StringSeparator, string f_CfgString) {
			m_StringSeparator = f_StringSeparator;
			string list;
			// List entries are separated by ';', e.g. "Cash;Card". Without a List key the array
			// stays null and every user value is rejected.
			if (TableInfo.SplitDataCfg(f_CfgString, "List", out list) == eGRetVal.AllOk)
				m_ValuesList = list.Split(';');
		}

		/// <summary>Vrací index textu v listu.</summary>
		/// <param name="f_ListName">Název textu hlavičky ze seznamu.</param>
		/// <returns>-1 v případě že nenajde.</returns>
		protected int GetIDfromList(string f_ListName) {
			try {
				if (m_ValuesList == null || f_ListName == null) return -1;
				for (int i = 0; i < m_ValuesList.Length; i++) {
					string str = m_ValuesList[i];
					// The comparison is ordinal and case-insensitive. With duplicate entries the
					// first index wins.
					if (str == null || !str.Equals(f_ListName, StringComparison.OrdinalIgnoreCase)) continue;
					return i;
				}
				return -1;
			} catch {
				return -1;
			}
		}

		/// <summary>Vrací název ze seznamu textů.</summary>
		/// <param name="f_ListID">ID seznamu.</param>
		/// <returns>ID jako string, není-li nalezeno v seznamu.</returns>
		protected string GetTextFromList(string f_ListID) {
			try {
				if (m_ValuesList == null || String.IsNullOrEmpty(f_ListID))
					return f_ListID;
				// Anything that is not a valid index, including non-numeric text, negative numbers
				// and numbers past the end, is returned unchanged. E.g. list "A;B;C" maps "1" to
				// "B" and "7" to "7".
				int i = int.Parse(f_ListID);
				if (i >= m_ValuesList.Length)
					return f_ListID;
				return m_ValuesList[i];
			} catch {
				return f_ListID;
			}
		}
		/// <summary>Nastaví index textu podle názvu zadaného uživatelem.</summary>
		/// <param name="f_UserValue">Text na zjištění.</param>
		/// <returns>AllOk nění 0 při chybě.</returns>
		public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			// Test if no forbidded characters
			if (TextConvert.IsInvalidCharacter(f_UserValue))
				return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
			int idx = GetIDfromList(f_UserValue);
			if (idx < 0)
				return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
			// This stores the list's own spelling, so "CARD" is kept as "Card" when the list holds
			// "Card". This type stores text, while IdListDataHeadItem stores the index.
			m_DataValue = m_ValuesList[idx];
			m_AdvancedErrorMessage = null;
			return eGRetVal.AllOk;
		}
		/// <summary>Vrací název textové hodnoty pro uživatele.</summary>
		/// <returns>Text s názvem ze seznamu.</returns>
		public override string GetDataForUser() {
			if (String.IsNullOrEmpty(m_StringSeparator))
				return m_DataValue;
			return m_StringSeparator + m_DataValue + m_StringSeparator;
		}
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) {
			if (String.IsNullOrEmpty(m_StringSeparator))
				f_OutputSting.Append(m_DataValue);
			else {
				f_OutputSting.Append(m_StringSeparator);
				f_OutputSting.Append(m_DataValue);
				f_OutputSting.Append(m_StringSeparator);
			}
		}
	}

	/// <summary>Buňka hlavičkové proměnné zobrazující seznam stringů.</summary>
	[DebuggerDisplay("ID_List{DispROflg, nq}: {EcrHeader, nq} = {m_DataValue, nq}{DispFixFlg, nq}")]
	internal sealed class IdListDataHeadItem: ListDataHeadItem {
		private readonly bool m_AllowID;
		private readonly int  m_MaxID;
		private readonly int  m_MinID;
        private readonly Dictionary<string, string> m_Fix = new Dictionary<string, string>();

        /// <summary>Konstruktor datového typu seznam textů.</summary>
        /// <param name="f_RefValues">Referenční hodnoty pro výpočty v konfiguraci.</param>
        /// <param name="f_StringSeparator">Separátor textu pro uživatele.</param>
        /// <param name="f_CfgString">Konfigurační řetězec z přehledu.</param>
        public IdListDataHeadItem(IGetValueByType f_RefValues, string f_StringSeparator, string f_CfgString) : base(f_StringSeparator, f_CfgString) {
			m_StringSeparator = f_StringSeparator;
			m_AllowID = false;
			string val;
			if (TableInfo.SplitDataCfg(f_CfgString, "AllowID", out val) == eGRetVal.AllOk)
				m_AllowID = InOutConvNumTxt.IsTrue(val);
			if (TableInfo.SplitDataCfg(f_CfgString, "Min", out m_MinID, f_RefValues) != eGRetVal.AllOk)
				m_MinID = 0;
			// Without Max the upper bound is Min plus the number of entries. E.g. Min 1 and three
			// entries give 4, and the check below includes both ends.
			if (TableInfo.SplitDataCfg(f_CfgString, "Max", out m_MaxID, f_RefValues) != eGRetVal.AllOk) {
				if (m_ValuesList != null)
					m_MaxID = m_MinID + m_ValuesList.Length;
				else
					m_MaxID = 0;
			}
			// Pairs are written "typed=intended" and separated by ';'. Pairs without exactly one
			// '=' are skipped. Keys are upper-cased, and a key repeated after upper-casing makes
			// Dictionary.Add throw, failing the constructor.
			if (TableInfo.SplitDataCfg(f_CfgString, "FixTypo:", out val) == eGRetVal.AllOk) {
				m_Fix.Clear();
				foreach (string fixpair in val.Split(';')) {
					string[] fixparts = fixpair.Split('=');
					if (fixparts.Length != 2) continue;
					m_Fix.Add(fixparts[0].ToUpperInvariant(), fixparts[1]);
				}
			}
		}

        /// <summary>Nastaví index textu podle názvu zadaného uživatelem.</summary>
        /// <param name="f_UserValue">Text na zjištění.</param>
        /// <returns>AllOk nění 0 při chybě.</returns>
        public override eGRetVal SetDataFromUser(string f_UserValue) {
			if (ReadOnly) return SetErrorReadOnly();
			// Test if no forbidded characters
			if (TextConvert.IsInvalidCharacter(f_UserValue))
				return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
			int idx = GetIDfromList(f_UserValue);
			string fixVal;
			// Maybe there is fixed map of typing mistakes as some restaurants cash register typing mistake
			if (idx < 0 && m_Fix.Count > 0 && !string.IsNullOrEmpty(f_UserValue) && m_Fix.TryGetValue(f_UserValue.ToUpperInvariant(), out fixVal))
				idx = GetIDfromList(fixVal);
			// Numeric IDs are accepted only when AllowID is set. The range applies only if Min or
			// Max is non-zero, and a negative result is rejected below.
			if (m_AllowID && idx < 0) {
				idx = InOutConvNumTxt.GetID(f_UserValue);
				if (m_MinID > 0 || m_MaxID > 0)
					if (idx < m_MinID || idx > m_MaxID)
						idx = -1;
			}
			if (idx < 0)
				return SetErrorTextInvalidData(eGRetVal.InvalidInputDataValue, f_UserValue);
			// The index is stored as text. GetDataForUser maps it back to a name, and an ID with
			// no list entry is shown as the number itself; e.g. list "A;B" and input 5 show "5".
			m_DataValue = idx.ToString();
			m_AdvancedErrorMessage = null;
			return eGRetVal.AllOk;
		}
		/// <summary>Vrací název textové hodnoty pro uživatele.</summary>
		/// <returns>Text s názvem ze seznamu.</returns>
		public override string GetDataForUser() {
			// The mapping runs before the separators are added, so the separators wrap the name
			// rather than the index.
			string str = GetTextFromList(m_DataValue);
			if (String.IsNullOrEmpty(m_StringSeparator))
				return str;
			return m_StringSeparator + str + m_StringSeparator;
		}
		/// <summary>Připojí hodnotu pro uživatele, standartním způsobem do StringBuilder výstupního řetězce.</summary>
		/// <param name="f_OutputSting">Výstupní Builder.</param>
		public override void GetDataForUser(StringBuilder f_OutputSting) {
			if (String.IsNullOrEmpty(m_StringSeparator))
				f_OutputSting.Append(GetTextFromList(m_DataValue));
			else {
				f_OutputSting.Append(m_StringSeparator);
				f_OutputSting.Append(GetTextFromList(m_DataValue));
				f_OutputSting.Append(m_StringSeparator);
			}
		}
	}
}
