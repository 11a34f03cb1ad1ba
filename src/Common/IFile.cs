/*
 * File operations by path: an existence check, reading all lines, and deletion.
 */
namespace ZendeTo.Common
{
    public interface IFile
    {
        bool Exists(string path);
        string[] ReadAllLines(string path);
        void Delete(string path);
    }
}
