/*
 * Keeps a crosshair at the screen centre while at least one focus controller uses map focus, and
 * forwards confirm and cancel to the map selecter. Users are held in a set; when the last one
 * leaves, any pending map press is ended and the crosshair is hidden. In Build mode, press and
 * release are ignored, and CanClick and CanCancel report false.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 手柄操作地图时屏幕中央的准星：有使用者时显示，确认键的按下/抬起当作鼠标在地图上的按下/抬起，
    /// 取消键取消选择。Build 模式下点击交给建造工具，准星只负责显示
    /// </summary>
    public class MapFocusCursorControl : MonoBehaviour
    {
        public enum FocusMode
        {
            Normal,
            Build,
        }

        [SerializeField]
        private RectTransform cursor;

        /// <summary>
        /// Being a set, adding the same controller twice needs only one removal.
        /// </summary>
        private readonly HashSet<FocusController> users = new HashSet<FocusController>();
        private FocusMode mode;
        private bool visible;

        public FocusMode Mode => mode;
        public bool Visible => visible;

        /// <summary>
        /// Looked up on every use and null while the map module is absent, which is why each call
        /// goes through a null-conditional.
        /// </summary>
        private MapSelecterSubModule Selecter => Module<MapModule>.Instance?.MapSelecterSubModule;

        /// <summary>
        /// 准星下有可选物体
        /// </summary>
        public bool CanClick => mode == FocusMode.Normal && Selecter?.overtarget != null;

        /// <summary>
        /// 当前有选中的物体
        /// </summary>
        public bool CanCancel => mode == FocusMode.Normal && Selecter?.selectTarget != null;

        public void SetMode(FocusMode focusMode)
        {
            mode = focusMode;
        }

        public void SetVisible(bool isVisible)
        {
            visible = isVisible;
            if (cursor)
            {
                cursor.gameObject.SetActive(isVisible);
            }
        }

        public void AddUser(FocusController user)
        {
            users.Add(user);
            SetVisible(true);
        }

        public void RemoveUser(FocusController user)
        {
            users.Remove(user);
            if (users.Count == 0)
            {
                // Ends a press started by PointerDown that had no matching PointerUp before the
                // last user left.
                Selecter?.EndMouseDown();
                SetVisible(false);
            }
        }

        public void PointerDown()
        {
            if (mode != FocusMode.Normal)
            {
                return;
            }
            Selecter?.StartMouseDown();
        }

        public void PointerUp()
        {
            if (mode != FocusMode.Normal)
            {
                return;
            }
            Selecter?.EndMouseDown(true);
        }

        public void CancelSelect()
        {
            // Unlike the press methods, deselecting is not limited to Normal mode.
            Selecter?.DeSelect();
        }

        private void LateUpdate()
        {
            if (visible && cursor)
            {
                cursor.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
            }
        }
    }
}
