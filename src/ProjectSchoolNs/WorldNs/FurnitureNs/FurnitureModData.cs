namespace ProjectSchoolNs.WorldNs.FurnitureNs
{
    /// <summary>
    /// 家具模组数据类。
    /// </summary>
    [System.Serializable]
    public class FurnitureModData
    {
        /// <summary>
        /// 唯一ID。
        /// </summary>
        public long Id;

        /// <summary>
        /// 模板ID。
        /// </summary>
        public long TemplateId;

        /// <summary>
        /// 模型文件路径相对于Furniture文件夹。
        /// </summary>
        public string ModuleFileName;

        /// <summary>
        /// 建造和研发属性配置。
        /// </summary>
        public ConstructionConfig Construction = new();

        /// <summary>
        /// 重写默认属性配置。
        /// </summary>
        public OverrideConfig Override = new();

        /// <summary>
        /// 是否在游戏开始时解锁实体。
        /// </summary>
        public bool UnlockOnStart = true;

        /// <summary>
        /// 建造与研发数据类。
        /// </summary>
        [System.Serializable]
        public class ConstructionConfig
        {
        }

        /// <summary>
        /// 属性覆盖数据类。
        /// </summary>
        [System.Serializable]
        public class OverrideConfig
        {
            /// <summary>
            /// 家具名国际化文本。
            /// </summary>
            public I18nText FurnitureNameI18n;

            /// <summary>
            /// 说明国际化文本。
            /// </summary>
            public I18nText CommentsI18n;

            /// <summary>
            /// 提供亮度。
            /// </summary>
            public float AugmentBright = 0;

            /// <summary>
            /// 提供温度。
            /// </summary>
            public float AugmentTmperature = 0;

            /// <summary>
            /// 所需等级。
            /// </summary>
            public int Level =1;

            /// <summary>
            /// 美观度。
            /// </summary>
            public int Beautiful = 0;

            /// <summary>
            /// 参与评级得分。
            /// </summary>
            public int LevelPoints = 0;

            /// <summary>
            /// 购入价格。
            /// </summary>
            public float BuyPrice = 0;

            /// <summary>
            /// 生命值。
            /// </summary>
            public float MaxHp = 100f;
        }
    }
}
