/*
 * Reads named capabilities as text or as an integer; the list variant also enumerates every name
 * and value pair as strings.
 */
namespace Telbetec.RalriNex {
  internal interface ICapabilities {
    eGRetVal GetValue(string f_CapabilityName, out string f_CapabilityValue);
    eGRetVal GetValue(string f_CapabilityName, out int f_CapabilityValue);
  }

  internal interface ICapabilitiesList : ICapabilities, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> {
  }
}
