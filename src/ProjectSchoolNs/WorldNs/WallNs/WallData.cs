/*
 * Defines wall content: a table asset holds Wall entries looked up by their position in the list,
 * and a mod asset type turns serialized WallModData into a Wall plus two textures. On load,
 * ReadFromSerializeData builds the Wall and its TextureAssets. SetIndex later writes the runtime
 * texture index into that Wall. The nested Creator fills its texture paths from files already
 * present on reset, and copies the chosen files to the fixed local names on save.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FrameworkNs.ConfigNs;
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.WorldNs.WallNs
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "DataTable/MapData/wallDataTable")]
    public class WallDataTable : UnityEngine.ScriptableObject, IConfig
    {
        #region Config

        public List<Wall> wallList = new List<Wall>();

        #endregion Config

        #region ConfigData

        /// <summary>
        /// Looks up by position in wallList, not by the ID field. Any index below zero, or at or
        /// past the count, returns null; for example, 3 in a list of 3 gives null.
        /// </summary>
        public Wall GetWall(int wallID)
        {
            if (wallID >= 0 && wallID < wallList.Count)
                return wallList[wallID];
            return null;
        }

        #endregion ConfigData
    }

    [System.Serializable, I18nText]
    public class Wall
    {
        #region Config

        public int ID;

        public I18nText WallName;

        public I18nText WallDes;

        public int textureOffset;
        public float overrideHeight;
        #endregion Config

        [NonSerialized] public I_GameContentSources sources;
    }

    public class WallModAsset : ModAssetBase<Wall, WallModData, ModAssetBasicMetadata>
    {
        public const string TypeString = "Wall";
        public const string DataPathConst = "Wall.json";
        public const string BaseTexturePathConst = "BaseTexture.png";
        public const string SmoothTexturePathConst = "SmoothTexture.png";
        public override string DataPath => DataPathConst;
        public TextureAssets TextureAssets;
        public int RuntimeIndexRoot;
        /// <summary>
        /// Keeps the runtime root and copies it into the Wall's textureOffset, replacing the 0 set
        /// when the data was read.
        /// </summary>
        public void SetIndex(int currentRoot)
        {
            RuntimeIndexRoot = currentRoot;
            Data.textureOffset = currentRoot;
        }
        protected override Wall ReadFromSerializeData(WallModData serializeData)
        {
            var wall = new Wall();

            wall.WallName = serializeData.WallName;
            wall.textureOffset = 0;
            wall.overrideHeight = 0;
            // Both images are requested at 32 by 64 under the fixed file names, so a mod's
            // textures are found by these names; WallModData carries no texture path.
            TextureAssets = new TextureAssets()
            {
                baseMAP = LoadOrCreateImage(BaseTexturePathConst, 32, 64),
                SpecularMap = LoadOrCreateImage(SmoothTexturePathConst, 32, 64)
            };
            return wall;
        }

        public class Creator : ModAssetBase<WallModData, ModAssetBasicMetadata>.ModAssetCreatorTSM<WallModAsset>
        {
            public override string AssetType => TypeString;

            public string BaseTexturePath { get; set; }
            public string SmoothTexturePath { get; set; }
            protected override void OnReset()
            {
                base.OnReset();
                SerializeData ??= new WallModData() { };
                BaseTexturePath = GetExistFilePathOrEmpty(BaseTexturePathConst);
                SmoothTexturePath = GetExistFilePathOrEmpty(SmoothTexturePathConst);
            }

            protected override void OnSave()
            {
                // Set before base.OnSave runs, so the base save already sees the base texture file
                // name as the icon.
                modAsset.metadata.Description.IconName = BaseTexturePathConst;
                base.OnSave();
                BaseTexturePath = TryCopyFileToLocal(BaseTexturePath, BaseTexturePathConst);
                SmoothTexturePath = TryCopyFileToLocal(SmoothTexturePath, SmoothTexturePathConst);
            }

            protected override void OnClone()
            {
            }
        }
    }
    [System.Serializable]
    public class WallModData
    {
        public I18nText WallName;
        public bool CanBuildOnWallBuilder = true;
    }
}
