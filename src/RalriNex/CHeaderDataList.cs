/*
 * Holds the column layout of one data record as an array of CDataHeadItem and moves record values
 * between a tab-separated ECR form and a user form, which is split on a configurable separator
 * with optional quoting. OpenTable must run first, since it picks the CTableInfo and output mode
 * that SetNewHeader and the XML output read. SetUserHeader or SetNewHeader then builds the items.
 * Until that happens, most data calls return InvalidCallOrder or null. Values come in through
 * SetDataFromUser, SetDataFromEcr or SetDataWithHeader and go out as CSV, XML variants, raw text
 * or ECR strings, with failures passed to an optional error callback.
 */
#region Using

using System;
using System.Diagnostics;
using System.IO;
using System.Text;

#endregion

namespace Telbetec.RalriNex
{
	/// <summary>
	/// The debugger shows only the item count, and the nested proxy class exposes the mode, the
	/// table and the items.
	/// </summary>
	[DebuggerDisplay("CHeaderDataList: {(m_Items == null) ? 0 : m_Items.Length}")]
	[DebuggerTypeProxy(typeof(CHeaderDataListDebuger))]
	sealed class CHeaderDataList
	{
		#region Variables

		/// <summary>
		/// Tab is the starting value for both separators, so ECR strings and user strings share it
		/// until SetUserItemSeparator changes the user one.
		/// </summary>
		const char DEFAULT_USER_SEPARATOR = '\t';
	
		/// <summary>
		/// No setter here changes it; only the copy constructor copies it, so every ECR split and
		/// join in this class uses tab.
		/// </summary>
		char m_EcrItemSeparator = DEFAULT_USER_SEPARATOR;

		char m_UserItemSeparator = DEFAULT_USER_SEPARATOR;
		/// <summary>
		/// A zero value turns quoting off in SplitUserInput. When it is non-zero and the mode is
		/// CSV, SetNewHeader also passes it to each item.
		/// </summary>
		char m_StringSeparator;

		/// <summary>
		/// Chosen or merged by OpenTable. SetNewHeader and the DataDefined XML output read it
		/// without a null check.
		/// </summary>
		CTableInfo m_TableInfo;
		IIOConvNumTxt m_Num;

		/// <summary>
		/// OpenTable replaces this and uses CSV when it gets no format string, so XML stays in
		/// force only for an instance that never opened a table.
		/// </summary>
		eDataMode m_DataMode = eDataMode.XML;
		/// <summary>
		/// When true, user-side reads and writes go through the items' ECR/EDF methods instead of
		/// their user conversion.
		/// </summary>
		bool m_DisableTransformation;

		/// <summary>
		/// Chosen from the table's "XMLtype" property, and used only when m_DataMode is XML.
		/// </summary>
		private eXML_DataMode m_CurrentXMLmode = eXML_DataMode.AtributesWithID;

		/// <summary>
		/// Optional. Every error report first checks it for null, so ClearError silences reporting.
		/// </summary>
		SetLastErrorAddText m_Err;

		/// <summary>
		/// Null means no header is set: input methods return InvalidCallOrder and output methods
		/// return null.
		/// </summary>
		CDataHeadItem[] m_Items;
		/// <summary>
		/// Name of the XML record element, taken from table property "XMLheader". It may be null,
		/// and the Items layout then omits the wrapping element.
		/// </summary>
		string m_XMLdataHeader;
		/// <summary>
		/// Attribute name for the record index. It defaults to "record_id" when the table has no
		/// "XMLrecord" property.
		/// </summary>
		string m_XML_ID_Tag;
		/// <summary>
		/// Set from table property "MultiData". With a single String item, SetDataFromEcr then
		/// stores the whole input without splitting it.
		/// </summary>
		bool m_IsMultipleData;

		private enum eDataMode 
		{
			CSV = 0,
			RAW = 1,
			XML = 2
		}
		/// <summary>
		/// OpenTable maps the "XMLtype" subtype as follows: attr_id, attr_no, item and data.
		/// Anything else falls back to AtributesWithID.
		/// </summary>
		private enum eXML_DataMode
		{
			Items = 0,
			AtributesNoID = 1,
			AtributesWithID = 2,
			DataDefined = 3
		}

		class CHeaderDataListDebuger
		{
			CHeaderDataList m_Src;

			public CHeaderDataListDebuger(CHeaderDataList f_Src)
			{
				m_Src = f_Src;
			}

			public eDataMode DataMode { get { return m_Src.m_DataMode; } }
			public bool DisableTransformation { get { return m_Src.m_DisableTransformation; } }
			public CTableInfo TableInfo { get { return m_Src.m_TableInfo; } }

			/// <summary>
			/// RootHidden makes the debugger list the items directly under the proxy rather than
			/// under a zz_Items node.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public CDataHeadItem[] zz_Items { get { return m_Src.m_Items; } }
		}

		/// <summary>
		/// The callback gets an error code and extra text. Its return value is ignored here;
		/// SetAdvancedErrorText returns the code it was given.
		/// </summary>
		public delegate eGRetVal SetLastErrorAddText(eGRetVal f_Error, string f_AddDescription);

		#endregion

		#region Constructions

		CHeaderDataList()
		{
		}

		/// <summary>
		/// The converter is stored before the null check, but a null converter still makes the
		/// constructor throw InvalidDataException.
		/// </summary>
		public CHeaderDataList(IIOConvNumTxt f_Num, SetLastErrorAddText f_Err)
		{
			m_Num = f_Num;
			if (f_Num == null) throw new InvalidDataException();
			m_Err = f_Err;
		}

		/// <summary>
		/// Copies only the separators, the callbacks and the transformation flag. The table, the
		/// items and the XML settings are not copied, so OpenTable and a new header are still
		/// needed.
		/// </summary>
		public CHeaderDataList(CHeaderDataList f_SourceSettings)
		{
			m_Num = f_SourceSettings.m_Num;
			m_Err = f_SourceSettings.m_Err;

			m_EcrItemSeparator = f_SourceSettings.m_EcrItemSeparator;
			m_StringSeparator = f_SourceSettings.m_StringSeparator;
			m_UserItemSeparator = f_SourceSettings.m_UserItemSeparator;
			m_DisableTransformation = f_SourceSettings.m_DisableTransformation;
		}

		/// <summary>
		/// Later input calls return InvalidCallOrder until a header is set again.
		/// </summary>
		public void CloseData()
		{
			m_Items = null;
		}

		public void ClearError()
		{
			m_Err = null;
		}

