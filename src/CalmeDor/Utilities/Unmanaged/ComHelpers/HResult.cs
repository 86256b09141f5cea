/*
 * Lists HRESULT codes returned by the COM interop interfaces so that PreserveSig results can be
 * compared by name; values with the high bit clear are successes.
 */
namespace CalmeDor.Utilities.Unmanaged.ComHelpers
{
	public enum HResult
	{
		OK = 0,
		False = 0x1,
		FileExistsWin32 = 80,
		/// <summary>
		/// Codes with the high bit set exceed int.MaxValue, so they are cast with unchecked; for
		/// example 0x80070005 becomes -2147024891.
		/// </summary>
		NotImplemented = unchecked((int)0x80004001),
		Unexpected = unchecked((int)0x8000FFFF),
		NotFileBasedStorage = unchecked((int)0x80030107),
		TaskDisabled = 0x41302,
		TaskHasNotRun = 0x41303,
		TaskNoValidTriggers = 0x41307,
		EventTrigger = 0x41308,
		ServiceNotInstalled = unchecked((int)0x8004130C),
		AccountNameNotFound = unchecked((int)0x80041310),
		NoSecurityServices = unchecked((int)0x80041312),
		UnknownObjectVersion = unchecked((int)0x80041313),
		UnsupportedAccountOption = unchecked((int)0x80041314),
		CorFileNotFound = unchecked((int)0x80070002),
		AccessDenied = unchecked((int)0x80070005),
		OutOfMemory = unchecked((int)0x8007000E),
		/// <summary>
		/// This is Win32 error 80, the FileExistsWin32 value, wrapped in the 0x8007 form: 0x50
		/// equals 80.
		/// </summary>
		FileExists = unchecked((int)0x80070050),
		InvalidArg = unchecked((int)0x80070057),
	}
}
