/*
 * Wraps the static System.IO.File calls behind IFile, and FileSystem hands callers one SystemFile
 * instance for checking, reading and deleting files.
 */
using System.IO;

namespace ZendeTo.Common
{
    internal class FileSystem : IFileSystem
    {
        public IFile File { get; } = new SystemFile();
    }

    internal class SystemFile : IFile
    {
        public bool Exists(string path) => File.Exists(path);

        public string[] ReadAllLines(string path) => File.ReadAllLines(path);

        public void Delete(string path) => File.Delete(path);
    }
}
