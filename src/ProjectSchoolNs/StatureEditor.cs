/*
 * Bakes a character stature configuration into a lookup texture and wraps it as a mod asset. Each
 * BodyModifyGroup holds one scale and one offset per body part at a given line. GenStatureTexture
 * writes these into a 32 by 256 float texture, two rows per line, and linearly fills the lines
 * between consecutive groups. CharacterStatureModAsset stores the configuration as Stature.json
 * under its own asset type string and does not support cloning.
 */
using Zennerix;
using ModFrameworkNs.Publish;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

#nullable enable

namespace ProjectSchoolNs
{
    [Serializable]
    public class BodyModifyConfig
    {
        public List<BodyModifyGroup> BodyConfig;

        public Texture2D GenStatureTexture()
        {
            Texture2D tex = new Texture2D(32, 256, TextureFormat.RGBAFloat, false)
            {
                filterMode = FilterMode.Point
            };
            //按照每个line前将缩放的数据数据放的颜色放进去
            int currentIndex = 0;
            foreach (var lineConfig in BodyConfig)
            {
                BodyModifyGroup currentConfig;
                BodyModifyGroup nextConfig;
                // The first group is paired with itself, so it writes only its own line; each
                // later group interpolates from the group before it.
                if (currentIndex > 0)
                {
                    currentConfig = BodyConfig[currentIndex - 1];
                    nextConfig = lineConfig;
                }
                else
                {
                    currentConfig = lineConfig;
                    nextConfig = lineConfig;
                }
                // The loops use this group's part count, so the previous group needs at least as
                // many parts.
                for (int k = 0; k < lineConfig.parts.Length; k++)//prev config的line处理
                {
                    Vector3 scale = currentConfig.parts[k].scale;
                    Vector3 offset = currentConfig.parts[k].offset;
                    tex.SetPixel(k, currentConfig.line * 2, new Color(scale.x, scale.y, scale.z));
                    tex.SetPixel(k, currentConfig.line * 2 + 1, new Color(offset.x, offset.y, offset.z));
                }
                for (int j = currentConfig.line; j < nextConfig.line; j++)//插值行处理
                {
                    for (int k = 0; k < lineConfig.parts.Length; k++)
                    {
                        Vector3 scale = Vector3.Lerp(currentConfig.parts[k].scale, nextConfig.parts[k].scale, (j - currentConfig.line) / (float)(nextConfig.line - currentConfig.line));
                        Vector3 offset = Vector3.Lerp(currentConfig.parts[k].offset, nextConfig.parts[k].offset, (j - currentConfig.line) / (float)(nextConfig.line - currentConfig.line));
                        tex.SetPixel(k, j * 2, new Color(scale.x, scale.y, scale.z));
                        tex.SetPixel(k, j * 2 + 1, new Color(offset.x, offset.y, offset.z));
                    }
                }
                for (int k = 0; k < lineConfig.parts.Length; k++)//next config的line处理
                {
                    Vector3 scale = nextConfig.parts[k].scale;
                    Vector3 offset = nextConfig.parts[k].offset;
                    tex.SetPixel(k, nextConfig.line * 2, new Color(scale.x, scale.y, scale.z));
                    tex.SetPixel(k, nextConfig.line * 2 + 1, new Color(offset.x, offset.y, offset.z));
                }
                currentIndex++;
            }
            tex.Apply();
            return tex;
        }
    }
    [Serializable]
    public class BodyModifyGroup
    {
        public BodyModifyPart[] parts;
        public int line;
        public BodyModifyGroup()
        {
            // Every group starts with 32 identity parts, one per bodyPart value from 0 to 31, with
            // scale one and zero offset.
            parts = new BodyModifyPart[32];
            for (int i = 0; i < 32; i++)
            {
                parts[i] = new BodyModifyPart();
                parts[i].scale = Vector3.one;
                parts[i].offset = Vector3.zero;
                parts[i].part = (bodyPart)i;
            }
        }
    }
    public class CharacterStatureModAsset : ModAssetBase<BodyModifyConfig, ModAssetBasicMetadata>
    {
        public const string TypeString = "CharacterStature";
        public const string DataPathConst = "Stature.json";
        public override string DataPath => DataPathConst;

        public class Creator : ModAssetBase<BodyModifyConfig, ModAssetBasicMetadata>.ModAssetCreatorTSM<CharacterStatureModAsset>
        {
            public override string AssetType => TypeString;
            protected override bool SupportClone => false;
            protected override void OnClone()
            {
            }
        }
    }
}
