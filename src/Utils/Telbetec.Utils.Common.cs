using System.Diagnostics.CodeAnalysis;

#region CA1712:PrefixEnumsWithTypeName
[module: SuppressMessage("Microsoft.Naming", "CA1712:PrefixEnumsWithTypeName", Scope = "type", Target = "Telbetec.Utils.FileOpenMode")]
#endregion
