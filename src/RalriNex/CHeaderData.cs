/*
 * Holds one record as an ordered array of typed items, built from a header list, and converts the
 * record's values between the user's text format and the internal tab-separated form. OpenTable
 * must run first: it stores the table info, chooses CSV, RAW or XML output and reads the XML
 * settings, and SetNewHeader or SetUserHeader then creates one item per header name. Input flows
 * from a user or internal string, split and unquoted, into the items in order. Output joins the
 * items back with the user or internal separator, or renders them as XML in one of four layouts.
 * Errors go back as eGRetVal codes, and, when a callback was given, as extra text through it.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;


namespace Telbetec.RalriNex {
	//============================================================================================
	/// <summary>
	/// Представление следующего типа данных:
	///   <myTable>
	///     <myItem .... />
	///     <myItem .... />   - набор объектов (элементов, item), где каждый содержит
	///     <myItem .... />      либо один значение (<a value=123 />), 
	///   </myTable>             либо набор значений - имя <b value = 123 />
	///                            , где name - имя элемента 
	///   Это могут быть данные с соответствующими разделителями (например: 123;345)
	/// --------------------------------------------------------
	/// Взаимодействия с плагином: 
	///		Все входные данные приходят сначало из приложения через функцию Set... (ecr2plugin) в формате EDF (,) - GetCoreData
	///		Все выходные данные отправляют сначало в задданном формате (например, как файл в формате USER-данные)
	///		------
	///		В задании данных из приложения предварительно удаляется разделитель (обычно \t) и удаляется строковый разделитель (при его наличии)
	///		Для вывода данных в нужном формате (EDF или USERDATA) добавляется необходимый разделитель из ..USERSEPARATOR
	///		
	/// Каждый из значений принадлежит классам, разного типа
	/// Дополнительно хранятся данные (последняя строчка) для типов - csv и beef
	///     Данные здесь храняться аналогично хранению в файле базы (формат Csv или Beef (для баркодов)
	///		Для типа XML может быть два типа формата - XMLold, XMLnew
	///			XMLold - файл хранится в виде заголовка (базовые иммена) и добавляем данные с usersep; Данные перед выводом конвертируются в XML
	///			XMLnew - файл хранится в виде реальных данных;  конвертация данных в формат csv; Данные перед выводом конвертируются в XML
	///			
	///		Для каждого вида формата (csv,beef,xml) - правильно выводятся данные (для записи в файл базы данных)
	///		Для Checkrecord данные выводятся через внетреннее представление (Csv формат internalData) - для надёжности
	///	
	///	В дополнении: 
	///		Данные приходят и у выводятся в различном формате (в зависимости от устопки usersep из orderfile)
	/// </summary>
	[DebuggerTypeProxy(typeof(CHeaderData.CHeaderDataDebuger))]
	[DebuggerDisplay("CHeaderData: {(m_Items == null) ? 0 : m_Items.Length}")]
	sealed internal class CHeaderData {
		/// <summary>
		/// Callback for reporting an error code with added text; SetAdvancedErrorText passes the
		/// code through unchanged, so callers can return its result directly.
		/// </summary>
		public delegate eGRetVal	SetLastErrorAddText(eGRetVal f_Error, string f_AddDescription);

		//------------------
		private enum eDataMode {
			/// <summary>
			/// Picked by OpenTable from the format string "csv", "raw" or "xml"; it decides only
			/// how GetDataForUser renders the record.
			/// </summary>
			CSV	= 0,
			RAW	= 1,
			XML	= 2
		}
		/// <summary>
		/// XML layout picked from the table property XMLtype: attributes with or without a record
		/// id, one child element per item, or a layout taken from a per-record template in the
		/// table properties.
		/// </summary>
		private enum eXML_DataMode {
			Items			= 0,
			AtributesNoID	= 1,
			AtributesWithID	= 2,
			DataDefined		= 3
		}
		//------------------

		private char	m_UserItemSeparator	= '\t';
		/// <summary>
		/// Internal separator used for ECR strings and headers; no setter changes it, and the copy
		/// constructor copies it.
		/// </summary>
		private char	m_EcrItemSeparator	= '\t';
		/// <summary>
		/// Quote character for user input; (char)0 means none, and then SplitUserInput does no
		/// quote handling.
		/// </summary>
		private char	m_StringSeparator;

		/// <summary>
		/// Set by OpenTable; SetNewHeader and the DataDefined XML layout read it, so they need
		/// OpenTable to have run first.
		/// </summary>
		private CTableInfo	m_TableInfo;
		private IIOConvNumTxt	m_Num;


		/// <summary>
		/// Stays XML until OpenTable stores the mode it parsed.
		/// </summary>
		private eDataMode		m_DataMode			= eDataMode.XML;
		private eXML_DataMode	m_CurrentXMLmode	= eXML_DataMode.AtributesWithID;
		/// <summary>
		/// When true, values move through the items' EDF/ECR forms instead of their user
		/// conversions, both on input and on output.
		/// </summary>
		private	bool			m_DisableTransformation = false;
		/// <summary>
		/// May be null; then errors are only returned as codes, with no added text.
		/// </summary>
		private	SetLastErrorAddText	m_Err;

		/// <summary>
		/// One item per header entry, in header order; null until a header is set, and most methods
		/// return InvalidCallOrder or null while it is null.
		/// </summary>
		private	CDataHeadItem[]	m_Items;		
		/// <summary>
		/// Element name for the XML record; null when the table has no XMLheader property.
		/// </summary>
		private	string			m_XMLdataHeader;
		/// <summary>
		/// Attribute name for the record index in XML output; "record_id" when the table gives no
		/// XMLrecord property.
		/// </summary>
		private	string			m_XML_ID_Tag;
		/// <summary>
		/// Set from the MultiData table property; with a single String item, SetDataFromEcr then
		/// stores the whole input string in that item unsplit.
		/// </summary>
		private bool			m_IsMultipleData;

		//----------------------------------------------
		#region /* ----------- Constructors & destructors --------- */
		//----------------------------------------------
		/// <summary>
		/// Конструктор данных, полученных из компьютера (и записываемых в компьютер).
		/// </summary>
		public CHeaderData(IIOConvNumTxt f_Num, SetLastErrorAddText f_Err) {
			// m_Num is used later for number conversion in XML output, so a null converter is
			// rejected here with an exception.
			m_Num = f_Num;
			if (f_Num == null) {
				throw new InvalidDataException();
			}
			m_Err = f_Err;
		}
		/// <summary>
		/// Копирует все конфигурационные данные, но не данные
		/// </summary>
		public CHeaderData(CHeaderData f_SourceSettings) {
			// Copies only the separators, the converters and the transformation flag; the table
			// info, items, data mode and XML settings keep their defaults, so OpenTable and a
			// header call are needed again on the copy.
			m_Num					= f_SourceSettings.m_Num;
			m_Err					= f_SourceSettings.m_Err;
			m_EcrItemSeparator		= f_SourceSettings.m_EcrItemSeparator;
			m_StringSeparator		= f_SourceSettings.m_StringSeparator;
			m_UserItemSeparator		= f_SourceSettings.m_UserItemSeparator;
			m_DisableTransformation	= f_SourceSettings.m_DisableTransformation;
		}

		private CHeaderData() {
		}
		#endregion
		//----------------------------------------------
		#region /* ----------- SET(set) CONFIG and header --------- */
		//----------------------------------------------

		/// <summary>
		/// Сброс разделителей к значениям по умолчанию
		/// </summary>
		public void ResetUserConfigValues() {
			// Resets only the user-side settings; the internal separator and the transformation
			// flag are left unchanged.
			m_UserItemSeparator	= '\t';
			m_StringSeparator	= (char)0;
		}

		/// <summary>
		/// Установкаразделителя в строке
		/// </summary>
		/// <param name="f_ItemSeparator">None = (char)0</param>
		public eGRetVal SetUserItemSeparator(char f_ItemSeparator) {
			//--------------------------------------------------------
			if (f_ItemSeparator == 0) {
				// A zero separator is refused because splitting and joining would then have no
				// delimiter; the string separator, in contrast, accepts zero as "none".
				return eGRetVal.InvalidInputZeroData;
			}
			m_UserItemSeparator = f_ItemSeparator;
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Получить разделитель в строке
		/// </summary>
		public char GetUserItemSeparator() {
			return m_UserItemSeparator;
		}

		/// <summary>
		/// Установка строкового разделителя
		/// </summary>
		/// <param name="f_StringSeparator">NONE = 0</param>
		public eGRetVal SetStringSeparator(char f_StringSeparator) {
			//--------------------------------------------------------
			m_StringSeparator = f_StringSeparator;
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Получить разделитель в строке
		/// </summary>
		public char GetStringSeparator() {
			return m_StringSeparator;
		}

		/// <summary>
		/// Must be set before SetNewHeader, which copies the flag into the table info while it
		/// creates the items.
		/// </summary>
		public eGRetVal DisableTransformationState(bool f_Disable) {
			//--------------------------------------------------------
			m_DisableTransformation = f_Disable;
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// из строки (int）\t(string） входные данные представляем в внутренние данные (внутр.формат). 
		/// </summary>
		public eGRetVal SplitUserInput(string f_InterfaceString, out string[] f_StrArray, bool f_TrimEnd) {
			//--------------------------------------------------------
			f_StrArray = null;
			// Splits on the user separator and, if a quote character is set, joins quoted pieces
			// that contained the separator. Example with tab and '"': 1<tab>"a<tab>b"<tab>2 splits
			// into 1, "a, b", 2; the quoted piece and its successors are merged into a<tab>b and
			// the used piece is nulled, giving 1, a<tab>b, 2. With f_TrimEnd, trailing empty
			// pieces are dropped. Returns InvalidInputNothingToSend when nothing remains.
			if (f_InterfaceString == null) {
				return eGRetVal.InvalidInputZeroData;
			}			

			string[]		sa	= f_InterfaceString.Split(m_UserItemSeparator);
			// A string with no separator is returned as a single piece at once, unquoted and
			// untrimmed, even if it is empty.
			if (sa.Length == 1) {
				f_StrArray = sa;
				return eGRetVal.AllOk;
			}
			StringBuilder	sb	= new StringBuilder(150);
			//***
			for (int i=0; i<sa.Length; i++) {
				//***					
				if (sa[i] == null) {
					continue;
				}
				if (sa[i] == "") {
					continue;
				}
				// Without a quote character every piece stays as split, so only the counting and
				// copying below take place.
				if (m_StringSeparator == 0) {
					continue;
				}
				//***
				if (sa[i][0] == m_StringSeparator) {
					// sb is cleared here because a piece that opens a quote but never closes it
					// leaves text in sb.
					sb.Length = 0;
					if (sa[i].Length > 1) {
						sb.Append(sa[i]);
						sb.Remove(0,1);
						//***
						if (sa[i][sa[i].Length-1] == m_StringSeparator) {
							// The piece is quoted on both ends, for example "x", so it becomes x
							// and needs no merge.
							sb.Length -= 1;
							sa[i] = sb.ToString();
							continue;
						}
					}

					//сначало в сохраним в sb
					int j = i+1;
					// Runs forward, putting back the separator that Split removed before each
					// following piece, until a piece ends with the quote character.
					bool EndFound = false;
					for (; j<sa.Length; j++) {
						sb.Append(m_UserItemSeparator);
						if (sa[j] != null && sa[j].Length != 0) {
							sb.Append(sa[j]);
							if (sa[j][sa[j].Length-1] == m_StringSeparator) {
								sb.Length -= 1;
								EndFound = true;
								break;  // конец строки
							}
						}							
					}
					// Without a closing quote nothing is changed, and the opening piece keeps its
					// quote character.
					if (EndFound) {
						// Nulls the pieces from i+1 through j, which were merged into sa[i]; the
						// counting and copying below skip nulls.
						for (int k=i; k<j; k++) {
							sa[k+1] = null;
						}
						sa[i] = sb.ToString();
						sb.Length = 0;
					}
				}
			}

			//* result
			int cnt = 0;
			// Counts non-null pieces from the end. While f_TrimEnd is still true, empty pieces are
			// not counted; the first non-empty piece clears it, so only trailing empties are
			// dropped.
			for (int i=sa.Length-1; i>=0; i--) {
				if (sa[i] != null) {
					if (f_TrimEnd && sa[i] == "") {
					} else {
						cnt++;
						f_TrimEnd = false;
					}
				}
			}				
			if (cnt == 0) {
				return eGRetVal.InvalidInputNothingToSend;
			}
			//***
			f_StrArray = new string[cnt];
			// Copies the first cnt non-null pieces in order; the trailing empties left out of the
			// count are the ones that get cut off.
			for (int i=0, j=0; j<sa.Length && i<f_StrArray.Length; j++) {
				if (sa[j] != null) {
					f_StrArray[i++] = sa[j];
				}
			}
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Assigns the split user values to the items in header order. Each value goes through the
		/// item's user or EDF conversion, an empty value goes to SetEmptyUserData where the item
		/// allows it, and a read-only item stops the loop. The value count must equal the item
		/// count, apart from trailing empty values. Items set before a failure keep their new
		/// values.
		/// </summary>
		public eGRetVal SetDataFromUser(string f_InterfaceString) {
			//--------------------------------------------------------
			if (f_InterfaceString == null || f_InterfaceString == "") {
				// Empty input is accepted only for a one-item header, and it clears that single
				// item.
				if (m_Items == null) {
					return eGRetVal.InvalidCallOrder;
				}
				if (m_Items.Length != 1) {
					return eGRetVal.InvalidInputZeroData;
				}
				//***
				if (m_DisableTransformation) {
					m_Items[0].SetDataFromEcr("");
				} else {
					m_Items[0].SetDataFromUser("");
				}
				return eGRetVal.AllOk;
			}
			//*** начинаем передавать данные
			string[]		saList;
			// Splitting runs before the m_Items check, but its result is used only after that
			// check passes.
			eGRetVal		dwRetVal = SplitUserInput(f_InterfaceString, out saList, false);
			if (m_Items == null) {
				return eGRetVal.InvalidCallOrder;
			}

			if (dwRetVal != eGRetVal.AllOk){
				return dwRetVal;
			}
			//***
			int	iItem = 0;
			foreach(string tt in saList) {
				if (tt == null) {
					continue;
				}
				// Extra empty values after all items are filled are ignored, so a trailing
				// separator such as a<tab>b<tab> for two items is accepted.
				if (m_Items.Length == iItem && tt == "") {
					continue;
				}
				if (m_Items.Length <= iItem) {
					return eGRetVal.InvalidInputTooMuchData;
				}
				//***
				if (m_Items[iItem].ReadOnly) {
					// The return value of SetErrorReadOnly becomes the result, reported with that
					// item's error text below.
					dwRetVal = m_Items[iItem].SetErrorReadOnly();
					break;
				}
				//***
				if (tt == "" && m_Items[iItem].CanBeEmpty) {
					m_Items[iItem].SetEmptyUserData();
				} else if (m_DisableTransformation) {
					dwRetVal = m_Items[iItem].SetDataFromEDF(tt);
				} else {
					dwRetVal = m_Items[iItem].SetDataFromUser(tt);
				}
				//***
				if (dwRetVal != eGRetVal.AllOk) {
					break;
				}
				iItem++;
			}

			//***
			if (dwRetVal != eGRetVal.AllOk) {
				// iItem still points at the item that failed, because it is not incremented on
				// failure, so the error text comes from that item.
				return SetAdvancedErrorText(dwRetVal, m_Items[iItem]);
			}
			//***
			if (iItem != m_Items.Length) {
				// Fewer values than items, for example 2 values for 3 items, gives
				// InvalidInputMissingData.
				return eGRetVal.InvalidInputMissingData;
			}
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Same as the one-argument form, but accepts a variable count: f_MaxCount is capped at the
		/// item count, f_RealCount returns how many items were filled, and fewer than f_MinCount
		/// values gives InvalidInputMissingData.
		/// </summary>
		public eGRetVal SetDataFromUser(string f_InterfaceString, int f_MinCount, int f_MaxCount, out int f_RealCount) {
			//--------------------------------------------------------
			f_RealCount = 0;
			if (f_InterfaceString == null || f_InterfaceString == "") {
				if (f_MinCount > 0) {
					return eGRetVal.InvalidInputZeroData;
				}
				// Empty input with f_MinCount 0 is accepted even without a header; with items
				// present, it clears only the first one.
				if (m_Items == null || m_Items.Length == 0) {
					return eGRetVal.AllOk;
				}
				//***
				if (m_DisableTransformation) {
					m_Items[0].SetDataFromEcr("");
				} else {
					m_Items[0].SetDataFromUser("");
				}
				return eGRetVal.AllOk;
			}
			//*** начинаем передавать данные
			string[] saList;
			eGRetVal retVal = SplitUserInput(f_InterfaceString, out saList, false);
			if (m_Items == null) {
				return eGRetVal.InvalidCallOrder;
			}
			if (retVal != eGRetVal.AllOk){
				return retVal;
			}

			// Example: 5 items with f_MaxCount 8 gives a cap of 5, so a sixth non-empty value
			// returns InvalidInputTooMuchData.
			if (m_Items.Length < f_MaxCount) {
				f_MaxCount = m_Items.Length;
			}

			//***
			foreach(string tt in saList) {
				if (tt == null) {
					continue;
				}
				if (f_MaxCount <= f_RealCount && tt == "") {
					continue;
				}
				if (f_MaxCount <= f_RealCount) {
					return eGRetVal.InvalidInputTooMuchData;
				}
				//***
				if (m_Items[f_RealCount].ReadOnly) {
					retVal = m_Items[f_RealCount].SetErrorReadOnly();
					break;
				}
				//***
				if (tt == "" && m_Items[f_RealCount].CanBeEmpty) {
					m_Items[f_RealCount].SetEmptyUserData();
				} else if (m_DisableTransformation) {
					retVal = m_Items[f_RealCount].SetDataFromEDF(tt);
				} else {
					retVal = m_Items[f_RealCount].SetDataFromUser(tt);
				}
				//***
				if (retVal != eGRetVal.AllOk) {
					break;
				}
				f_RealCount++;
			}

			//***
			if (retVal != eGRetVal.AllOk) {
				return SetAdvancedErrorText(retVal, m_Items[f_RealCount]);
			}
			//***
			if (f_RealCount < f_MinCount) {
				return eGRetVal.InvalidInputMissingData;
			}
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Sends the item's own detailed message through the callback, if one was given.
		/// </summary>
		private eGRetVal SetAdvancedErrorText(eGRetVal f_ErrVal, CDataHeadItem f_Item) {
			if (m_Err != null) {
				m_Err(f_ErrVal, f_Item.GetAdvancedErrorMessage());
			}
			return f_ErrVal;
		}

		private eGRetVal SetAdvancedErrorText(eGRetVal f_ErrVal, string f_ErrText) {
			if (m_Err != null) {
				m_Err(f_ErrVal, f_ErrText);
			}
			return f_ErrVal;
		}

		/// <summary>
		/// Takes an internal string split on the internal separator and gives the values in order
		/// to every item that is not a Separator. Example with items A, Separator, B: input
		/// 1&lt;tab&gt;2 sets A=1, skips the Separator and sets B=2. A value with no item left
		/// gives InvalidInputTooMuchData; non-Separator items left without a value give
		/// InvalidInputMissingData.
		/// </summary>
		public eGRetVal SetDataFromEcr(string f_AppProtocolString) {
			//--------------------------------------------------------
			if (f_AppProtocolString == null) {
				return eGRetVal.InvalidInputZeroData;
			}
			if (m_Items == null) {
				return eGRetVal.InvalidCallOrder;
			}
			//*** один файл может содержать разные данные (для остатков)
			if (m_IsMultipleData && m_Items.Length == 1 && m_Items[0].Type == eDataTypes.String) {
				// Multi-data tables keep the whole unsplit string in their single String item.
				m_Items[0].SetDataFromEcr(f_AppProtocolString);
				//***
				return eGRetVal.AllOk;
			}

			//***
			string[]	dataList	= f_AppProtocolString.Split(m_EcrItemSeparator);
			//***
			int		j = 0;
			foreach(string ttt in dataList) {
				// The length test comes first, so m_Items[j] is read only when j is in range.
				while (m_Items.Length <= j || m_Items[j].Type == eDataTypes.Separator) {
					if (m_Items.Length <= j) {
						return eGRetVal.InvalidInputTooMuchData;
					}
					j++;
				}
				//***
				m_Items[j].SetDataFromEcr(ttt);
				j++;
			}

			//***
			while (j < m_Items.Length) {
				if (m_Items[j].Type != eDataTypes.Separator) {
					return eGRetVal.InvalidInputMissingData;
				}
				j++;
			}
			return eGRetVal.AllOk;
		}
		#endregion
		//----------------------------------------------
		#region /* --------- Get Data from Ecr - to save or for Uset -------- */
		//----------------------------------------------

		public string GetDataForUser(string f_RecordIndex) {
			//--------------------------------------------------------
			switch (m_DataMode) {
			// The record index is used only by the attribute layout with id; the other XML layouts
			// are given null.
			case eDataMode.XML:
				switch(m_CurrentXMLmode) {
				case eXML_DataMode.Items:			return GetDataForUserXML_Items(null);
				case eXML_DataMode.AtributesNoID:	return GetDataForUserXML_Attr(null);
				case eXML_DataMode.AtributesWithID:	return GetDataForUserXML_Attr(f_RecordIndex);
				case eXML_DataMode.DataDefined:		return GetDataForUserXML_DataDef();
				}
				// An XML mode outside the four cases falls through to the CSV output at the end.
				break;
			case eDataMode.CSV:
				return GetDataForUserCSV(null);
				//***
			case eDataMode.RAW:
				// A single-item RAW record returns that item's value alone, with no separator
				// added; RAW with more items is rendered as CSV.
				if (m_Items.Length == 1) {
					if (m_DisableTransformation) {
						return m_Items[0].GetDataForEcr();
					} else {
						return m_Items[0].GetDataForUser();
					}
				}
				return GetDataForUserCSV(null);						
			}
			return GetDataForUserCSV(null);
		}


		/// <summary>
		/// Writes every item, followed by the user separator, so the result also ends with one.
		/// Example: items a and b with tab give a&lt;tab&gt;b&lt;tab&gt;. Callers in this class
		/// always pass null for the record index.
		/// </summary>
		private string GetDataForUserCSV(string f_RecordIndex) {
			if (m_Items == null) {
				return null;
			}
			StringBuilder	sb = new StringBuilder(160);
			if (f_RecordIndex != null) {
				sb.Append(f_RecordIndex);
				sb.Append(m_UserItemSeparator);
			}
			//***
			for (int i=0; i<m_Items.Length; i++) {
				if (m_DisableTransformation) {
					sb.Append(m_Items[i].GetDataForEcr());
				} else {
					m_Items[i].GetDataForUser(sb);
				}
				sb.Append(m_UserItemSeparator);
			}
			//***
			return sb.ToString();
		}
		//----------------
		private void AddXML_value(StringBuilder f_DataString, string f_Name, string f_Value) {
			// Writes name="value" with a leading space, and the value escaped through TextToHtml
			// so that quotes and markup characters cannot break the attribute.
			f_DataString.Append(' ');
			f_DataString.Append(f_Name);
			f_DataString.Append("=\"");
			f_DataString.Append(CTextConvert.TextToHtml(f_Value));
			f_DataString.Append('"');
		}
		//----------------
		private void AddXML_item(StringBuilder f_DataString, string f_Name, string f_Value) {
			// Writes <name>value</name> with the value escaped; the name itself is written
			// unescaped.
			f_DataString.Append('<');
			f_DataString.Append(f_Name);
			f_DataString.Append('>');
			f_DataString.Append(CTextConvert.TextToHtml(f_Value));
			f_DataString.Append("</");
			f_DataString.Append(f_Name);
			f_DataString.Append('>');
		}
		//----------------
		private string GetDataForUserXML_Attr(string f_RecordIndex) {
			// Produces one empty element whose attributes are the items' user headers. Example:
			// header rec, id tag record_id, index 7 and items qty=2, name=x give <rec
			// record_id="7" qty="2" name="x" />.
			if (m_Items == null) {
				return null;
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			sb.Append('<');
			sb.Append(m_XMLdataHeader);
			if (f_RecordIndex != null) {
				AddXML_value(sb, m_XML_ID_Tag, f_RecordIndex);
			}
			for (int i=0; i<m_Items.Length; i++) {
				AddXML_value(sb, m_Items[i].UserHeader, m_Items[i].GetDataForUser());
			}
			sb.Append(" />");
			return sb.ToString();
		}
		//----------------
		private string GetDataForUserXML_DataDef() {
			// Needs exactly one item, whose internal value holds the whole record; any other
			// shape, or a lookup that fails, falls back to the per-item element layout.
			if (m_Items == null) {
				return null;
			}
			if (m_Items.Length != 1) {
				return GetDataForUserXML_Items(null);
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			//***
			string			val					= m_Items[0].GetDataForEcr();
			string[]		valsplitted			= val.Split(m_EcrItemSeparator);
			string			xml_StdFormatHeader;
			// The first field of the value names the record kind; the table property XML_ plus
			// that name holds the tab-separated template: element name first, then one field per
			// value.
			eGRetVal		retVal				= m_TableInfo.GetTableProperty("XML_" + valsplitted[0],out xml_StdFormatHeader);
			//***
			if (retVal != eGRetVal.AllOk) {
				return GetDataForUserXML_Items(null);
			}
			//***
			string[]		xmlheader			= xml_StdFormatHeader.Split(m_EcrItemSeparator);
			// Holds extra attribute text written when the template has more fields than the data
			// does.
			string			ProlongationTag		= null;
			// Example: a template of 5 fields and data of 3 fields for kind K look up
			// XML_Fix_K_5_3. More data fields than template fields fall back to the item layout.
			if (xmlheader.Length > valsplitted.Length) {
				string	tagidx	= xmlheader.Length + "_" + valsplitted.Length;
				string	tagname	= "XML_Fix_" + valsplitted[0] + "_" + tagidx;
				//***
				retVal = m_TableInfo.GetTableProperty(tagname, out ProlongationTag);
				if (retVal != eGRetVal.AllOk) {
					return GetDataForUserXML_Items(null);
				}
			} else if (xmlheader.Length != valsplitted.Length) {
				return GetDataForUserXML_Items(null);
			}
			//***
			sb.Append('<');
			// An element name ending in '/' marks a self-closing element; the slash is removed
			// here and written back before the closing '>'.
			sb.Append(xmlheader[0]);
			bool	HasEnd;
			if (sb[sb.Length-1] == '/') {
				HasEnd = true;
				sb.Length -= 1;
			} else {
				HasEnd = false;
			}

			//***
			for (int i=1; i<valsplitted.Length; i++) {
				// Template fields read type:attribute or type:attribute:format; any other shape
				// uses the whole field as the attribute name, with type Unknown.
				string[]	attribs	= xmlheader[i].Split(':');
				string		value	= valsplitted[i];
				string		attr;
				string		format	= null;
				//***
				eDataTypes	type;
				// The data type decides how the raw value is converted before it is written as an
				// attribute; template fields past the data count are not read.
				switch(attribs.Length) {
				case 2:
					type	= CTableInfo.DecodeDataType(attribs[0]);
					attr	= attribs[1];
					break;
				case 3:
					type	= CTableInfo.DecodeDataType(attribs[0]);
					attr	= attribs[1];
					format	= attribs[2];
					break;
				default:
					type	= eDataTypes.Unknown;
					attr	= xmlheader[i];
					break;
				}
				//***
				string[] ar;
				switch (type) {
				case eDataTypes.Number:
					// Numbers go through the number converter given to the constructor, so their
					// user format comes from that converter.
					AddXML_value(sb, attr, m_Num.ConvNumToUser(value));
					break;
				case eDataTypes.Date:
					// A one-character date format is passed as the separator character to
					// RemoveDateSeparator; any other format writes the value unchanged.
					if (format == null) {
						AddXML_value(sb, attr, value);
					} else if (format.Length == 1) {
						AddXML_value(sb, attr, CDateDataHeadItem.RemoveDateSeparator(value, format[0]));
					} else {
						AddXML_value(sb, attr, value);
					}
					break;
				case eDataTypes.Time:
					if (format == null) {
						AddXML_value(sb, attr, value);
					} else if (format.Length == 1) {
						AddXML_value(sb, attr, CTimeDataHeadItem.RemoveTimeSeparator(value, format[0]));
					} else if (format == "..") {
						// The format ".." removes ':' from the time; a one-character format
						// removes that character.
						AddXML_value(sb, attr, CTimeDataHeadItem.RemoveTimeSeparator(value, ':'));
					} else {
						AddXML_value(sb, attr, value);
					}
					break;
				case eDataTypes.BarCode:
				case eDataTypes.Bool:
					AddXML_value(sb, attr, value);
					break;
				case eDataTypes.SubstituteTexts:
					// The format holds ';'-separated substitution texts that Substitue applies to
					// the value.
					ar = format.Split(';');
					AddXML_value(sb, attr, CTextConvert.Substitue(value, ar, true, 0));
					break;
				default:
					AddXML_value(sb, attr, value);
					break;
				}
			}
			//***
			if (ProlongationTag != null) {
				// The extra text is written straight after the last attribute, so it must carry
				// its own leading space.
				sb.Append(ProlongationTag);
			}
			if (HasEnd) {
				sb.Append(" /");
			}
			sb.Append('>');
			//***
			return sb.ToString();
		}
		//----------------
		private string GetDataForUserXML_Items(string f_RecordIndex) {
			// One child element per item, named by its user header, each on its own line, wrapped
			// in the XML record element when one is configured; the last newline is removed before
			// returning.
			if (m_Items == null) {
				return null;
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			// Without a header name the items are emitted bare, one per line, with no enclosing
			// element and no record index.
			if (m_XMLdataHeader != null && m_XMLdataHeader != "") {
				sb.Append('<');
				sb.Append(m_XMLdataHeader);
				if (f_RecordIndex != null) {
					AddXML_value(sb, m_XML_ID_Tag, f_RecordIndex);
				}
				sb.Append(">\n");
			}
			for (int i=0; i<m_Items.Length; i++) {
				AddXML_item(sb, m_Items[i].UserHeader, m_Items[i].GetDataForUser());
				sb.Append('\n');
			}
			if (m_XMLdataHeader != null && m_XMLdataHeader != "") {
				sb.Append("</");
				sb.Append(m_XMLdataHeader);
				sb.Append(">\n");
			}
			//***
			sb.Length -= 1;
			// The final newline was cut just above, so the result does not end with a line break.
			return sb.ToString();
		}
		#endregion
		//----------------------------------------------
		#region /* ------------- Work with Ecr Header ------------ */
		//----------------------------------------------

		public string GetHeaderForUser() {
			// Joins the items' user headers with the user separator and removes the trailing
			// separator.
			if (m_Items == null) {
				return null;
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			for (int i=0; i<m_Items.Length; i++) {
				sb.Append(m_Items[i].UserHeader);
				sb.Append(m_UserItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		/// <summary>
		/// Like GetHeaderForUser, but lists at most f_MaxCount headers and marks each one past
		/// f_ObligatoryCount with '*'. Example: items a to e, obligatory 2, max 4 give
		/// a&lt;tab&gt;b&lt;tab&gt;*c&lt;tab&gt;*d.
		/// </summary>
		public string GetHeaderForUser(int f_ObligatoryCount, int f_MaxCount) {
			if (m_Items == null) {
				return null;
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			if (m_Items.Length < f_MaxCount) {
				f_MaxCount = m_Items.Length;
			}
			for (int i=0; i<f_MaxCount; i++) {
				if (i>=f_ObligatoryCount) {
					sb.Append("*");
				}
				sb.Append(m_Items[i].UserHeader);
				sb.Append(m_UserItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		//**
		public string ConvertStringsToEcr(string[] f_AppProtocolStrArray, eDataTypes[] f_DataTypes, bool f_DoNotUseUnknown) {
			// Joins the strings with the internal separator. When f_DoNotUseUnknown is set and
			// types are given, entries typed Unknown are left out, while entries beyond the type
			// array are kept.
			if (f_AppProtocolStrArray == null) {
				return null;
			}
			StringBuilder	sb = new StringBuilder(256);

			//***
			if (f_DoNotUseUnknown && f_DataTypes != null) {
				int	j = 0;
				foreach(string tt in f_AppProtocolStrArray) {
					if (f_DataTypes.Length <= j || f_DataTypes[j] != eDataTypes.Unknown) {
						sb.Append(tt);
						sb.Append(m_EcrItemSeparator);
					}
					j++;
				}
				//***
				if (sb.Length > 0) {
					sb.Length -= 1;
				}
			} else {				
				foreach(string tt in f_AppProtocolStrArray) {
					sb.Append(tt);
					sb.Append(m_EcrItemSeparator);
				}
				if (sb.Length > 0) {
					sb.Length -= 1;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Re-separates an internal string with the user separator. Example with user separator
		/// ';': a&lt;tab&gt;b gives a;b, or ;a;b when f_AddFirstSeparator is set. Null or empty
		/// input gives "".
		/// </summary>
		public string ConvertInternalToExternal(StringBuilder f_Input, bool f_AddFirstSeparator) {
			if (f_Input == null) {
				return "";
			}
			if (f_Input.Length == 0) {
				return "";
			}
			StringBuilder	sb = new StringBuilder(360);
			if (f_AddFirstSeparator) {
				sb.Append(m_UserItemSeparator);
			}
			//***
			string[]		ss = f_Input.ToString().Split(m_EcrItemSeparator);
			foreach (string ttt in ss) {
				sb.Append(ttt);
				sb.Append(m_UserItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		//---------
		public eGRetVal SetUserHeader(string f_NewHeader) {
			// The old items are discarded before validation, so a failed call leaves the object
			// without a header.
			m_Items = null;
			if (f_NewHeader == null) {
				return eGRetVal.InvalidInputZeroData;
			}

			string[]	hdrArray;
			// The header is lowercased and split with trailing empties trimmed; when splitting
			// fails, hdrArray stays null and SetNewHeader returns InvalidInputZeroData.
			this.SplitUserInput(f_NewHeader.ToLower(), out hdrArray, true);
			//***
			return SetNewHeader(hdrArray, true);
		}

		//---------
		public eGRetVal OpenTable(CTableInfo f_TableInfo, string f_DataFormat) {
			//--------------------------------------------------------
			eDataMode		dm	= eDataMode.CSV;
			// Marks the XML and RAW modes, for which the method returns TableIsReadOnly instead of
			// AllOk once the mode has been stored.
			bool			ext = false;
			// A null format keeps CSV; any unknown format string returns InvalidValue before the
			// table info is stored.
			if (f_DataFormat != null) {
				f_DataFormat	= f_DataFormat.ToLower();
				switch(f_DataFormat) {
				case "xml":		dm = eDataMode.XML;		ext = true;		break;
				case "csv":		dm = eDataMode.CSV;		break;
				case "raw":		dm = eDataMode.RAW;		ext = true;		break;
				default:
					return eGRetVal.InvalidValue;
				}
			}

			// Stored before the null check, so a null table clears any table info kept from
			// before.
			m_TableInfo = f_TableInfo;
			if (f_TableInfo == null) {
				return eGRetVal.InvalidInputZeroData;
			}
			//***
			eGRetVal	retVal = f_TableInfo.GetTableProperty("XMLheader", out m_XMLdataHeader);
			if (retVal != eGRetVal.AllOk) {
				m_XMLdataHeader = null;
			}
			//***
			retVal = f_TableInfo.GetTableProperty("XMLrecord", out m_XML_ID_Tag);
			if (retVal != eGRetVal.AllOk) {
				m_XML_ID_Tag = "record_id";
			}

			//***
			int	NoXML;
			// A table with NoXML above zero refuses XML mode, and the method returns before the
			// data mode is updated.
			retVal = f_TableInfo.GetTableProperty("NoXML", out NoXML);
			if (NoXML > 0 && dm == eDataMode.XML) {
				return eGRetVal.NotSupportedOperationParam;
			}
			//*** multiple-file for one request
			int	multidata;
			retVal = f_TableInfo.GetTableProperty("MultiData", out multidata);
			if (multidata > 0) {
				m_IsMultipleData = true;
			} else {
				m_IsMultipleData = false;
			}

			//***
			retVal = f_TableInfo.GetTableProperty("XMLtype", out f_DataFormat);
			// SplitDataCfg takes the XML layout name out of the XMLtype value; null, a missing
			// property or an unknown name all select attributes with a record id.
			if (retVal == eGRetVal.AllOk) {
				string	RecordTable;
				CTableInfo.SplitDataCfg(f_DataFormat, "xml",	out RecordTable);
				switch(RecordTable) {
				case null:			m_CurrentXMLmode	= eXML_DataMode.AtributesWithID;	break;
				case "attr_id":		m_CurrentXMLmode	= eXML_DataMode.AtributesWithID;	break;
				case "attr_no":		m_CurrentXMLmode	= eXML_DataMode.AtributesNoID;		break;
				case "item":		m_CurrentXMLmode	= eXML_DataMode.Items;				break;
				case "data":		m_CurrentXMLmode	= eXML_DataMode.DataDefined;		break;
				default:			m_CurrentXMLmode	= eXML_DataMode.AtributesWithID;	break;
				}				
			} else {
				m_CurrentXMLmode	= eXML_DataMode.AtributesWithID;
			}
            //***
			m_DataMode		= dm;
			if (ext) {
				return eGRetVal.TableIsReadOnly;
			}
			return eGRetVal.AllOk;
		}

		//---------
		public eGRetVal SetNewHeader(string[] f_HeaderList, bool f_FromUser) {
			// Creates one item per header name through CreateHeaderItemClass, using the table
			// info, so OpenTable must have run first. The quote character is passed on only in CSV
			// mode. Failed names are collected in upper case, separated by the user separator, for
			// the error text.
			m_Items = null;
			if (f_HeaderList == null) {
				return eGRetVal.InvalidInputZeroData;
			}
			m_Items = new CDataHeadItem[f_HeaderList.Length];
			// goodItems is the loop index and ends equal to the header length; BadItems counts the
			// items created with AllOk.
			int				goodItems		= 0;
			int				BadItems		= 0;
			eGRetVal		retVal;
			StringBuilder	sbErrItems		= new StringBuilder(160);
			string			StringSepChar;
			// The string separator reaches the items only in CSV mode; other modes get null.
			if (m_StringSeparator != (char)(0) && m_DataMode == eDataMode.CSV) {
				StringSepChar = m_StringSeparator.ToString();
			} else {
				StringSepChar = null;
			}

			//***
			m_TableInfo.DisableTransformHead = m_DisableTransformation;
			for (; goodItems<f_HeaderList.Length; goodItems++) {				
				retVal = CDataHeadItem.CreateHeaderItemClass(f_HeaderList[goodItems], m_TableInfo, 
																f_FromUser, m_Num, StringSepChar, out m_Items[goodItems]);
				// A failed entry still occupies its slot in m_Items, filled by whatever the
				// factory put in its out parameter.
				if (retVal == eGRetVal.AllOk) {
					BadItems++;
				} else {
					sbErrItems.Append(f_HeaderList[goodItems].ToUpper());
					sbErrItems.Append(m_UserItemSeparator);
				}
			}

			//***
			if (goodItems == 0) {
				// Reached only when the header list is empty.
				return eGRetVal.InvalidInputMissingData;
			}

			//***
			if (BadItems == 0) {
				// None of the names produced an item.
				return eGRetVal.UnknownAllHeaderItems;
			}

			// Some names failed: the collected names, minus the last separator, are sent as the
			// error text with UnknownSomeHeaderItems.
			if (BadItems < goodItems) {
				if (sbErrItems.Length > 0) {
					sbErrItems.Length -= 1;
				}
				return SetAdvancedErrorText(eGRetVal.UnknownSomeHeaderItems, sbErrItems.ToString());
			}
			return eGRetVal.AllOk;				
		}

		//---------
		public static eGRetVal GetHeaderFromTableInfo(CTableInfo f_TableInfo, out string f_HeaderList) {
			// Builds a tab-separated, lowercased header from the table's value list, skipping null
			// names and Record_ID. A name that has a table property under its upper-case form is
			// replaced by that property's value.
			f_HeaderList = null;
			if (f_TableInfo == null) {
				return eGRetVal.InvalidInputZeroData;
			}

			//***
			int ListCount = f_TableInfo.GetListCount();
			if (ListCount <= 0) {
				return eGRetVal.ConfigDataError;
			}
			//***
			string[]		TableValues	= new string[ListCount];
			int				OTValues	= 0;
			string			dummy;
			eDataTypes		datatype;
			// Reads at most ListCount names, the size of the array, even if the enumeration offers
			// more.
			bool			ah			= f_TableInfo.GetFirstTableValueCfg(out TableValues[OTValues], out dummy, out datatype);
			while (ah) {
				OTValues++;
				if (OTValues >= ListCount) {
					break;
				}
				//***
				ah = f_TableInfo.GetNextTableValueCfg(out TableValues[OTValues], out dummy, out datatype);
			}

			//***
			StringBuilder	sbErrItems		= new StringBuilder(150);
			for (int i=0; i<OTValues; i++) {
				if (TableValues[i] == null || TableValues[i] == "Record_ID") {
					continue;
				}
				if (f_TableInfo.GetTableProperty(TableValues[i].ToUpper(), out dummy) == eGRetVal.AllOk) {
					sbErrItems.Append(dummy);
				} else {
					sbErrItems.Append(TableValues[i]);
				}
				sbErrItems.Append("\t");
			}

			// Gives HeaderNotSet when every name was skipped.
			if (sbErrItems.Length == 0) {
				return eGRetVal.HeaderNotSet;
			}
			sbErrItems.Length -= 1;
			//***
			f_HeaderList = sbErrItems.ToString().ToLower();
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Replaces each internal separator with the user separator. Unlike GetHeaderForUser, the
		/// result keeps a trailing user separator.
		/// </summary>
		public eGRetVal ConvertHeaderForUser(string f_InternalHeader, out string f_UserHeader) {
			//--------------------------------------------------------
			if (f_InternalHeader == null || f_InternalHeader == "") {
				f_UserHeader = f_InternalHeader;
				return eGRetVal.InvalidInputZeroData;
			}

			//***
			StringBuilder	sb = new StringBuilder(f_InternalHeader.Length);
			string[]	ss = f_InternalHeader.Split(m_EcrItemSeparator);
			for (int i=0; i<ss.Length; i++) {
				sb.Append(ss[i]);
				sb.Append(this.GetUserItemSeparator());
			}
			//***
			f_UserHeader = sb.ToString();
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Same conversion, limited to f_MaxCount fields, with '*' before each field past
		/// f_ObligatoryCount; a trailing user separator is kept.
		/// </summary>
		public eGRetVal ConvertHeaderForUser(string f_InternalHeader, out string f_UserHeader, int f_ObligatoryCount, int f_MaxCount) {
			//--------------------------------------------------------
			if (f_InternalHeader == null || f_InternalHeader == "") {
				f_UserHeader = f_InternalHeader;
				return eGRetVal.InvalidInputZeroData;
			}

			//***
			StringBuilder	sb = new StringBuilder(f_InternalHeader.Length);
			string[]	ss = f_InternalHeader.Split(m_EcrItemSeparator);
			if (ss.Length < f_MaxCount) {
				f_MaxCount = ss.Length;
			}
			//***
			for (int i=0; i<f_MaxCount; i++) {
				if (i>=f_ObligatoryCount) {
					sb.Append("*");
				}
				sb.Append(ss[i]);
				sb.Append(this.GetUserItemSeparator());
			}
			//***
			f_UserHeader = sb.ToString();
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Joins the internal headers of all non-Separator items with the internal separator and
		/// returns them in upper case.
		/// </summary>
		public string GetEcrHeader() {
			if (m_Items == null) {
				return null;
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			for (int i=0; i<m_Items.Length; i++) {
				// Separator items have no internal value, so they are skipped here just as in
				// SetDataFromEcr.
				if (m_Items[i].Type == eDataTypes.Separator) {
					continue;
				}
				sb.Append(m_Items[i].EcrHeader);
				sb.Append(m_EcrItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString().ToUpper();
		}

		/// <summary>
		/// Joins the internal values of the non-Separator items in the same order SetDataFromEcr
		/// reads them, so its output can be read back by it.
		/// </summary>
		public string GetDataForEcr() {
			if (m_Items == null) {
				return null;
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			for (int i=0; i<m_Items.Length; i++) {
				if (m_Items[i].Type == eDataTypes.Separator) {
					continue;
				}				
				sb.Append(m_Items[i].GetDataForEcr());
				sb.Append(m_EcrItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		/// <summary>
		/// Same as GetDataForEcr but stops after f_ItemsCount non-Separator items; a count below 1
		/// returns null.
		/// </summary>
		public string GetDataForEcr(int f_ItemsCount) {
			if (m_Items == null || f_ItemsCount < 1) {
				return null;
			}
			//***
			StringBuilder	sb = new StringBuilder(256);
			for (int i=0; i<m_Items.Length; i++) {
				if (m_Items[i].Type == eDataTypes.Separator) {
					continue;
				}
				//***
				if (f_ItemsCount <= 0) {
					break;
				}
				f_ItemsCount--;

				//***						
				sb.Append(m_Items[i].GetDataForEcr());
				sb.Append(m_EcrItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		#endregion
		//----------------------------------------------
		#region /* ------------ Get & Set Data by Ecr name ------------ */
		//----------------------------------------------
		private eGRetVal FindHeader(string f_HeaderName, out int f_HeaderPosition) {
			// Linear, case-sensitive search on the items' internal headers; the first match wins,
			// and -1 with UnknownVariable means no item matched.
			f_HeaderPosition = -1;
			if (m_Items == null) {
				return eGRetVal.InvalidCallOrder;
			}
			if (f_HeaderName == null || f_HeaderName == "") {
				return eGRetVal.InvalidInputZeroData;
			}

			// The position is increased before each test, so the search starts at 0 from the
			// initial -1.
			for (; (f_HeaderPosition=f_HeaderPosition+1) < m_Items.Length; ) {
				if (m_Items[f_HeaderPosition].EcrHeader != null
					&& m_Items[f_HeaderPosition].EcrHeader.Equals(f_HeaderName)) {
					break;
				}
			}
			//***
			if (f_HeaderPosition >= m_Items.Length) {
				f_HeaderPosition = -1;
				return eGRetVal.UnknownVariable;
			}
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Sets the value of the item whose internal header equals the name, in its internal form.
		/// </summary>
		public eGRetVal SetData(string f_HeaderName, string f_NewData) {
			int	HeaderPosition;
			eGRetVal retVal = FindHeader(f_HeaderName, out HeaderPosition);
			if (retVal == eGRetVal.AllOk) {
				m_Items[HeaderPosition].SetDataFromEcr(f_NewData);
			}
			return retVal;
		}

		/// <summary>
		/// f_Data is null whenever the name is not found.
		/// </summary>
		public eGRetVal GetData(string f_HeaderName, out string f_Data) {
			int	HeaderPosition;
			eGRetVal retVal = FindHeader(f_HeaderName, out HeaderPosition);
			if (retVal == eGRetVal.AllOk) {
				f_Data = m_Items[HeaderPosition].GetDataForEcr();
			} else {
				f_Data = null;
			}
			return retVal;
		}

		/// <param name="f_UnknownData">не сюда не добавляем начальный разделитель (EcrItemSeparator)</param>
		public eGRetVal SetDataWithHeader(string f_HeaderList, string f_DataList, StringBuilder f_UnknownData) {
			//--------------------------------------------------------
			if (m_Items == null) {
				// Pairs names and values by position, up to the shorter list, and sets each
				// matching item. Values of unknown names, and values beyond the name list, are
				// appended to f_UnknownData, each preceded by the internal separator. Any other
				// error stops at once, and items set earlier keep their values.
				return eGRetVal.InvalidCallOrder;
			}
			if (f_HeaderList == null || f_DataList == null) {
				return eGRetVal.InvalidInputZeroData;
			}	

			//***
			string[]	haList		= f_HeaderList.Split(m_EcrItemSeparator);
			string[]	daList		= f_DataList.Split(m_EcrItemSeparator);
			int			count		= haList.Length;
			if (count > daList.Length) {
				count = daList.Length;
			}

			int			i;
			bool		fdata		= false;
			bool		fuknown		= false;
			eGRetVal	retVal;
			for (i=0; i<count; i++) {
				retVal = this.SetData(haList[i], daList[i]);
				switch(retVal) {
				case eGRetVal.AllOk:
					fdata = true;
					break;
				case eGRetVal.UnknownVariable:
					if (f_UnknownData != null) {
						f_UnknownData.Append(m_EcrItemSeparator);
						f_UnknownData.Append(daList[i]);
					}
					fuknown = true;
					break;
				default:
					return retVal;
				}
			}
			// Values with no matching name are passed on, but they do not count as unknown for the
			// result.
			while (f_UnknownData != null && i<daList.Length) {
				f_UnknownData.Append(m_EcrItemSeparator);
				f_UnknownData.Append(daList[i]);
				i++;
			}

			//***
			if (fuknown) {
				// A mix of known and unknown names gives UnknownSomeHeaderItems; only unknown
				// names gives UnknownAllHeaderItems.
				if (fdata) {
					return eGRetVal.UnknownSomeHeaderItems;
				}
			} 
			if (fuknown && !fdata) {
				return eGRetVal.UnknownAllHeaderItems;
			}
			return eGRetVal.AllOk;
		}
		#endregion
		//----------------------------------------------
		#region /* ----------------- Treat Error Caches ------------ */
		//----------------------------------------------
		public eGRetVal TestError(string[] f_ErrorList) {
			// Checks the current values against error patterns. Each pattern is an
			// internal-separated list whose position i refers to item i: an empty position is
			// ignored, '*' matches a non-empty value, ":text" hands text to ChangeConfigValues,
			// and any other text must equal the value. The first pattern whose positions all match
			// returns InvalidInputDataValue, with the matched items' messages joined by ", ".
			if (f_ErrorList == null) {
				return eGRetVal.AllOk;
			}
			if (f_ErrorList.Length == 0) {
				return eGRetVal.AllOk;
			}
			//***
			eGRetVal		retVal = eGRetVal.AllOk;
			StringBuilder	sb = new StringBuilder(160);
			foreach(string ttt in f_ErrorList) {
				sb.Length	= 0;
				// The pattern starts as failing; only a position that does not match resets it to
				// AllOk and ends it early.
				retVal		= eGRetVal.InvalidInputDataValue;

				// Positions are used directly as item indexes, so a pattern must not have more
				// positions than there are items.
				string[]	EcrArray	= ttt.Split(m_EcrItemSeparator);
				//***
				for (int i=0; i<EcrArray.Length; i++) {
					if (EcrArray[i] == "") {
						continue;
					}
					//***
					string	midData = m_Items[i].GetDataForEcr();

					//***
					if ((EcrArray[i] == "*")) {
						// '*' does not match an empty value, so the pattern ends without error.
						if (midData == null) {
							retVal = eGRetVal.AllOk;
							break;
						}
						if (midData == "") {
							retVal = eGRetVal.AllOk;
							break;
						}
						//***
						m_Items[i].SetErrorTextInvalidData();
					} else if (EcrArray[i].StartsWith(":")) {
						// The result of ChangeConfigValues replaces the pattern's result, and
						// later positions can still change it.
						retVal = m_Items[i].ChangeConfigValues(EcrArray[i].Substring(1));
					} else if (EcrArray[i] == midData) {
						m_Items[i].SetErrorTextInvalidData();
					} else {
						retVal = eGRetVal.AllOk;
						break;
					}
					//***
					if (sb.Length > 0) {
						sb.Append(", ");
					}
					sb.Append(m_Items[i].GetAdvancedErrorMessage());
				}
				//***
				if (retVal != eGRetVal.AllOk) {
					// A pattern whose positions are all empty keeps the failing result and reports
					// an empty error text.
					return SetAdvancedErrorText(retVal, sb.ToString());
				}
			}
			return eGRetVal.AllOk;
		}
		#endregion
		//----------------------------------------------
		#region /* ----------------- Debug Proxy class ------------ */
		//----------------------------------------------
		private class CHeaderDataDebuger {
			/// <summary>
			/// Debugger view of the record: shows the mode, the transformation flag and the table
			/// info, and shows the items in place of the object.
			/// </summary>
			private	CHeaderData	m_Src;
			public CHeaderDataDebuger(CHeaderData f_Src) {
				m_Src	= f_Src;
			}

			public eDataMode DataMode { get { return m_Src.m_DataMode; } }
			public bool DisableTransformation { get { return m_Src.m_DisableTransformation; } }
			public CTableInfo TableInfo { get { return m_Src.m_TableInfo; } }
			/// <summary>
			/// RootHidden shows the array elements directly under the object instead of under a
			/// zz_Items node.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public CDataHeadItem[] zz_Items { get { return m_Src.m_Items; } }
		}
		#endregion
	}
}
