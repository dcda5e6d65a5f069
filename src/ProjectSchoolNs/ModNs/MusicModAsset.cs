/*
 * Describes a mod asset holding a music score stored as MusicScore.json, with a creator that
 * registers under the "MusicScore" asset type.
 */
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using ProjectSchoolNs.MusicEditorNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    public class MusicModAsset : ModAssetBase<MusicScore, ModAssetBasicMetadata>
    {
        public class Creator : ModAssetCreatorTSM<MusicModAsset>
        {
            public override string AssetType => TypeString;
            protected override bool SupportClone => false;

            protected override void OnClone()
            {
                // A clone gets a fresh unique id so it does not share the source score's id; with
                // no serialized data, nothing changes.
                if (SerializeData != null)
                {
                    SerializeData.Id = Utilities.NewUniqueLongId();
                }
            }
        }

        public override string DataPath => MusicScorePath;
        public const string MusicScorePath = "MusicScore.json";
        public const string TypeString = "MusicScore";
    }
}
