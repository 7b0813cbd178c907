/*
 * Describes a connected device: identity strings, a protocol id, firmware and protocol versions as
 * IVersionInfo, and header-based info text, plus named capabilities from ICapabilities.
 * IGetSingleValue exposes an optional int alongside a plain getter.
 */
using Telbetec.Utils;

namespace Telbetec.RalriNex {
  internal interface IGetSingleValue {
    int? Value { get; }
    int GetValue();
  }

  internal interface IGetValueByType : IGetSingleValue {
    int GetValue(string valueName);
  }

  internal interface IDeviceInfo : ICapabilities {
    string         FamilyType { get; }
    ProtocolUid ProtocolType { get; }
    string         EcrType { get; }
    string         Country { get; }
    string         TypeName { get; }
    string         ShortInfoString { get; }

    eGRetVal GetDeviceInfo(string infoHeader, bool addUnknown, out string infoData);

    eGRetVal InitAdvDevTable();

    IVersionInfo FirmwareVersion { get; }
    IVersionInfo ProtocolVersion { get; }

    bool    IsFiscalMemory { get; }
    string  VersionLoadStr { get; }
  }
}
