/*
 * Adds to a capability list a call that opens the register list by country code and type name.
 */
using System.Xml.Serialization;
using Telbetec.RalriNex.LinkComm;
using Telbetec.Utils.Platform;
using Telbetec.Utils;

namespace Telbetec.RalriNex {
  internal interface ICashRegList : ICapabilitiesList {
    eGRetVal OpenCashRegisterList(string f_CountryCode, string f_EcrTypeName);
  }
}
