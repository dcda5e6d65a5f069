namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色需求属性枚举
    /// </summary>
    public enum CharacterCustomPropertyType
    {
        /// <summary>
        /// The gaps after 10, 44 and before 80 leave room for new groups; values are stored, so
        /// never renumber.
        /// </summary>
        CharacterCleanNeeded = 1, //清洁
        CharacterEnvirounmentBeautyNeeded = 2, //环境美丽
        CharacterBrightnessNeeded = 3, //亮度
        StudyNumbness = 4, //麻痹
        StudyDizzy = 5, //头晕
        TemperatureNeeded = 6, //光照

        Height = 7,
        Weight = 8,
        Speed = 9,

        HungerProperty = 21, //饥饿
        ThirstyProperty = 22, //口渴 
        IntestinalProperty = 23, //生理需求
        CollapseProperty = 24, //崩溃
        MelancholyProperty = 25, //郁闷
        WorkEnergy = 26, //工作能力
        DisciplineProperty = 27, //纪律
        RecreationProperty = 28, //娱乐
        CourseBlockProperty = 29, //流失值
        Influenza = 30, //流感
        LoseHairProperty = 31,//脱发感冒
        bodyTemperature = 32,//体温需求
        Beverage = 33,//饮料对心情的影响
        Bubbletea = 34,//奶茶对心情的影响
        Icecream = 35,//冰淇淋对心情的影响
        Snacks = 36,//干果点心对心情的影响
        Beauty = 37,//美化对心情的影响
        Comfortable = 38,//舒适度对心情的影响
        StudyAnxious = 39,//紧张焦虑
        Accessibility = 40, //可达性
        WorkStress = 41,  //工作压力
        Salary = 42,//薪资
        Sprain = 43, //绊倒

        Psychology = 44, //心理承受力

        CatPhysiologicalProperty = 80, //猫生理
        CatSocialProperty = 81, //猫社交
        NoJobProperty = 82, //同学无所事事

    }
}
