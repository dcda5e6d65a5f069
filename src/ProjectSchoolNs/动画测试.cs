/*
 * Poses this GameObject from the clip at curTime on every frame. Setting curTime through the
 * property samples the clip at once, so the pose changes without waiting for the next Update.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs
{
    //本脚本用于提供动画内的一帧
    //但无法在编辑器模式下播放动画
    public class 动画测试:MonoBehaviour
    {
        public AnimationClip clip;
        [HideInInspector]
        public float _curTime;
        public float curTime
        {
            get => _curTime;
            set
            {
                _curTime = value;
                Update();
            }
        }
        void Update()
        {
            clip.SampleAnimation(gameObject, curTime);
        }
        
    }
}
