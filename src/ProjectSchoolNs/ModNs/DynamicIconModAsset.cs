/*
 * Represents a mod asset that holds a set of PNG icons, with an icon type string kept in its
 * metadata. On the first read of IconPaths, the asset collects the paths of its PNG files and
 * caches that list. The nested Creator edits the asset. On reset it refills its own list from the
 * asset's PNG file names. On save it copies each listed file locally and replaces the entry with
 * the returned path. It also writes the icon type, and the name of the first copied file that
 * exists, into the metadata.
 */
using ModFrameworkNs.Publish;
using System.Collections.Generic;
using System.IO;

namespace ProjectSchoolNs.ModNs
{
    public class DynamicIconModAsset : ModAssetBase<DynamicIconModAssetMetadata>
    {
        public const string TypeString = "DynamicIcon";

        private const string searchPattern = "*.png";

        private List<string> iconPaths;
        public List<string> IconPaths
        {
            get
            {
                // The list is filled only once, so PNG files added to the asset later are not
                // picked up, because the cached list is returned from then on.
                if (iconPaths is null)
                {
                    iconPaths = new List<string>();

                    this.GetFilePaths(searchPattern, iconPaths);
                }
                return iconPaths;
            }
        }


        public class Creator : ModAssetCreatorTM<DynamicIconModAsset>
        {
            public override string AssetType => TypeString;
            public List<string> IconPaths { get; set; } = new List<string>();
            public string IconType { get; set; }

            protected override void OnReset()
            {
                // Clearing first keeps repeated resets from piling up duplicate entries; this list
                // gets file names, unlike the asset's own list of file paths.
                IconPaths.Clear();
                GetFileNames(searchPattern, IconPaths);
                // The null-conditionals let a creator with no asset or no metadata yet reset to a
                // null IconType instead of throwing.
                IconType = modAsset?.metadata?.IconType;
            }

            protected override void OnSave()
            {
                modAsset.metadata.IconType = IconType;
                // The icon name is cleared so the loop sets it from the first entry that exists on
                // disk after copying; for entries a.png and b.png where only b.png exists,
                // IconName becomes "b".
                modAsset.metadata.Description.IconName = null;
                for (int i = 0; i < IconPaths.Count; ++i)
                {
                    IconPaths[i] = CopyFileToLocalByFileName(IconPaths[i]);
                    if (string.IsNullOrEmpty(modAsset.metadata.Description.IconName))
                    {
                        if (File.Exists(IconPaths[i]))
                        {
                            var name = Path.GetFileNameWithoutExtension(IconPaths[i]);
                            modAsset.metadata.Description.IconName = name;
                        }
                    }
                }
            }

            protected override void OnClone()
            {
                
            }
        }
    }

    public class DynamicIconModAssetMetadata : ModAssetBasicMetadata
    {
        public string IconType;
    }
}
