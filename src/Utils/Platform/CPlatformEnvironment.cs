/*
 * Names the three operating system families the code distinguishes.
 */
namespace Telbetec.Utils.Platform
{
    internal enum ePlatformType
    {
        Windows,
        Linux,
        Mac
    }
}
