/*
 * Names three host platforms; Windows is 0, the default value.
 */
namespace Telbetec.Utils.Platform {
  internal enum PlatformType {
    Windows = 0,
    Linux   = 1,
    Mac     = 2
  }
}
