/*
 * Turns a ground mod's serialized settings and texture files into a runtime Ground, and supplies
 * the Creator used when resetting and saving such a mod. ReadFromSerializeData loads the base
 * texture and sizes a grid of sprite cells from the generation rule and the season flag. It
 * numbers those cells into the sprite and season arrays, and fits the base and smooth textures to
 * 32 pixels per cell. SetIndex then moves the stored numbers in Data from local cell indices to a
 * range that starts at a given root.
 */
using FrameworkNs;
using Zennerix.Map.Object;
using ModFrameworkNs.Publish;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace ProjectSchoolNs.WorldNs.GroundNs
{
    public class GroundModAsset : ModAssetBase<Ground, GroundModData, ModAssetBasicMetadata>
    {
        /// <summary>モデルデータ格納フォルダ名</summary>
        public const string TypeString = "Ground";

        /// <summary>
        /// Fixed file names; on save the base texture's name is also written as the mod's icon.
        /// </summary>
        public const string DataPathConst = "Ground.json";
        public const string BaseTexturePathConst = "BaseTexture.png";
        public const string SmoothTexturePathConst = "SmoothTexture.png";

        /// <summary>データファイルへの相対パス</summary>
        public override string DataPath => DataPathConst;

        /// <summary>運用時に使われる家具ID（プログラムに動的に割り当てられる）</summary>
        public int RuntimeIndexRoot = 0;

        public TextureAssets TextureAssets;
        /// <summary>
        /// Number of cells the last read produced, which is grid width times height, e.g. 8 for a
        /// seasonal two-column ground.
        /// </summary>
        public int UsedIndexCount;

        /// <summary>
        /// Adds currentRoot to the x of every entry in place, so repeated calls add up rather than
        /// reset. Null arrays are skipped.
        /// </summary>
        public void SetIndex(int currentRoot)
        {
            RuntimeIndexRoot = currentRoot;
            SetIndexArrary(Data.sprite, currentRoot);
            SetIndexArrary(Data.Season1, currentRoot);
            SetIndexArrary(Data.Season2, currentRoot);
            SetIndexArrary(Data.Season3, currentRoot);
            SetIndexArrary(Data.Season4, currentRoot);
        }

        private void SetIndexArrary(Vector2Int[] arrary, int offset)
        {
            if (arrary == null)
            {
                return;
            }

            for (int i = 0; i < arrary.Length; i++)
            {
                arrary[i].x += offset;
            }
        }

        /// <summary>家具データの内、シリアライズ化したデータをデシリアライズ化したデータに変換する</summary>
        protected override Ground ReadFromSerializeData(GroundModData serializeData)
        {
            // Reset on every read so nothing carries over from an earlier load.
            UsedIndexCount = 0;
            TextureAssets = new TextureAssets();

            TextureAssets.baseMAP = LoadImage(BaseTexturePathConst);

            var result = new Ground();
            result.GroundNameI18n = serializeData.Name;
            result.Blend = serializeData.Blend;
            if (string.IsNullOrEmpty(serializeData.Rule))
            {
                result.rule = GroundGenRuleEnum.Default;
            }
            else
            {
                System.Enum.TryParse(serializeData.Rule, out result.rule);
            }

            // Grid size in cells: x is the number of variants the rule needs, and y is four season
            // rows with UseSeason, else one. Rules not listed keep 1x1.
            WhatRule rule = new();
            rule.size = new Vector2Int(1, 1);
            int length;
            switch (result.rule)
            {
                case GroundGenRuleEnum.Default:
                    rule.size.x = 1;
                    rule.size.y = serializeData.UseSeason ? 4 : 1;
                    break;

                case GroundGenRuleEnum.Checkerboard:
                case GroundGenRuleEnum.IntervalX:
                case GroundGenRuleEnum.IntervalY:
                case GroundGenRuleEnum.PointRandom:
                case GroundGenRuleEnum.Surround:
                    rule.size.x = 2;
                    rule.size.y = serializeData.UseSeason ? 4 : 1;
                    break;


                case GroundGenRuleEnum.Tatami:
                    rule.size.x = 5;
                    rule.size.y = serializeData.UseSeason ? 4 : 1;
                    break;
                case GroundGenRuleEnum.FourTypeRandom:
                    rule.size.x = 4;
                    rule.size.y = serializeData.UseSeason ? 4 : 1;
                    break;
                case GroundGenRuleEnum.Berlin8:
                    rule.size.x = 8;
                    rule.size.y = serializeData.UseSeason ? 4 : 1;


                    break;
                // Rounds each side up to whole 32-pixel cells, so a 70x64 image gives 3x2. Without
                // a texture the grid stays 1x1, and seasons add no rows here.
                case GroundGenRuleEnum.Tile:
                    if (this.TextureAssets.baseMAP)
                    {
                        rule.size.x = this.TextureAssets.baseMAP.width / 32 +
                                      ((this.TextureAssets.baseMAP.width % 32 == 0) ? 0 : 1);
                        rule.size.y = this.TextureAssets.baseMAP.height / 32 +
                                      ((this.TextureAssets.baseMAP.height % 32 == 0) ? 0 : 1);
                    }


                    break;
            }

            length = UsedIndexCount = (rule.size.x * rule.size.y);

            // Cells are numbered in order as (index, 1); Checkerboard with seasons gives 2x4 = 8
            // entries, numbered 0 to 7.
            result.sprite = new Vector2Int[length];
            for (int i = 0; i < length; i++)
            {
                result.sprite[i] = new(i, 1);
            }

            result.SpriteSize = rule.size;
            result.useSeason = serializeData.UseSeason;
            result.BuyPrice = serializeData.BuyPrice;
            result.CleanlinessRate = serializeData.CleanlinessRate;
            // Fit the texture to exactly 32 pixels per cell, or ask LoadOrCreateImage for one of
            // that size.
            this.TextureAssets.baseMAP = this.TextureAssets.baseMAP
                ? ResizeTexture(this.TextureAssets.baseMAP, rule.size.x * 32, rule.size.y * 32)
                : LoadOrCreateImage(BaseTexturePathConst, rule.size.x * 32, rule.size.y * 32);
            // 把alpha搞成1
            if (this.TextureAssets.baseMAP)
            {
                // Read, set alpha to 1, write back, so every pixel becomes fully opaque.
                Color[] c = this.TextureAssets.baseMAP.GetPixels();
                for (int i = 0; i < c.Length; i++)
                {
                    c[i].a = 1;
                }

                this.TextureAssets.baseMAP.SetPixels(c);
            }

            // Each season takes one row of size.x cells, counted from the last row. With 2
            // columns, Season1 gets 6 and 7, down to Season4 with 0 and 1. Tile grounds get no
            // season arrays.
            if ((result.rule != GroundGenRuleEnum.Tile) && serializeData.UseSeason)
            {
                FillSeasonArray(3 * rule.size.x, out result.Season1, ref rule);
                FillSeasonArray(2 * rule.size.x, out result.Season2, ref rule);
                FillSeasonArray(1 * rule.size.x, out result.Season3, ref rule);
                FillSeasonArray(0 * rule.size.x, out result.Season4, ref rule);
            }

            // Loaded at the same pixel size as the base texture.
            this.TextureAssets.SpecularMap = LoadFixedSizeImage(SmoothTexturePathConst, rule.size.x * 32,
                rule.size.y * 32, this.TextureAssets.baseMAP);
            return result;
        }

        private struct WhatRule
        {
            public Vector2Int size;
        }

        private static void FillSeasonArray(int startIndex, out Vector2Int[] array, ref WhatRule rule)
        {
            array = new Vector2Int[rule.size.x];
            for (int i = 0; i < rule.size.x; i++)
            {
                array[i] = new(startIndex + i, 1);
            }
        }

        public class Creator : ModAssetBase<GroundModData, ModAssetBasicMetadata>.ModAssetCreatorTSM<GroundModAsset>
        {
            public override string AssetType => TypeString;
            public string BaseTexturePath { get; set; }
            public string SmoothTexturePath { get; set; }

            /// <summary>
            /// Ensures there is data to edit and refreshes both texture paths from files already
            /// present under the fixed names.
            /// </summary>
            protected override void OnReset()
            {
                base.OnReset();

                // シリアライズ用データクラスを生成
                if (this.SerializeData == null)
                {
                    this.SerializeData = new GroundModData();
                }

                // 既存ファイルがあるかチェックし、あるなら、PathにパスStringを入れておく
                BaseTexturePath = GetExistFilePathOrEmpty(GroundModAsset.BaseTexturePathConst);
                SmoothTexturePath = GetExistFilePathOrEmpty(GroundModAsset.SmoothTexturePathConst);
            }

            /// <summary>家具データ保存時の前処理</summary>
            protected override void OnSave()
            {
                // Set before base.OnSave so the saved metadata names the base texture as the icon.
                modAsset.metadata.Description.IconName = GroundModAsset.BaseTexturePathConst;

                base.OnSave();

                // 画像の保存先はModディレクトリ直下
                BaseTexturePath = TryCopyFileToLocal(BaseTexturePath, GroundModAsset.BaseTexturePathConst);
                SmoothTexturePath = TryCopyFileToLocal(SmoothTexturePath, GroundModAsset.SmoothTexturePathConst);
            }

            protected override void OnClone()
            {
            }
        }
    }
}
