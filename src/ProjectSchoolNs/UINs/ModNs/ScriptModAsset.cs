/*
 * Keeps a script mod as one assembly file inside the mod's asset folder and loads it lazily the
 * first time Assembly is read. The bytes go through memory into a collectible AssemblyLoadContext,
 * so the file stays unlocked. DisposeAssembly, which also runs on dispose, can drop the assembly
 * before a newer file is read. Creator stores only the chosen file's name in the metadata.
 */
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 脚本 mod 资源：一个程序集（dll）。程序集从文件内容读入可卸载的加载上下文，
    /// 所以文件不被占用；DisposeAssembly 卸载后才能重新读入新版本
    /// </summary>
    public class ScriptModAsset : ModAssetBase<ScriptModAssetMetadata>
    {
        public const string TypeString = "Script";

        private AssemblyLoadContext loadContext;
        private Assembly assembly;

        /// <summary>
        /// 资源文件夹中程序集的完整路径，未设置时为 null
        /// </summary>
        public string EntryPath => string.IsNullOrEmpty(metadata.EntryName) ? null : GetFilePath(metadata.EntryName);

        public Assembly Assembly
        {
            get
            {
                // Loads at most once. If the entry is unset or the file is missing, it returns
                // null and tries again on the next read.
                if (assembly == null && EntryPath != null && File.Exists(EntryPath))
                {
                    loadContext = new AssemblyLoadContext(metadata.EntryName, true);
                    using var stream = new MemoryStream(File.ReadAllBytes(EntryPath));
                    assembly = loadContext.LoadFromStream(stream);
                }
                return assembly;
            }
        }

        public void DisposeAssembly()
        {
            assembly = null;
            // Unload only begins unloading; it completes once nothing references the context's
            // assembly, so callers still holding the old Assembly keep it alive.
            loadContext?.Unload();
            loadContext = null;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            DisposeAssembly();
        }

        public class Creator : ModAssetCreatorTM<ScriptModAsset>
        {
            public override string AssetType => TypeString;

            /// <summary>
            /// 选中的程序集路径；保存时复制进资源文件夹
            /// </summary>
            public string EntryPath { get; set; }

            protected override void OnReset()
            {
                EntryPath = modAsset?.EntryPath;
            }

            protected override void OnSave()
            {
                if (string.IsNullOrEmpty(EntryPath))
                {
                    modAsset.metadata.EntryName = null;
                    return;
                }
                // EntryPath is replaced by the path the helper returns. Only its file name is
                // stored, which the asset's EntryPath later resolves through GetFilePath.
                EntryPath = CopyFileToLocalByFileName(EntryPath);
                modAsset.metadata.EntryName = Path.GetFileName(EntryPath);
            }

            protected override void OnClone()
            {
            }
        }
    }

    public class ScriptModAssetMetadata : ModAssetBasicMetadata
    {
        /// <summary>
        /// 程序集的文件名
        /// </summary>
        public string EntryName;
    }
}