		/// <summary>
		/// Restores tab as the user separator and turns quoting off. The ECR separator is left
		/// alone.
		/// </summary>
		public void ResetUserConfigValues()
		{
			m_UserItemSeparator = DEFAULT_USER_SEPARATOR;
			m_StringSeparator = (char)0;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Zero is rejected because it could not split anything, while SetStringSeparator accepts
		/// zero as "no quoting".
		/// </summary>
		public eGRetVal SetUserItemSeparator(char f_ItemSeparator) 
		{
			if (f_ItemSeparator == (char)0) return eGRetVal.InvalidInputZeroData;
			m_UserItemSeparator = f_ItemSeparator; 
			return eGRetVal.AllOk; 
		}

		public char GetUserItemSeparator() { return m_UserItemSeparator; }

		public eGRetVal SetStringSeparator(char f_StringSeparator) 
		{
			m_StringSeparator = f_StringSeparator; 
			return eGRetVal.AllOk;
		}

		public char GetStringSeparator() { return m_StringSeparator; }

		public eGRetVal DisableTransformationState(bool f_Disable)
		{
			m_DisableTransformation = f_Disable;
			return eGRetVal.AllOk;
		}

		#endregion

		#region User input

		/// <summary>
		/// Splits user text on m_UserItemSeparator and joins quoted runs back together. A piece
		/// that starts with the quote char takes in the following pieces, with the separator put
		/// back, until one ends with the quote char; the outer quotes are then removed. With ';'
		/// and '"', the input a;"b;c";d gives a, b;c, d, and ";" alone gives ;. A quote that is
		/// never closed leaves its pieces untouched. With f_TrimEnd set, trailing empty pieces are
		/// dropped.
		/// </summary>
		public eGRetVal SplitUserInput(string f_InterfaceString, out string[] f_StrArray, bool f_TrimEnd)
		{
			f_StrArray = null;
			if (f_InterfaceString == null) return eGRetVal.InvalidInputZeroData;

			string[] strArray = f_InterfaceString.Split(m_UserItemSeparator);
			// Text with no separator comes back as a single element, even when it is empty or
			// quoted.
			if (strArray.Length == 1) 
			{
				f_StrArray = strArray;
				return eGRetVal.AllOk;
			}

			StringBuilder unesc = new StringBuilder(150);
			for (int i = 0; i < strArray.Length; i++)
			{
				if ((strArray[i] == null) || (strArray[i].Length == 0)) continue;
				// Only pieces that start with the quote char are processed; with quoting off
				// (zero), nothing is unquoted.
				if ((m_StringSeparator == (char)0) || (strArray[i][0] != m_StringSeparator)) continue;
				unesc.Length = 0;
				if (strArray[i].Length > 1)
				{
					unesc.Append(strArray[i]);
					unesc.Remove(0, 1);
					// A piece that both opens and closes the quote, such as "x", is finished here.
					// A lone quote char has length 1 and falls through to the scan.
					if (strArray[i][strArray[i].Length - 1] == m_StringSeparator)
					{
						unesc.Length--;
						strArray[i] = unesc.ToString();
						continue;
					}
				}
				int j = i + 1;
				bool done = false;
				for (; j < strArray.Length; j++)
				{
					unesc.Append(m_UserItemSeparator);
					if ((strArray[j] == null) || (strArray[j].Length == 0))
							continue;
					unesc.Append(strArray[j]);
					if (strArray[j][strArray[j].Length - 1] != m_StringSeparator)
							continue;
					unesc.Length--;
					done = true;
					break;
				}
				if (done)
				{
					// Nulls the pieces taken in, i+1 through j, so the counting and copying below
					// skip them.
					for (int k = i; k < j; k++)
					{
						strArray[k + 1] = null;
					}
					strArray[i] = unesc.ToString();
					unesc.Length = 0;
				}
			}
			int ln = 0;
			// Counts from the end so that trailing empty pieces are skipped while f_TrimEnd is
			// true. The first kept piece clears it, so empty pieces in the middle still count.
			for (int i = strArray.Length - 1; i >= 0; i--) 
			{
				if (strArray[i] == null) continue;
				if (f_TrimEnd && (strArray[i].Length == 0)) continue;
				ln++;
				f_TrimEnd = false;
			}
			// Only reachable when trimming removes every piece, such as input made only of
			// separators.
			if (ln == 0) 
			{
				return eGRetVal.InvalidInputNothingToSend;
			}
			f_StrArray = new string[ln];
			int x = 0;
			// The x limit stops the copy before the trimmed trailing empties, which are the last
			// non-null pieces.
			for (int i = 0; (i < strArray.Length) && (x < f_StrArray.Length); i++)
			{
				if (strArray[i] == null) continue;
				f_StrArray[x++] = strArray[i];
			}
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Fills the items in order from one user string: one piece per item, with no skipping of
		/// fixed items. An empty string is accepted only when there is exactly one item, which then
		/// gets an empty value.
		/// </summary>
		public eGRetVal SetDataFromUser(string f_InterfaceString)
		{
            if (string.IsNullOrEmpty(f_InterfaceString))
            {
				if (m_Items == null) return eGRetVal.InvalidCallOrder;
				if (m_Items.Length != 1) return eGRetVal.InvalidInputZeroData;
				if (m_DisableTransformation)
				{
					m_Items[0].SetDataFromEcr("");
				}
				else
				{
					m_Items[0].SetDataFromUser("");
				}
				return eGRetVal.AllOk;
			}

			string[] strArray;
			eGRetVal ev = SplitUserInput(f_InterfaceString, out strArray, false);
			if (m_Items == null) return eGRetVal.InvalidCallOrder;
			if (ev != eGRetVal.AllOk) return ev;

			int pos = 0;
			foreach(string s in strArray) 
			{
				if (s == null) continue;
				// Extra empty pieces after the last item are ignored, so "a\tb\t" fills two items.
				// A non-empty extra piece returns InvalidInputTooMuchData.
				if ((m_Items.Length == pos) && (s == "")) continue;
				if (m_Items.Length <= pos) return eGRetVal.InvalidInputTooMuchData;
				if (m_Items[pos].ReadOnly)
				{
					ev = m_Items[pos].SetErrorReadOnly();
					break;
				}
				// An empty piece goes to SetEmptyUserData only if the item allows empty values.
				// Otherwise it goes through normal conversion, which may reject it.
				if (s == "" && m_Items[pos].CanBeEmpty)
					m_Items[pos].SetEmptyUserData();
				else
				{
					if (m_DisableTransformation)
					{
						ev = m_Items[pos].SetDataFromEDF(s);
					}
					else
					{
						ev = m_Items[pos].SetDataFromUser(s);
					}
				}
				if (ev != eGRetVal.AllOk) break;
				pos++;
			}

			if (ev != eGRetVal.AllOk)
			{
				// pos was not advanced for the failing item, so the error text comes from that
				// item. Items filled before it keep their new values.
				return SetAdvancedErrorText(ev, m_Items[pos]);
			}

			if (pos != m_Items.Length) return eGRetVal.InvalidInputMissingData;
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Like the single-string overload, but fixed items are skipped, and between f_nMinCount
		/// and f_nMaxCount values are accepted. With items [F, a, b, F, c] and max 2, "x\ty" fills
		/// a and b and sets f_nRealCount to 2, while "x\ty\tz" returns InvalidInputTooMuchData.
		/// With min 3, "x\ty" returns InvalidInputMissingData.
		/// </summary>
		public eGRetVal SetDataFromUser(string f_InterfaceString, int f_nMinCount, int f_nMaxCount, out int f_nRealCount)
		{
            if (string.IsNullOrEmpty(f_InterfaceString))
            {
				f_nRealCount = 0;
				if (f_nMinCount > 0) return eGRetVal.InvalidInputZeroData;
				// Unlike the other overload, empty input with no header returns AllOk here. With a
				// header, every non-fixed item is cleared.
				if (m_Items == null) { return eGRetVal.AllOk; }
				
				for(int i = 0; i < m_Items.Length; i++)
				{
					if (m_Items[i].IsFixed) continue;
					if (m_DisableTransformation)
					{
						m_Items[i].SetDataFromEcr("");
					}
					else
					{
						m_Items[i].SetDataFromUser("");
					}
				}
				return eGRetVal.AllOk;
			}

			f_nRealCount = 0;

			string[] strArray;
			eGRetVal ev = SplitUserInput(f_InterfaceString, out strArray, false);
			if (m_Items == null) return eGRetVal.InvalidCallOrder;
			if (ev != eGRetVal.AllOk) return ev;

			// Counts the items that are not fixed, and the maximum is capped to that count.
			int nObliCnt = m_Items.Length;
			foreach(CDataHeadItem hi in m_Items)
			{
				if (hi.IsFixed) nObliCnt--;
			}

			if (nObliCnt < f_nMaxCount)	f_nMaxCount = nObliCnt;

			int pos = 0;
			foreach(string s in strArray) 
			{
				if (null == s) continue;
				if ((f_nMaxCount <= f_nRealCount) && s == "") continue;
				if (f_nMaxCount <=  f_nRealCount)
				{
					return eGRetVal.InvalidInputTooMuchData;
				}

				// Moves past fixed items so that each piece lands on the next item that is not
				// fixed.
				while ((pos < m_Items.Length) && m_Items[pos].IsFixed)
				{
					pos++;
				}

				if (pos >= m_Items.Length) return eGRetVal.InvalidInputTooMuchData;
				if (m_Items[pos].IsFixed || pos > m_Items.Length)
				{
					return eGRetVal.InvalidInputTooMuchData;
				}
				if (m_Items[pos].ReadOnly)
				{
					ev = m_Items[pos].SetErrorReadOnly();
					break;
				}
				if (s == "" && m_Items[pos].CanBeEmpty)
					m_Items[pos].SetEmptyUserData();
				else
				{
					if (m_DisableTransformation)
					{
						ev = m_Items[pos].SetDataFromEDF(s);
					}
					else
					{
						ev = m_Items[pos].SetDataFromUser(s);
					}
				}
				if (ev != eGRetVal.AllOk) break;
				f_nRealCount++;
				pos++;
			}

			// pos still points at the item that failed, since it is advanced only after a success.
			if (ev != eGRetVal.AllOk) return SetAdvancedErrorText(ev, m_Items[pos]);
			if (f_nRealCount < f_nMinCount)	return eGRetVal.InvalidInputMissingData;

			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Reports the code and returns it, so a caller can pass the result straight back.
		/// </summary>
		private eGRetVal SetAdvancedErrorText(eGRetVal f_ErrVal, CDataHeadItem f_Item)
		{
			if (m_Err != null) m_Err(f_ErrVal, f_Item.GetAdvancedErrorMessage());
			return f_ErrVal;
		}

		private eGRetVal SetAdvancedErrorText(eGRetVal f_ErrVal, string f_ErrText)
		{
			if (m_Err != null) m_Err(f_ErrVal, f_ErrText);
			return f_ErrVal;
		}

		#endregion

		#region ECR input

		/// <summary>
		/// Splits the ECR string on tab and gives the pieces in order to items whose type is not
		/// Unknown; Unknown items take no piece. With [Number, Unknown, String], "5\tabc" gives 5
		/// to the first item and abc to the third. Pieces are not unquoted, and empty pieces are
		/// stored as they are.
		/// </summary>
		public eGRetVal SetDataFromEcr(string f_AppProtocolString)
		{
			if (f_AppProtocolString == null) return eGRetVal.InvalidInputZeroData;
			if (m_Items == null) return eGRetVal.InvalidCallOrder;

			if (m_IsMultipleData) 
			{
				if ((m_Items.Length == 1) && (m_Items[0].Type == eDataTypes.String))
				{
					m_Items[0].SetDataFromEcr(f_AppProtocolString);
					return eGRetVal.AllOk;
				}
			}

			string[] strArray = f_AppProtocolString.Split(m_EcrItemSeparator);
			int pos = 0;
			foreach(string s in strArray) 
			{
				// A piece with no item left for it returns InvalidInputTooMuchData. Earlier items
				// keep the values already stored.
				if (m_Items.Length <= pos) return eGRetVal.InvalidInputTooMuchData;
				while (m_Items[pos].Type == eDataTypes.Unknown)
				{
					pos++;
					if (m_Items.Length <= pos) return eGRetVal.InvalidInputTooMuchData;
				}
				m_Items[pos].SetDataFromEcr(s);
				pos++;
			}

			// Items left over are acceptable only if they are all Unknown. Any other leftover item
			// returns InvalidInputMissingData.
			while (m_Items.Length > pos)
			{
				if (m_Items[pos].Type != eDataTypes.Unknown) return eGRetVal.InvalidInputMissingData;
				pos++;
			}

			return eGRetVal.AllOk;
		}

		#endregion

		#region Data output methods

        /// <summary>
        /// Renders the record in the mode chosen by OpenTable. Only the XML attribute layout with
        /// ID (and its fallback) uses f_RecordIndex; CSV output never includes it.
        /// </summary>
        public string GetDataForUser(string f_RecordIndex)
		{
			switch(m_DataMode) 
			{
				case eDataMode.CSV: return GetDataForUserCSV(null);
				case eDataMode.XML: 
					switch(m_CurrentXMLmode)
					{
						case eXML_DataMode.Items: return GetDataForUserXML_Items(null);
						case eXML_DataMode.AtributesNoID: return GetDataForUserXML_Attr(null);
						case eXML_DataMode.AtributesWithID: return GetDataForUserXML_Attr(f_RecordIndex);
						case eXML_DataMode.DataDefined: return GetDataForUserXML_DataDef();
						default: return GetDataForUserXML_Attr(f_RecordIndex);
					}
				// In RAW mode a single-item record is returned as its bare value. With more items,
				// the output falls back to CSV.
				case eDataMode.RAW:	if ((m_Items != null) && (m_Items.Length == 1))
									{
										if (m_DisableTransformation)
										{
											return m_Items[0].GetDataForEcr();
										}
										else
										{
											return m_Items[0].GetDataForUser();
										}
									}
									else return GetDataForUserCSV(null);
				default : return GetDataForUserCSV(null);
			}
		}

		/// <summary>
		/// Returns the values of the named columns in the order given, each followed by the user
		/// separator. Names are lowercased and compared exactly with each item's EcrHeader. An
		/// unknown name gives an empty field, so the header "Price\tFoo" yields price's value, a
		/// separator, and then a lone separator.
		/// </summary>
		public string GetHeaderCsvDataForUser(string f_Header)
		{
			if (string.IsNullOrEmpty(f_Header))
			{
				return f_Header;
			}
			string[] headerArray;
			SplitUserInput(f_Header.ToLower(), out headerArray, true);
			if (headerArray == null) headerArray = new string[0];

			if (m_Items == null)
			{
				// Without items, the result still has one separator per requested name, so the
				// column count is kept.
				return new string(m_UserItemSeparator, headerArray.Length);
			}
			StringBuilder sb = new StringBuilder(160);
			for(int i = 0; i < headerArray.Length; i++)
			{
				int pos;
				eGRetVal rv = FindHeader(headerArray[i], out pos);
				if ((pos >= 0) && (rv == eGRetVal.AllOk))
				{
					if (m_DisableTransformation)
					{
						sb.Append(m_Items[pos].GetDataForEcr());
					}
					else
					{
						m_Items[pos].GetDataForUser(sb);
					}
				}
				sb.Append(m_UserItemSeparator);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Each value, the last one included, is followed by the user separator. This differs from
		/// GetHeaderForUser, which removes the final one.
		/// </summary>
		string GetDataForUserCSV(string f_RecordIndex)
		{
			if (m_Items == null) return null;
			StringBuilder sb = new StringBuilder(160);
            
            if (f_RecordIndex != null)
            {
                sb.Append(f_RecordIndex);
                sb.Append(m_UserItemSeparator);
            }

			for(int i = 0; i < m_Items.Length; i++)
			{
				if (m_DisableTransformation)
				{
					sb.Append(m_Items[i].GetDataForEcr());
				}
				else
				{
					m_Items[i].GetDataForUser(sb);
				}
				sb.Append(m_UserItemSeparator);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes a space, name="value", with the value passed through CTextConvert.TextToHtml.
		/// </summary>
		void AddXML_value(StringBuilder f_DataString, string f_Name, string f_Value)
		{
			f_DataString.Append(' ');
			f_DataString.Append(f_Name);
			f_DataString.Append("=\"");
			f_DataString.Append(CTextConvert.TextToHtml(f_Value));
			f_DataString.Append('\"');
		}

		void AddXML_item(StringBuilder f_DataString, string f_Name, string f_Value)
		{
			f_DataString.Append('<');
			f_DataString.Append(f_Name);
			f_DataString.Append('>');
			f_DataString.Append(CTextConvert.TextToHtml(f_Value));
			f_DataString.Append('<');
			f_DataString.Append('/');
			f_DataString.Append(f_Name);
			f_DataString.Append('>');
		}

        /// <summary>
        /// Produces one empty-element tag with each item's user header as an attribute name. It
        /// always uses GetDataForUser, whatever m_DisableTransformation says.
        /// </summary>
        string GetDataForUserXML_Attr(string f_RecordIndex)
		{
			if (m_Items == null) return null;

			StringBuilder sb = new StringBuilder(256);
			sb.Append('<');
			sb.Append(m_XMLdataHeader);
            if (f_RecordIndex != null)
            {
                AddXML_value(sb, m_XML_ID_Tag, f_RecordIndex);
            }

			for(int i = 0; i < m_Items.Length; i++)
			{
				AddXML_value(sb, m_Items[i].UserHeader, m_Items[i].GetDataForUser());
			}
			sb.Append(" />");
			return sb.ToString();
		}

		/// <summary>
		/// Builds an element from a definition stored in the table. The single item's ECR value is
		/// split on tab, and its first field names the definition property. For example, key A
		/// reads "XML_A", whose first tab entry is the element name; each later entry is type:tag,
		/// type:tag:mask or a plain tag. In every failing case the output falls back to the Items
		/// layout.
		/// </summary>
		string GetDataForUserXML_DataDef()
		{
			if (m_Items == null) return null;
			if (m_Items.Length != 1) return GetDataForUserXML_Items(null);

			StringBuilder sb = new StringBuilder(256);

			string[] record_data = m_Items[0].GetDataForEcr().Split(m_EcrItemSeparator);
			string xml_definition;
			if (m_TableInfo.GetTableProperty("XML_" + record_data[0], out xml_definition) != eGRetVal.AllOk) return GetDataForUserXML_Items(null);
			string[] xml_attributes = xml_definition.Split(m_EcrItemSeparator);
			string atributes_after_last_data = null;
			bool single_tag_closed;
			
			// A definition with more entries than data fields needs extra text. With 4 entries and
			// 3 fields for key A, it comes from property "XML_Fix_A_4_3" and is appended after the
			// last attribute. A definition with fewer entries than fields falls back.
			if (xml_attributes.Length > record_data.Length)
			{
				string fix_name = string.Format("XML_Fix_{0}_{1}_{2}", record_data[0], xml_attributes.Length, record_data.Length);
				if (m_TableInfo.GetTableProperty(fix_name, out atributes_after_last_data) != eGRetVal.AllOk) return GetDataForUserXML_Items(null);
			}
			else if (xml_attributes.Length != record_data.Length) return GetDataForUserXML_Items(null);

			sb.Append('<');
			sb.Append(xml_attributes[0]);
			// A trailing '/' on the element name marks an empty-element tag. It is removed here
			// and written again as " /" just before the closing '>'.
			if (sb[sb.Length - 1] == '/')
			{
				single_tag_closed = true;
				sb.Length--;
			}
			else single_tag_closed = false;
			// Loops over the data fields, not the definition entries, so unmatched entries are
			// covered only by the fix text.
			for(int i = 1; i < record_data.Length; i++)
			{
				string[] parsX = xml_attributes[i].Split(':');
				eDataTypes dt;
				string xml_tag, data;
				string mask = null;
				switch(parsX.Length)
				{
					case 2:
						dt = CTableInfo.DecodeDataType(parsX[0]);
						xml_tag = parsX[1];
						data = record_data[i];
						break;
					case 3:
						dt = CTableInfo.DecodeDataType(parsX[0]);
						xml_tag = parsX[1];
						data = record_data[i];
						mask = parsX[2];
						break;
					default:
						dt = eDataTypes.Unknown;
						xml_tag = xml_attributes[i];
						data = record_data[i];
						break;
				}
				switch(dt) 
				{
					// Numbers are converted with the instance's converter; the other types use
					// CTextConvert or the item helpers.
					case eDataTypes.Number:
						AddXML_value(sb, xml_tag, m_Num.ConvNumToUser(data));
						break;
					case eDataTypes.BarCode:
					case eDataTypes.Bool:
					case eDataTypes.String:
						AddXML_value(sb, xml_tag, data);
						break;
					// Needs the three-part form, because its mask is split on ';' into the
					// substitution list.
					case eDataTypes.SubstituteTexts:
						AddXML_value(sb, xml_tag, CTextConvert.Substitue(data, mask.Split(';'), true, 0));
						break;
					// A one-character mask names the date separator to remove; any other mask
					// leaves the value as it is.
					case eDataTypes.Date:
						if (mask == null)
						{
							AddXML_value(sb, xml_tag, data);
						}
						else if (mask.Length == 1)
						{
							AddXML_value(sb, xml_tag, CDateDataHeadItem.RemoveDateSeparator(data, mask[0]));
						}
						else
						{
							AddXML_value(sb, xml_tag, data);
						}
						break;
					// Same as Date, and the two-character mask ".." additionally removes ':'.
					case eDataTypes.Time:
						if (mask == null)
						{
							AddXML_value(sb, xml_tag, data);
						}
						else if (mask.Length == 1)
						{
							AddXML_value(sb, xml_tag, CTimeDataHeadItem.RemoveTimeSeparator(data, mask[0]));
						}
						else if (mask == "..")
						{
							AddXML_value(sb, xml_tag, CTimeDataHeadItem.RemoveTimeSeparator(data, ':'));
						}
						else
						{
							AddXML_value(sb, xml_tag, data);
						}
						break;
					default:
						AddXML_value(sb, xml_tag, data);
						break;
				}	
			}
			if (atributes_after_last_data != null)
			{
				sb.Append(atributes_after_last_data);
			}
			if (single_tag_closed)
			{
				sb.Append(" /");
			}
			sb.Append('>');
			return sb.ToString();
		}

		/// <summary>
		/// Writes each item as &lt;header&gt;value&lt;/header&gt; on its own line, wrapped in the
		/// record element when m_XMLdataHeader is set. The final newline is then removed.
		/// </summary>
		string GetDataForUserXML_Items(string f_RecordIndex)
		{
			if (m_Items == null) return null;

			StringBuilder sb = new StringBuilder(256);
            if ((m_XMLdataHeader != null) && (m_XMLdataHeader != ""))
            {
                sb.Append('<');
                sb.Append(m_XMLdataHeader);
                if (f_RecordIndex != null)
                {
                    AddXML_value(sb, m_XML_ID_Tag, f_RecordIndex);
                }
                sb.Append(">\n");
			}
			for(int i = 0; i < m_Items.Length; i++)
			{
				AddXML_item(sb, m_Items[i].UserHeader, m_Items[i].GetDataForUser());
				sb.Append('\n');
			}

            if ((m_XMLdataHeader != null) && (m_XMLdataHeader != ""))
            {
                sb.Append("</");
                sb.Append(m_XMLdataHeader);
                sb.Append(">\n");
            }

			sb.Length--;
			return sb.ToString();
		}

		#endregion

		#region Get user defined string values.

		/// <summary>
		/// User headers joined by the user separator, with the trailing one removed.
		/// </summary>
		public string GetHeaderForUser()
		{
			if (m_Items == null) return null;

			StringBuilder sb = new StringBuilder(256);
			for(int i = 0; i < m_Items.Length; i++)
			{
				sb.Append(m_Items[i].UserHeader);
				sb.Append(m_UserItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		/// <summary>
		/// Lists at most f_MaxCount headers and marks the optional ones with '*'. With 3 items a,
		/// b, c, obligatory count 2 and max 4, the result is "a\tb\t*c".
		/// </summary>
		public string GetHeaderForUser(int f_ObligatoryCount, int f_MaxCount)
		{
			if (m_Items == null) return null;

			StringBuilder sb = new StringBuilder(256);
			if (m_Items.Length < f_MaxCount) f_MaxCount = m_Items.Length;

			for(int i = 0; i < f_MaxCount; i++)
			{
				if (i >= f_ObligatoryCount) sb.Append("*");
				sb.Append(m_Items[i].UserHeader);
				sb.Append(m_UserItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		/// <summary>
		/// Joins strings with the ECR separator. When f_DoNotUseUnknown is set and types are given,
		/// strings whose type is Unknown are dropped, and strings past the end of the types array
		/// are kept. ["1","x","2"] with [Number, Unknown] gives "1\t2".
		/// </summary>
		public string ConvertStringsToEcr(string[] f_AppProtocolStrArray, eDataTypes[] f_DataTypes, bool f_DoNotUseUnknown)
		{
			if (f_AppProtocolStrArray == null) return null;
			StringBuilder sb = new StringBuilder(256);
			if (f_DoNotUseUnknown && (f_DataTypes != null)) 
			{
				int ix = 0;
				foreach(string s in f_AppProtocolStrArray) 
				{
					if ((f_DataTypes.Length <= ix) || (f_DataTypes[ix] != eDataTypes.Unknown))
					{
						sb.Append(s);
						sb.Append(m_EcrItemSeparator);
					}
					ix++;
				}
				if (sb.Length > 0) sb.Length--;
			}
			else 
			{
				foreach(string s in f_AppProtocolStrArray) 
				{
					sb.Append(s);
					sb.Append(m_EcrItemSeparator);
				}
				if (sb.Length > 0) sb.Length--;
			}
			return sb.ToString();
		}

        /// <summary>
        /// Replaces ECR separators with the user separator. For example, "a\tb" with ';' and
        /// f_AddFirstSeparator gives ";a;b".
        /// </summary>
        public string ConvertInternalToExternal(StringBuilder f_Input, bool f_AddFirstSeparator)
        {
            if (f_Input == null) return "";
            if (f_Input.Length == 0) return "";

            StringBuilder sb = new StringBuilder(360);

            if (f_AddFirstSeparator)
                sb.Append(m_UserItemSeparator);

            string[] inputValues = f_Input.ToString().Split(m_EcrItemSeparator);
            foreach (string i in inputValues)
            {
                sb.Append(i);
                sb.Append(m_UserItemSeparator);
            }

            sb.Length--;

            return sb.ToString();
        }

		/// <summary>
		/// The items are cleared first, so a failed call always leaves no header. The names are
		/// lowercased, to match the lowercased EcrHeader lookups.
		/// </summary>
		public eGRetVal SetUserHeader(string f_NewHeader, IGetValueByType f_RefValues)
		{
			m_Items = null;
            if (string.IsNullOrEmpty(f_NewHeader)) return eGRetVal.InvalidInputZeroData;
			string[] headerList;
			SplitUserInput(f_NewHeader.ToLower(), out headerList, true);
			return SetNewHeader(headerList, true, f_RefValues);
		}
		#endregion

		public eGRetVal OpenTable(CTableInfo f_TableInfo, string f_DataFormat)
		{
			return OpenTable(f_TableInfo, null, null, f_DataFormat);
		}

		/// <summary>
		/// Chooses the output mode and the effective table. Open tables are merged pairwise: 1 with
		/// 2, then the result with 3. An unknown format string returns InvalidValue before any
		/// state changes. "xml" and "raw" finish the whole setup and then return TableIsReadOnly,
		/// so callers must treat that code as success with a restriction.
		/// </summary>
		public eGRetVal OpenTable(CTableInfo f_TableInfo1, CTableInfo f_TableInfo2, CTableInfo f_TableInfo3, string f_DataFormat)
		{
			eDataMode dm = eDataMode.CSV;
			bool readOnly = false;
			if (f_DataFormat != null)
			{
				f_DataFormat = f_DataFormat.ToLower();
				switch(f_DataFormat)
				{
					case "xml": dm = eDataMode.XML;readOnly = true;break;
					case "csv": dm = eDataMode.CSV;break;
					case "raw": dm = eDataMode.RAW;readOnly = true;break;
					default: return eGRetVal.InvalidValue;
				}
			}

			// Table 2 takes part only if it is open; table 1 is used as given, even when it is
			// null.
			if ((f_TableInfo2 == null) || (f_TableInfo2.IsOpen == false)) m_TableInfo = f_TableInfo1;
			else if (f_TableInfo1 == null) m_TableInfo = f_TableInfo2;
			else m_TableInfo = new CTableInfo(f_TableInfo1, f_TableInfo2);

			// If the result so far is missing or closed, table 3 replaces it as given; an open
			// table 3 is merged in.
			if ((m_TableInfo == null) || (m_TableInfo.IsOpen == false)) m_TableInfo = f_TableInfo3;
			else if ((f_TableInfo3 != null) && (f_TableInfo3.IsOpen == true))
				m_TableInfo = new CTableInfo(m_TableInfo, f_TableInfo3);

			if (m_TableInfo == null) return eGRetVal.InvalidInputZeroData;
			if (m_TableInfo.GetTableProperty("XMLheader", out m_XMLdataHeader) != eGRetVal.AllOk)
			{
				m_XMLdataHeader = null;
			}
			if (m_TableInfo.GetTableProperty("XMLrecord", out m_XML_ID_Tag) != eGRetVal.AllOk)
			{
				m_XML_ID_Tag = "record_id";
			}
			int i;
			// A positive "NoXML" forbids the XML format. This return leaves m_DataMode unchanged,
			// but the table and XML fields above are already replaced.
			m_TableInfo.GetTableProperty("NoXML", out i);
			if ((i > 0) && (dm == eDataMode.XML))
			{
				return eGRetVal.NotSupportedOperationParam;
			}

			m_TableInfo.GetTableProperty("MultiData", out i);
			if (i > 0) 
			{
				m_IsMultipleData = true;
			}
			else 
			{
				m_IsMultipleData = false;
			}

			// get xml substype
			if (m_TableInfo.GetTableProperty("XMLtype", out f_DataFormat) == eGRetVal.AllOk)
			{
				// The subtype comes from CTableInfo.SplitDataCfg for the "xml" key; a missing or
				// unknown subtype selects attributes with ID.
				string xmlMsg;
				CTableInfo.SplitDataCfg(f_DataFormat, "xml", out xmlMsg);
				switch(xmlMsg)
				{
					case "attr_id": m_CurrentXMLmode = eXML_DataMode.AtributesWithID; break;
					case "attr_no": m_CurrentXMLmode = eXML_DataMode.AtributesNoID; break;
					case "item": m_CurrentXMLmode = eXML_DataMode.Items; break;
					case "data": m_CurrentXMLmode = eXML_DataMode.DataDefined; break;
					default: m_CurrentXMLmode = eXML_DataMode.AtributesWithID; break;
				}
			}
			else
			{
				m_CurrentXMLmode = eXML_DataMode.AtributesWithID;
			}

			// The mode is stored only after every check has passed.
			m_DataMode = dm;
			if (readOnly) return eGRetVal.TableIsReadOnly;
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Creates one item per name through CDataHeadItem.CreateHeaderItemClass against the
		/// current table, which must already be set by OpenTable. goodPos ends as the number of
		/// names, and errPos counts the items created. Failed names are collected in uppercase,
		/// separated by the user separator.
		/// </summary>
		public eGRetVal SetNewHeader(string[] f_HeaderList, bool f_FromUser, IGetValueByType f_RefValues)
		{
			m_Items = null;
			if (f_HeaderList == null) return eGRetVal.InvalidInputZeroData;
			m_Items = new CDataHeadItem[f_HeaderList.Length];
			int goodPos = 0;
			int errPos = 0;
			StringBuilder errText = new StringBuilder(160);
			string strSeparator;
			// Quoting is passed to the items only in CSV mode with a non-zero quote char.
			if (m_StringSeparator != 0 && m_DataMode == eDataMode.CSV) strSeparator = m_StringSeparator.ToString();
			else strSeparator = null;

			m_TableInfo.DisableTransformHead = m_DisableTransformation;

			for(;goodPos < f_HeaderList.Length;goodPos++)
			{
				if (eGRetVal.AllOk == CDataHeadItem.CreateHeaderItemClass(f_HeaderList[goodPos], 
					m_TableInfo, f_FromUser, m_Num, strSeparator, f_RefValues, out m_Items[goodPos]))
				{
					errPos++;
				}
				else 
				{
					errText.Append(f_HeaderList[goodPos].ToUpper());
					errText.Append(m_UserItemSeparator);
				}
			}

			// An empty list returns InvalidInputMissingData. If no name is known, the result is
			// UnknownAllHeaderItems; a partial failure reports the failed names and returns
			// UnknownSomeHeaderItems, and m_Items keeps all its slots.
			if (goodPos == 0) return eGRetVal.InvalidInputMissingData;
			if (errPos == 0) return eGRetVal.UnknownAllHeaderItems;
			if (errPos < goodPos)
			{
				if (errText.Length > 0) errText.Length--;
				return SetAdvancedErrorText(eGRetVal.UnknownSomeHeaderItems, errText.ToString());
			}

			return eGRetVal.AllOk;
		}

		#region Ecr or system related files.

		/// <summary>
		/// Builds a lowercase, tab-separated default header from the table's values, leaving out
		/// entries marked hidden and "Record_ID". Each name is replaced by the table property named
		/// by its uppercase form, or else by its mapping, or else kept as it is.
		/// </summary>
		public static eGRetVal GetHeaderFromTableInfo(IGetValueByType f_RefValues, CTableInfo f_TableInfo, out string f_HeaderList)
		{
			f_HeaderList = null;
			if (f_TableInfo == null) return eGRetVal.InvalidInputZeroData;
			int nItems = f_TableInfo.Count;
			if (nItems <= 0) return eGRetVal.ConfigDataError;

			string[] allHeaders = new string[nItems];
			int ln = 0;
	        string hdrCfg;
	        eDataTypes ed;

	        bool hasHdrItem = f_TableInfo.GetFirstTableValueCfg(f_RefValues, out allHeaders[ln], out hdrCfg, out ed);

			// A hidden entry leaves ln unchanged, so the next value overwrites its slot.
			if (IsHidden(hdrCfg))
			{
				allHeaders[ln] = null;
			}
			else if (hasHdrItem) 
			{
				ln++;
			}

			// Reading stops when the table reports no more values or when Count slots are filled.
			while (hasHdrItem && (ln < nItems))
			{
				hasHdrItem = f_TableInfo.GetNextTableValueCfg(f_RefValues, out allHeaders[ln], out hdrCfg, out ed);
				if (IsHidden(hdrCfg))
				{
					allHeaders[ln] = null;
					continue;
				}
				if (hasHdrItem) ln++;
			}

			StringBuilder sb = new StringBuilder(150);
			nItems = ln;
			ln = 0;
			for(;ln < nItems;ln++)
			{
				if (string.IsNullOrEmpty(allHeaders[ln])) continue;
				if (allHeaders[ln] == "Record_ID") continue;
				if (eGRetVal.AllOk == f_TableInfo.GetTableProperty(allHeaders[ln].ToUpper(), out hdrCfg))
				{
					sb.Append(hdrCfg);
				}
				else if (eGRetVal.AllOk == f_TableInfo.GetMapping(allHeaders[ln], out hdrCfg, false))
				{
					sb.Append(hdrCfg);
				}
				else
				{
					sb.Append(allHeaders[ln]);
				}
				sb.Append("\t");
			}
			// Returns HeaderNotSet when every name was hidden or empty.
			if (sb.Length == 0) return eGRetVal.HeaderNotSet;
			sb.Length--;
			f_HeaderList = sb.ToString().ToLower();
			return eGRetVal.AllOk;
		}

        /// <summary>
        /// A case-sensitive substring test on the value's config text; null or empty counts as
        /// visible.
        /// </summary>
        static bool IsHidden(string param)
        {
            if (string.IsNullOrEmpty(param)) return false;
            return param.Contains("hidden");
        }

		#endregion

		#region User defined string outputs.

		/// <summary>
		/// Replaces ECR separators with the user separator. Every field, the last one included, is
		/// followed by it.
		/// </summary>
		public eGRetVal ConvertHeaderForUser(string f_InternalHeader, out string f_UserHeader)
		{
            if (string.IsNullOrEmpty(f_InternalHeader))
            {
                f_UserHeader = f_InternalHeader; 
				return eGRetVal.InvalidInputZeroData;
			}

			StringBuilder sb = new StringBuilder(f_InternalHeader.Length);
			string[] lst = f_InternalHeader.Split(m_EcrItemSeparator);
			for(int i = 0; i < lst.Length; i++)
			{
				sb.Append(lst[i]);
				sb.Append(GetUserItemSeparator());
			}
			f_UserHeader = sb.ToString();
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Fields line up with m_Items by index, and fixed items are skipped. Fields after the
		/// obligatory count get '*'. With items [F, a, b, c], obligatory count 1, max 2 and input
		/// "f\ta\tb\tc", the result is "a\t*b\t". A header must already be set, because m_Items is
		/// read without a check.
		/// </summary>
		public eGRetVal ConvertHeaderForUser(string f_InternalHeader, out string f_UserHeader, 
			int f_nObligatoryCount, int f_nMaxCount, bool f_bRemoveFixedHeader)
		{
            if (string.IsNullOrEmpty(f_InternalHeader))
            {
                f_UserHeader = f_InternalHeader; 
				return eGRetVal.InvalidInputZeroData;
			}

			StringBuilder sb = new StringBuilder(f_InternalHeader.Length);
			string[] lst = f_InternalHeader.Split(m_EcrItemSeparator);

			int nAllCount = m_Items.Length;
			foreach(CDataHeadItem hi in m_Items)
			{
				if (hi.IsFixed) nAllCount--;
			}

			if (nAllCount < f_nMaxCount) f_nMaxCount = nAllCount;

			int x = 0;
			int p = 0;
			for(;p < f_nMaxCount;)
			{
				if (!m_Items[x].IsFixed)
				{
					if (p >= f_nObligatoryCount) sb.Append("*");
					sb.Append(lst[x]);
					sb.Append(GetUserItemSeparator());
					p++;
				}
				x++;
			}
			f_UserHeader = sb.ToString();
			return eGRetVal.AllOk;
		}
		#endregion
		#region ECR customer protocol strings

		/// <summary>
		/// ECR header names of the items that are not Unknown, joined by tab and uppercased.
		/// </summary>
		public string GetEcrHeader()
		{
			if (m_Items == null) return null;

			StringBuilder sb = new StringBuilder(256);
			for(int i = 0; i < m_Items.Length; i++)
			{
				if (m_Items[i].Type != eDataTypes.Unknown)
				{
					sb.Append(m_Items[i].EcrHeader);
					sb.Append(m_EcrItemSeparator);
				}
			}
			sb.Length -= 1;
			return sb.ToString().ToUpper();
		}

		/// <summary>
		/// ECR values of the items that are not Unknown, joined by tab, in the form SetDataFromEcr
		/// reads back.
		/// </summary>
		public string GetDataForEcr()
		{
			if (m_Items == null) return null;

			StringBuilder sb = new StringBuilder(256);
			for(int i = 0; i < m_Items.Length; i++)
			{
				if (m_Items[i].Type != eDataTypes.Unknown)
				{
					sb.Append(m_Items[i].GetDataForEcr());
					sb.Append(m_EcrItemSeparator);
				}
			}
			sb.Length -= 1;
			return sb.ToString();
		}

		/// <summary>
		/// Fixed items are always written, and at most f_ItemsCount non-fixed, non-Unknown items
		/// are written. The loop breaks only at the next such item, so trailing fixed items still
		/// appear: with [F1, a, F2, b] and count 1, the result is F1, a and F2.
		/// </summary>
		public string GetDataForEcr(int f_ItemsCount)
		{
			if ((m_Items == null) || (f_ItemsCount < 1)) return null;

			StringBuilder sb = new StringBuilder(256);
			for(int i = 0; i < m_Items.Length; i++)
			{
				if (!m_Items[i].IsFixed)
				{
					if (m_Items[i].Type == eDataTypes.Unknown) continue;
					if (f_ItemsCount <= 0) break;
					f_ItemsCount--;
				}

				sb.Append(m_Items[i].GetDataForEcr());
				sb.Append(m_EcrItemSeparator);
			}
			sb.Length -= 1;
			return sb.ToString();
		}
		#endregion

		/// <summary>
		/// Returns the first item whose EcrHeader exactly equals the name (case-sensitive), or
		/// position -1 with UnknownVariable.
		/// </summary>
		private eGRetVal FindHeader(string f_HeaderName, out int f_HeaderPosition)
		{
			f_HeaderPosition = -1;
			if (m_Items == null) return eGRetVal.InvalidCallOrder;

			if (string.IsNullOrEmpty(f_HeaderName)) return eGRetVal.InvalidInputZeroData;
			for(f_HeaderPosition++;f_HeaderPosition < m_Items.Length;f_HeaderPosition++)
			{
				if ((m_Items[f_HeaderPosition].EcrHeader != null) && 
					m_Items[f_HeaderPosition].EcrHeader.Equals(f_HeaderName)) return eGRetVal.AllOk;
			}
			f_HeaderPosition = -1;
			return eGRetVal.UnknownVariable;
		}

		public bool Contains(string f_HeaderName)
		{
			int x;
			return FindHeader(f_HeaderName, out x) == eGRetVal.AllOk; 
		}

		/// <summary>
		/// Writes in ECR form, whatever the transformation flag says.
		/// </summary>
		public eGRetVal SetData(string f_HeaderName, string f_NewData)
		{
			int x;
			eGRetVal locGetPos = FindHeader(f_HeaderName, out x);
			if (locGetPos != eGRetVal.AllOk) return locGetPos;
			m_Items[x].SetDataFromEcr(f_NewData);
			return locGetPos;
		}

		public eGRetVal GetData(string f_HeaderName, out string f_Data)
		{
			int x;
			eGRetVal locGetPos = FindHeader(f_HeaderName, out x);
			if (locGetPos != eGRetVal.AllOk) 
			{
				f_Data = null; 
				return locGetPos;
			}
			f_Data = m_Items[x].GetDataForEcr(); 
			return locGetPos;
		}

		/// <summary>
		/// Pairs tab-separated header names with data fields up to the shorter list. Data for
		/// unknown names, and any data beyond the headers, is appended to f_UnknownData, each piece
		/// prefixed with tab. With headers "a\tzz" and data "1\t2\t3", a gets 1, "\t2\t3" is
		/// collected, and the result is UnknownSomeHeaderItems.
		/// </summary>
		public eGRetVal SetDataWithHeader(String f_HeaderList, string f_DataList, StringBuilder f_UnknownData)
		{
			if (m_Items == null) return eGRetVal.InvalidCallOrder;
			if ((f_HeaderList == null) || (f_DataList == null)) return eGRetVal.InvalidInputZeroData;
			string[] headers = f_HeaderList.Split(m_EcrItemSeparator);
			string[] datas = f_DataList.Split(m_EcrItemSeparator);
			int nMin = headers.Length;
			if (nMin > datas.Length) nMin = datas.Length;
			
			int ix = 0;
			bool goodData = false;
			bool unknownHeader = false;
			for(;ix < nMin;ix++)
			{
				eGRetVal ev = SetData(headers[ix], datas[ix]);
				switch(ev)
				{
					case eGRetVal.AllOk: goodData = true; break;
					case eGRetVal.UnknownVariable:
						if (f_UnknownData != null)
						{
							f_UnknownData.Append(m_EcrItemSeparator);
							f_UnknownData.Append(datas[ix]);
						}
						unknownHeader = true;
						break;
					// Any other failure returns at once, and fields set earlier keep their values.
					default: return ev;
				}
			}
			for(;f_UnknownData != null && ix < datas.Length; ix++) 
			{
				f_UnknownData.Append(m_EcrItemSeparator);
				f_UnknownData.Append(datas[ix]);
			}

			if (unknownHeader && goodData) return eGRetVal.UnknownSomeHeaderItems;
			if (unknownHeader && !goodData) return eGRetVal.UnknownAllHeaderItems;
			return eGRetVal.AllOk;
		}

		/// <summary>
		/// Each entry is a tab-separated pattern matched by index against m_Items, and the first
		/// fully matching pattern is returned as an error. A field is skipped when empty. '*'
		/// requires a non-empty value, and a literal must equal the ECR value. ':' passes the rest
		/// to the item's ChangeConfigValues, whose result becomes the error code, so AllOk there
		/// cancels the match. "\t*\t5" matches when item 1 is non-empty and item 2 is "5". A
		/// pattern with only empty fields matches with an empty message.
		/// </summary>
		public eGRetVal TestError(string[] f_ErrorList, IGetValueByType f_RefValues)
		{
			if (f_ErrorList == null) return eGRetVal.AllOk;
			if (f_ErrorList.Length == 0) return eGRetVal.AllOk;
			eGRetVal haveError = eGRetVal.AllOk;

			StringBuilder addErrMsg = new StringBuilder(160);
			foreach(string ers in f_ErrorList)
			{
				addErrMsg.Length = 0;

				haveError = eGRetVal.InvalidInputDataValue;
				string[] listSrc = ers.Split(m_EcrItemSeparator);
				for(int i = 0; i < listSrc.Length; i++)
				{
					if (string.IsNullOrEmpty(listSrc[i])) continue;

					string value = m_Items[i].GetDataForEcr();
					if (listSrc[i] == "*")
					{
						if (string.IsNullOrEmpty(value))
						{
							haveError = eGRetVal.AllOk;
							break;
						}
						else
						{
							m_Items[i].SetErrorTextInvalidData();
						}
					}
					else if (listSrc[i].StartsWith(":"))
					{
						haveError = m_Items[i].ChangeConfigValues(listSrc[i].Substring(1), f_RefValues);
					}
					else if (listSrc[i] != value)
					{
						// Any mismatch clears the error and moves on to the next pattern.
						haveError = eGRetVal.AllOk;
						break;
					}
					else
					{
						m_Items[i].SetErrorTextInvalidData();
					}

					// The texts of the matched items are joined with ", " and used as the extra
					// error description.
					if (addErrMsg.Length > 0) addErrMsg.Append(", ");
					addErrMsg.Append(m_Items[i].GetAdvancedErrorMessage());
				}

				if (haveError != eGRetVal.AllOk)
				{
					return SetAdvancedErrorText(haveError, addErrMsg.ToString());
				}
			}
			return eGRetVal.AllOk;
		}
	}
}
