/*
 * Switches scenery mode on and off. Enter enables the canvas group, plays the dynamic UI root
 * tween forward, replaces all UI states with the scenery panel and turns scene icons off, and Exit
 * reverses each of these steps. The isEnter flag makes repeated calls to either method do nothing.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class SceneryModeWidget : MonoBehaviour
    {
        bool isEnter;
        [SerializeField] CanvasGroup canvasGroup;

        public bool IsEnter => isEnter;

        public void Enter()
        {
            if (isEnter) return;
            isEnter = true;
            if (canvasGroup) canvasGroup.enabled = true;

            Singleton<UIManager>.Instance.DynamicUIRoot.TweenPlayer.SetForwardDirectionAndEnabled();
     
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.SceneryModePanel);

            Module<SceneIconModule>.Instance.Enable = false;
        }

        public void Exit()
        {
            if (!isEnter) return;
            isEnter = false;
            if (canvasGroup) canvasGroup.enabled = false;

            Singleton<UIManager>.Instance.DynamicUIRoot.TweenPlayer.SetBackDirectionAndEnabled();
    
            UI_Main.Instance.PopAllStates();
            Module<SceneIconModule>.Instance.Enable = true;
        }
    }
}
