/*
 * Passes balloon registration and closing on to the serialized CutsceneBalloonHandler, which keeps
 * the list and handles input.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 过场动画的UI更新
    /// </summary>
    public class CutsceneUIPanel : UIPanelBase
    {
        [SerializeField] private CutsceneBalloonHandler cutsceneBalloonHandler;

        public void RegisterBalloon(BalloonBaseComponent cutSceneBalloon)
        {
            cutsceneBalloonHandler.RegisterBalloon(cutSceneBalloon);
        }

        public void CloseBalloon(BalloonBaseComponent cutSceneBalloon)
        {
            cutsceneBalloonHandler.CloseBalloon(cutSceneBalloon);
        }
    }
} //end of namespace
