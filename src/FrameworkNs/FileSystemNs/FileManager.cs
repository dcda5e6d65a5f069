/*
 * Caches accessors by absolute root path, so "saves" and "./saves" resolved from the same working
 * folder share one FileAccessorForPath instead of each call making a new one.
 */
using System.Collections.Generic;
using System.IO;

namespace FrameworkNs.FileSystemNs
{
    /// <summary>
    /// Hands out one file accessor per root folder.
    /// </summary>
    public class FileManager
    {
        private readonly Dictionary<string, IFileAccessorForPath> accessors = new Dictionary<string, IFileAccessorForPath>();

        public IFileAccessorForPath GetFileAccessorForPath(string path)
        {
            var fullPath = Path.GetFullPath(path);
            if (!accessors.TryGetValue(fullPath, out var accessor))
            {
                accessor = new FileAccessorForPath(fullPath);
                accessors[fullPath] = accessor;
            }
            return accessor;
        }
    }
}
