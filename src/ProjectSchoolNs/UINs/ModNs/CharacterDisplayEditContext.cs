using FrameworkNs;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 角色外貌编辑上下文：持有角色外貌的属性访问器
    /// </summary>
    public sealed class CharacterDisplayEditContext
    {
        /// <summary>
        /// 对象应用访问器
        /// </summary>
        public IPropertyAccessor<Zennerix.CharacterSystem.Appearance> AppearanceProp;
    }
}
