using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DORNEFEN.Core.Helpers;

/// <summary>
/// The Win32 find-data record that FindFirstFile, FindFirstFileEx and FindNextFile fill in. A class,
/// so one instance is passed [In, Out] and reused for every entry.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal class WIN32_FIND_DATA
{
	public FileAttributes dwFileAttributes;
	public uint ftCreationTime_dwLowDateTime;
	public uint ftCreationTime_dwHighDateTime;
	public uint ftLastAccessTime_dwLowDateTime;
	public uint ftLastAccessTime_dwHighDateTime;
	public uint ftLastWriteTime_dwLowDateTime;
	public uint ftLastWriteTime_dwHighDateTime;
	public uint nFileSizeHigh;
	public uint nFileSizeLow;
	public int dwReserved0;
	public int dwReserved1;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public string cFileName;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
	public string cAlternateFileName;
}
