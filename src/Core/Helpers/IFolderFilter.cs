/*
 * Declares one boolean test that an implementation applies to a FastFileInfo folder.
 */
namespace DORNEFEN.Core.Helpers
{
    public interface IFolderFilter
    {
        bool SearchFolder(FastFileInfo folder);
    }
}
