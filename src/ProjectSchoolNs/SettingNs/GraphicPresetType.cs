namespace ProjectSchoolNs.SettingNs
{

    /// <summary>
    /// Custom = 0 is the default preset.
    /// </summary>
    public enum GraphicPresetType
    {
        Custom,// 自定义
        VeryLow, //极低
        Low,  // 低
        Middle,  //中
        High,  //高
        VeryHigh //极高
    }
}
