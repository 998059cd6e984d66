namespace System.Runtime.CompilerServices {
	/// <summary>
	/// Needed by the compiler for records and init accessors on .NET Framework.
	/// </summary>
	internal static class IsExternalInit { }
}
