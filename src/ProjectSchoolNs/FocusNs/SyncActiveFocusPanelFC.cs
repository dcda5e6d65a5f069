/*
 * Switches the listed focus panel handles along with this controller. On enable, the base runs
 * first, then each handle is set to the Overlay sub-layer and reopened. On disable, each handle is
 * set to Overlay and closed before the base runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    ///<para>Focus控制器 -- 当controller启用时，同步所处的layer下的所有FocusPanelDisplayHandle也启用。当controller禁用时，同步所处的Layer下的所有FocusPanelDisplayHandle也禁用</para>
    /// </summary>
    [AddComponentMenu("FC/SyncActiveFocusPanelFC")]
    public class SyncActiveFocusPanelFC : FocusController
    {
        /// <summary>
        /// Filled in the inspector. With an empty list, the controller behaves like its base.
        /// </summary>
        [SerializeField]
        private List<FocusPanelDisplayHandle> focusPanelDisplayHandles = new List<FocusPanelDisplayHandle>();

        protected override void OnEnableController()
        {
            base.OnEnableController();
            foreach (var t in focusPanelDisplayHandles)
            {
                t.SubLayerType = FocusContainerSubLayerType.Overlay;
                t.ReOpen();
            }
        }

        protected override void OnDisableController()
        {
            foreach (var t in focusPanelDisplayHandles)
            {
                t.SubLayerType = FocusContainerSubLayerType.Overlay;
                t.Close();
            }
            base.OnDisableController();
        }
    }
}
