using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Telbetec.RalriNex
{
    using System.Globalization;

    /// <summary>
    /// Třída, která udržuje informace o zadaných datech(celá struktura)
    /// </summary>
    [DebuggerDisplay("HeaderDataList: {(m_Items == null) ? 0 : m_Items.Length}")]
    [DebuggerTypeProxy(typeof(HeaderDataListDebuger))]
    internal sealed class HeaderDataList
    {
        // public members
        /// <summary>
        /// Externí delegát pro nastavení chyby včetně doplňujícího textu.
        /// </summary>
        /// <param name="f_Error">Nastavovaná chybová hláška.</param>
        /// <param name="f_AddDescription">Doplňkový popis chyby</param>
        public delegate eGRetVal SetLastErrorAddText(eGRetVal f_Error, string f_AddDescription);

        // public members

        // private members
        char m_UserItemSeparator = '\t';
        /// <summary>
        /// ECR data is always split and joined with this tab, independent of the user separator.
        /// </summary>
        readonly char m_EcrItemSeparator = '\t';
        char m_StringSeparator;
        /// <summary>
        /// Informace o aktuálních tabulkách.
        /// </summary>
        TableInfo m_TableInfo;

        DataMode m_DataMode = DataMode.XML;
        XmlDataMode m_CurrentXMLmode = XmlDataMode.AtributesWithID;        
        readonly InOutConvNumTxt m_Num;
        bool m_DisableTransformation;

        /// <summary>
        /// Externí fce která se volá v případě chyby.
        /// </summary>
        SetLastErrorAddText m_Err;

        /// <summary>
        /// /// Informace o aktuálních nastaveních pro cmd_Get_Reading_Result
        /// </summary>
        DataHeadItem[] m_Items;

        /// <summary>
        /// Řídící textové informace pro XML data.
        /// </summary>
        string m_XMLdataHeader;
        string m_XML_ID_Tag;
        bool m_IsMultipleData;
        // private members
        #region SetEnvironment
        /// <summary>
        /// Konstruktor třídy.
        /// </summary>
        /// <param name="f_Num">Převodní třída pro </param>
        /// <param name="f_Err"></param>
        public HeaderDataList(InOutConvNumTxt f_Num, SetLastErrorAddText f_Err)
        {
            m_Num = f_Num;
            // A null converter throws InvalidDataException.
            if (f_Num == null)
            {
                throw new System.IO.InvalidDataException();
            }
            // f_Err may be null; errors then come back only as codes.
            this.m_Err = f_Err;
        }

        /// <summary>
        /// Výchozí konstruktor
        /// </summary>
        private HeaderDataList() { }

        /// <summary>
        /// Konstruktor inicializující data podle vzoru.
        /// Používá se zejména v multi threaded aplikacích kde nelze použít
        /// Global instanci, ale je nutno si vytvořit vlastní vlákno obsluhy.
        /// </summary>
        /// <param name="f_SourceSettings">Vzor ze kterého se inicializují hodnoty</param>
        public HeaderDataList(HeaderDataList f_SourceSettings)
        {
            // Only the converter, error callback, separators and transformation flag are copied.
            // The new instance has no header and no table, and uses the default XML mode until
            // OpenTable.
            m_Num = f_SourceSettings.m_Num;
            m_Err = f_SourceSettings.m_Err;
            m_EcrItemSeparator = f_SourceSettings.m_EcrItemSeparator;
            m_StringSeparator = f_SourceSettings.m_StringSeparator;
            m_UserItemSeparator = f_SourceSettings.m_UserItemSeparator;
            m_DisableTransformation = f_SourceSettings.m_DisableTransformation;
        }

        #endregion

        #region Common

        /// <summary>
        /// Uvolní aktuální data.
        /// </summary>
        public void CloseData()
        {
            m_Items = null;
        }


        /// <summary>
        /// Zruší externí obsluhu chyb.
        /// </summary>
        public void ClearError()
        {
            m_Err = null;
        }


        /// <summary>
        /// Vrací data do výchozího stavu.
        /// </summary>
        public void ResetUserConfigValues()
        {
            // The transformation flag and error callback are not reset here.
            m_UserItemSeparator = '\t';
            m_StringSeparator = '\0';
        }

        /// <summary>
        /// Nastavení separátoru položek.
        /// </summary>
        /// <param name="f_ItemSeparator"></param>
        /// <returns></returns>
        public eGRetVal SetUserItemSeparator(char f_ItemSeparator)
        {
            // '\0' is rejected because it marks the string separator as unused.
            if (f_ItemSeparator == '\0')
            {
                return eGRetVal.InvalidInputZeroData;
            }
            m_UserItemSeparator = f_ItemSeparator;
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Načtení informace o interním separátoru položek.
        /// </summary>
        /// <returns></returns>
        public char GetUserItemSeparator()
        {
            return m_UserItemSeparator;
        }

        /// <summary>
        /// Nastaví separátor textů.
        /// </summary>
        /// <param name="f_StringSeparator"></param>
        /// <returns></returns>
        public eGRetVal SetStringSeparator(char f_StringSeparator)
        {
            // '\0' switches quoting off, both in SplitUserInput and in SetNewHeader.
            m_StringSeparator = f_StringSeparator;
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Načtení informace o interním separátoru položek.
        /// </summary>
        /// <returns></returns>
        public char GetStringSeparator()
        {
            return m_StringSeparator;
        }

        /// <summary>
        /// Nastaví potlačení transformace dat jak na vstupy tak na výstupy.
        /// </summary>
        /// <param name="f_Disable"></param>
        /// <returns></returns>
        public eGRetVal DisableTransformationState(bool f_Disable)
        {
            m_DisableTransformation = f_Disable;
            return eGRetVal.AllOk;
        }


 

        #endregion

        #region ReceiveFromUser

        /// <summary>
        /// Strings are separated by separator. Empty string is possible as valid item.
        /// RAW string is supported. 
        /// </summary>
        /// <param name="f_InterfaceString">String for splitin. If null it is treated as error.</param>
        /// <param name="f_StrArray">Output string array if other error occures isn't changed.</param>
        /// <param name="f_TrimEnd">The sign that enables the timing (true), which removes empty strings from the end of the input string</param>
        /// <returns>Okey/error</returns>
        public eGRetVal SplitUserInput(string f_InterfaceString, out string[] f_StrArray, bool f_TrimEnd)
        {
            f_StrArray = null;
            if (f_InterfaceString == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }
            string[] strArray;
            strArray = f_InterfaceString.Split(m_UserItemSeparator);
            // A single piece returns at once, so quote stripping and end trimming apply only when
            // the user separator occurs in the input. An empty input gives one empty item.
            if (strArray.Length == 1)
            {   // neni neprve jeden data, denici neplati
                f_StrArray = strArray;
                return eGRetVal.AllOk;
            }

            StringBuilder outString = new StringBuilder(150);
            for (int flow = 0; flow < strArray.Length; flow++)
            {
                // An item that starts with the string separator opens a quoted value, which may
                // itself hold the user separator. With ';' as string separator and tab as user
                // separator, "a\t;b\tc;\td" splits to "a", ";b", "c;", "d" and ends up as "a",
                // "b\tc", "d".
                if (!string.IsNullOrEmpty(strArray[flow]) && m_StringSeparator != 0 && strArray[flow][0] == m_StringSeparator)
                {   //we can go in
                    //for yes clean the outstring
                    outString.Length = 0;
                    if (strArray[flow].Length > 1)
                    {
                        outString.Append(strArray[flow]);
                        outString.Remove(0, 1);     //drop first char
                        // A quoted item that also ends with the string separator is complete in
                        // itself, so ";x;" becomes "x". A lone ";" has length 1 and falls through
                        // to the joining loop with an empty buffer.
                        if (strArray[flow][strArray[flow].Length - 1] == m_StringSeparator)
                        {   //we have closing separator
                            --outString.Length;     //drop last char
                            strArray[flow] = outString.ToString();
                            continue;
                        }
                    }
                    //so we have something in outString and next current string isn't empty
                    //and we doesn't have closing separator
                    int flow1 = flow + 1;
                    bool found = false;
                    for (; flow1 < strArray.Length; flow1++)
                    {
                        // Each following piece is rejoined with the user separator that Split
                        // removed, so an empty piece still restores one separator.
                        outString.Append(m_UserItemSeparator);
                        if (strArray[flow1] == null || strArray[flow1].Length == 0)
                        {   //is empty do next step
                        }
                        else
                        {   //we can do some work
                            outString.Append(strArray[flow1]);
                            if (strArray[flow1][strArray[flow1].Length - 1] == m_StringSeparator)
                            {   //we are in end
                                --outString.Length;     //clear last separator
                                found = true;
                                break;
                            }
                        }
                    }
                    // Without a closing separator nothing is merged, and the opening item keeps
                    // its leading separator. The scan then goes on with the next item.
                    if (found)
                    {
                        //clear all up to last record
                        for (int clearCnt = flow; clearCnt < flow1; clearCnt++)
                        {
                            // Pieces merged into the quoted value are set to null so the counting
                            // and copying passes below skip them. The slots cleared run from flow
                            // + 1 up to and including flow1.
                            strArray[clearCnt + 1] = null;
                        }
                        strArray[flow] = outString.ToString();
                        outString.Length = 0;
                    }
                }
            }
            int cnt = 0;
            // Counting runs from the end so that, with f_TrimEnd, only trailing empty items are
            // dropped. Once the first non-empty item is met, f_TrimEnd is cleared and inner empty
            // items count. With trimming, "a\t\tb\t\t" gives "a", "", "b".
            for (int flow = strArray.Length - 1; flow >= 0; flow--)
            {
                if (strArray[flow] == null || (f_TrimEnd && string.IsNullOrEmpty(strArray[flow])))
                { //chcem jen pokud mam zadano ze to chci zkrátit nebo o prázdný řetěz
                }
                else
                {
                    cnt++;
                    f_TrimEnd = false;
                }
            }
            // If nothing is left after merging and trimming, for example only separators with
            // f_TrimEnd set, this reports nothing to send and f_StrArray stays null.
            if (cnt == 0)
            {
                return eGRetVal.InvalidInputNothingToSend;
            }
            f_StrArray = new string[cnt];
            cnt = 0;
            // Null slots are skipped, and the cnt limit stops the copy before the trimmed trailing
            // empty items.
            for (int flow = 0; flow < strArray.Length && cnt < f_StrArray.Length; flow++)
            {
                if (strArray[flow] != null)
                {
                    f_StrArray[cnt++] = strArray[flow];
                }
            }
            return eGRetVal.AllOk;
        }


 

        /// <summary>
        /// Nastaví data které uživatel zadal.
        /// </summary>
        /// <param name="userValues"></param>
        /// <returns></returns>
        public eGRetVal SetDataFromUser(string userValues)
        {
            // The header must be set first by SetUserHeader or SetNewHeader. After CloseData this
            // returns InvalidCallOrder.
            if (m_Items == null)
            {
                return eGRetVal.InvalidCallOrder;
            }
            eGRetVal nRetVal;
            if (string.IsNullOrEmpty(userValues))
            {   //specialni pripady 
                // An empty input is accepted only when the header has exactly one item. With more
                // items it is reported as zero data.
                if (m_Items.Length == 1)
                {   //jedna polozka muze byt prazdna
                    if (m_Items[0].CanBeEmpty)
                    {
                        m_Items[0].SetEmptyUserData();
                        return eGRetVal.AllOk;
                    }
                    if (m_DisableTransformation)
                    {
                        nRetVal = m_Items[0].SetDataFromEDF("");
                    }
                    else
                    {
                        nRetVal = m_Items[0].SetDataFromUser("");
                    }
                    if (nRetVal == eGRetVal.AllOk)
                    {
                        return eGRetVal.AllOk;
                    }
                    return SetAdvancedErrorText(nRetVal, m_Items[0]);
                }
                return eGRetVal.InvalidInputZeroData;
            }
            string[] userItemsArray;
            nRetVal = SplitUserInput(userValues, out userItemsArray, false);
            if (nRetVal != eGRetVal.AllOk)
            {
                return nRetVal;
            }

            int itemIndex = 0;
            bool canBeEmpty = true;
            foreach (string itemData in userItemsArray)
            {   //prochazim nejprve uzivatelske pole
                bool isEmptyString = string.IsNullOrEmpty(itemData);
                // One extra empty item after all header items are filled is tolerated, such as one
                // from a trailing separator. canBeEmpty allows only one; a second is reported as
                // too much data.
                if (isEmptyString && m_Items.Length == itemIndex && canBeEmpty)
                {   //posledni prazdny element nevadi, ale kdyz nebude prazna plate error.
                    canBeEmpty = false;
                    continue;
                }
                if (m_Items.Length <= itemIndex)
                {   //konec ale prisla dalsi data, to neplati.
                    return eGRetVal.InvalidInputTooMuchData;
                }
                if (m_Items[itemIndex].ReadOnly)
                {
                    nRetVal = m_Items[itemIndex].SetErrorReadOnly();
                    break;
                }
                // This branch leaves nRetVal untouched. It is still AllOk from the split or the
                // previous item, because any failure breaks out of the loop.
                if (isEmptyString && m_Items[itemIndex].CanBeEmpty)
                {   //nastavuju nejprve prazdne
                    //pokud mam prazdnou i required kontrola je ve funkci
                    m_Items[itemIndex].SetEmptyUserData();
                }
                else if (m_DisableTransformation)
                {
                    nRetVal = m_Items[itemIndex].SetDataFromEDF(itemData);
                }
                else
                {
                    nRetVal = m_Items[itemIndex].SetDataFromUser(itemData);
                }
                if (nRetVal != eGRetVal.AllOk)
                {   //jedna data nelze zadat, koncim
                    break;
                }
                itemIndex++;
            }
            if (nRetVal != eGRetVal.AllOk)
            {
                // After a break itemIndex has not been advanced, so it still points at the item
                // that failed or was read-only.
                return SetAdvancedErrorText(nRetVal, m_Items[itemIndex]);
            }
            // Fewer user items than header items is missing data. With three header items, "a\tb"
            // ends here.
            if (itemIndex != m_Items.Length)
            {
                return eGRetVal.InvalidInputMissingData;
            }
            return eGRetVal.AllOk;
        }

        #region setDataFromUser
        /// <summary>
        /// Setting data from Client "SetDataFromUser2"
        /// </summary>
        /// <param name="userValues">Client list of data</param>
        /// <param name="userMinimalArguments">Client minimal arguments</param>
        /// <param name="userMaximalArguments">Client maximal arguments</param>
        /// <param name="userRealArguments">Real arguments given from Client</param>
        /// <returns></returns>
        public eGRetVal SetDataFromUser(string userValues, int userMinimalArguments, int userMaximalArguments, out int userRealArguments)
        {
            eGRetVal nRetVal;
            if (string.IsNullOrEmpty(userValues))
            {   //specialni pripady 
                // With no input and a minimum of zero, every non-fixed item is set to its empty
                // value, and fixed items keep their data. userRealArguments stays 0.
                if (userMinimalArguments <= 0)   //mozna budu prazdna
                {
                    if (m_Items == null)
                    {
                        userRealArguments = 0;
                        return eGRetVal.AllOk;
                    }
                    for (int itemIndex = 0; itemIndex < m_Items.Length; itemIndex++)
                    {
                        if (m_Items[itemIndex].IsFixed == false)    //fixni parametry se neprochazi
                        {
                            if (m_Items[itemIndex].CanBeEmpty)
                            {
                                m_Items[itemIndex].SetEmptyUserData();
                                nRetVal = eGRetVal.AllOk;
                            }
                            else if (m_DisableTransformation)
                            {
                                nRetVal = m_Items[itemIndex].SetDataFromEDF("");
                            }
                            else
                            {
                                nRetVal = m_Items[itemIndex].SetDataFromUser("");
                            }
                            if (nRetVal != eGRetVal.AllOk)
                            {
                                userRealArguments = 0;
                                return SetAdvancedErrorText(nRetVal, m_Items[itemIndex]);
                            }
                        }
                    }
                    userRealArguments = 0;
                    return eGRetVal.AllOk;
                }
                userRealArguments = 0;
                return eGRetVal.InvalidInputZeroData;
            }
            // m_Items is checked only after the empty-input case, so an empty input with a zero
            // minimum succeeds even without a header.
            if (m_Items == null)
            {
                userRealArguments = 0;
                return eGRetVal.InvalidCallOrder;
            }
            string[] userItemsArray;
            nRetVal = SplitUserInput(userValues, out userItemsArray, false);
            if (nRetVal != eGRetVal.AllOk)
            {
                userRealArguments = 0;
                return nRetVal;
            }

            int itemsIndex = 0;
            int userItemIndex = 0;
            bool canBeEmpty = true;
            foreach (string userItem in userItemsArray)
            {   //prochazim nejprve uzivatelske pole
                bool isEmpty = string.IsNullOrEmpty(userItem);
                // One empty item at position userMaximalArguments is tolerated once, the same way
                // as the trailing empty item in the single-argument overload.
                if (userItemIndex == userMaximalArguments && isEmpty && canBeEmpty)
                {   //posledni prazdny element nevadi, ale kdyz nebude prazna plate error.
                    canBeEmpty = false;
                    continue;
                }
                // Fixed items take no user input. User values fill only the non-fixed items, in
                // order.
                while (itemsIndex < m_Items.Length && m_Items[itemsIndex].IsFixed == true)
                {   //fixni hodnoty se preskakuji
                    itemsIndex++;
                }
                // Too much data is reported once userItemIndex exceeds userMaximalArguments, or
                // when no non-fixed item is left for the value.
                if (userItemIndex > userMaximalArguments || itemsIndex >= m_Items.Length)
                {   //konec ale prisla dalsi data, to neplati.
                    // On every return userRealArguments holds the number of user values accepted
                    // before the stop, which is also the index of a failing value.
                    userRealArguments = userItemIndex;
                    return eGRetVal.InvalidInputTooMuchData;
                }
                if (m_Items[itemsIndex].ReadOnly)
                {
                    nRetVal = m_Items[itemsIndex].SetErrorReadOnly();
                    userRealArguments = userItemIndex;
                    return SetAdvancedErrorText(nRetVal, m_Items[itemsIndex]);
                }
                // In the empty branch nRetVal keeps AllOk from the previous step, since any
                // failure returns at once.
                if (m_Items[itemsIndex].CanBeEmpty && isEmpty)
                {   //nastavuju nejprve prazdne
                    //pokud mam prazdnou i required kontrola je ve funkci
                    m_Items[itemsIndex].SetEmptyUserData();
                }
                else if (m_DisableTransformation)
                {
                    nRetVal = m_Items[itemsIndex].SetDataFromEDF(userItem);
                }
                else
                {
                    nRetVal = m_Items[itemsIndex].SetDataFromUser(userItem);
                }
                if (nRetVal != eGRetVal.AllOk)
                {   //jedna data nelze zadat, koncim
                    userRealArguments = userItemIndex;
                    return SetAdvancedErrorText(nRetVal, m_Items[itemsIndex]);
                }
                itemsIndex++;
                userItemIndex++;
            }
            userRealArguments = userItemIndex;
            // The minimum is checked only after all values are applied, so items already set keep
            // their new data when this fails.
            if (userItemIndex < userMinimalArguments)
            {
                return eGRetVal.InvalidInputMissingData;
            }
            return eGRetVal.AllOk;
        }
        #endregion



        /// <summary>
        /// Nastaví pokročilou chybu pro object DataHeadItem
        /// </summary>
        /// <param name="f_ErrVal"></param>
        /// <param name="f_Item">Objekt v němž se nachází</param>
        /// <returns></returns>
        private eGRetVal SetAdvancedErrorText(eGRetVal f_ErrVal, DataHeadItem f_Item)
        {
            // The callback's return value is ignored, and the original code is always returned.
            if (m_Err != null)
            {
                m_Err(f_ErrVal, f_Item.GetAdvancedErrorMessage());
            }
            return f_ErrVal;
        }

        /// <summary>
        /// Nastaví pokročilou chybu pro object DataHeadItem
        /// </summary>
        /// <param name="f_ErrVal"></param>
        /// <param name="f_ErrText">Chybový text</param>
        /// <returns></returns>
        private eGRetVal SetAdvancedErrorText(eGRetVal f_ErrVal, string f_ErrText)
        {
            if (m_Err != null)
            {
                m_Err(f_ErrVal, f_ErrText);
            }
            return f_ErrVal;
        }

        #endregion

        #region ReceiveFromEcr

        /// <summary>
        /// Převza data ze strojové části.
        /// Musí být samé externí data v RAW podobě
        /// </summary>
        /// <param name="f_AppProtocolString"></param>
        /// <returns></returns>
        public eGRetVal SetDataFromEcr(string f_AppProtocolString)
        {
            if (f_AppProtocolString == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }
            if (m_Items == null)
            {
                return eGRetVal.InvalidCallOrder;
            }
            // With MultiData set in the table and a single string item, the whole ECR string,
            // separators included, goes unsplit into that one item.
            if (m_IsMultipleData && m_Items.Length == 1 && m_Items[0].Type == DataTypes.String)
            {   //my primarne nastavujeme flag multi data v header tabulce
                m_Items[0].SetDataFromEcr(f_AppProtocolString);
                return eGRetVal.AllOk;
            }
            string[] appItemsArray;
            appItemsArray = f_AppProtocolString.Split(m_EcrItemSeparator);

            int itemsIndex = 0;
            foreach (string appItem in appItemsArray)
            {
                if (m_Items.Length <= itemsIndex)
                {   //konec ale prisla dalsi data, to neplati.
                    return eGRetVal.InvalidInputTooMuchData;
                }
                // Unknown items take no ECR value; the value goes to the next known item. With
                // items Number, Unknown, String, the input "1\tx" sets item 0 to "1" and item 2 to
                // "x".
                while (m_Items[itemsIndex].Type == DataTypes.Unknown)
                {   //unknown polozky jsou ignorovany
                    itemsIndex++;
                    if (m_Items.Length <= itemsIndex)
                    {   //konec ale prisla dalsi data, to neplati.
                        return eGRetVal.InvalidInputTooMuchData;
                    }
                }
                m_Items[itemsIndex].SetDataFromEcr(appItem);
                itemsIndex++;
            }//foreach
            // Trailing Unknown items may stay without data. Any other item left over means missing
            // data.
            for (; m_Items.Length > itemsIndex; itemsIndex++)
            {   //u pole je pouze chybet nesmi 
                if (m_Items[itemsIndex].Type != DataTypes.Unknown)
                {
                    return eGRetVal.InvalidInputMissingData;
                }
            }
            return eGRetVal.AllOk;
        }
        #endregion


        #region SendToUser

        /// <summary>
        /// Převezme data od stroje a převede je na data pro uživatele
        /// Nutno doplnit info.
        /// </summary>
        /// <param name="f_RecordIndex">Index záznamu v sekvenci.</param>
        /// <returns>Výstupní očekávaný string</returns>
        public string GetDataForUser(string f_RecordIndex)
        {
            switch (m_DataMode)
            {
                case DataMode.XML:
                    switch (m_CurrentXMLmode)
                    {
                        case XmlDataMode.Items:
                            // Item mode and attributes without id get no record index.
                            return GetDataForUserXML_Items(null);
                        case XmlDataMode.AtributesNoID:
                            return GetDataForUserXML_Attr(null);
                        case XmlDataMode.AtributesWithID:
                            return GetDataForUserXML_Attr(f_RecordIndex);
                        case XmlDataMode.DataDefined:
                            return GetDataForUserXML_DataDef();
                        default:
                            return GetDataForUserXML_Attr(f_RecordIndex);
                    }
                case DataMode.CSV:
                    return GetDataForUserCSV(null);
                case DataMode.RAW:
                    // RAW with a single item returns that item's value alone, as ECR data when
                    // transformation is disabled. Otherwise RAW falls back to CSV.
                    if (m_Items != null && m_Items.Length == 1)
                    {   //pouze pres DataHeadItm mozme providit tlv data - version,generraci,hash
                        if (m_DisableTransformation)
                        {
                            return m_Items[0].GetDataForEcr();
                        }
                        return m_Items[0].GetDataForUser();
                    }
                    return GetDataForUserCSV(null);
                default:
                    return GetDataForUserCSV(null);
            }
        }

        
        /// <summary>
        /// Převezme data od stroje a převede je na data pro uživatele na
        /// podkladě zadaných oddělených entit
        /// </summary>
        /// <param name="f_Header">Entity ke kterým se převádějí data</param>
        public string GetHeaderCsvDataForUser(string f_Header)
        {
            if (string.IsNullOrEmpty(f_Header))
            {
                return f_Header;
            }
            string[] strHeader;
            // The names are lowercased and trailing empty names trimmed. A failed split is treated
            // as an empty list.
            SplitUserInput(f_Header.ToLower(), out strHeader, true);
            if (strHeader == null)
            {
                strHeader = new string[0];
            }
            if (m_Items == null)
            {
                // Without a header, one separator is returned per requested name, so the field
                // count still matches.
                return new string(m_UserItemSeparator, strHeader.Length);
            }
            StringBuilder returnVal = new StringBuilder(160);
            for (int itemCounter = 0; itemCounter < strHeader.Length; itemCounter++)
            {
                int itemPos;
                // FindHeader compares against EcrHeader by exact string equality.
                eGRetVal nRetVal = FindHeader(strHeader[itemCounter], out itemPos);
                if (itemPos >= 0 && nRetVal == eGRetVal.AllOk)
                {
                    if (m_DisableTransformation)
                    {
                        returnVal.Append(m_Items[itemPos].GetDataForEcr());
                    }
                    else
                    {
                        m_Items[itemPos].GetDataForUser(returnVal);
                    }
                }
                // A separator follows every requested name, found or not, which keeps positions
                // aligned. Unknown names give empty fields.
                returnVal.Append(m_UserItemSeparator);
            }
            return returnVal.ToString();
        }


        /// <summary>
        /// Převezme data od stroje a převede je na data pro uživatele, které jsou odděleny separátorem v CSV
        /// Nutno doplnit info.
        /// </summary>
        /// <returns>Výstupní očekávaný string</returns>
        private string GetDataForUserCSV(string f_RecordIndex)
        {
            if (m_Items == null)
            {
                return null;
            }

            StringBuilder returnVal = new StringBuilder(160);
            if (f_RecordIndex != null)
            {
                returnVal.Append(f_RecordIndex);
                returnVal.Append(m_UserItemSeparator);
            }
            for (int itemCounter = 0; itemCounter < m_Items.Length; itemCounter++)
            {
                if (m_DisableTransformation)
                {
                    returnVal.Append(m_Items[itemCounter].GetDataForEcr());
                }
                else
                {
                    m_Items[itemCounter].GetDataForUser(returnVal);
                }
                // Every value, the last included, is followed by the user separator, so two items
                // give "1\t2\t".
                returnVal.Append(m_UserItemSeparator);
            }
            return returnVal.ToString();
        }


        /// <summary>
        /// Doplnení XML atributu z hodnot.
        /// AddXML_value(f_Item.UserHeader, f_Item.Value);
        /// </summary>
        /// <param name="f_DataString">Převáděný string.</param>
        /// <param name="f_Name">Jméno atributu.</param>
        /// <param name="f_Value">Hodnota atributu</param>
        private static void AddXML_value(StringBuilder f_DataString, string f_Name, string f_Value)
        {
            // The leading space separates the attribute from the element name or the previous
            // attribute. Only the value is escaped by TextToHtml, not the name.
            f_DataString.Append(' ');
            f_DataString.Append(f_Name);
            f_DataString.Append("=\"");
            f_DataString.Append(TextConvert.TextToHtml(f_Value));
            f_DataString.Append('"');
        }


        /// <summary>
        /// Doplnení XML tagu  z hodnot.
        /// </summary>
        /// <param name="f_DataString">Převáděný string.</param>
        /// <param name="f_Name">Jméno položky.</param>
        /// <param name="f_Value">Hodnota položky</param>
        private static void AddXML_item(StringBuilder f_DataString, string f_Name, string f_Value)
        {
            f_DataString.Append('<');
            f_DataString.Append(f_Name);
            f_DataString.Append('>');
            f_DataString.Append(TextConvert.TextToHtml(f_Value));
            f_DataString.Append("</");
            f_DataString.Append(f_Name);
            f_DataString.Append('>');
        }

        /// <summary>
        /// Převezme data a převede je do XML tagu s atributy
        /// </summary>
        /// <param name="f_RecordIndex"></param>
        /// <returns></returns>
        private string GetDataForUserXML_Attr(string f_RecordIndex)
        {
            if (m_Items == null)
            {
                return null;
            }
            // The output has the form <header record_id="3" a="1" b="2" />, with the id attribute
            // only when f_RecordIndex isn't null.
            StringBuilder returnVal = new StringBuilder(256);
            returnVal.Append('<');
            returnVal.Append(m_XMLdataHeader);
            if (f_RecordIndex != null)
            {
                AddXML_value(returnVal, m_XML_ID_Tag, f_RecordIndex);
            }
            for (int counter = 0; counter < m_Items.Length; counter++)
            {
                AddXML_value(returnVal, m_Items[counter].UserHeader, m_Items[counter].GetDataForUser());
            }
            returnVal.Append(" />");
            return returnVal.ToString();
        }


        /// <summary>
        /// Just for single structure data read from device
        /// </summary>
        /// <returns></returns>
        private string GetDataForUserXML_DataDef()
        {
            if (m_Items == null)
            {
                return null;
            }
            // This needs exactly one item. Otherwise, and on any definition mismatch, the output
            // falls back to item mode.
            if (m_Items.Length != 1)
            {   //musi byt aspon jedna polozka kvuli info o tagu
                return GetDataForUserXML_Items(null);
            }
            StringBuilder returnVal = new StringBuilder(256);

            string[] headerDef;
            // The single item's ECR data is itself ECR-separated. Its first field names the
            // definition, which is looked up as the table property "XML_" plus that field.
            headerDef = m_Items[0].GetDataForEcr().Split(m_EcrItemSeparator);
            string dataDef;
            if (m_TableInfo.GetTableProperty("XML_" + headerDef[0], out dataDef) != eGRetVal.AllOk)
            {
                return GetDataForUserXML_Items(null);
            }

            string[] xmlDef;
            // Field 0 of the definition is the element name; a trailing '/' makes the element
            // self-closing. Each further field is "type:name" or "type:name:extra" and applies to
            // the data field at the same position.
            xmlDef = dataDef.Split(m_EcrItemSeparator);
            string extraInfo = null;
            // A definition longer than the data needs an extra property named from the key and
            // both lengths. Key K with 4 definition fields and 3 data fields looks up
            // "XML_Fix_K_4_3", and its text is appended as is before the tag ends. Any other
            // length mismatch falls back to item mode.
            if (xmlDef.Length > headerDef.Length)
            {
                string extraInfoName = string.Format(CultureInfo.InvariantCulture, "XML_Fix_{0}_{1}_{2}",
                                                                         headerDef[0], xmlDef.Length, headerDef.Length);
                if (m_TableInfo.GetTableProperty(extraInfoName, out extraInfo) != eGRetVal.AllOk)
                {
                    return GetDataForUserXML_Items(null);
                }
            }
            else if (xmlDef.Length != headerDef.Length)
            {
                return GetDataForUserXML_Items(null);
            }

            returnVal.Append('<');
            returnVal.Append(xmlDef[0]);
            bool endTag;
            if (returnVal[returnVal.Length - 1] == '/')
            {
                endTag = true;
                returnVal.Length--;
            }
            else
            {
                endTag = false;
            }
            // Attributes are produced only for positions that have data. Definition fields beyond
            // the data are covered by the extra text.
            for (int counter = 1; counter < headerDef.Length; counter++)
            {
                string[] itemData = xmlDef[counter].Split(':');
                DataTypes complDataHead;
                string headerName;
                string headerValue;
                string addInfo = null;
                switch (itemData.Length)
                {
                    case 2:
                        complDataHead = TableInfo.DecodeDataType(itemData[0]);
                        headerName = itemData[1];
                        headerValue = headerDef[counter];
                        break;
                    case 3:
                        complDataHead = TableInfo.DecodeDataType(itemData[0]);
                        headerName = itemData[1];
                        headerValue = headerDef[counter];
                        addInfo = itemData[2];
                        break;
                    // A field without ':' is used whole as the attribute name, with the raw value.
                    default:
                        complDataHead = DataTypes.Unknown;
                        headerName = xmlDef[counter];
                        headerValue = headerDef[counter];
                        break;
                }
                switch (complDataHead)
                {
                    case DataTypes.Number:
                        AddXML_value(returnVal, headerName, m_Num.ConvNumToUser(headerValue));
                        break;
                    case DataTypes.BarCode:
                        AddXML_value(returnVal, headerName, headerValue);
                        break;
                    case DataTypes.Date:
                        if (addInfo == null)
                        {
                            AddXML_value(returnVal, headerName, headerValue);
                        }
                        else if (addInfo.Length == 1)
                        {
                            AddXML_value(returnVal, headerName, DateDataHeadItem.RemoveDateSeparator(headerValue, addInfo[0]));
                        }
                        else
                        {
                            AddXML_value(returnVal, headerName, headerValue);
                        }
                        break;
                    case DataTypes.Time:
                        if (addInfo == null)
                        {
                            AddXML_value(returnVal, headerName, headerValue);
                        }
                        else if (addInfo.Length == 1)
                        {
                            AddXML_value(returnVal, headerName, TimeDataHeadItem.RemoveTimeSeparator(headerValue, addInfo[0]));
                        }
                        else if (addInfo == "..")
                        {
                            // The extra ".." selects ':' as the time separator to remove. A single
                            // character names the separator directly.
                            AddXML_value(returnVal, headerName, TimeDataHeadItem.RemoveTimeSeparator(headerValue, ':'));
                        }
                        else
                        {
                            AddXML_value(returnVal, headerName, headerValue);
                        }
                        break;
                    case DataTypes.Bool:
                        AddXML_value(returnVal, headerName, headerValue);
                        break;
                    case DataTypes.SubstituteTexts:
                        // The third definition field holds the ';'-separated list passed to
                        // TextConvert.Substitue.
                        AddXML_value(returnVal, headerName, 
                            TextConvert.Substitue(headerValue, addInfo.Split(';'), true, 0));
                        break;
                    default:
                        AddXML_value(returnVal, headerName, headerValue);
                        break;
                }
            }
            if (extraInfo != null)
            {
                returnVal.Append(extraInfo);
            }
            // Without '/' only an opening tag is produced, as in <name a="1">. With it the result
            // is <name a="1" />.
            if (endTag)
            {
                returnVal.Append(" /");
            }
            returnVal.Append('>');

            return returnVal.ToString();
        }

        /// <summary>
        /// Vlastní obsah pro <item header="with this text">header content</item> typy
        /// </summary>
        /// <param name="f_RecordIndex">Index záznamu v sekvenci.</param>
        /// <returns>Připravený string s daty</returns>
        private string GetDataForUserXML_Items(string f_RecordIndex)
        {
            if (m_Items == null)
            {
                return null;
            }
            StringBuilder returnVal = new StringBuilder(256);
            // Without an XMLheader property the items are written unwrapped.
            if (!string.IsNullOrEmpty(m_XMLdataHeader))
            {
                returnVal.Append('<');
                returnVal.Append(m_XMLdataHeader);
                if (f_RecordIndex != null)
                {
                    AddXML_value(returnVal, m_XML_ID_Tag, f_RecordIndex);
                }
                returnVal.Append(">\n");
            }
            for (int counter = 0; counter < m_Items.Length; counter++)
            {
                AddXML_item(returnVal, m_Items[counter].UserHeader, m_Items[counter].GetDataForUser());
                returnVal.Append('\n');
            }
            if (!string.IsNullOrEmpty(m_XMLdataHeader))
            {
                returnVal.Append("</");
                returnVal.Append(m_XMLdataHeader);
                returnVal.Append(">\n");
            }
            // This drops the final '\n', so the output doesn't end in a newline.
            returnVal.Length--;
            return returnVal.ToString();
        }
        #endregion

        #region SendToEcr
        /// <summary>
        /// Převezme data od stroje a převede je do Headeru pro uživatele
        /// </summary>
        public string GetHeaderForUser()
        {
            if (m_Items == null)
            {
                return null;
            }

            StringBuilder returnVal = new StringBuilder(256);
            for (int counter = 0; counter < m_Items.Length; counter++)
            {
                returnVal.Append(m_Items[counter].UserHeader);
                returnVal.Append(m_UserItemSeparator);
            }
            returnVal.Length--;
            return returnVal.ToString();
        }


        /// <summary>
        /// Převezme data od stroje a převede je do Headeru pro uživatele
        /// </summary>
        public string GetHeaderForUser(int f_ObligatoryCount, int f_MaxCount)
        {
            if (m_Items == null)
            {
                return null;
            }

            StringBuilder returnVal = new StringBuilder(256);
            // The maximum is clamped to the number of items.
            if (m_Items.Length < f_MaxCount)
            {
                f_MaxCount = m_Items.Length;
            }
            for (int counter = 0; counter < f_MaxCount; counter++)
            {
                // Names past the obligatory count are marked with '*'. Four items with 2
                // obligatory and a maximum of 3 give "a\tb\t*c".
                if (counter >= f_ObligatoryCount)
                {
                    returnVal.Append('*');
                }
                returnVal.Append(m_Items[counter].UserHeader);
                returnVal.Append(m_UserItemSeparator);
            }
            returnVal.Length--;
            return returnVal.ToString();
        }


        /// <summary>
        /// Převádí pole stringů na string EDF.
        /// </summary>
        /// <param name="f_AppProtocolStrArray"></param>
        /// <param name="f_DataTypes">Pole s datovými typy zkopírované z DataList tabulky.</param>
        /// <param name="f_DoNotUseUnknown"></param>
        /// <returns></returns>
        public string ConvertStringsToEcr(string[] f_AppProtocolStrArray, DataTypes[] f_DataTypes, bool f_DoNotUseUnknown)
        {
            if (f_AppProtocolStrArray == null)
            {
                return null;
            }
            StringBuilder returnVal = new StringBuilder(256);
            if (f_DoNotUseUnknown && f_DataTypes != null)
            {
                int i = 0;
                foreach (string item in f_AppProtocolStrArray)
                {
                    // With f_DoNotUseUnknown, values at positions typed Unknown are dropped, while
                    // positions beyond f_DataTypes are kept. Types Number, Unknown with values
                    // "1", "2", "3" give "1\t3".
                    if (f_DataTypes.Length <= i || f_DataTypes[i] != DataTypes.Unknown)
                    {
                        returnVal.Append(item);
                        returnVal.Append(m_EcrItemSeparator);
                    }
                    i++;
                }
                if (returnVal.Length > 0)
                {
                    returnVal.Length--;
                }
            }
            else
            {
                foreach (string item in f_AppProtocolStrArray)
                {
                    returnVal.Append(item);
                    returnVal.Append(m_EcrItemSeparator);
                }
                if (returnVal.Length > 0)
                {
                    returnVal.Length--;
                }
            }
            return returnVal.ToString();
        }

        /// <summary>
        /// Převádí interní TAB separated oddělené items na uživatelské 
        /// </summary>
        /// <param name="f_Input">Převáděná data EDF formátu oddělená TABy</param>
        /// <param name="f_AddFirstSeparator">Zda mají být přidány první oddělovače.</param>
        /// <returns></returns>
        public string ConvertInternalToExternal(StringBuilder f_Input, bool f_AddFirstSeparator)
        {
            if (f_Input == null)
            {
                return "";
            }
            if (f_Input.Length == 0)
            {
                return "";
            }

            StringBuilder returnVal = new StringBuilder(360);
            // Only the ECR separator is swapped for the user separator. With ';', "a\tb" becomes
            // ";a;b" when f_AddFirstSeparator is set.
            if (f_AddFirstSeparator)
            {
                returnVal.Append(m_UserItemSeparator);
            }
            foreach (string item in f_Input.ToString().Split(m_EcrItemSeparator))
            {
                returnVal.Append(item);
                returnVal.Append(m_UserItemSeparator);
            }
            returnVal.Length--;
            return returnVal.ToString();
        }

        /// <summary>
        /// Nastaví nový header pro čtení/zápis
        /// </summary>
        /// <param name="f_NewHeader">Aktuální header</param>
        /// <param name="f_RefValues">Reference pro získání dat v dynamických headerech.</param>
        /// <returns></returns>
        public eGRetVal SetUserHeader(string f_NewHeader, IGetValueByType f_RefValues)
        {
            // The current header is cleared before validation, so a failed call leaves no header.
            m_Items = null;
            if (string.IsNullOrEmpty(f_NewHeader))
            {
                return eGRetVal.InvalidInputZeroData;
            }
            string[] headerList;
            // Names are lowercased and trailing empty names trimmed. If the split fails,
            // headerList stays null and SetNewHeader reports zero data.
            SplitUserInput(f_NewHeader.ToLower(), out headerList, true);
            return SetNewHeader(headerList, true, f_RefValues);
        }


        /// <summary>
        /// Opens table info for new data layout.
        /// </summary>
        /// <param name="f_TableInfo"></param>
        /// <param name="f_DataFormat">XML,CSV-default or raw</param>
        /// <returns></returns>
        public eGRetVal OpenTable(TableInfo f_TableInfo, string f_DataFormat)
        {
            return OpenTable(f_TableInfo, null, null, f_DataFormat);
        }


        /// <summary>
        /// Opens table info for new data layout.
        /// </summary>
        /// <param name="f_TableInfo1">Main table with data configuration.</param>
        /// <param name="f_TableInfo2">Add table for data configuration.</param>
        /// <param name="f_TableInfo3">Add table for data configuration.</param>
        /// <param name="f_DataFormat">XML,CSV-default or raw</param>
        /// <returns></returns>
        public eGRetVal OpenTable(TableInfo f_TableInfo1, TableInfo f_TableInfo2, TableInfo f_TableInfo3, string f_DataFormat)
        {
            DataMode newDataMode = DataMode.CSV;
            bool readOnlyTable = false;
            // A null format keeps CSV. Any value other than xml, csv or raw, in any letter case,
            // is rejected before the tables are touched.
            if (f_DataFormat != null)
            {
                f_DataFormat = f_DataFormat.ToLower();
                switch (f_DataFormat)
                {
                    case "xml":
                        newDataMode = DataMode.XML;
                        readOnlyTable = true;
                        break;
                    case "csv":
                        newDataMode = DataMode.CSV;
                        break;
                    case "raw":
                        newDataMode = DataMode.RAW;  //pro emv
                        readOnlyTable = true;
                        break;
                    default:
                        return eGRetVal.InvalidValue;
                }
            }

            // Table 2 is merged with table 1 only when table 2 is open. If table 1 is null, table
            // 2 is used alone.
            if (f_TableInfo2 == null || f_TableInfo2.IsOpen == false)
            {
                m_TableInfo = f_TableInfo1;
            }
            else
            {
                if (f_TableInfo1 == null)
                {
                    m_TableInfo = f_TableInfo2;
                }
                else
                {
                    m_TableInfo = new TableInfo(f_TableInfo1, f_TableInfo2);
                }
            }
            // If the result so far is null or not open, table 3 replaces it, even when table 3 is
            // null or closed. The check below catches only the null case. Otherwise table 3 is
            // merged in when it is open.
            if (m_TableInfo == null || m_TableInfo.IsOpen == false)
            {
                m_TableInfo = f_TableInfo3;
            }
            else 
            {
                if (f_TableInfo3 != null && f_TableInfo3.IsOpen)
                {
                    m_TableInfo = new TableInfo(m_TableInfo, f_TableInfo3);
                }
            }
            if (m_TableInfo == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }

            string xmlheader;
            if (m_TableInfo.GetTableProperty("XMLheader", out xmlheader) == eGRetVal.AllOk)
            {
                m_XMLdataHeader = xmlheader;
            }
            else
            {
                m_XMLdataHeader = null;
            }
            if (m_TableInfo.GetTableProperty("XMLrecord", out xmlheader) == eGRetVal.AllOk)
            {
                m_XML_ID_Tag = xmlheader;
            }
            else
            {
                // Without an XMLrecord property, the record id attribute is named "record_id".
                m_XML_ID_Tag = "record_id";
            }
            int tableFlag;
            m_TableInfo.GetTableProperty("NoXML", out tableFlag);
            // When NoXML rejects the call, m_TableInfo and the XML tag settings have already been
            // replaced. Only m_DataMode keeps its previous value.
            if (tableFlag > 0 && newDataMode == DataMode.XML)
            {
                return eGRetVal.NotSupportedOperationParam;
            }
            m_TableInfo.GetTableProperty("MultiData", out tableFlag);
            m_IsMultipleData = tableFlag > 0;
            if (m_TableInfo.GetTableProperty("XMLtype", out f_DataFormat) == eGRetVal.AllOk)
            {
                string cfgParam;
                TableInfo.SplitDataCfg(f_DataFormat, "xml", out cfgParam);
                // An unknown XMLtype value falls back to attributes with a record id, the same as
                // the field default.
                switch (cfgParam)
                {
                    case "attr_id":
                        m_CurrentXMLmode = XmlDataMode.AtributesWithID;
                        break;
                    case "attr_no":
                        m_CurrentXMLmode = XmlDataMode.AtributesNoID;
                        break;
                    case "item":
                        m_CurrentXMLmode = XmlDataMode.Items;
                        break;
                    case "data":
                        m_CurrentXMLmode = XmlDataMode.DataDefined;
                        break;
                    default:
                        m_CurrentXMLmode = XmlDataMode.AtributesWithID;
                        break;
                }
            }
            else
            {
                m_CurrentXMLmode = XmlDataMode.AtributesWithID;
            }
            // The data mode changes only here, after every check has passed.
            m_DataMode = newDataMode;
            // XML and RAW still open the table and apply all settings, but they report
            // TableIsReadOnly instead of AllOk. Callers must treat that code as a successful open.
            if (readOnlyTable)
            {
                return eGRetVal.TableIsReadOnly;
            }
            return eGRetVal.AllOk;
        }


        /// <summary>
        ///  Inicializace pro data od uživatele - lze zadat pouze potřebné
        /// </summary>
        /// <param name="f_HeaderList">Array se stringama k provedeni ToUpperu.</param>
        /// <param name="f_FromUser">True data pocházejí od uživatele, false jsou pro ECR.</param>
        /// <param name="f_RefValues">Reference pro získání dat v dynamických headerech.</param>
        /// <returns>0 ok</returns>
        public eGRetVal SetNewHeader(string[] f_HeaderList, bool f_FromUser, IGetValueByType f_RefValues)
        {
            // The old header is dropped first, so a null list leaves no header set.
            m_Items = null;
            if (f_HeaderList == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }
            m_Items = new DataHeadItem[f_HeaderList.Length];
            int headerCounter = 0;
            int headerCounter2 = 0;

            StringBuilder errorStr = new StringBuilder(160);
            string stringSeparator;
            // The string separator is passed to the items only in CSV mode. In XML and RAW it is
            // null.
            if (m_StringSeparator != '\0' && m_DataMode == DataMode.CSV) //XML has it's own way
            {
                stringSeparator = m_StringSeparator.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                stringSeparator = null;
            }
            // m_TableInfo must already be set by OpenTable. The transformation flag is passed on
            // before any item is created.
            m_TableInfo.DisableTransformHead = m_DisableTransformation;
            while (headerCounter < f_HeaderList.Length)
            {
                // Every name gets its slot even when it isn't recognised, so item positions always
                // match positions in f_HeaderList.
                if (DataHeadItem.CreateHeaderItemClass(f_HeaderList[headerCounter], m_TableInfo, f_FromUser, m_Num, stringSeparator, f_RefValues, out m_Items[headerCounter]) == eGRetVal.AllOk)
                {
                    headerCounter2++;
                }
                else
                {
                    errorStr.Append(f_HeaderList[headerCounter].ToUpper());
                    errorStr.Append(m_UserItemSeparator);
                }
                headerCounter++;
            }
            if (headerCounter == 0)
            {
                return eGRetVal.InvalidInputMissingData;
            }
            if (headerCounter2 == 0)
            {
                return eGRetVal.UnknownAllHeaderItems;
            }
            // A partly known header stays set. The unknown names are reported uppercased and
            // joined by the user separator, as in "FOO\tBAR".
            if (headerCounter2 < headerCounter)
            {
                if (errorStr.Length > 0)
                {   //mažu koncovy oddělovač
                    errorStr.Length--;
                }
                return SetAdvancedErrorText(eGRetVal.UnknownSomeHeaderItems, errorStr.ToString());
            }
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Převede data z položek TableInfo na Ecr Header.
        /// </summary>
        /// <param name="f_RefValues">Reference pro získání dat v dynamických headerech.</param>
        /// <param name="f_TableInfo"></param>
        /// <param name="f_HeaderList"></param>
        /// <returns></returns>
        public static eGRetVal GetHeaderFromTableInfo(IGetValueByType f_RefValues, TableInfo f_TableInfo, out string f_HeaderList)
        {
            f_HeaderList = null;
            if (f_TableInfo == null)
            {   //toto by se nemelo stat, jiny error hlaska
                return eGRetVal.InvalidInputZeroData;
            }
            int itemCnt = f_TableInfo.Count;
            if (itemCnt <= 0)
            {   //toto by se nemelo stat, jiny error hlaska
                return eGRetVal.ConfigDataError;
            }

            string[] dataList = new string[itemCnt];
            int crrItem = 0;
            string crrValue;
            DataTypes crrDataType;

            //nastavíme kurzor
            bool nextItem = f_TableInfo.GetFirstTableValueCfg(f_RefValues, out dataList[crrItem], out crrValue, out crrDataType);
            // An entry counts only when the cursor call returned true and its value isn't hidden.
            // A hidden entry's slot is overwritten by the next one.
            if (IsHidden(crrValue))
            {
                dataList[crrItem] = null;
            }
            else if (nextItem)
            {
                crrItem++;
            }
            while (nextItem && crrItem < itemCnt)
            {
                nextItem = f_TableInfo.GetNextTableValueCfg(f_RefValues, out dataList[crrItem], out crrValue, out crrDataType);
                if (IsHidden(crrValue))
                {
                    dataList[crrItem] = null;
                }
                else if (nextItem)
                {
                    crrItem++;
                }
            }
            StringBuilder headerList = new StringBuilder(150);
            itemCnt = crrItem;
            crrItem = 0;
            while (crrItem < itemCnt)
            {
                // "Record_ID" is excluded by exact case. A name is looked up first as an uppercase
                // table property, then through the mapping, and is otherwise used as it is.
                if (!string.IsNullOrEmpty(dataList[crrItem]) && dataList[crrItem] != "Record_ID")
                {
                    if (f_TableInfo.GetTableProperty(dataList[crrItem].ToUpper(), out crrValue) == eGRetVal.AllOk)
                    {
                        headerList.Append(crrValue);
                    }
                    else if (f_TableInfo.GetMapping(dataList[crrItem], out crrValue, false) == eGRetVal.AllOk)
                    {
                        headerList.Append(crrValue);
                    }
                    else
                    {
                        headerList.Append(dataList[crrItem]);
                    }
                    headerList.Append('\t');
                }
                crrItem++;
            }
            if (headerList.Length == 0)
            {
                return eGRetVal.HeaderNotSet;
            }

            headerList.Length--;
            // The names are tab-joined and lowercased, the same case SetUserHeader gives its
            // names.
            f_HeaderList = headerList.ToString().ToLower();
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// This is a case-sensitive substring test on the config value. A null or empty value is
        /// never hidden.
        /// </summary>
        private static bool IsHidden(string param)
        {
            if (string.IsNullOrEmpty(param))
            {
                return false;
            }
            return param.Contains("hidden");
        }

        /// <summary>
        /// Nastavuje nový AddittionalHeader ze zadaného stringu.
        /// </summary>
        /// <param name="f_InternalHeader">Vstupní header ECR se separátory</param>
        /// <param name="f_UserHeader">Převedený header z ">"</item>
        public eGRetVal ConvertHeaderForUser(string f_InternalHeader, out string f_UserHeader)
        {
            if (string.IsNullOrEmpty(f_InternalHeader))
            {
                f_UserHeader = f_InternalHeader;
                return eGRetVal.InvalidInputZeroData;
            }
            StringBuilder returnVal = new StringBuilder(f_InternalHeader.Length);
            string[] itemList = f_InternalHeader.Split(m_EcrItemSeparator);
            for (int counter = 0; counter < itemList.Length; counter++)
            {
                returnVal.Append(itemList[counter]);
                // Unlike GetHeaderForUser, a separator follows the last name too.
                returnVal.Append(GetUserItemSeparator());
            }
            f_UserHeader = returnVal.ToString();
            return eGRetVal.AllOk;
        }

        /// <summary>
        /// Nastavuje nový AddittionalHeader ze zadaného stringu.
        /// </summary>
        /// <param name="f_InternalHeader">Vstupní header ECR se separátory</param>
        /// <param name="f_UserHeader">Převedený header z ">"</item>
        /// <param name="f_nObligatoryCount">Počet obligatórních parametrů</param>
        /// <param name="f_nMaxCount">Maximální počet obligatórních parametrů</param>
        public eGRetVal ConvertHeaderForUser(string f_InternalHeader, out string f_UserHeader, int f_nObligatoryCount, int f_nMaxCount)
        {
            if (string.IsNullOrEmpty(f_InternalHeader))
            {
                f_UserHeader = f_InternalHeader;
                return eGRetVal.InvalidInputZeroData;
            }
            StringBuilder returnVal = new StringBuilder(f_InternalHeader.Length);
            string[] itemList = f_InternalHeader.Split(m_EcrItemSeparator);
            // A header must be set. The internal header is indexed by item position, so it must
            // list fixed items even though they are left out. With items F, a, b, one obligatory,
            // a maximum of 2 and the header "F\ta\tb", the result is "a\t*b\t".
            int nAllCount = m_Items.Length;
            foreach (DataHeadItem itm in m_Items)
            {
                if (itm.IsFixed)
                   nAllCount--;
            }
            if (nAllCount < f_nMaxCount)
                f_nMaxCount = nAllCount;

            int nItemCounter = 0;
            for (int counter = 0; counter < f_nMaxCount;nItemCounter++)
            {
                if (m_Items[nItemCounter].IsFixed)
                {
                    continue;
                }
                if (counter >= f_nObligatoryCount)
                {
                    returnVal.Append('*');
                }
                returnVal.Append(itemList[nItemCounter]);
                returnVal.Append(GetUserItemSeparator());
                counter++;
            }

            f_UserHeader = returnVal.ToString();
            return eGRetVal.AllOk;
        }


        /// <summary>
        /// Získání stringu z aktuálního headeru v EDF formátu
        /// </summary>
        public string GetEcrHeader()
        {
            if (m_Items == null)
            {
                return null;
            }

            StringBuilder returnVal = new StringBuilder(256);
            for (int counter = 0; counter < m_Items.Length; counter++)
            {
                // Unknown items have no ECR header, and the result is uppercased.
                if (m_Items[counter].Type != DataTypes.Unknown)
                {
                    returnVal.Append(m_Items[counter].EcrHeader);
                    returnVal.Append(m_EcrItemSeparator);
                }
            }
            returnVal.Length--;
            return returnVal.ToString().ToUpper();
        }

       
        /// <summary>
        /// Konvertuje data z internalních dat (rozdělených Ecr separátorem) do Ecr formátu (dáta oddělená
        /// ecr separátory).
        /// </summary>
        /// <returns>Pozicovaná data</returns>
        public String GetDataForEcr()
        {
            if (m_Items == null)
            {
                return null;
            }

            StringBuilder data = new StringBuilder(256);
            for (int counter = 0; counter < m_Items.Length; counter++)
            {
                if (m_Items[counter].Type != DataTypes.Unknown)
                {
                    data.Append(m_Items[counter].GetDataForEcr());
                    data.Append(m_EcrItemSeparator);
                }
            }
            data.Length--;
            return data.ToString();
        }


        /// <summary>
        /// Konvertuje data z internalních dat (rozdělených Ecr separátorem) do Ecr formátu (dáta oddělená
        /// ecr separátory) na zadaný počet položek.
        /// Fixní položky (IsFixed==true) se vždy přidají.
        /// </summary>
        /// <param name="f_ItemsCount">Počet položek které se mají převést.</param>
        /// <returns>Pozicovaná data (ev. null pokud nemám žádné interní položky)</returns>
        public String GetDataForEcr(int f_ItemsCount)
        {
            // A count below 1 returns null, even when fixed items exist.
            if (m_Items == null || f_ItemsCount < 1)
            {
                return null;
            }

            StringBuilder data = new StringBuilder(256);
            for (int itemCounter = 0; itemCounter < m_Items.Length; itemCounter++)
            {
                if (m_Items[itemCounter].IsFixed)
                {
                    data.Append(m_Items[itemCounter].GetDataForEcr());
                    data.Append(m_EcrItemSeparator);
                }
                else
                {
                    // Unknown non-fixed items are never written and don't use up the count.
                    if (m_Items[itemCounter].Type == DataTypes.Unknown)
                    {
                        continue;
                    }
                    // The count is checked only when the next countable item is reached. Fixed
                    // items right after the last counted one are still written, but fixed items
                    // after the stop are not. With items F1, a, b, F2, c and a count of 1 the
                    // result is "F1\ta"; with a count of 2 it is "F1\ta\tb\tF2".
                    if (f_ItemsCount <= 0)
                    {
                        break;
                    }
                    data.Append(m_Items[itemCounter].GetDataForEcr());
                    data.Append(m_EcrItemSeparator);
                    f_ItemsCount--;
                }
            }
            data.Length--;
            return data.ToString();
        }
        #endregion

        #region SendReceive
        /// <summary>
        /// Prohledává hlavičku (s ostatními daty) podle jména. Nerozlišuje velikost písmen.
        /// Vrací při chybě pozici -1. Při odeslání pozice=0 se předpokládá že nemam žadny data.
        /// </summary>
        /// <param name="f_HeaderName">Název hledaného prvku.</param>
        /// <param name="f_HeaderPosition">Pozice nalezeného prvku v poli.</param>
        /// <returns>Chybový návrat</returns>
        private eGRetVal FindHeader(string f_HeaderName, out int f_HeaderPosition)
        {
            // The position is -1 on every failure.
            f_HeaderPosition = -1;
            if (m_Items == null)
            {
                return eGRetVal.InvalidCallOrder;
            }
            if (string.IsNullOrEmpty(f_HeaderName))
            {
                return eGRetVal.InvalidInputZeroData;
            }
            while (++f_HeaderPosition < m_Items.Length)
            {
                if (m_Items[f_HeaderPosition].EcrHeader != null && m_Items[f_HeaderPosition].EcrHeader.Equals(f_HeaderName)) //jenom pri odesilani v m_items[0] muzou bejt data
                {
                    return eGRetVal.AllOk;
                }
            }
            f_HeaderPosition = -1;
            return eGRetVal.UnknownVariable;
        }


        /// <summary>
        /// Ověří že hlavička obsahuje zadanou entitu.
        /// Funkce je stejná jako FindHeader, ale konvertování na bool.
        /// </summary>
        /// <param name="f_HeaderName"></param>
        /// <returns></returns>
        public bool Contains(string f_HeaderName)
        {
            int i;
            return FindHeader(f_HeaderName, out i) == eGRetVal.AllOk;
        }


        #region Header Functions
        /// <summary>
        /// Nastavuje novou hodnotu v datech aktuálního headeru podle indexu pro čtení.
        /// </summary>
        /// <param name="f_HeaderName">Index nastavované hodnoty.</param>
        /// <param name="f_NewData">Nová hodnota.</param>
        /// <returns>Chybový návrat</returns>
        public eGRetVal SetData(string f_HeaderName, string f_NewData)
        {
            int itemPos;
            eGRetVal rtnVal = FindHeader(f_HeaderName, out itemPos);
            if (rtnVal == eGRetVal.AllOk)
            {
                m_Items[itemPos].SetDataFromEcr(f_NewData);
            }
            return rtnVal;
        }

        /// <summary>
        /// Vrací aktuální hodnotu v datech aktuálního headeru podle indexu pro čtení.
        /// </summary>
        /// <param name="f_HeaderName">Index načítané hodnoty.</param>
        /// <param name="f_Data">Načítaná hodnota.</param>
        /// <returns>Chybový návrat</returns>
        public eGRetVal GetData(string f_HeaderName, out string f_Data)
        {
            int itemPos;
            eGRetVal rtnVal = FindHeader(f_HeaderName, out itemPos);
            if (rtnVal == eGRetVal.AllOk)
            {
                f_Data = m_Items[itemPos].GetDataForEcr();
                return rtnVal;
            }
            f_Data = null;
            return rtnVal;
        }


        /// <summary>
        /// Nastaví data z odpovědi od ECR.
        /// Pokud jsou data neznámá pak se v parametru f_UnknownData vrací název a hodnota.
        /// </summary>
        /// <param name="f_HeaderList">Header jednotlivých položek.</param>
        /// <param name="f_DataList">Data k nastavení jako response (RAW).</param>
        /// <param name="f_UnknownData">Navrátí hodnoty neznámých hlaviček v EDF.</param>
        /// <returns>Chybová informace.</returns>
        public eGRetVal SetDataWithHeader(string f_HeaderList, string f_DataList, StringBuilder f_UnknownData)
        {
            if (m_Items == null)
            {
                return eGRetVal.InvalidCallOrder;
            }
            if (f_HeaderList == null || f_DataList == null)
            {
                return eGRetVal.InvalidInputZeroData;
            }
            // Headers and data pair by position up to the shorter list. Headers beyond the data
            // are ignored.
            string[] headerArrayList = f_HeaderList.Split(m_EcrItemSeparator);
            string[] dataArrayList = f_DataList.Split(m_EcrItemSeparator);
            //bude stačit ho nastavit na délku kterou mám.
            int maxCounter = headerArrayList.Length;
            if (maxCounter > dataArrayList.Length)
            {
                maxCounter = dataArrayList.Length;
            }
            int arrayFlow = 0;
            bool allOk = false;
            bool unknownHeader = false;
            while (arrayFlow < maxCounter)
            {
                eGRetVal recordStatus = SetData(headerArrayList[arrayFlow], dataArrayList[arrayFlow]);
                switch (recordStatus)
                {
                    case eGRetVal.AllOk:    //just second recognized
                        allOk = true;
                        break;
                    case eGRetVal.UnknownVariable:
                        if (f_UnknownData != null)
                        {
                            // Data under an unknown header goes to f_UnknownData, each value
                            // preceded by the ECR separator, so the collected text starts with a
                            // separator.
                            f_UnknownData.Append(m_EcrItemSeparator);
                            f_UnknownData.Append(dataArrayList[arrayFlow]);
                        }
                        unknownHeader = true;
                        break;
                    default:
                        // Any other error returns at once, and items already set keep their new
                        // values.
                        return recordStatus;
                }
                arrayFlow++;
            }
            // Data with no header left is appended to the unknown data too.
            while (f_UnknownData != null && arrayFlow < dataArrayList.Length)
            {   //no headers but datas left. 
                f_UnknownData.Append(m_EcrItemSeparator);
                f_UnknownData.Append(dataArrayList[arrayFlow]);
                arrayFlow++;
            }
            if (unknownHeader && allOk)   //at least one header == OK
            {
                return eGRetVal.UnknownSomeHeaderItems;
            }
            if (unknownHeader && !allOk)     //nothing found in header
            {
                return eGRetVal.UnknownAllHeaderItems;
            }
            return eGRetVal.AllOk;
        }
        #endregion
        /// <summary>
        /// Testuje zadané hodnoty na chybu.
        /// </summary>
        /// <param name="ruleDefinitionList">Chybový string. Pole oddělené EDF prvky. Tato pole jsou další oddělena TABem pro AND a = (OR).
        /// ^ určuje že se jedná o regex match test.
        ///  * - musí být nula, : hledá hodnotu ve funkci jako f_RefValues(stejna jako P4> v Header Def) . ! - pozdejší použití SET TEST RULE ERR the only one.</param>
        /// <param name="f_RefValues">Reference pro získání dat v dynamických headerech.</param>
        /// <returns>AllOk = chyba nainicializovaná, nebo chyba ze zdroje informací o dynamických headerech</returns>
        public eGRetVal TestError(string[] ruleDefinitionList, IGetValueByType f_RefValues)
        {
            if (ruleDefinitionList == null || ruleDefinitionList.Length == 0)
            {
                return eGRetVal.AllOk;
            }
            StringBuilder descriptions = new StringBuilder(160);
            // Each rule is one string of ECR-separated fields, and field i tests m_Items[i]. A
            // rule reports an error only when every non-empty field holds. The first field that
            // doesn't hold sets AllOk and ends the rule.
            foreach (string errorItem in ruleDefinitionList)
            {
                descriptions.Length = 0;
                // A rule starts as an error, so a rule whose fields are all empty is reported as
                // invalid data.
                eGRetVal partialErr = eGRetVal.InvalidInputDataValue;
                string[] andList = errorItem.Split(m_EcrItemSeparator);
                for (int index = 0; index < andList.Length; index++)
                {   //funguje AND pro různé položky
                    //viny-tab-stav&* stav prazdny.
                    string andItemList = andList[index];
                    // Empty fields are skipped, so the rule "\tX" tests only item 1.
                    if (string.IsNullOrEmpty(andItemList))
                    {   //v pripade and je hodnota prazdna pak se ji nepouzivaji. error register neukazuje nic.
                        continue;
                    }
                    string compareData = m_Items[index].GetDataForEcr();
                    // "*" holds when the item has data. An empty item ends the rule without error.
                    if (andItemList == "*")
                    {
                        if (string.IsNullOrEmpty(compareData))
                        {
                            partialErr = eGRetVal.AllOk;
                            break;
                        }
                        m_Items[index].SetErrorTextInvalidData();
                    }
                    else if (andItemList[0] == ':')
                    {   //je rovne
                        // A ':' field passes the rest of the field to ChangeConfigValues and takes
                        // its result as the rule outcome so far. It doesn't end the rule, so a
                        // later field can still end it.
                        partialErr = m_Items[index].ChangeConfigValues(andItemList.Substring(1), f_RefValues);
                    }
                    else if (andItemList[0] == '^')
                    {   //je text rovne
                        // A '^' field holds when the data does not match. The '^' stays in the
                        // pattern, where it anchors the match at the start of the data.
                        if (Regex.IsMatch(compareData, andItemList))
                        {
                            partialErr = eGRetVal.AllOk;
                            break;
                        }
                        m_Items[index].SetErrorTextInvalidData();
                    }
                    else
                    {
                        // A plain field holds when the data equals it exactly. Any difference ends
                        // the rule without error.
                        if (andItemList != compareData)
                        {
                            partialErr = eGRetVal.AllOk;
                            break;
                        }
                        m_Items[index].SetErrorTextInvalidData();
                    }
                    string errorDescription;
                    if (!string.IsNullOrEmpty((errorDescription = m_Items[index].GetAdvancedErrorMessage())))
                    {
                        if (descriptions.Length > 0)
                        {
                            descriptions.Append(", ");
                        }
                        descriptions.Append(errorDescription);
                    }
                }
                // The first rule that holds in full returns its error with the item descriptions
                // joined by ", ". Later rules are not tested.
                if (partialErr != eGRetVal.AllOk)
                {
                    return SetAdvancedErrorText(partialErr, descriptions.ToString());
                }
            }
            return eGRetVal.AllOk;
        }
        #endregion

        #region InternalClass
        /// <summary>
        /// Debugger interní třídy s daty
        /// </summary>
        private sealed class HeaderDataListDebuger
        {
            private readonly HeaderDataList m_Src;

            public HeaderDataListDebuger(HeaderDataList f_Src)
            {
                this.m_Src = f_Src;
            }

            public DataMode DataMode
            {
                get { return m_Src.m_DataMode; }
            }

            public bool DisableTransformation
            {
                get { return m_Src.m_DisableTransformation; }
            }

            public TableInfo TableInfo
            {
                get { return m_Src.m_TableInfo; }
            }

            /// <summary>
            /// RootHidden lists the items directly under the proxy in the debugger.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public DataHeadItem[] zz_Items
            {
                get { return m_Src.m_Items; }
            }
        }

        /// <summary>
        /// Le mode pour headers pro proces one.
        /// </summary>
        private enum DataMode
        {
            CSV,
            RAW,
            XML
        }

        private enum XmlDataMode
        { 
            Items,
            AtributesNoID,
            AtributesWithID,
            DataDefined
        }
        #endregion
    }
}
