using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// Focus controller of the build-mode panel: when a build tool starts, EnterBuildMode pushes
    /// its sub-container so the controller works inside the build mode.
    /// </summary>
    [AddComponentMenu("FC/PushBuildModeFC")]
    public class PushBuildModeFC : BasePushPanelFC
    {
        private static PushBuildModeFC instance;

        protected override void Awake()
        {
            base.Awake();
            instance = this;
        }

        protected override void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Does nothing while no build-mode panel exists.
        /// </summary>
        public static void EnterBuildMode()
        {
            if (instance)
            {
                instance.virtualFocusSubContainer.Push();
            }
        }
    }
}
