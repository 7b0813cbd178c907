/*
 * Describes a version as linked levels reached through Parent and SubVer, each with a number and
 * an alpha part, comparable and printable down to a chosen sub-level.
 */
namespace Telbetec.Utils {
  internal interface IVersionInfo : IVersionComparable<IVersionInfo>, IVersionComparable<string> {
    bool         AlphaSupport { get; }
    string       CurrStr { get; }
    string       FullStr { get; }
    IVersionInfo Parent { get; }
    IVersionInfo SubVer { get; }
    string       this[int i] { get; }
    int          CurNum { get; }
    int          CurAlpha { get; }
    int          CurSubLevel { get; }
    int          SubLevelCnt { get; }

    string ToString(int toSubLevel);
    string ToString(int toSubLevel, string levelSeparator);
    string ToString(string levelSeparator);
  }
}
