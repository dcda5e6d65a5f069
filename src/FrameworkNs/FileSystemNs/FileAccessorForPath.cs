/*
 * Reads, lists, writes and deletes files under one root folder. Every method joins its relative
 * path to the root, and the listing methods turn the full paths they find back into paths relative
 * to that root. A missing file or folder gives null, an empty sequence or no action instead of an
 * exception.
 */
using System.Collections.Generic;
using System.IO;

namespace FrameworkNs.FileSystemNs
{
    /// <summary>
    /// An IFileAccessorForPath on a folder of the local disk; the folder is made when first
    /// written to.
    /// </summary>
    public class FileAccessorForPath : IFileAccessorForPath
    {
        public string RootPath { get; }

        public FileAccessorForPath(string rootPath)
        {
            // Made absolute once, so later relative paths are always resolved against the same
            // stored root.
            RootPath = Path.GetFullPath(rootPath);
        }

        private string GetFullPath(string path)
        {
            // A null or empty path stands for the root folder itself.
            return string.IsNullOrEmpty(path) ? RootPath : Path.Combine(RootPath, path);
        }

        private string GetRelativePath(string fullPath)
        {
            return Path.GetRelativePath(RootPath, fullPath);
        }

        public IEnumerable<string> EnumeratorFiles(string path, string searchPattern)
        {
            var fullPath = GetFullPath(path);
            // These methods are iterators, so the folder check and the listing run only when the
            // caller enumerates, not when the method is called.
            if (!Directory.Exists(fullPath))
            {
                yield break;
            }
            foreach (var file in Directory.EnumerateFiles(fullPath, searchPattern))
            {
                // E.g. root "/data", path "saves" and file "/data/saves/a.sav" give "saves/a.sav".
                yield return GetRelativePath(file);
            }
        }

        public IEnumerable<string> EnumeratorDirectories(string path)
        {
            var fullPath = GetFullPath(path);
            if (!Directory.Exists(fullPath))
            {
                yield break;
            }
            foreach (var directory in Directory.EnumerateDirectories(fullPath))
            {
                yield return GetRelativePath(directory);
            }
        }

        public byte[] LoadFileBytes(string path)
        {
            var fullPath = GetFullPath(path);
            return File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : null;
        }

        public void WriteFile(string path, byte[] bytes)
        {
            var fullPath = GetFullPath(path);
            // Makes every missing parent folder first; null bytes write an empty file.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, bytes ?? System.Array.Empty<byte>());
        }

        public void DeleteFile(string path)
        {
            var fullPath = GetFullPath(path);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        public void DeleteDirectory(string path)
        {
            var fullPath = GetFullPath(path);
            if (Directory.Exists(fullPath))
            {
                Directory.Delete(fullPath, true);
            }
        }
    }
}
