/*
 * Lets a walk descend only into subfolders named exactly "thumbs".
 */
namespace DORNEFEN.Core.Helpers;

public class FolderFilterAlleenThumb : IFolderFilter
{
	public bool SearchFolder(FastFileInfo folder) {
		if (folder == null||folder.Name !="thumbs") return false;
		return true;
	}
}
