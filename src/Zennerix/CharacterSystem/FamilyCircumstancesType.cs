namespace Zennerix.CharacterSystem
{
    public enum FamilyCircumstancesType
    {
        /// <summary>
        /// 极端贫困
        /// </summary>
        SuperPoor,
        /// <summary>
        /// 贫困
        /// </summary>
        Poor,
        /// <summary>
        /// 一般
        /// </summary>
        Normal,
        /// <summary>
        /// 富裕
        /// </summary>
        Rich,
        /// <summary>
        /// 极端富裕
        /// </summary>
        SuperRich,
    }
}
