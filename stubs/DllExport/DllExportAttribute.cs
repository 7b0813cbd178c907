// Stand-in for RGiesecke.DllExport (UnmanagedExports), which no registry here serves.
// It only marks the exported methods so that the library compiles; no native export table is written.
using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
	/// <summary>
	/// Unlike the library attribute, this stub has no ExportName and no constructor taking a name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	internal sealed class DllExportAttribute : Attribute
	{
		public CallingConvention CallingConvention { get; set; }
	}
}
