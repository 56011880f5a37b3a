/*
 * Captures a file's name, path, size, attributes and UTC times once, from a FileInfo or a Win32
 * find record, and lists folders lazily through the kernel32 find functions. EnumerateFiles
 * returns a FileEnumerable that starts a new FileEnumerator for each GetEnumerator call. GetFiles
 * drains one walk per '|'-separated pattern into a list. FileEnumerator keeps one find handle open
 * and visits subfolders breadth-first through a queue. It builds each FastFileInfo from one shared
 * find buffer, so Current must be read before the next MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace DORNEFEN.Core.Helpers;

/// <summary>
/// Đọc file nhanh
/// </summary>
[Serializable]
public class FastFileInfo
{
	/// <summary>
	/// Set only in the constructors. When built from a FileInfo whose file does not exist, this
	/// field, Length and the UTC times keep their defaults.
	/// </summary>
	public readonly FileAttributes Attributes;
	public readonly DateTime CreationTimeUtc;
	public DateTime CreationTime => CreationTimeUtc.ToLocalTime();
	public readonly DateTime LastAccessTimeUtc;
	public DateTime LastAccesTime => LastAccessTimeUtc.ToLocalTime();
	public readonly DateTime LastWriteTimeUtc;
	public DateTime LastWriteTime => LastWriteTimeUtc.ToLocalTime();
	public readonly long Length;
	public readonly string Name;
	/// <summary>
	/// SubMap and Name are joined with no separator. Under root C:\a, a file x.jpg found in
	/// C:\a\b\thumbs gets SubMap "b" and Key "bx.jpg". Root entries and FileInfo-built objects get
	/// a Key equal to Name.
	/// </summary>
	public string Key => SubMap + Name;
	public readonly string SubMap = "";
	public readonly string AlternateName;
	public readonly string FullName;

	public string DirectoryName => Path.GetDirectoryName(FullName);
	public bool Exists => File.Exists(FullName);

	public override string ToString() {
		return Name;
	}

	public FastFileInfo(string filename) : this(new FileInfo(filename)) {
	}

	public FastFileInfo(FileInfo file) {
		Name = file.Name;
		FullName = file.FullName;

		if (file.Exists) {
			Length = file.Length;
			Attributes = file.Attributes;
			CreationTimeUtc = file.CreationTimeUtc;
			LastAccessTimeUtc = file.LastAccessTimeUtc;
			LastWriteTimeUtc = file.LastWriteTimeUtc;
		}
	}

	internal FastFileInfo(string dir, WIN32_FIND_DATA findData, string initialDir) {
		Attributes = findData.dwFileAttributes;
		CreationTimeUtc = ConvertDateTimeUtc(findData.ftCreationTime_dwHighDateTime, findData.ftCreationTime_dwLowDateTime);
		LastAccessTimeUtc = ConvertDateTimeUtc(findData.ftLastAccessTime_dwHighDateTime, findData.ftLastAccessTime_dwLowDateTime);
		LastWriteTimeUtc = ConvertDateTimeUtc(findData.ftLastWriteTime_dwHighDateTime, findData.ftLastWriteTime_dwLowDateTime);
		Length = CombineHighLowInts(findData.nFileSizeHigh, findData.nFileSizeLow);
		Name = findData.cFileName;
		AlternateName = findData.cAlternateFileName;
		FullName = Path.Combine(dir, findData.cFileName);
		string folder = dir;
		// A thumbs folder counts as its parent. An exact string comparison with the root then
		// decides whether that folder's last name becomes SubMap.
		if (Path.GetFileName(folder) == "thumbs") folder = Path.GetDirectoryName(folder);
		if (folder != initialDir) SubMap = Path.GetFileName(folder);
	}

	/// <summary>
	/// Holds only the arguments, and nothing is opened until GetEnumerator. Each call starts a
	/// fresh walk through the seven-argument FileEnumerator constructor, with basic info and no
	/// extra flags.
	/// </summary>
	private class FileEnumerable(string path, string filter, SearchOption searchOption, IFolderFilter folderFilter) : IEnumerable<FastFileInfo>
	{
		private readonly string path = path;
		private readonly string filter = filter;
		private readonly SearchOption searchOption = searchOption;
		private readonly IFolderFilter folderFilter = folderFilter;

		public IEnumerator<FastFileInfo> GetEnumerator() {
			return new FileEnumerator(path, filter, searchOption, folderFilter, true, false, false);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return new FileEnumerator(path, filter, searchOption, folderFilter, true, false, false);
		}
	}

	public static IEnumerable<FastFileInfo> EnumerateFiles(string path) {
		return EnumerateFiles(path, "*");
	}

	public static IEnumerable<FastFileInfo> EnumerateFiles(string path, string searchPattern) {
		return EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly, null);
	}

	/// <summary>
	/// Null arguments or an undefined search option throw at once. The path is made absolute so the
	/// enumerator's folder strings match the root in the SubMap comparison.
	/// </summary>
	public static IEnumerable<FastFileInfo> EnumerateFiles(string path, string searchPattern, SearchOption searchOption, IFolderFilter folderFilter) {
		if (path == null) throw new ArgumentNullException("path");
		if (searchPattern == null) throw new ArgumentNullException("searchPattern");
		if (searchOption != SearchOption.TopDirectoryOnly && searchOption != SearchOption.AllDirectories) throw new ArgumentOutOfRangeException("searchOption");

		string fullpath = Path.GetFullPath(path);
		return new FileEnumerable(fullpath, searchPattern, searchOption, folderFilter);
	}

	public static IList<FastFileInfo> GetFiles2(string path, string searchPattern = "*", bool searchSubfolders = false) {
		SearchOption so = searchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
		return GetFiles(path, searchPattern, so);
	}

	/// <summary>
	/// Patterns are split on '|', trimmed and searched in turn, with blanks skipped. When there are
	/// several, a Hashtable keyed by FullName drops repeats. So "*.jpg|*.JPG", which Windows
	/// matches case-insensitively, lists each file once, in the order it was first found.
	/// </summary>
	public static IList<FastFileInfo> GetFiles(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly, IFolderFilter folderFilter = null) {
		var fileList = new List<FastFileInfo>();
		string[] searchPatterns = searchPattern.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
		var hashtable = (searchPatterns.Length > 1) ? new Hashtable() : null;

		foreach (string spattern in searchPatterns) {
			string pattern = spattern.Trim();
			if (pattern.Length == 0) continue;

			var files = EnumerateFiles(path, pattern, searchOption, folderFilter);
			if (hashtable == null) fileList.AddRange(files);
			else {
				using var enumerator = files.GetEnumerator();
				if (hashtable.Count == 0) {
					while (enumerator.MoveNext()) {
						var item = enumerator.Current;
						fileList.Add(item);
						hashtable[item.FullName] = item;
					}
				}
				else {
					while (enumerator.MoveNext()) {
						var item = enumerator.Current;
						if (!hashtable.Contains(item.FullName)) {
							fileList.Add(item);
							hashtable[item.FullName] = item;
						}
					}
				}
			}
		}

		return fileList;
	}

	/// <summary>
	/// The high half is shifted up 32 bits and the low half is added unsigned. High 1 and low 5
	/// give 4294967301. A high half of 0x80000000 or more gives a negative result.
	/// </summary>
	public static long CombineHighLowInts(uint high, uint low) {
		return (((long)high) << 32) | low;
	}

	/// <summary>
	/// The rejoined value is a FILETIME tick count. DateTime.FromFileTimeUtc throws for negative
	/// values or for values beyond DateTime's range.
	/// </summary>
	public static DateTime ConvertDateTimeUtc(uint high, uint low) {
		long fileTime = CombineHighLowInts(high, low);
		return DateTime.FromFileTimeUtc(fileTime);
	}

	public static DateTime ConvertDateTime(uint high, uint low) {
		long fileTime = CombineHighLowInts(high, low);
		return DateTime.FromFileTime(fileTime);
	}

	/// <summary>
	/// Owns a find handle and closes it with FindClose when disposed or finalized. Both 0 and -1
	/// count as invalid, so a failed search is never closed.
	/// </summary>
	private sealed class SafeFindHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
	{
		[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
		[DllImport("kernel32.dll")]
		private static extern bool FindClose(IntPtr handle);

		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		internal SafeFindHandle() : base(true) {
		}

		protected override bool ReleaseHandle() {
			return FindClose(this.handle);
		}
	}

	/// <summary>
	/// Class for enumerating files.  Attempts to remain as close to <see cref="System.IO.Directory.GetFiles(string)"/>
	/// as possible, but adds support for an <see cref="System.IO.SearchOption"/> parameter and lazy evaluation through <see cref="IEnumerable{T}"/>.
	/// The basic <see cref="System.IO.DirectoryInfo.GetDirectories()"/> and  <see cref="System.IO.DirectoryInfo.GetFiles()"/> both allocate memory
	/// for and instantiate all the <see cref="System.IO.DirectoryInfo"/> or <see cref="System.IO.FileInfo"/> objects.  This class will prevent
	/// such an allocation until each individual item is requested.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public class FileEnumerator : IEnumerator<FastFileInfo>, IEnumerator
	{
		private string initialFolder;
		private SearchOption searchOption;
		private string searchFilter;
		private IFolderFilter folderFilter;
		private string currentFolder;
		private SafeFindHandle hndFile;
		/// <summary>
		/// The single buffer that every find call fills. Current reads it, so each MoveNext
		/// overwrites the previous entry's data.
		/// </summary>
		private WIN32_FIND_DATA findData;
		/// <summary>
		/// currentPaths is the folder list being walked and currentPathIndex is the position in it.
		/// The queue holds the subfolders still to visit, one list per finished folder, which
		/// yields breadth-first order.
		/// </summary>
		private int currentPathIndex;
		private IList<string> currentPaths;
		private IList<string> pendingFolders;
		private Queue<IList<string>> queue;

		private bool advanceNext = false;
		private bool usePendingFolders = false;
		private bool useGetDirectories = false;
		private bool hasCurrent = false;
		private bool useEx = false;
		private int infoLevel = 0;
		private int searchScope = 0;
		private int additionalFlags = 0;


		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern SafeFindHandle FindFirstFile(string fileName, [In, Out] WIN32_FIND_DATA data);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool FindNextFile(SafeFindHandle hndFindFile, [In, Out, MarshalAs(UnmanagedType.LPStruct)] WIN32_FIND_DATA lpFindFileData);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern SafeFindHandle FindFirstFileEx(string fileName, [In] int infoLevel, [In, Out] WIN32_FIND_DATA data, [In] int searchScope, string notUsedNull, [In] int additionalFlags);


		public FileEnumerator(string initialFolder, string searchFilter, SearchOption searchOption, IFolderFilter folderFilter) {
			init(initialFolder, searchFilter, searchOption, folderFilter);
		}

		/// <summary>
		/// init calls Reset before useEx is set, so the root is opened with FindFirstFile. Folders
		/// opened later, and the root after an explicit Reset, use FindFirstFileEx with these
		/// settings.
		/// </summary>
		public FileEnumerator(string initialFolder, string searchFilter, SearchOption searchOption, IFolderFilter folderFilter, bool basicInfoOnly, bool caseSensitive, bool largeBuffer) {
			init(initialFolder, searchFilter, searchOption, folderFilter);
			useEx = true;
			infoLevel = basicInfoOnly ? 1 : 0; // use basic info
			additionalFlags |= caseSensitive ? 1 : 0;
			additionalFlags |= largeBuffer ? 2 : 0;
		}

		private void init(string initialFolder, string searchFilter, SearchOption searchOption, IFolderFilter folderFilter) {
			this.initialFolder = initialFolder;
			this.searchFilter = searchFilter;
			this.searchOption = searchOption;
			this.folderFilter = folderFilter;
			// A match-all filter lists subfolders among the files, so they are collected while
			// being skipped. Other filters may hide them, so each finished folder gets a second
			// '*' scan. With TopDirectoryOnly both flags stay false and folder entries are only
			// skipped.
			this.usePendingFolders = (searchFilter == "*" || searchFilter == "*.*") && searchOption == SearchOption.AllDirectories;
			this.useGetDirectories = !usePendingFolders && searchOption == SearchOption.AllDirectories;
			Reset();
		}

		#region IEnumerator Members
		public FastFileInfo Current {
			get {
				return new FastFileInfo(currentFolder, findData, initialFolder);
			}
		}

		public void Dispose() {
			if (this.hndFile != null) {
				this.hndFile.Dispose();
				this.hndFile = null;
			}
		}

		object IEnumerator.Current {
			get { return new FastFileInfo(currentFolder, findData, initialFolder); }
		}

		/// <summary>
		/// Returns the next non-folder entry of the current folder. Once that folder is exhausted,
		/// it queues its subfolders and opens the next folder. Example: a root R holding A and B,
		/// where A holds A1, yields the files of R, then A, then B, then A1.
		/// </summary>
		public bool MoveNext() {
			while (true) {
				if (advanceNext) hasCurrent = FindNextFile(hndFile, findData);

				// A folder that could not be opened leaves the last folder's entry in findData: skip it.
				if (hasCurrent)
					while ((findData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory) {
						if (usePendingFolders) {
							var fileName = findData.cFileName;
							// Skips only "." and "..". The name ".git" passes on its second
							// character and "..x" passes on its length.
							if ((fileName[0] != '.' || (fileName.Length != 1 && (fileName[1] != '.' || fileName.Length != 2))))
								if (folderFilter == null || folderFilter.SearchFolder(new FastFileInfo(currentFolder, findData, initialFolder)))
									pendingFolders.Add(Path.Combine(currentFolder, fileName));
						}
						hasCurrent = FindNextFile(hndFile, findData);
						if (!hasCurrent) break;
					}
				if (hasCurrent) {
					advanceNext = true;

					return true;
				}
				// Uses its own handle so the main one is untouched. Overwriting findData here is
				// harmless because hasCurrent is already false.
				if (useGetDirectories) {
					SafeFindHandle fh = FindFirstFileEx(Path.Combine(currentFolder, "*"), 1, findData, 1, null, 0);
					if (!fh.IsInvalid) {
						while (true) {
							if ((findData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory) {
								var fileName = findData.cFileName;
								if ((fileName[0] != '.' || (fileName.Length != 1 && (fileName[1] != '.' || fileName.Length != 2))))
									if (folderFilter == null || folderFilter.SearchFolder(new FastFileInfo(currentFolder, findData, initialFolder))) pendingFolders.Add(Path.Combine(currentFolder, fileName));
							}
							if (!FindNextFile(fh, findData))
								break;
						}
					}
					fh.Dispose();
				}
				if (pendingFolders.Count > 0) {
					queue.Enqueue(pendingFolders);
					pendingFolders = new List<string>();
				}
				currentPathIndex++;

				// With nothing left, the index steps back so currentPaths stays indexable. Later
				// MoveNext calls reach this branch again and keep returning false.
				if (currentPathIndex == currentPaths.Count) {
					if (queue.Count == 0) {
						currentPathIndex--;
						return false;
					}
					currentPaths = queue.Dequeue();
					currentPathIndex = 0;
				}
				var nextFolder = currentPaths[currentPathIndex];
				InitFolder(nextFolder);
			}
		}

		/// <summary>
		/// A folder that cannot be read or has no match gives an invalid handle. hasCurrent is then
		/// false and MoveNext passes on to the next folder.
		/// </summary>
		private void InitFolder(string folder) {
			if (hndFile != null) hndFile.Dispose();
			new FileIOPermission(FileIOPermissionAccess.PathDiscovery, folder).Demand();
			string searchPath = Path.Combine(folder, searchFilter);
			if (useEx)
				hndFile = FindFirstFileEx(searchPath, infoLevel, findData, searchScope, null, additionalFlags);
			else
				hndFile = FindFirstFile(searchPath, findData);

			currentFolder = folder;
			advanceNext = false;
			hasCurrent = !hndFile.IsInvalid;
		}

		/// <summary>
		/// Drops queued folders and restarts at the root, opening its handle at once. Because init
		/// calls it, constructing an enumerator already opens the root.
		/// </summary>
		public void Reset() {
			currentPathIndex = 0;
			advanceNext = false;
			hasCurrent = false;

			currentPaths = new[] { initialFolder };

			findData = new WIN32_FIND_DATA();
			pendingFolders = new List<string>();
			queue = new Queue<IList<string>>();
			InitFolder(initialFolder);
		}

		#endregion
	}
}
