/*
 * Holds scene references to a tab control, full-screen panel, rect transform and two control-mode
 * configs; Awake only runs the base setup.
 */
using FrameworkNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class DataPanelV2 : UIPanelBase
    {
        public TabControl TabControl;

        public FullScreenPanel fullScreen;

        public RectTransform rectTransform;

        public SwitchByControlMode.ModeConfig full;

        public SwitchByControlMode.ModeConfig half;

        protected override void Awake()
        {
            base.Awake();
        }
    }
}
