namespace ProjectSchoolNs.CharacterNs.AnimationNs
{
    /// <summary>
    /// 配置中引用的一段角色动画（如 PlayCharacterAnimation：动画编号、速度、是否倒放…）
    /// </summary>
    public interface ICharacterAnimationClip
    {
    }
}
