/*
 * Moves user-chosen files into an asset's folder and reports which files are already there, using
 * GetFilePath to turn a file name into a path inside that folder. Results use an empty string or
 * null to mean no file, which callers turn into null metadata fields.
 */
using System.IO;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 把外部文件复制进资产文件夹、查找资产文件夹里已有文件的工具
    /// </summary>
    public static class ModAssetCreatorHandleUtil
    {
        /// <summary>
        /// 文件在资产文件夹中存在时返回完整路径，否则为空串
        /// </summary>
        public static string GetExistFilePathOrEmpty(ModAssetBase modAsset, string fileName)
        {
            // With no folder there is no path to check, so empty is returned before GetFilePath is
            // called.
            if (string.IsNullOrEmpty(fileName) || modAsset?.Folder == null)
            {
                return string.Empty;
            }

            var path = modAsset.GetFilePath(fileName);
            return File.Exists(path) ? path : string.Empty;
        }

        /// <summary>
        /// 把 sourcePath 复制进资产文件夹并改名为 localName，返回本地路径；源为空时删除本地文件并返回空串
        /// </summary>
        public static string TryCopyFileToLocal(ModAssetBase modAsset, string sourcePath, string localName)
        {
            var localPath = modAsset.GetFilePath(localName);
            // An empty source clears the slot: the stored copy is deleted and empty is returned.
            if (string.IsNullOrEmpty(sourcePath))
            {
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                return string.Empty;
            }

            // A source that no longer exists leaves the current local copy in place and reports it
            // if present.
            if (!File.Exists(sourcePath))
            {
                return File.Exists(localPath) ? localPath : string.Empty;
            }

            Directory.CreateDirectory(modAsset.Folder);
            // The copy is skipped when the source already is the local file, e.g. a path returned
            // by an earlier call; otherwise the local file is overwritten.
            if (Path.GetFullPath(sourcePath) != Path.GetFullPath(localPath))
            {
                File.Copy(sourcePath, localPath, true);
            }

            return localPath;
        }

        /// <summary>
        /// 以原文件名复制进资产文件夹，返回本地路径，fileName 得到文件名；源为空时两者为 null
        /// </summary>
        public static string TryCopyFileToLocalByFileName(ModAssetBase modAsset, string sourcePath, out string fileName)
        {
            // Unlike TryCopyFileToLocal, a missing source returns null and never touches the
            // folder.
            if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
            {
                fileName = null;
                return null;
            }

            fileName = Path.GetFileName(sourcePath);
            return TryCopyFileToLocal(modAsset, sourcePath, fileName);
        }
    }
}
