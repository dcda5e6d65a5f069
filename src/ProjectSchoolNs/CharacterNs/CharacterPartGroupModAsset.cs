/*
 * Turns a mod's saved outfit data into a CharacterPartGroup asset and, through the nested Creator,
 * edits that data. ReadFromSerializeData builds the runtime group: its id, name, sex flags, group
 * icon and list of part ids. Creator.OnReset fills an Appearance from the default appearance
 * overlaid with any saved parts. OnSave writes those parts back before the base save, and OnClone
 * gives a clone a fresh id.
 */
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ModFrameworkNs.Publish;
using System.Collections.Generic;
using System.Linq;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色部件组ModAsset
    /// </summary>
    public class CharacterPartGroupModAsset : ModAssetBase<CharacterPartGroup, CharacterPartGroupModData, ModAssetBasicMetadata>
    {
        public const string TypeString = "CharacterPartGroup";
        public const string DataPathConst = "CharacterPartGroup.json";

        public override string DataPath => DataPathConst;

        protected override CharacterPartGroup ReadFromSerializeData(CharacterPartGroupModData serializeData)
        {
            CharacterPartGroup characterPartGroup = UnityEngine.ScriptableObject.CreateInstance<CharacterPartGroup>();
            characterPartGroup.Id = serializeData.Id;
            characterPartGroup.DebugNameI18n = serializeData.Name;
            // Both sets both flags, and Male or Female sets only its own flag; any other
            // AdaptiveSex value leaves both flags false.
            characterPartGroup.male = serializeData.AdaptiveSex is AdaptiveSex.Both or AdaptiveSex.Male;
            characterPartGroup.female = serializeData.AdaptiveSex is AdaptiveSex.Both or AdaptiveSex.Female;
            characterPartGroup.ModEx.Enable = true;
            characterPartGroup.Icon = Icon; // 注意此处是设置组的图标，而不是组内部件图标
            CharacterPartGroup.ModExtension value = default(CharacterPartGroup.ModExtension);
            value.IsCompleteCharacter = false;
            // Part ids come in the fixed order Upper, Lower, Shoe, Coat, Hat, with attachments
            // appended after them; a null or empty attachment list leaves exactly five ids.
            value.PartIds = new[]
            {
            SerializeData.Upper,
            SerializeData.Lower,
            SerializeData.Shoe,
            SerializeData.Coat,
            SerializeData.Hat,
            };

            List<long> attachment = SerializeData.Attachment;
            if (attachment != null && attachment.Count > 0)
            {
                value.PartIds = value.PartIds.Concat(SerializeData.Attachment).ToArray();
            }
            characterPartGroup.ModEx.Value = value;
            return characterPartGroup;
        }

        public class Creator : ModAssetCreatorTSM<CharacterPartGroupModAsset>
        {
            public override string AssetType => TypeString;

            /// <summary>
            /// 组图标
            /// </summary>
            public string PortraitPath
            {
                get; set;
            }

            public Appearance Appearance { get; set; }

            /// <summary>
            /// Starts from Clone of the configured default appearance. New data gets a fresh
            /// SerializeData, while existing data overwrites the clothing slots and clears HairID.
            /// </summary>
            protected override void OnReset()
            {
                base.OnReset();

                Appearance appearance = FrameworkNs.UtilitiesNs.JsonUtilityEx.Clone(Zennerix.ResourcesLoader.characterConfig.characterPartConfigV2.DefaultCharacterAppearance);
                if (SerializeData == null)
                {
                    SerializeData = new();
                }
                else
                {
                    appearance.HairID = 0;
                    appearance.Upper = SerializeData.Upper;
                    appearance.Lower = SerializeData.Lower;
                    appearance.Shoe = SerializeData.Shoe;
                    appearance.Coat = SerializeData.Coat;
                    appearance.Hat = SerializeData.Hat;
                    appearance.Attachment = SerializeData.Attachment;
                }
                Appearance = appearance;

                // An Id of 0 counts as unassigned and is replaced with a new unique id.
                if (SerializeData.Id == 0)
                {
                    SerializeData.Id = Utilities.NewUniqueLongId();
                }
                PortraitPath = GetExistFilePathOrEmpty(SerializeData.PortraitName);
            }

            protected override void OnSave()
            {
                // Appearance is copied back into SerializeData before base.OnSave so the saved
                // data holds the edited parts; the portrait path is resolved first, with
                // PortraitName passed by ref.
                PortraitPath = TryCopyFileToLocalByFileName(PortraitPath, ref SerializeData.PortraitName);
                SerializeData.Upper = Appearance.Upper;
                SerializeData.Lower = Appearance.Lower;
                SerializeData.Shoe = Appearance.Shoe;
                SerializeData.Coat = Appearance.Coat;
                SerializeData.Hat = Appearance.Hat;
                SerializeData.Attachment = Appearance.Attachment;
                base.OnSave();
            }

            /// <summary>
            /// Gives the clone a new Id so it does not share one with its source; null data is left
            /// alone.
            /// </summary>
            protected override void OnClone()
            {
                if (SerializeData != null)
                {
                    SerializeData.Id = Utilities.NewUniqueLongId();
                }
            }
        }
    }
}
