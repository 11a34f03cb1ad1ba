/*
 * Exposes a file operations object so that file access can be substituted.
 */
namespace ZendeTo.Common
{
    public interface IFileSystem
    {
        IFile File { get; }
    }
}
