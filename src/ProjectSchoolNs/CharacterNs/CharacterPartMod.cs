/*
 * Turns a mod's CharacterPart data into runtime CharacterPart objects, an optional
 * complete-character CharacterPartGroup, textures and baked meshes, and supplies the Creator that
 * prepares and saves that data while editing. The asset builds one PartItem per PartConfig the
 * first time PartItems is read, loading sprites, icons and 64 by 64 base and mask textures along
 * the way. LoadModel then hands the mod's model file to a loader group, whose callback lets each
 * PartItem bake its own mesh with a bone index packed into the UVs. OnDispose destroys the meshes,
 * the group and the textures and clears partItems, so a later read of PartItems rebuilds
 * everything.
 */
using System;
using System.Collections.Generic;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.ModNs.ModelNs;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using TriLibCore;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// Runtime side of a CharacterPart mod asset; the constants fix the geo config id and the file
    /// names BaseTexture.png and MaskTexture.png looked up inside the mod folder.
    /// </summary>
    public class CharacterPartModAsset : ModAssetBase<CharacterPartModData, ModAssetBasicMetadata>
    {
        public override string DataPath => DataPathConst;

        /// <summary>
        /// Geo config id for every mod part; CharacterPartModAssetUser gives the template geo group
        /// the same ControlID, so part selectors and that group refer to one config.
        /// </summary>
        public const int CustomGeoConfigId = 100;

        public const string TypeString = "CharacterPart";
        public const string ModelTypeConst = TypeString;
        public const string DataPathConst = TypeString + ".json";
        public const string BaseTexturePathConst = "BaseTexture.png";
        public const string MaskTexturePathConst = "MaskTexture.png";
        private CharacterPartGroup characterPartGroup;

        public CharacterPartGroup CharacterPartGroup => characterPartGroup;

        public TextureAssets TextureAssets;
        private PartItem[] partItems;

        /// <summary>
        /// Built on first read and cached; after OnDispose nulls the field, the next read rebuilds
        /// from SerializeData. Entries can be null when a complete character stops the build early.
        /// </summary>
        public PartItem[] PartItems
        {
            get
            {
                if (partItems == null)
                {
                    InitPartItems();
                }

                return partItems;
            }
        }

        /// <summary>
        /// Yields only entries whose CharacterPart exists, skipping the null slots left behind
        /// after the first config of a complete character.
        /// </summary>
        public IEnumerable<PartItem> GetValidPartItems()
        {
            var partItems = PartItems;
            if (partItems != null && partItems.Length > 0)
            {
                foreach (var part in PartItems)
                {
                    if (part?.CharacterPart != null)
                    {
                        yield return part;
                    }
                }
            }
        }

        /// <summary>
        /// Same filter as GetValidPartItems, but returns the CharacterPart objects instead of their
        /// items.
        /// </summary>
        public IEnumerable<CharacterPart> GetValidParts()
        {
            var partItems = PartItems;
            if (partItems != null && partItems.Length > 0)
            {
                foreach (var item in PartItems)
                {
                    if (item?.CharacterPart != null)
                    {
                        yield return item.CharacterPart;
                    }
                }
            }
        }

        private void InitPartItems()
        {
            // Length follows the config count and is zero when SerializeData or its configs are
            // null, so the getter never hands back null once this has run.
            partItems = new PartItem[SerializeData?.PartConfigs?.Length ?? 0];
            if (partItems.Length > 0)
            {
                for (int i = 0; i < SerializeData.PartConfigs.Length; i++)
                {
                    var partConfig = SerializeData.PartConfigs[i];
                    var partItem = partItems[i] = new PartItem();
                    partItem.PartConfig = partConfig;
                    var part = partItem.CharacterPart = ScriptableObject.CreateInstance<CharacterPart>();
                    part.Id = partConfig.Id;
                    part.name = partConfig.Name.Value;
                    part.DebugNameI18n = partConfig.Name;
                    // AdaptiveSex.Both sets both flags; Male or Female sets only its own.
                    part.male = partConfig.AdaptiveSex is AdaptiveSex.Male or AdaptiveSex.Both;
                    part.female = partConfig.AdaptiveSex is AdaptiveSex.Female or AdaptiveSex.Both;
                    // Selector key is the asset location text followed by the part name; the baked
                    // mesh later gets the same name, which ties the geometry to this part.
                    part.GeoPartSelecter.Start = Location.ToString() + partConfig.Name.Value;
                    part.GeoPartSelecter.Config = GEOModule.GetGeoConfig(CustomGeoConfigId);
                    part.ProfileSprite = LoadSprite(partConfig.PortraitName);
                    // Icon falls back to the portrait sprite, and to the asset's own Icon when
                    // there is no portrait.
                    part.Icon = LoadIcon(partConfig.IconName, part.ProfileSprite ? part.ProfileSprite : Icon);
                    if (part.ProfileSprite)
                    {
                        part.CanCreateProfileGoBySprite = true;
                    }

                    part.IsModEx = true;
                    // A complete character uses only the first config: the part covers hair,
                    // upper, lower, shoe and hat at once and is wrapped in a single group keyed by
                    // CompleteCharacterId, and the break leaves every later slot null.
                    if (SerializeData.IsCompleteCharacter)
                    {
                        part.partMask = PartMask.Hair | PartMask.upper | PartMask.lower | PartMask.shoe | PartMask.hat;
                        characterPartGroup = ScriptableObject.CreateInstance<CharacterPartGroup>();
                        characterPartGroup.Id = SerializeData.CompleteCharacterId;
                        characterPartGroup.name = partConfig.Name.Value;
                        characterPartGroup.DebugNameI18n = partConfig.Name;
                        characterPartGroup.male = part.male;
                        characterPartGroup.female = part.female;
                        characterPartGroup.Icon = part.Icon;
                        characterPartGroup.ProfileSprite = part.ProfileSprite;
                        characterPartGroup.GeoPartSelecter = part.GeoPartSelecter;
                        characterPartGroup.ModEx = new FrameworkNs.Optional<CharacterPartGroup.ModExtension>(true,
                            new CharacterPartGroup.ModExtension()
                            {
                                IsCompleteCharacter = true
                            });
                        characterPartGroup.SetParts(new List<CharacterPart>()
                        {
                            part
                        });
                        break;
                    }

                    // Only separate parts reach this line, taking their mask straight from the
                    // config.
                    part.partMask = partConfig.PartMask;
                }
            }

            // Textures load after the parts whatever the config count, and the mask call also
            // receives baseMAP. Both are requested at 64 by 64, the cell size
            // CharacterPartModAssetUser copies into its shared sheets.
            TextureAssets = new()
            {
                baseMAP = LoadOrCreateImage(BaseTexturePathConst, 64, 64),
            };
            TextureAssets.SpecularMap = LoadOrCreateImage(MaskTexturePathConst, 64, 64, TextureAssets.baseMAP);
        }

        /// <summary>
        /// Does nothing without configs; otherwise queues the mod's model file under the
        /// CharacterPart model type, and OnLoadedGameObject runs once the loader delivers the
        /// object.
        /// </summary>
        public void LoadModel(IModelLoaderGroup modelLoaderGroup)
        {
            var partItems = PartItems;
            if (partItems != null && partItems.Length > 0)
            {
                modelLoaderGroup.LoadModel(ModelTypeConst,
                    GetFilePath(SerializeData.ModuleFileName)
                    , OnLoadedGameObject);
            }
        }

        private void OnLoadedGameObject(GameObject go)
        {
            // The model goes through the bone processor first, and each PartItem then searches the
            // processed copy for its own named child.
            var processedGo = Singleton<CharacterModelBoneProcesser>.Instance.ProcessModel(go, true, true, true, true,
                true, true, true);
            foreach (var partItem in PartItems)
            {
                partItem?.OnLoadedGameObject(processedGo);
            }

            // The unloader's allocation list is emptied before the component is destroyed, then
            // the whole processed object is destroyed at once; only the new meshes baked by the
            // PartItems remain.
            if (processedGo.TryGetComponent<AssetUnloader>(out var assetUnloader))
            {
                assetUnloader.Allocations?.Clear();
                Object.Destroy(assetUnloader);
            }

            Object.DestroyImmediate(processedGo);
        }

        /// <summary>
        /// Releases part meshes, then the group object, then both textures; nulling each field
        /// keeps a second call from destroying anything twice.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (partItems != null && partItems.Length > 0)
            {
                foreach (var partItem in partItems)
                {
                    partItem?.Dispose();
                }

                partItems = null;
            }

            if (characterPartGroup)
            {
                Object.DestroyImmediate(characterPartGroup, true);
                characterPartGroup = null;
            }

            if (TextureAssets != null)
            {
                if (TextureAssets.baseMAP)
                {
                    Object.DestroyImmediate(TextureAssets.baseMAP, true);
                }

                if (TextureAssets.SpecularMap)
                {
                    Object.DestroyImmediate(TextureAssets.SpecularMap, true);
                }

                TextureAssets = null;
            }
        }

        /// <summary>
        /// Runtime pair for one config: the CharacterPart built from it and the Mesh baked from the
        /// loaded model.
        /// </summary>
        public class PartItem
        {
            public CharacterPartModData.PartConfig PartConfig;
            public CharacterPart CharacterPart;
            public Mesh Mesh;

            public void OnLoadedGameObject(GameObject obj)
            {
                // A missing child or a missing SkinnedMeshRenderer leaves Mesh null, and
                // FinishMeshProcess then leaves this part out.
                var meshGo = ModAssetUtil.FindGameObject(obj, PartConfig.ModuleName);
                if (meshGo == null)
                {
                    return;
                }

                var skinnedMeshRenderer = meshGo.GetComponent<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer == null)
                {
                    return;
                }

                var boons = skinnedMeshRenderer.bones;
                
                // Every bone is set to the world origin with no rotation before BakeMesh, so the
                // baked vertices come from that pose and not from the imported one.
                foreach (var join in boons)
                {
                    if (join == null)
                    {
                        continue;
                    }

                    join.position = Vector3.zero;
                    join.rotation = Quaternion.identity;
                }

                Mesh = new Mesh();
                skinnedMeshRenderer.BakeMesh(this.Mesh);
                var sharedMesh = skinnedMeshRenderer.sharedMesh;

                // 更新UV数据 因为原版UV里面只有身体部位会让动画正常控制 但拓展部件不能修改原作者的UV来保证一致性
                var bonesPerVertex = sharedMesh.GetBonesPerVertex();
                // Bone weights arrive as one flat array grouped by vertex, and bonesPerVertex
                // gives each group's length, so weightsIndex keeps running across vertices instead
                // of restarting.
                var allBoneWeights = sharedMesh.GetAllBoneWeights();
                int weightsIndex = 0;
                var uvList = new List<Vector4>();
                Mesh.GetUVs(0, uvList);
                var vertexCount = Mesh.vertexCount;
                // 标准化UVs尺寸
                if (uvList.Count < vertexCount)
                {
                    // Zero padding keeps uvList[i] valid for every vertex when channel 0 holds
                    // fewer entries or none.
                    for (int i = uvList.Count; i < vertexCount; i++)
                    {
                        uvList.Add(Vector4.zero);
                    }
                }

                var uv2 = Mesh.uv2;
                // 开始寻找骨骼数据
                for (int i = 0; i < vertexCount; i++)
                {
                    // Only bones named in boonIndex can set the index, and a higher weight
                    // replaces the earlier pick. Example: weights 0.3 on QuickRigCharacter_LeftLeg
                    // then 0.7 on QuickRigCharacter_LeftFoot give index 3, which goes into w.
                    var counts = bonesPerVertex[i];
                    var index = 0;
                    float maxWight = -1;
                    for (int j = 0; j < counts; j++)
                    {
                        var boneWeight = allBoneWeights[weightsIndex];
                        if (boneWeight.weight > maxWight)
                        {
                            var bone = boons[boneWeight.boneIndex];
                            if (boonIndex.TryGetValue(bone.name, out index))
                            {
                                maxWight = boneWeight.weight;
                            }
                        }

                        weightsIndex++;
                    }

                    // z stays 0 when the mesh has no second UV channel.
                    var y = 0f;
                    if (uv2 != null && uv2.Length > 0)
                    {
                        y = uv2[i].y;
                    }

                    // x y 通常为uv值
                    // z 保存uv2的y值，w 保存骨骼索引值
                    uvList[i] = new Vector4(uvList[i].x, uvList[i].y, y, index);
                }

                this.Mesh.SetUVs(0, uvList);
                // Named after the part's selector key so the mesh can be matched back to its part.
                this.Mesh.name = CharacterPart.GeoPartSelecter.Start;
            }

            public void Dispose()
            {
                if (this.Mesh)
                {
                    Object.DestroyImmediate(this.Mesh, true);
                    Mesh = null;
                }
            }

            /// <summary>
            /// Fixed bone name to index table; the index lands in the UV w component, and bones not
            /// listed here are never picked.
            /// </summary>
            private static readonly Dictionary<string, int> boonIndex = new()
            {
                { "QuickRigCharacter_Hips", 0 },
                { "QuickRigCharacter_LeftUpLeg", 1 },
                { "QuickRigCharacter_LeftLeg", 2 },
                { "QuickRigCharacter_LeftFoot", 3 },
                { "QuickRigCharacter_RightUpLeg", 4 },
                { "QuickRigCharacter_RightLeg", 5 },
                { "QuickRigCharacter_RightFoot", 6 },
                { "QuickRigCharacter_Spine", 7 },
                { "QuickRigCharacter_Spine1", 8 },
                { "QuickRigCharacter_LeftArm", 9 },
                { "QuickRigCharacter_LeftForeArm", 10 },
                { "QuickRigCharacter_LeftHand", 11 },
                { "QuickRigCharacter_RightArm", 12 },
                { "QuickRigCharacter_RightForeArm", 13 },
                { "QuickRigCharacter_RightHand", 14 },
                { "QuickRigCharacter_Neck", 15 },
                { "QuickRigCharacter_Head", 16 },
            };
        }

        /// <summary>
        /// Editing side of the asset: OnReset loads SerializeData into editable paths and a config
        /// list, and OnSave copies the chosen files into the mod folder and writes the list back.
        /// </summary>
        public class Creator : ModAssetCreatorTSM<CharacterPartModAsset>
        {
            public override string AssetType => TypeString;

            public string ModuleFilePath { get; set; }
            public string BaseTexturePath { get; set; }
            public string MaskTexturePath { get; set; }
            public List<CharacterPartModData.PartConfig> PartConfigs { get; set; }

            /// <summary>
            /// Adds a config with a fresh unique id to the edit list; needs OnReset to have created
            /// PartConfigs, and the config reaches SerializeData only on OnSave.
            /// </summary>
            public CharacterPartModData.PartConfig NewPartConfig()
            {
                var newPart = new CharacterPartModData.PartConfig();
                newPart.Id = Utilities.NewUniqueLongId();
                PartConfigs.Add(newPart);
                return newPart;
            }

            protected override void OnReset()
            {
                base.OnReset();
                SerializeData ??= new CharacterPartModData();
                // Null or empty configs become an empty array so the loops below and the list copy
                // never meet null.
                if (SerializeData.PartConfigs == null || SerializeData.PartConfigs.Length <= 0)
                {
                    SerializeData.PartConfigs = Array.Empty<CharacterPartModData.PartConfig>();
                }

                foreach (var partConfig in SerializeData.PartConfigs)
                {
                    // Id 0 counts as unset and is replaced by a unique id.
                    if (partConfig.Id == 0)
                    {
                        partConfig.Id = Utilities.NewUniqueLongId();
                    }
                }

                PartConfigs = new List<CharacterPartModData.PartConfig>(SerializeData.PartConfigs);
                foreach (var partConfig in PartConfigs)
                {
                    // Each stored file name resolves to an existing file path in the mod, or to
                    // empty.
                    partConfig.PortraitPath = GetExistFilePathOrEmpty(partConfig.PortraitName);
                    partConfig.IconPath = GetExistFilePathOrEmpty(partConfig.IconName);
                }

                BaseTexturePath = GetExistFilePathOrEmpty(BaseTexturePathConst);
                MaskTexturePath = GetExistFilePathOrEmpty(MaskTexturePathConst);
                ModuleFilePath = GetExistFilePathOrEmpty(SerializeData.ModuleFileName);
            }

            protected override void OnSave()
            {
                // A complete character's group id is assigned once, on the first save while it is
                // 0, and kept after that.
                if (SerializeData.IsCompleteCharacter && SerializeData.CompleteCharacterId == 0)
                {
                    SerializeData.CompleteCharacterId = Utilities.NewUniqueLongId();
                }

                BaseTexturePath = TryCopyFileToLocal(BaseTexturePath, BaseTexturePathConst);
                MaskTexturePath = TryCopyFileToLocal(MaskTexturePath, MaskTexturePathConst);
                ModuleFilePath = TryCopyFileToLocalByFileName(ModuleFilePath, ref SerializeData.ModuleFileName);
                // The array holds the same config objects as the list, so the portrait and icon
                // names written back through ref in the loop below still end up in SerializeData.
                SerializeData.PartConfigs = PartConfigs.ToArray();
                foreach (var partConfig in PartConfigs)
                {
                    partConfig.PortraitPath =
                        TryCopyFileToLocalByFileName(partConfig.PortraitPath, ref partConfig.PortraitName);
                    partConfig.IconPath = TryCopyFileToLocalByFileName(partConfig.IconPath, ref partConfig.IconName);
                }

                base.OnSave();
            }

            /// <summary>
            /// A clone gets new ids for its group and for every config, so it does not overwrite
            /// the source in the id-keyed part and group dictionaries.
            /// </summary>
            protected override void OnClone()
            {
                if (SerializeData != null)
                {
                    if (SerializeData.IsCompleteCharacter)
                    {
                        SerializeData.CompleteCharacterId = Utilities.NewUniqueLongId();
                    }

                    if (SerializeData.PartConfigs != null)
                    {
                        foreach (var partConfig in SerializeData.PartConfigs)
                        {
                            partConfig.Id = Utilities.NewUniqueLongId();
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Serialized content of the asset's CharacterPart.json.
    /// </summary>
    [Serializable]
    public class CharacterPartModData
    {
        [Serializable]
        public class PartConfig
        {
            public long Id;

            /// <summary>
            /// Name of the child object in the model file that holds this part's
            /// SkinnedMeshRenderer.
            /// </summary>
            public string ModuleName;
            public string PortraitName;
            public string PortraitPath { get; set; }
            public string IconName;
            public string IconPath { get; set; }
            public I18nText Name;
            public PartMask PartMask;
            public AdaptiveSex AdaptiveSex = AdaptiveSex.Both;

            /// <summary>
            /// Read by CharacterPartModAssetUser to unlock the part on load; for a complete
            /// character the first config's value also decides whether the group is unlocked.
            /// </summary>
            public bool UnlockOnStart = true;
        }

        public string ModuleFileName;
        public PartConfig[] PartConfigs;
        /// <summary>
        /// When true, only the first config is used and it becomes a whole-body group identified by
        /// CompleteCharacterId.
        /// </summary>
        public bool IsCompleteCharacter;
        public long CompleteCharacterId;
    }
}
