using System.IO;
using System.Linq;
using DORNEFEN.Core.Helpers;
using Xunit;

namespace DORNEFEN.Tests.Files;

// FastFileInfo through the kernel32 stand-in on Linux (stubs/kernel32), on a folder tree made per test.
public class FastFileInfoTests : IDisposable
{
	private readonly string root = Directory.CreateTempSubdirectory("ffi").FullName;

	public FastFileInfoTests() {
		foreach (var f in new[] { "a.jpg", "b.png", "c.txt", "D.JPG", "thumbs/r.jpg", "x/b.jpg", "x/thumbs/b.jpg", "x/y/z.png" }) {
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
			File.WriteAllText(Path.Combine(root, f), "content of " + f);
		}
	}

	public void Dispose() => Directory.Delete(root, true);

	private string[] Rel(IEnumerable<FastFileInfo> files) => files.Select(f => Path.GetRelativePath(root, f.FullName)).ToArray();

	[Fact]
	public void GetFiles_TopFolder_OneOrJoinedPatterns() {
		Assert.Equal(new[] { "a.jpg", "D.JPG" }, Rel(FastFileInfo.GetFiles(root, "*.jpg")));
		// Joined patterns: first-match order, a.jpg (also matched by "a*") only once, blank piece skipped.
		Assert.Equal(new[] { "a.jpg", "D.JPG", "b.png" }, Rel(FastFileInfo.GetFiles(root, "*.jpg| |*.png|a*")));
		// "*" lists the files only, not the subfolders nor "." and "..".
		Assert.Equal(new[] { "a.jpg", "b.png", "c.txt", "D.JPG" }, Rel(FastFileInfo.EnumerateFiles(root)));
		Assert.Empty(FastFileInfo.GetFiles(Path.Combine(root, "missing"), "*.jpg|*.png", SearchOption.AllDirectories));

		// The public enumerator without Ex options takes FindFirstFile; it keeps returning false at the end.
		using var e = new FastFileInfo.FileEnumerator(root, "*.png", SearchOption.TopDirectoryOnly, null);
		Assert.True(e.MoveNext());
		Assert.Equal("b.png", e.Current.Name);
		Assert.False(e.MoveNext());
		Assert.False(e.MoveNext());
	}

	[Fact]
	public void GetFiles_AllDirectories_BreadthFirst_WithFolderFilters() {
		// "*" collects subfolders from the same scan; another pattern scans for them separately.
		Assert.Equal(new[] { "a.jpg", "b.png", "c.txt", "D.JPG", "thumbs/r.jpg", "x/b.jpg", "x/thumbs/b.jpg", "x/y/z.png" },
			Rel(FastFileInfo.GetFiles(root, "*", SearchOption.AllDirectories)));
		Assert.Equal(new[] { "a.jpg", "D.JPG", "thumbs/r.jpg", "x/b.jpg", "x/thumbs/b.jpg" },
			Rel(FastFileInfo.GetFiles2(root, "*.jpg", true)));

		Assert.Equal(new[] { "a.jpg", "D.JPG", "x/b.jpg" },
			Rel(FastFileInfo.GetFiles(root, "*.jpg", SearchOption.AllDirectories, new FolderFilterNoThumb())));
		Assert.Equal(new[] { "a.jpg", "b.png", "c.txt", "D.JPG", "x/b.jpg", "x/y/z.png" },
			Rel(FastFileInfo.GetFiles(root, "*", SearchOption.AllDirectories, new FolderFilterNoThumb())));
		// Only "thumbs" is entered, so x/thumbs (under x) is never reached.
		Assert.Equal(new[] { "a.jpg", "b.png", "c.txt", "D.JPG", "thumbs/r.jpg" },
			Rel(FastFileInfo.GetFiles(root, "*", SearchOption.AllDirectories, new FolderFilterAlleenThumb())));
		Assert.Equal(new[] { "a.jpg", "D.JPG", "thumbs/r.jpg" },
			Rel(FastFileInfo.GetFiles(root, "*.jpg", SearchOption.AllDirectories, new FolderFilterAlleenThumb())));

		// Folders starting with a dot are entered too; only "." and ".." are passed over.
		Directory.CreateDirectory(Path.Combine(root, ".cfg"));
		File.WriteAllText(Path.Combine(root, ".cfg/e.png"), "e");
		Assert.Equal(new[] { "b.png", ".cfg/e.png", "x/y/z.png" }, Rel(FastFileInfo.GetFiles2(root, "*.png", true)));
		Assert.Contains(".cfg/e.png", Rel(FastFileInfo.GetFiles(root, "*", SearchOption.AllDirectories)));
	}

	sealed class FolderLog : IFolderFilter
	{
		public readonly List<string> Folders = new();
		public bool SearchFolder(FastFileInfo folder) { Folders.Add(folder.FullName); return true; }
	}

	[Fact]
	public void AFolderThatCannotBeOpened_AddsNoSubfolders() {
		var s = Path.Combine(root, "s");
		foreach (var d in new[] { "a", "z" }) Directory.CreateDirectory(Path.Combine(s, d));
		File.WriteAllText(Path.Combine(s, "f.txt"), "f");
		var log = new FolderLog();
		using var e = FastFileInfo.EnumerateFiles(s, "*", SearchOption.AllDirectories, log).GetEnumerator();
		Assert.True(e.MoveNext());
		// "a" is queued but gone when its turn comes; "z", the last entry read before, is no folder of "a".
		Directory.Delete(Path.Combine(s, "a"));
		Assert.False(e.MoveNext());
		Assert.Equal(new[] { "a", "z" }, log.Folders.Select(f => Path.GetRelativePath(s, f)));
	}

	[Fact]
	public void SubMapKeyLengthAndTimes_MatchTheFile() {
		var when = new DateTime(2021, 3, 4, 5, 6, 7, 891, DateTimeKind.Utc);
		File.SetLastWriteTimeUtc(Path.Combine(root, "x/thumbs/b.jpg"), when);
		var files = FastFileInfo.GetFiles(root, "*.jpg", SearchOption.AllDirectories).ToDictionary(f => Path.GetRelativePath(root, f.FullName));

		Assert.Equal(("", "a.jpg"), (files["a.jpg"].SubMap, files["a.jpg"].Key));
		// A thumbs folder is looked past: the thumb has the same key as its image.
		Assert.Equal(("x", "xb.jpg"), (files["x/b.jpg"].SubMap, files["x/b.jpg"].Key));
		Assert.Equal(("x", "xb.jpg"), (files["x/thumbs/b.jpg"].SubMap, files["x/thumbs/b.jpg"].Key));
		Assert.Equal(("", "r.jpg"), (files["thumbs/r.jpg"].SubMap, files["thumbs/r.jpg"].Key));

		var thumb = files["x/thumbs/b.jpg"];
		var info = new FileInfo(thumb.FullName);
		Assert.Equal(info.Length, thumb.Length);
		Assert.Equal(when, thumb.LastWriteTimeUtc);
		Assert.Equal(info.LastWriteTimeUtc, thumb.LastWriteTimeUtc);
		Assert.Equal(info.LastAccessTimeUtc, thumb.LastAccessTimeUtc);
		Assert.False(thumb.Attributes.HasFlag(FileAttributes.Directory));
	}
}
