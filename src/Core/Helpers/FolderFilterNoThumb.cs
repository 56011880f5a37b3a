/*
 * Lets a walk descend into every subfolder except those named exactly "thumbs".
 */
namespace DORNEFEN.Core.Helpers;

public class FolderFilterNoThumb : IFolderFilter
{
	public bool SearchFolder(FastFileInfo folder) {
		if (folder == null||folder.Name =="thumbs") return false;
		return true;
	}
}
