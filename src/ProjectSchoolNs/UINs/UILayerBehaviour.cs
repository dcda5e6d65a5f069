/*
 * Tracks the panels opened on one UI layer in a duplicate-free list, so the layer can close and
 * destroy all of them at once. SetVisible toggles the whole layer object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 界面根下的一层（如中层、顶层）：面板打开时挂到这一层下并登记，清理时关闭并销毁本层全部面板
    /// </summary>
    public class UILayerBehaviour : MonoBehaviour
    {
        [SerializeField] private UILayer layer;

        private readonly List<IUIPanel> panels = new List<IUIPanel>();

        public UILayer Layer => layer;

        public RectTransform RectTransform => transform as RectTransform;

        public IReadOnlyList<IUIPanel> Panels => panels;

        public void RegisterPanel(IUIPanel uiPanel)
        {
            if (uiPanel != null && !panels.Contains(uiPanel))
            {
                panels.Add(uiPanel);
            }
        }

        public void UnregisterPanel(IUIPanel uiPanel)
        {
            panels.Remove(uiPanel);
        }

        /// <summary>
        /// 关闭并销毁本层登记的全部面板
        /// </summary>
        public void CleanAllPanel()
        {
            // Copies and clears first, so panels that unregister themselves while closing do not
            // change the list being looped over.
            var toClean = new List<IUIPanel>(panels);
            panels.Clear();
            foreach (var uiPanel in toClean)
            {
                // Skips panels whose Unity object is already destroyed. The check uses Unity's
                // overloaded bool, so a destroyed but non-null reference counts as gone.
                if (uiPanel is Object unityObject && !unityObject)
                {
                    continue;
                }

                uiPanel.OnClose();
                uiPanel.OnDestroyPanel();
            }
        }

        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }
    }
}
