/*
 * Bundles what one rebindable input needs: its config, the raw actions found for it, one action
 * instance shared by every component, and the UI element that shows it.
 */
using System.Collections.Generic;
using ProjectSchoolNs.InputNs;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.UINs.InputNs
{
    public class InputActionRebindInfo
    {
        public InputActionConfig InputActionConfig;
        public List<InputAction> RawInputActions;

        /// <summary>
        /// 保存的实例，所有组件共用一个 InputAction 实例
        /// </summary>
        public InputAction InputActionInstance;
        public InputBindElement InputBindElement;

        public InputActionRebindInfo(InputActionConfig inputActionConfig)
        {
            this.InputActionConfig = inputActionConfig;
        }
    }
}
