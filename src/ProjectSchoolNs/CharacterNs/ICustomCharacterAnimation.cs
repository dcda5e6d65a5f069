/*
 * Adjusts character animation by editing a caller-supplied list of animation state weights.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs.CharacterNs
{
    public interface ICustomCharacterAnimation
    {
        //特定流程可能会影响角色动画状态 比如快乐的角色可以播放开心的动画 反之播放悲伤的动画
        void CalcAnimation(List<CharacterAnimationStateWeight> characterStateAnimationWeights);
    }
}
