/*
 * Describes an organization together with its facility as mod data, and builds both as live game
 * objects. The data class keeps the names, texture file names and the organization and facility
 * settings, and it is read from OrganizationComposition.json. InitData loads the sprites, clones
 * template assets chosen by TemplateId and overwrites their ids, names, icons, costs, levels and
 * widgets. The facility is built first because the organization's BuildFacility wraps it. The
 * nested Creator assigns ids on reset, copies the chosen sprites in on save and issues new ids on
 * clone.
 */
using System;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public class OrganizationCompositionModData
    {
        public I18nText NameI18n;
        public I18nText DescI18n;

        [UsedByCreatorOnly] public string SmallTexturePath { get; set; }
        [UsedByCreatorOnly] public string LargeTexturePath { get; set; }
        [UsedByCreatorOnly] public string PreviewTexturePath { get; set; }

        public OrganizationModData Organization = new OrganizationModData();
        public FacilityModData Facility = new FacilityModData();
        public bool UnlockOnStart = true;

        /// <summary>
        /// These default file names are what InitData passes to LoadOrCreateSprite, and what the
        /// Creator resolves into paths on reset.
        /// </summary>
        public string SmallTextureName = "SmallIcon.png";
        public string LargeTextureName = "LargeIcon.png";
        public string PreviewTextureName = "PreviewTexture.png";
    }

    [Serializable]
    public class OrganizationModData
    {
        public long Id;
        public long TemplateId;
        public ConstructionConfig Construction = new ConstructionConfig();
        public OverrideConfig Override = new OverrideConfig();

        [Serializable]
        public class ConstructionConfig
        {

        }

        [Serializable]
        public class OverrideConfig
        {
            /// <summary>
            /// By default there is a single level, with efficiencyBuff and maintenanceCostFactor
            /// both set to 1.
            /// </summary>
            public OrganizationLevel[] LevelConfig = new OrganizationLevel[] {
                new OrganizationLevel { efficiencyBuff = 1f, maintenanceCostFactor = 1f } };

            /// <summary>
            /// SerializeReference lets this list hold concrete proxy subclasses such as
            /// CommonOrganizationWidgetProxy and keep their own fields.
            /// </summary>
            [SerializeReference] public System.Collections.Generic.List<OrganizationWidgetProxy> WidgetProxies = new System.Collections.Generic.List<OrganizationWidgetProxy>();
        }
    }

    [Serializable]
    public class FacilityModData
    {
        public long Id;
        public long TemplateId;
        public ConstructionConfig Construction = new ConstructionConfig();
        public OverrideConfig Override = new OverrideConfig();

        [Serializable]
        public class ConstructionConfig
        {

        }

        [Serializable]
        public class OverrideConfig
        {
            public int MaintenanceCost;
            public int BuyPrice;
            /// <summary>
            /// This can be null; InitData treats null as an empty list, which produces no furniture
            /// conditions.
            /// </summary>
            public long[] FurnitureIds;
        }
    }

    public abstract class OrganizationCompositionBaseModAsset<TModData> : ModAssetBase<TModData, ModAssetBasicMetadata>
        , IOrganizationCompositionModAsset
        where TModData : OrganizationCompositionModData, new()
    {
        public const string DataPathConst = "OrganizationComposition.json";

        public override string DataPath => DataPathConst;
        private I_GameContentSources sources;

        /// <summary>
        /// The setter pushes the new value into an Organization that already exists. InitData also
        /// copies the field when it creates one, so Sources can be set before or after InitData.
        /// </summary>
        public I_GameContentSources Sources
        {
            get => sources;
            set
            {
                sources = value;
                if (Organization)
                {
                    Organization.sources = sources;
                }
            }
        }

        public Organization Organization { get; private set; }
        public Facility Facility { get; private set; }

        private Sprite FacilityIcon;
        private Sprite FacilityBigIcon;
        private Sprite FacilityPreviewIcon;

        private OrganizationLevelConfig levelConfig;

        /// <summary>
        /// References are dropped after the base disposal, and the null checks in InitData make a
        /// later call rebuild them.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            FacilityIcon = null;
            FacilityBigIcon = null;
            FacilityPreviewIcon = null;
            Organization = null;
            Facility = null;
        }

        /// <summary>
        /// Each sprite, the Facility, the Organization and levelConfig are built only when missing,
        /// so repeated calls reuse what already exists. The sprites are requested at 32, 64 and 256
        /// pixels.
        /// </summary>
        public virtual void InitData()
        {
            var serializeData = SerializeData;
            if (!FacilityIcon) FacilityIcon = RegisterObject(LoadOrCreateSprite(serializeData.SmallTextureName, 32, 32));
            if (!FacilityBigIcon) FacilityBigIcon = RegisterObject(LoadOrCreateSprite(serializeData.LargeTextureName, 64, 64));
            if (!FacilityPreviewIcon) FacilityPreviewIcon = RegisterObject(LoadOrCreateSprite(serializeData.PreviewTextureName, 256, 256));

            if (!Facility)
            {
                var facilityData = serializeData.Facility;
                // TemplateId must be positive and present in FacilityAssetTable. Otherwise
                // Facility stays null and every override below is skipped.
                if (facilityData.TemplateId > 0
                 && Singleton<FacilityAssetTable>.Instance.IdIndex.TryGet(facilityData.TemplateId, out var facilityTemplate))
                {
                    // Instantiate clones the template, so the overrides below change only this
                    // copy and not the shared table asset.
                    Facility = UnityEngine.Object.Instantiate(facilityTemplate);
                }
                RegisterObject(Facility);

                if (Facility)
                {
                    {
                        Facility.Id = facilityData.Id;
                        Facility.facilityNameI18n = serializeData.NameI18n;
                        Facility.facilityDescriptionI18n = serializeData.DescI18n;
                        Facility.Icon = FacilityIcon;
                        Facility.IconBig = FacilityBigIcon;
                        Facility.Pic = FacilityPreviewIcon;
                        Facility.maintenanceCost = facilityData.Override.MaintenanceCost;
                        Facility.BuyPrice = facilityData.Override.BuyPrice;
                        // Each furniture id becomes one necessary SpecificFurnitureNeeded
                        // condition with Count 1 and noLimit set; for example, ids [5, 9] produce
                        // two conditions.
                        Facility.OperatingConditions = (facilityData.Override.FurnitureIds ?? Array.Empty<long>()).Select<long, FacilityOpenConditions>(t => new SpecificFurnitureNeeded { Level = FacilityOperationState.necessary, Count = 1, noLimit = true, furniture = t }).ToArray();
                    }
                }
            }


            if (!Organization)
            {
                var organizationData = serializeData.Organization;
                if (organizationData.TemplateId > 0
                 && Singleton<OrganizationAssetTable>.Instance.IdIndex.TryGet(organizationData.TemplateId, out var organizationTemplate))
                {
                    Organization = UnityEngine.Object.Instantiate(organizationTemplate);
                }
                RegisterObject(Organization);

                // levelConfig is created once and kept across calls. Its levels array is the
                // serialized array itself, not a copy, so resetting maintenanceCostFactor to 1
                // also changes the entries held in SerializeData.
                if (!levelConfig)
                {
                    levelConfig = ScriptableObject.CreateInstance<OrganizationLevelConfig>();
                    levelConfig.levels = organizationData.Override.LevelConfig;
                    if (levelConfig.levels != null)
                    {
                        foreach (var level in levelConfig.levels)
                        {
                            if (level != null) level.maintenanceCostFactor = 1f;
                        }
                    }
                    RegisterObject(levelConfig);
                }

                if (Organization)
                {
                    {
                        Organization.Id = organizationData.Id;
                        Organization.sources = sources;
                        // This wraps the Facility built above, and holds null when that build
                        // found no template.
                        Organization.BuildFacility = new FacilityOrganizationAgent { facility = Facility };
                        Organization.organizationNameI18n = serializeData.NameI18n;
                        // The display name and the creation name both take the same NameI18n.
                        Organization.organizationCreateNameI18n = serializeData.NameI18n;

                        Organization.SharedLevelConfig = levelConfig;

                        // The template's modules are emptied so that only widgets converted from
                        // this mod's proxies remain.
                        if (Organization.modules == null)
                        { Organization.modules = new System.Collections.Generic.List<OrganizationWidget>(); }
                        Organization.modules.Clear();

                        Organization.RawIcon = FacilityIcon;
                        Organization.RawBigIcon = FacilityBigIcon;
                        // ConvertToWidget appends to the list and skips proxies that yield no
                        // widget.
                        OrganizationWidgetProxyUtil.ConvertToWidget(organizationData.Override.WidgetProxies, Organization.modules);
                    }
                }
            }
        }

        public abstract class Creator<TModAsset> : ModAssetCreatorTSM<TModAsset> where TModAsset : OrganizationCompositionBaseModAsset<TModData>, new()
        {
            /// <summary>
            /// Missing data is created, and ids of 0 count as unassigned and are replaced with new
            /// unique ids. Each texture path is set to the existing file for its name, or left
            /// empty.
            /// </summary>
            protected override void OnReset()
            {
                base.OnReset();
                if (SerializeData == null)
                {
                    SerializeData = new TModData();
                }

                if (SerializeData.Organization.Id == 0)
                {
                    SerializeData.Organization.Id = Utilities.NewUniqueLongId();
                }
                if (SerializeData.Facility.Id == 0)
                {
                    SerializeData.Facility.Id = Utilities.NewUniqueLongId();
                }

                SerializeData.SmallTexturePath = modAsset.GetExistSpritePathOrEmpty(SerializeData.SmallTextureName);
                SerializeData.LargeTexturePath = modAsset.GetExistSpritePathOrEmpty(SerializeData.LargeTextureName);
                SerializeData.PreviewTexturePath = modAsset.GetExistSpritePathOrEmpty(SerializeData.PreviewTextureName);
            }

            /// <summary>
            /// Each chosen sprite is copied into the mod folder, and both its path and its file
            /// name are updated before base.OnSave runs. This order puts the new names into the
            /// saved data.
            /// </summary>
            protected override void OnSave()
            {
                SerializeData.SmallTexturePath = modAsset.TryCopySpriteToLocalByFileName(SerializeData.SmallTexturePath, out SerializeData.SmallTextureName);
                SerializeData.LargeTexturePath = modAsset.TryCopySpriteToLocalByFileName(SerializeData.LargeTexturePath, out SerializeData.LargeTextureName);
                SerializeData.PreviewTexturePath = modAsset.TryCopySpriteToLocalByFileName(SerializeData.PreviewTexturePath, out SerializeData.PreviewTextureName);
                base.OnSave();
            }

            /// <summary>
            /// New organization and facility ids keep a clone from sharing ids with the asset it
            /// was copied from.
            /// </summary>
            protected override void OnClone()
            {
                if (SerializeData.Organization != null)
                {
                    SerializeData.Organization.Id = Utilities.NewUniqueLongId();
                }
                if (SerializeData.Facility != null)
                {
                    SerializeData.Facility.Id = Utilities.NewUniqueLongId();
                }
            }
        }
    }

    public class OrganizationCompositionModAsset : OrganizationCompositionBaseModAsset<OrganizationCompositionModData>
    {
        public const string TypeString = "Organization";

        /// <summary>
        /// Cloning is turned off for this asset type, and the empty OnClone override skips the id
        /// regeneration of the base Creator.
        /// </summary>
        public sealed class Creator : OrganizationCompositionBaseModAsset<OrganizationCompositionModData>.Creator<OrganizationCompositionModAsset>
        {
            public override string AssetType => TypeString;

            protected override bool SupportClone => false;

            protected override void OnClone()
            {

            }
        }
    }
}
