using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;

/// <summary>
/// 用于解析动画
/// </summary>
public class AnimationMarkBehaviour : PlayableBehaviour
{
    // 当图表开始时调用
    public override void OnGraphStart(Playable playable)
    {

    }

    // 当图表停止时调用
    public override void OnGraphStop(Playable playable)
    {

    }

    // 当播放此行为时调用
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {

    }

    // 当行为被暂停时调用
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
      
    }

    // 每帧更新时调用
    public override void PrepareFrame(Playable playable, FrameData info)
    {

    }
}
