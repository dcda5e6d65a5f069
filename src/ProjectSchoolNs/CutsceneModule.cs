/*
 * Tracks the cutscene now playing and the balloons created during it. PlayCutscene sets the
 * current cutscene and raises onStartCutScene only when entering from none. StopCutscene clears
 * it, destroys every registered balloon and then raises onEndCutScene. Balloons can also be closed
 * one at a time, which unregisters them first.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 过场动画模块：记录正在播放的过场，提供过场相机控制，过场结束时关闭过场中登记的气泡
    /// </summary>
    public class CutsceneModule : Module<CutsceneModule>
    {
        public event Action onStartCutScene;
        public event Action onEndCutScene;

        /// <summary>
        /// 过场播放时注册到相机模块的相机控制
        /// </summary>
        public CutsceneCameraControl CutsceneCameraControl { get; } = new CutsceneCameraControl();

        private I_CutsceneElement currentCutscene;
        private readonly List<BalloonBaseComponent> cutsceneBalloons = new List<BalloonBaseComponent>();

        public bool IsInCutScene => currentCutscene != null;

        /// <summary>
        /// 开始事件只在从无过场进入过场时发出，换播另一个过场时不重复发出
        /// </summary>
        public void PlayCutscene(I_CutsceneElement cutscene)
        {
            bool wasInCutScene = IsInCutScene;
            // This replaces any current cutscene without stopping it, so its balloons stay
            // registered and close with the next stop.
            currentCutscene = cutscene;
            if (!wasInCutScene)
            {
                onStartCutScene?.Invoke();
            }
        }

        public void StopCutscene()
        {
            // Stopping when nothing is playing does nothing and raises no event.
            if (!IsInCutScene)
            {
                return;
            }

            currentCutscene = null;
            // Copying and clearing before destroying means the loop runs over a snapshot, so list
            // changes made during DestroyBalloon do not disturb it.
            var balloons = cutsceneBalloons.ToArray();
            cutsceneBalloons.Clear();
            foreach (var balloon in balloons)
            {
                if (balloon != null)
                {
                    balloon.DestroyBalloon();
                }
            }

            onEndCutScene?.Invoke();
        }

        /// <summary>
        /// 过场中创建的气泡，过场结束时一并关闭
        /// </summary>
        public void RegisterCutsceneBalloon(BalloonBaseComponent balloon)
        {
            // Null and duplicates are ignored, so each balloon is registered once.
            if (balloon != null && !cutsceneBalloons.Contains(balloon))
            {
                cutsceneBalloons.Add(balloon);
            }
        }

        public void CloseCutsceneBalloon(BalloonBaseComponent balloon)
        {
            // Only balloons registered here are destroyed; others are left untouched.
            if (!cutsceneBalloons.Remove(balloon))
            {
                return;
            }

            if (balloon != null)
            {
                balloon.DestroyBalloon();
            }
        }
    }
}
