/*
 * Mod asset editor set up with a mod, an asset and a clone flag, which reports edits through
 * OnEditedAsset.
 */
using System;
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.UINs.ModNs
{
    public interface IModAssetEditPanel
    {
        void SetData(IMod mod, IModAsset modAsset, bool isClone);

        event Action<IModAsset> OnEditedAsset;
    }
}
