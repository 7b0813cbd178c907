using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Telbetec.Utils.Platform
{
	/// <summary>
	/// Current platform detection (Windows, Linux, Mac).
	/// </summary>
	internal static class CurrentPlatform
	{

		/// <summary>
		/// Provide tryied implementation that returns correct value for Mono 1.2.6+ and .NET 4.0
		/// Code source: http://stackoverflow.com/questions/38790302/determine-code-is-running-on-mac-or-linux
		/// </summary>
		/// <returns>True if the platform is Mac OSX.</returns>
		private static bool IsRunningOnMac()
		{
			try
			{
				// Any failure in the native probe, such as libc not being found, is treated as not
				// Mac.
				return DetectOsx.IsRunningOnMac();
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Code source: http://stackoverflow.com/questions/38790302/determine-code-is-running-on-mac-or-linux
		/// </summary>
		private static class DetectOsx
		{
			[DllImport("libc")]
			static extern int uname(IntPtr buf);

			public static bool IsRunningOnMac()
			{
				IntPtr buf = IntPtr.Zero;
				try
				{
					// sysname is the first field of the buffer uname fills, so reading a string
					// from its start yields the system name.
					buf = Marshal.AllocHGlobal(8192);
					// This is a hacktastic way of getting sysname from uname ()
					if (uname(buf) == 0 && Marshal.PtrToStringAnsi(buf) == "Darwin")
						return true;
				}
				catch {   }
				finally
				{
					// The buffer is freed on every path, including when uname throws.
					if (buf != IntPtr.Zero)
						Marshal.FreeHGlobal(buf);
				}

				return false;
			}
		}


		/// <summary>
		/// Initializes static members of the <see cref="CurrentPlatform"/> class.
		/// </summary>
		static CurrentPlatform()
		{
			// Detection runs once per process, and Type and IsUnixBased never change afterwards.
			Type = GetRunningPlatform();
			IsUnixBased = (Type != PlatformType.Windows);
		}

		/// <summary>
		/// Gets the running platform.
		/// </summary>
		/// <value>The platform.</value>
		public static PlatformType Type { get; }

		/// <summary>
		/// Gets the operating system ID.
		/// </summary>
		/// <value>The operating system ID.</value>
		public static PlatformID ID => Environment.OSVersion.Platform;

		/// <summary>
		/// Detect on which major platform the application is running.
		/// </summary>
		private static PlatformType GetRunningPlatform()
		{
			// On Mac OS X, Directory.GetCurrentDirectory() return '/'
			// On Linux and Windows, it returns the current application directory.
			// since this is not necessarily true on Mono for Linux/Windows,
			// check for the suggested directory separator (backslash [\] on windows)
			if (Path.DirectorySeparatorChar == '\\') return PlatformType.Windows;

			// Else, check it's not Mac
			if (IsRunningOnMac())
				return PlatformType.Mac;

			// Reached only when the separator is not a backslash and the uname probe did not
			// report Darwin.
			switch (ID)
			{
				case PlatformID.Unix:
				// This value is treated the same as Unix.
				case (PlatformID)128: //MONO
					return PlatformType.Linux;
				case PlatformID.MacOSX: return PlatformType.Mac;

				// Any unrecognised platform ID falls back to Windows.
				default: return PlatformType.Windows;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is unix based.
		/// </summary>
		/// <value><c>true</c> if this instance is unix based; otherwise, <c>false</c>.</value>
		public static bool IsUnixBased { get; }
	}

}
