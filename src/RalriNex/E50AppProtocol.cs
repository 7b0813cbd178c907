/*
 * Turns the tab-separated reply to the device info request into a device description, loads the
 * capability set chosen by its protocol version and fiscal flag, and answers capability lookups
 * and device-info header requests. The constructor runs SplitDeviceInfo before LoadCapabilities
 * because the capability key is built from the protocol version and fiscal type that the split
 * sets. GetDeviceInfo loads its header tables lazily and joins the basic, advanced and shared
 * software headers in a fixed order, then maps them onto FullInfoString, which InitAdvDevTable
 * extends in that same order. GetMaxRecord caches record counts per table name and is filled with
 * capability defaults after connecting. FilterIndex holds the record-filter state of the open
 * table.
 */
using Telbetec.RalriNex.LinkComm;
using Telbetec.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Telbetec.RalriNex
{
    internal sealed partial class Euro50AppProtocol
    {
        private sealed class E50DeviceInfo : IDeviceInfo, ICapabilities
        {
            /// <summary>
            /// Shared by every instance and loaded once in the static constructor; the load result
            /// is discarded, so callers check IsOpen before using it.
            /// </summary>
            private static readonly TableInfo swDevInfo;
            static E50DeviceInfo()
            {
                swDevInfo = new TableInfo(defaultFilesPath);
                _ = swDevInfo.LoadTable("Info\\SWAdv", null);
            }

            /// <summary>
            /// ShortInfoString starts as the whole reply so it is not empty when the split fails.
            /// Capabilities are loaded only after a successful split, because VersionLoadStr needs
            /// ProtocolVersion and FiscalTypeString.
            /// </summary>
            internal E50DeviceInfo(string getDevInfoStr, Euro50AppProtocol baseClass,
                out eGRetVal result)
            {
                CashRegCap = null;
                BaseClass = baseClass;

                FullInfoString = getDevInfoStr;
                ShortInfoString = getDevInfoStr;
                result = SplitDeviceInfo(getDevInfoStr);
                if (result == eGRetVal.AllOk)
                {
                    result = LoadCapabilities(baseClass.m_EcrTypesList);
                }
            }


            /// <summary>
            /// Expects at least five tab-separated fields: type, country, firmware version,
            /// protocol version and fiscal flag, with an optional serial number as the sixth. For
            /// example, "E50\tMKD\t1.2\t9.1\tF\t77" gives EcrType "E50", Country "MKD", fiscal
            /// memory on and SerialNumber "77". Fields after the sixth remain only in
            /// FullInfoString.
            /// </summary>
            private eGRetVal SplitDeviceInfo(string f_DeviceInfo)
            {
                if (string.IsNullOrEmpty(f_DeviceInfo))
                {
                    return eGRetVal.InvalidInputZeroData;
                }

                string[] strArr = f_DeviceInfo.Split('\t');
                if (strArr.Length < 5)
                {
                    return eGRetVal.IncorrectEcrReply;
                }

                ShortInfoString = strArr[0] + '\t' + strArr[1] + '\t' + strArr[2] + '\t' + strArr[3] + '\t' + strArr[4];
                EcrType = strArr[0];
                Country = strArr[1];
                // When VersionInfo throws on the text, the raw text is kept as a TextVersionInfo,
                // so parsing can continue with a non-numeric version.
                try
                {
                    FirmwareVersion = new VersionInfo(strArr[2], true);
                }
                catch
                {
                    FirmwareVersion = new TextVersionInfo(strArr[2]);
                }
                try
                {
                    ProtocolVersion = new VersionInfo(strArr[3], true);
                }
                catch
                {
                    ProtocolVersion = new TextVersionInfo(strArr[3]);
                }
                if (strArr.Length > 5)
                {
                    SerialNumber = strArr[5];
                }

                // An unknown flag returns IncorrectEcrReply, but the fields assigned above stay
                // set.
                switch (strArr[4])
                {
                    case "N":
                        IsFiscalMemory = false;
                        IsOnlineFiscal = false;
                        FiscalTypeString = "NF";
                        break;

                    case "O":
                        IsFiscalMemory = false;
                        IsOnlineFiscal = true;
                        FiscalTypeString = "O";
                        break;

                    case "F":
                        IsFiscalMemory = true;
                        IsOnlineFiscal = false;
                        FiscalTypeString = "F";
                        break;

                    default:
                        return eGRetVal.IncorrectEcrReply;
                }

                return eGRetVal.AllOk;
            }

            /// <summary>
            /// Clears the cached header tables, because they depend on the capability set.
            /// CashRegCap is assigned before the definition is opened. Any failure, whether in the
            /// lookup or in the open, is reported as NotSupportedEcrProtocolVersion.
            /// </summary>
            private eGRetVal LoadCapabilities(ICashRegList ecrList)
            {
                CashRegCapabilities capabilities = new CashRegCapabilities();
                BasicDevInfo = null;
                AdvDeviceInfo = null;
                CashRegCap = capabilities;

                eGRetVal result = ((ICapabilities)ecrList).GetValue(VersionLoadStr, out string props);
                if (result == eGRetVal.AllOk)
                {
                    result = capabilities.OpenCashRegisterDefinition(props, this);
                }
                if (result != eGRetVal.AllOk)
                {
                    return eGRetVal.NotSupportedEcrProtocolVersion;
                }

                return eGRetVal.AllOk;
            }

            private Euro50AppProtocol BaseClass { get; }

            private ICapabilitiesList CashRegCap { get; set; }


            // gives basic info for head and data len and place for response
            private TableInfo BasicDevInfo { get; set; }
            // gives advanced info for head and data len and place for response
            private TableInfo AdvDeviceInfo { get; set; }

            // IRequestList

            public string FamilyType => "E50";

            public ProtocolUid ProtocolType => ProtocolUid.Euro50;

            // IDeviceCapabilities
            public string EcrType { get; private set; }

            public string GetEcrName()
            {
                return CCommLib.GetEcrName(this);
            }

            public string Country { get; private set; }

            public string TypeName => EcrType + '\t' + Country;

            // info
            public string ShortInfoString { get; private set; }

            public string FullInfoString { get; private set; }

            /// <summary>
            /// Loads BasicDevInfo on first use, using the table named by the GetDevInfoHead
            /// capability. When that reports InvalidInputZeroData, it falls back to "Info\\Device"
            /// if the config file version is above 9, and to "InfoHead" otherwise. On a failed load
            /// the table is reset to null, so the next call tries again. With a null infoHeader the
            /// joined header itself is returned; otherwise the requested items are filled from the
            /// device data.
            /// </summary>
            public eGRetVal GetDeviceInfo(string infoHeader, bool addUnknown, out string infoData)
            {
                eGRetVal retVal;
                if (BasicDevInfo == null)
                {
                    BasicDevInfo = BaseClass.CreateTableInfo();
                    eGRetVal Result = BasicDevInfo.LoadTable(GetInfoStrTableName(), this);

                    if (Result == eGRetVal.InvalidInputZeroData)
                    {
                        if (ConfigFile.FileVersion > 9)
                        {
                            Result = BasicDevInfo.LoadTable("Info\\Device", this);
                        }
                        else
                        {
                            Result = BasicDevInfo.LoadTable("InfoHead", this);
                        }
                    }

                    if (Result != eGRetVal.AllOk)
                    {
                        infoData = null;
                        BasicDevInfo = null;
                        return Result;
                    }
                }
                string tableHeader;
                // Without an open basic table, the raw info string stands in for the header and
                // NotSupportedEcrType is returned. When infoHeader is given, the SetUserHeader
                // result at the later step replaces it.
                if (BasicDevInfo.IsOpen)
                {
                    retVal = HeaderDataList.GetHeaderFromTableInfo(null, BasicDevInfo, out tableHeader);
                }
                else
                {
                    retVal = eGRetVal.NotSupportedEcrType;
                    tableHeader = FullInfoString;
                }
                // addUnknown only triggers loading the advanced table; a failure there is ignored,
                // and the basic header is still returned.
                if (addUnknown && AdvDeviceInfo == null)
                {
                    _ = InitAdvDevTable();
                }
                if (AdvDeviceInfo != null)
                {
                    tableHeader = GetAdvDevTableHead(tableHeader, AdvDeviceInfo);
                }
                // add swInfo header values.
                if (swDevInfo.IsOpen)
                {
                    tableHeader = GetAdvDevTableHead(tableHeader, swDevInfo);
                }

                if (infoHeader != null)
                {
                    HeaderDataList headerData = new HeaderDataList(BaseClass.m_HeaderData);
                    _ = headerData.OpenTable(BasicDevInfo, AdvDeviceInfo, swDevInfo, null);
                    retVal = headerData.SetUserHeader(infoHeader, BaseClass.GetMaxRecorClass);

                    // Header columns are matched to the values in FullInfoString by position. That
                    // is why InitAdvDevTable appends the advanced reply after the basic fields, in
                    // the same order as the header concatenation above.
                    _ = headerData.SetDataWithHeader(tableHeader, FullInfoString, null);
                    _ = headerData.SetData("fiscal_type", FiscalType);
                    _ = headerData.SetData("fiscal", IsFiscalMemory ? "1" : "0");
                    string ecrName = GetEcrName();
                    _ = headerData.SetData("dev_name", ecrName);
                    _ = headerData.SetData("ecr_name", ecrName);
                    _ = headerData.SetData("ecr_type", EcrType);
                    // support for obsolete values.
                    if (headerData.Contains("state_code") || headerData.Contains("state_desc") || headerData.Contains("state_num") || headerData.Contains("state") || headerData.Contains("state_err_num"))
                    {
                        eGRetVal Result = LoadCurrentDeviceState(out int? stateCode, out string stateText);
                        _ = headerData.SetData("state", ((int)Result).ToString());
                        _ = headerData.SetData("state_err_num", ((int)Result).ToString());
                        _ = headerData.SetData("state_desc", stateText);
                        if (stateCode.HasValue)
                        {
                            _ = headerData.SetData("state_code", "0x" + stateCode.Value.ToString("X8", CultureInfo.InvariantCulture));
                            _ = headerData.SetData("state_num", stateCode.Value.ToString(CultureInfo.InvariantCulture));
                        }
                        if (retVal == eGRetVal.AllOk)
                        {
                            retVal = Result;
                        }
                    }
                    infoData = headerData.GetDataForUser(null);
                }
                else
                {
                    _ = BaseClass.m_HeaderData.ConvertHeaderForUser(tableHeader, out infoData);
                }
                return retVal;
            }

            /// <summary>
            /// The whole response must parse as an int. A reply containing more than a number
            /// throws in int.Parse and yields IncorrectEcrReply, with the exception message as the
            /// error text. On the other paths, the text comes from LibLang for the country and
            /// result, even when the device is not connected.
            /// </summary>
            private eGRetVal LoadCurrentDeviceState(out int? code, out string error)
            {
                eGRetVal retVal;
                if (!BaseClass.IsConnected())
                {
                    code = null;
                    retVal = eGRetVal.NotConnected;
                }
                else
                {
                    retVal = BaseClass.SendReceivePacket("GETDEVSTATE", null, out string response);
                    if (string.IsNullOrEmpty(response))
                    {
                        code = null;
                    }
                    else
                    {
                        try
                        {
                            code = int.Parse(response);
                            retVal = BaseClass.SplitDecodeErrorNumber(ref response, "GETDEVSTATE");
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                            code = null;
                            return eGRetVal.IncorrectEcrReply;
                        }
                    }
                }
                _ = LibLang.GetText(Country, retVal, out error);
                return retVal;
            }

            /// <summary>
            /// Does nothing once the table is loaded. When offline, the table is kept but no values
            /// are fetched. When connected, the table's "Command" property is sent with the connect
            /// timeout and the decoded reply is appended to FullInfoString. The finally block drops
            /// the table after any non-AllOk outcome, including an exception, so a later call
            /// starts over.
            /// </summary>
            public eGRetVal InitAdvDevTable()
            {
                if (AdvDeviceInfo != null)
                {
                    return eGRetVal.AllOk;
                }

                eGRetVal retVal = eGRetVal.AnyError;
                try
                {
                    retVal = GetValue("GetAdvDevInfoHead", out string tableInfo, false);
                    if (retVal != eGRetVal.AllOk)
                    {
                        return retVal;
                    }
                    if (string.IsNullOrEmpty(tableInfo))
                    {
                        return eGRetVal.InternalErrorTableInfo;
                    }

                    AdvDeviceInfo = BaseClass.CreateTableInfo();
                    retVal = AdvDeviceInfo.LoadTable(tableInfo, this);
                    if (retVal != eGRetVal.AllOk)
                    {
                        return retVal;
                    }
                    if (!BaseClass.IsConnected())
                    {
                        return eGRetVal.AllOk;
                    }

                    retVal = AdvDeviceInfo.GetTableProperty("Command", out tableInfo);
                    if (retVal != eGRetVal.AllOk)
                    {
                        return retVal;
                    }
                    retVal = BaseClass.SendReceivePacket(tableInfo, null, out string rcvStr, BaseClass.myTimeOut.Connect);
                    if (retVal != eGRetVal.AllOk)
                    {
                        return retVal;
                    }

                    retVal = BaseClass.SplitDecodeErrorNumber(ref rcvStr, tableInfo);
                    if (retVal != eGRetVal.AllOk)
                    {
                        return retVal;
                    }

                    // The reply is joined with exactly one tab. For example, "E50\tMKD\t1\t9\tF"
                    // plus "A\tB" becomes "E50\tMKD\t1\t9\tF\tA\tB", and a string already ending
                    // in a tab gets no second one.
                    FullInfoString = FullInfoString.EndsWith("\t", StringComparison.Ordinal) ? FullInfoString + rcvStr : FullInfoString + '\t' + rcvStr;
                    return eGRetVal.AllOk;
                }
                catch
                {
                    retVal = eGRetVal.InternalErrorTableInfo;
                    return eGRetVal.InternalErrorTableInfo;
                }
                finally
                {
                    if (retVal != eGRetVal.AllOk)
                    {
                        AdvDeviceInfo = null;
                    }
                }
            }

            /// <summary>
            /// Appends the header of advTable to basicHeader with a single tab between them. A null
            /// table returns basicHeader unchanged, and an empty basicHeader returns the new head
            /// alone.
            /// </summary>
            private static string GetAdvDevTableHead(string basicHeader, TableInfo advTable)
            {
                if (advTable == null)
                {
                    return basicHeader;
                }
                _ = HeaderDataList.GetHeaderFromTableInfo(null, advTable, out string head);

                return string.IsNullOrEmpty(basicHeader)
                    ? head
                    : basicHeader.EndsWith("\t", StringComparison.Ordinal) ? basicHeader + head : basicHeader + '\t' + head;
            }

            public IVersionInfo FirmwareVersion { get; private set; }

            public IVersionInfo ProtocolVersion { get; private set; }

            /// <summary>
            /// Get value of the fiscal_memory field of cash register firmware version.
            /// </summary>
            public bool IsFiscalMemory { get; private set; }

            /// <summary>
            /// Gets the value of the fiscal_online field of cash register firmware version.
            /// </summary>
            public bool IsOnlineFiscal { get; private set; }

            /// <summary>
            /// Gets the string value of the online / memory / nonfiscal mode of operation.
            /// </summary>
            /// <remarks>
            /// Value is produced (concatenated) from Basic (version) Info values.
            /// Accepted returned values are: 'NF', 'F', 'O'
            /// </remarks>
            public string FiscalTypeString { get; private set; }

            /// <summary>
            /// Gets the fiscal (or serial) number of the cash register in the Basic Info.
            /// </summary>
            /// <remarks>
            /// The length and type depends from the protocol and cash register specification.
            /// By this string value can be identified the physical unit when there are more than one
            /// units connected to the host.
            /// </remarks>
            public string SerialNumber { get; private set; }

            /// <summary>
            /// Online takes precedence over the fiscal-memory flag, so "O" gives "online", "N"
            /// gives "non fiscal" and "F" gives "fiscal".
            /// </summary>
            public string FiscalType
            {
                get
                {
                    return IsOnlineFiscal ? "online" : !IsFiscalMemory ? "non fiscal" : "fiscal";
                }
            }

            /// <summary>
            /// Get table name with information about the header definition for 'GetHeader'
            /// method.
            /// </summary>
            public string GetInfoStrTableName()
            {
                // Passes useDevInfo as false so the lookup cannot recurse into GetDeviceInfo,
                // which calls this method. A failed lookup returns null, and GetDeviceInfo falls
                // back to its default table names when the load reports InvalidInputZeroData.
                _ = GetValue("GetDevInfoHead", out string tableProperty, false);
                return tableProperty;
            }

            // ICapabilities
            public string VersionLoadStr
            {
                get
                {
                    // This key selects the capability section in LoadCapabilities and is built
                    // from ProtocolVersion.ToString(1), an underscore and FiscalTypeString.
                    return "Ver_" + ProtocolVersion.ToString(1) + '_' + FiscalTypeString;
                }
            }
            public string VersionStr
            {
                get
                {
                    // This text is used in error messages, and unlike the load key it has no
                    // separator between the version and the fiscal type.
                    return "Ver: " + ProtocolVersion.ToString() + FiscalTypeString;
                }
            }

            /// <summary>
            /// Copies each capability whose key starts with identStr into valuesList, with the
            /// prefix removed. For example, with identStr "$", the pair "$PLU"="500" becomes
            /// SetValue("PLU", "500", rewrite). Empty keys and values are skipped.
            /// </summary>
            public void SetValues(string identStr, IInitValuesList valuesList, bool rewrite)
            {
                if (string.IsNullOrEmpty(identStr) || valuesList == null || CashRegCap == null)
                {
                    return;
                }
                int setCount = 0;
                foreach (KeyValuePair<string, string> pair in CashRegCap)
                {
                    if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                    {
                        if (pair.Key.StartsWith(identStr) &&
                            valuesList.SetValue(pair.Key.Substring(identStr.Length), pair.Value, rewrite))
                        {
                            setCount++;
                        }
                    }
                }
            }

            /// <summary>
            /// Looks in the capability set first. Only an UnknownVariable result with useDevInfo
            /// set falls through to the device-info items, and without a capability set every
            /// lookup goes to the device info. A device-info value has its last character removed,
            /// the trailing item separator, and an empty value counts as UnknownVariable.
            /// </summary>
            private eGRetVal GetValue(string capabilityName, out string capabilityValue, bool useDevInfo)
            {
                if (CashRegCap != null)
                {
                    eGRetVal retVal = ((ICapabilities)CashRegCap).GetValue(capabilityName, out capabilityValue);
                    if (retVal != eGRetVal.UnknownVariable || !useDevInfo)
                    {
                        return retVal;
                    }
                }

                if (string.IsNullOrEmpty(capabilityName))
                {
                    capabilityValue = null;
                    return eGRetVal.InvalidInputZeroData;
                }

                if (useDevInfo)
                {
                    eGRetVal retVal = GetDeviceInfo(capabilityName, false, out capabilityValue);
                    if (string.IsNullOrEmpty(capabilityValue) || retVal != eGRetVal.AllOk)
                    {
                        return eGRetVal.UnknownVariable;
                    }
                    capabilityValue = capabilityValue.Remove(capabilityValue.Length - 1);
                    return eGRetVal.AllOk;
                }
                capabilityValue = null;
                return eGRetVal.UnknownVariable;
            }

            eGRetVal ICapabilities.GetValue(string capabilityName, out string capabilityValue)
            {
                return GetValue(capabilityName, out capabilityValue, true);
            }

            /// <summary>
            /// The value must parse as a positive number; otherwise UnknownVariable is returned.
            /// </summary>
            eGRetVal ICapabilities.GetValue(string capabilityName, out int capabilityValue)
            {
                eGRetVal retVal = GetValue(capabilityName, out string str, true);
                if (retVal != eGRetVal.AllOk)
                {
                    capabilityValue = 0;
                    return retVal;
                }
                return NumberUtilities.TryParsePositive(str, out capabilityValue) ? eGRetVal.AllOk : eGRetVal.UnknownVariable;
            }
        }

        /// <summary>
        /// Caches the highest record ID of the open table in Value and the record counts per
        /// upper-cased table name in recCounts. Connect fills recCounts with capability defaults
        /// through IInitValuesList.
        /// </summary>
        [DebuggerDisplay("GetMaxRecord: Value = {" + nameof(Value) + "}")]
        internal class GetMaxRecord : IGetValueByType, IGetSingleValue, IInitValuesList
        {
            private Euro50AppProtocol RootClass { get; }

            private Dictionary<string, int> recCounts = new Dictionary<string, int>(63);
            public GetMaxRecord(Euro50AppProtocol rootClass)
            {
                RootClass = rootClass;
            }

            public void ClearMaxId()
            {
                Value = null;
            }

            public void ClearAll()
            {
                ClearMaxId();
                recCounts?.Clear();
            }

            /// <summary>
            /// Cached record count of the current table.
            /// </summary>
            public int? Value { get; private set; }

            /// <summary>
            /// Only a positive count is cached, in Value and under the current table name. Zero or
            /// a negative error value is returned uncached, so the next call asks again.
            /// </summary>
            public virtual int GetValue()
            {
                if (Value.HasValue)
                {
                    return Value.Value;
                }
                int count = RootClass.GetMaxRecordID();
                if (count > 0)
                {
                    Value = count;
                    if (recCounts == null)
                    {
                        return count;
                    }
                    string tableName = RootClass.CurrentTable;
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return count;
                    }
                    _ = SetValue(tableName, count, true);
                }
                return count;
            }

            /// <summary>
            /// The name is upper-cased and must consist of letters only, or the result is 0.
            /// Missing counts are read from the device with GETCOUNT and cached. When the device
            /// read fails, the NAME_DEF entry is used; for example, "plu" becomes "PLU", and on
            /// failure "PLU_DEF" is looked up, with 0 returned if that is absent too.
            /// </summary>
            public int GetValue(string valueName)
            {
                if (recCounts == null)
                {
                    throw new NotSupportedException();
                }
                if (string.IsNullOrEmpty(valueName))
                {
                    return 0;
                }
                valueName = valueName.ToUpperInvariant();
                if (!TextConvert.IsAlphaUpStr(valueName, false))
                {
                    return 0;
                }
                if (recCounts.TryGetValue(valueName, out int count))
                {
                    return count;
                }

                eGRetVal result = RootClass.GetRecordCountExt(valueName, out count);
                if (result == eGRetVal.AllOk)
                {
                    _ = SetValue(valueName, count, true);
                    return count;
                }

                valueName += "_DEF";
                return recCounts.TryGetValue(valueName, out count) ? count : 0;
            }

            /// <summary>
            /// With rewrite false an existing count is kept and false is returned, so defaults
            /// never replace values already cached.
            /// </summary>
            public bool SetValue(string key, int value, bool rewrite)
            {
                if (string.IsNullOrEmpty(key))
                {
                    return false;
                }
                key = key.ToUpper();
                if (recCounts.ContainsKey(key))
                {
                    if (rewrite)
                    {
                        recCounts[key] = value;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    recCounts.Add(key, value);
                }
                return true;
            }

            /// <summary>
            /// GetMaxRecordID evaluates the Record_ID Max setting through this wrapper. Its
            /// parameterless GetValue returns -1 instead of calling GetMaxRecordID again, which
            /// avoids recursion.
            /// </summary>
            internal IGetValueByType NoDefault
            {
                get
                {
                    return new GetMaxRecordRestrict(this);
                }
            }

            /// <summary>
            /// Text that does not parse as a positive number is rejected and returns false.
            /// </summary>
            public bool SetValue(string key, string value, bool rewrite)
            {
                return NumberUtilities.TryParsePositive(value, out int maxIndex) && SetValue(key, maxIndex, rewrite);
            }

            /// <summary>
            /// Shares the root's dictionary instance, so counts cached through this wrapper are
            /// visible to the root.
            /// </summary>
            private sealed class GetMaxRecordRestrict : GetMaxRecord
            {
                public GetMaxRecordRestrict(GetMaxRecord root) : base(root.RootClass)
                {
                    recCounts = root.recCounts;
                }

                public override int GetValue()
                {
                    return -1;
                }
            }
        }
    }

    internal sealed partial class Euro50AppProtocol
    {
        /// <summary>
        /// Lets E50DeviceInfo.SetValues push capability pairs into GetMaxRecord without depending
        /// on its type.
        /// </summary>
        private interface IInitValuesList
        {
            bool SetValue(string key, string value, bool rewrite);
        }

        /// <summary>
        /// Type definition for fiscal operation variable that contains information
        /// for filters for the records of table in the cash register.
        /// </summary>
        [DebuggerDisplay("Filter: Active = {" + nameof(IsSet) + "}, ReadedCount = {" + nameof(GetCount) + "}, Min = {" + nameof(MinID) + "}, Max = {" + nameof(MaxID) + "}, NonZero = {" + nameof(NonZero) + "}, Position = {" + nameof(CurrentID) + "}")]
        private struct FilterIndex
        {
            /// <summary>
            /// FilterIndex is a struct held in a field, so Clear and the out argument to
            /// GetRecordCountComm change the stored copy in place.
            /// </summary>
            public bool IsSet;
            public bool NonZero;
            public int GetCount;
            public uint MinID;
            public uint MaxID;
            public uint CurrentID;
            public string FilterName;

            public void Clear()
            {
                FilterName = null;
                CurrentID = 0;

                // -2 means the count has not been fetched yet. SetFilter checks for exactly this
                // value before sending GETCOUNT, and GetMaxRecordID and GetRecordIndex use the
                // count only when it is above zero.
                GetCount = -2;
                NonZero = false;
                IsSet = false;
                MinID = 0;
                MaxID = 0;
            }
        }
    }
}
