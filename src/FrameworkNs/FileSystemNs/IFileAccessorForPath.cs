using System.Collections.Generic;

namespace FrameworkNs.FileSystemNs
{
    /// <summary>
    /// Reads and writes files below one root folder; every path is relative to that root.
    /// </summary>
    public interface IFileAccessorForPath
    {
        /// <summary>
        /// The files in the folder (not its sub-folders) matching the pattern, as paths relative
        /// to the root.
        /// </summary>
        IEnumerable<string> EnumeratorFiles(string path, string searchPattern);

        IEnumerable<string> EnumeratorDirectories(string path);

        /// <summary>
        /// The file's bytes, or null when there is no such file.
        /// </summary>
        byte[] LoadFileBytes(string path);

        void WriteFile(string path, byte[] bytes);

        void DeleteFile(string path);

        void DeleteDirectory(string path);
    }
}
