/*
 * Collects every loaded CharacterPart and CharacterPartGroup mod asset into location-keyed and
 * id-keyed dictionaries, unlocks those flagged for start, and builds the shared geometry and
 * textures they are drawn with. Init clears everything and loads parts, then groups; parts queue
 * their model files on one ModelLoaderGroup, and FinishMeshProcess runs when all loads finish.
 * That callback pushes the baked meshes into the template geo group and calls ProcessTexture,
 * which packs each asset's 64 by 64 textures into 512 by 512 sheets stored as texture arrays on
 * the group's materials. IsInited turns true only after both the part callback and the group pass
 * have completed.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.GPUInstanceNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.ModNs.ModelNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterPartModAssetUser : Singleton<CharacterPartModAssetUser>
    {
        /// <summary>
        /// Both flags are reset in Init and the part flag may be set later by the loader callback,
        /// so this can stay false for a while after Init returns.
        /// </summary>
        public bool IsInited => initedParts && initedPartGroups;

        /// <summary>
        /// In each of these dictionaries a later asset with the same key overwrites an earlier one.
        /// </summary>
        public readonly Dictionary<ModAssetLocation, CharacterPartModAsset> CharacterPartModAssetDict = new();

        // 角色部件
        public readonly Dictionary<long, CharacterPart> CharacterPartDict = new();

        public readonly Dictionary<ModAssetLocation, CharacterPartGroupModAsset>
            CharacterPartGroupModAssetDict = new();

        // 角色部件组
        public readonly Dictionary<long, CharacterPartGroup> CharacterPartGroupDict = new();

        /// <summary>
        /// Template geo group taken from the character config and shared by all mod parts.
        /// </summary>
        public GeoGroupConfig TP_CharacterGroup;

        public Texture2DArray characterTextureArrary;
        public Texture2DArray characterTextureArrary_M;

        private bool initedParts;
        private bool initedPartGroups;

        public void Init()
        {
            initedParts = false;
            initedPartGroups = false;
            // Release runs after the flags are reset, so a repeated Init starts from empty
            // dictionaries; an exception in either load is logged and skips whatever follows it.
            Release();
            try
            {
                LoadCharacterPartModAssets();
                LoadCharacterPartGroupModAssets();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        public void Release()
        {
            TP_CharacterGroup = null;
            CharacterPartModAssetDict.Clear();
            CharacterPartDict.Clear();
            CharacterPartGroupModAssetDict.Clear();
            CharacterPartGroupDict.Clear();
        }

        /// <summary>
        /// 加载模组化角色部件
        /// </summary>
        private void LoadCharacterPartModAssets()
        {
            TP_CharacterGroup = ResourcesLoader.characterConfig.characterPartConfigV2.TP_GeoGroup;

            // 模组部件使用的空间
            TP_CharacterGroup.ControlID = CharacterPartModAsset.CustomGeoConfigId;

            // The group is bound to CustomGeoConfigId, the id every mod part's selector uses,
            // before its materials are initialised.
            TP_CharacterGroup.InitMat(false);

            var loaderGroup = new ModelLoaderGroup();
            var items = ModManager.Instance.GameContext.CharacterContext.CharacterPartModAssets.AssetDict;

            // With no part assets no loader callback will come, so the part flag is set here.
            if (items.Count <= 0)
            {
                initedParts = true;
                return;
            }

            foreach (var (_, characterPart) in items)
            {
                CharacterPartModAssetDict[characterPart.Location] = characterPart;

                foreach (var part in characterPart.GetValidPartItems())
                {
                    CharacterPartDict[part.CharacterPart.Id] = part.CharacterPart;
                    characterPart.LoadModel(loaderGroup);
                    // Unlocking is skipped whenever the cloth module is not running.
                    if (part.PartConfig.UnlockOnStart && Module<Zennerix.CharacterSystem.ClothModule>.Instance != null)
                    {
                        Module<Zennerix.CharacterSystem.ClothModule>.Instance.UnlockPart(part.CharacterPart);
                    }
                }

                // A complete character's group joins the shared group dictionary, and its unlock
                // follows the first config's UnlockOnStart.
                if (characterPart.SerializeData.IsCompleteCharacter && characterPart.CharacterPartGroup)
                {
                    var g = characterPart.CharacterPartGroup;
                    CharacterPartGroupDict[g.Id] = g;
                    if (Module<Zennerix.CharacterSystem.ClothModule>.Instance != null && characterPart != null)
                    {
                        if (characterPart.SerializeData?.PartConfigs is { Length: > 0 } &&
                            characterPart.SerializeData.PartConfigs[0].UnlockOnStart)
                        {
                            Module<Zennerix.CharacterSystem.ClothModule>.Instance.UnlockGroup(g);
                        }
                    }
                }
            }

            // FinishMeshProcess runs once the loader group reports all queued models done, by
            // which time each PartItem has baked its Mesh.
            loaderGroup.CompletedDo(FinishMeshProcess);
        }

        private void LoadCharacterPartGroupModAssets()
        {
            var items = ModManager.Instance.GameContext.CharacterContext.CharacterPartGroupModAssets.AssetDict;
            if (items.Count <= 0)
            {
                initedPartGroups = true;
                return;
            }

            foreach (var (_, modAsset) in items)
            {
                var g = modAsset.Data;
                // Assets without built data are skipped and left out of both dictionaries.
                if (g == null)
                {
                    continue;
                }

                CharacterPartGroupModAssetDict[modAsset.Location] = modAsset;
                CharacterPartGroupDict[g.Id] = g;
                if (modAsset.SerializeData.UnlockOnStart && Module<Zennerix.CharacterSystem.ClothModule>.Instance != null)
                {
                    // A failing unlock is logged so the remaining groups still get registered.
                    try
                    {
                        Module<Zennerix.CharacterSystem.ClothModule>.Instance.UnlockGroup(g);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            initedPartGroups = true;
        }


        private void FinishMeshProcess()
        {
            // Parts whose model child was not found have no Mesh and are left out.
            var meshes = new List<Mesh>(CharacterPartModAssetDict.Count);
            foreach (var (_, characterPartModAsset) in CharacterPartModAssetDict)
            {
                foreach (var part in characterPartModAsset.GetValidPartItems())
                {
                    if (part.Mesh != null)
                    {
                        meshes.Add(part.Mesh);
                    }
                }
            }

            // Geo setup and textures run only with at least one mesh; any failure is logged and
            // initedParts is still set afterwards.
            if (meshes.Count > 0)
            {
                try
                {
                    TP_CharacterGroup.MeshList = meshes.ToArray();
                    TP_CharacterGroup.GenMeshTexRuntime();
                    GameControlModule.RefreshDrawer();
                    Module<GEOModule>.Instance.AddThridPartyGeoData(TP_CharacterGroup);
                    ProcessTexture();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            initedParts = true;
        }

        private void ProcessTexture()
        {
            if (CharacterPartModAssetDict.Count <= 0)
            {
                return;
            }

            // Each mod asset, not each part, gets one cell, and all parts of that asset plus its
            // group share the cell's TextureOffset.
            var texArray = new List<TextureAssets>();
            var assets = TakeNewTexture();
            var currentOffset = 0;
            var allOffset = 0;
            foreach (var (_, modAssets) in CharacterPartModAssetDict)
            {
                var atlas = modAssets.TextureAssets;
                // Example: the 70th asset has allOffset 69 and currentOffset 5 on the second
                // sheet, so x is 5, y is 0 and its pixels start at 320, 0.
                var x = currentOffset % 8;
                var y = currentOffset / 8;
                assets.baseMAP.SetPixels(x * 64, y * 64, 64,
                    64, atlas.baseMAP.GetPixels());
                assets.SpecularMap.SetPixels(x * 64, y * 64, 64,
                    64, atlas.SpecularMap.GetPixels());
                foreach (var part in modAssets.GetValidParts())
                {
                    part.TextureOffset = allOffset;
                }

                if (modAssets.CharacterPartGroup != null)
                {
                    modAssets.CharacterPartGroup.TextureOffset = allOffset;
                }

                currentOffset++;
                allOffset++;
                // Stops at 64 cells, 8x8, per 512x512 sheet. TextureOffset is the cell index
                // across all sheets, so offset / 64 gives the sheet.
                if (currentOffset >= 64)
                {
                    texArray.Add(assets);
                    assets = TakeNewTexture();
                    currentOffset = 0;
                }
            }

            // A partly filled last sheet is kept here; a full one was already added inside the
            // loop.
            if (currentOffset != 0)
            {
                texArray.Add(assets);
            }

            if (texArray.Count > 0)
            {
                // Layer i of each array holds sheet i; point filtering keeps neighbouring 64 by 64
                // cells from blending when sampled.
                characterTextureArrary = new Texture2DArray(512, 512, texArray.Count, TextureFormat.RGBA32, false);
                characterTextureArrary.filterMode = FilterMode.Point;
                characterTextureArrary_M = new Texture2DArray(512, 512, texArray.Count, TextureFormat.RGBA32, false);
                characterTextureArrary_M.filterMode = FilterMode.Point;
                for (var i = 0; i < texArray.Count; i++)
                {
                    characterTextureArrary.SetPixels(texArray[i].baseMAP.GetPixels(), i);
                    characterTextureArrary_M.SetPixels(texArray[i].SpecularMap.GetPixels(), i);
                }

                characterTextureArrary.Apply();
                characterTextureArrary_M.Apply();

                // Only the first entry of baseMat and of material, when present, receives the
                // arrays.
                if (CollectionUtility.TryGetValue(TP_CharacterGroup.baseMat, 0, out var material))
                {
                    material.SetTexture("_MainTex", characterTextureArrary);
                    material.SetTexture("_TintMask", characterTextureArrary_M);
                }

                if (CollectionUtility.TryGetValue(TP_CharacterGroup.material, 0, out var material1))
                {
                    material1.SetTexture("_MainTex", characterTextureArrary);
                    material1.SetTexture("_TintMask", characterTextureArrary_M);
                }

                Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(characterTextureArrary);
                Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(characterTextureArrary_M);
            }
        }

        /// <summary>
        /// Blank 512 by 512 base and mask pair for one sheet, point filtered and repeating.
        /// </summary>
        private static TextureAssets TakeNewTexture()
        {
            var assets = new TextureAssets()
            {
                baseMAP = new Texture2D(512, 512, TextureFormat.RGBA32, false),
                SpecularMap = new Texture2D(512, 512, TextureFormat.RGBA32, false)
            };
            assets.baseMAP.filterMode = FilterMode.Point;
            assets.baseMAP.wrapMode = TextureWrapMode.Repeat;
            assets.SpecularMap.filterMode = FilterMode.Point;
            assets.SpecularMap.wrapMode = TextureWrapMode.Repeat;
            return assets;
        }
    }
}
