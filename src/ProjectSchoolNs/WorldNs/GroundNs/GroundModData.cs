/*
 * Serialized settings of a ground mod. GroundModAsset reads the name, blend, rule, season flag,
 * price and cleanliness from them, and treats an empty Rule as Default.
 */
using System;

namespace ProjectSchoolNs.WorldNs.GroundNs
{
    /// <summary>床シリアライズ化したデータ</summary>
    [Serializable]
    public class GroundModData
    {
        /// <summary>床の名前</summary>
        public I18nText Name;

        /// <summary>お墨付きのシリアライズ化の生成方法・1x1</summary>
        public string Rule = "Default";

        /// <summary>ブレンド深度</summary>
        public float Blend;

        /// <summary>四季変化する地形なのかどうか</summary>
        public bool UseSeason;

        public bool CanBuildOnGroundBuilder = true;

        /// <summary>清洁度</summary>
        public float CleanlinessRate;
        public int BuyPrice = 10;
    }
}
