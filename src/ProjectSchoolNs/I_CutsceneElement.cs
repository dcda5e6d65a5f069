using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 过场元素 过场期间可点击并跳跃过场
    /// </summary>
    public interface I_CutsceneElement 
    {
        bool CanSkip { get; }
        
        bool IsPlaying { get; }

        /// <summary>
        /// 跳过按钮已经被按下多久了 
        /// </summary>
        float SkipPressTime { get; }
        
        void SkipCutScene();
    }
}
