/*
 * Drives a virtual pointer for free-focus mode. Stick input moves a screen position, which is
 * clamped, copied to the current free-focus user and the cursor graphic, and then raycast through
 * the current EventSystem to find the topmost UI object. Hover changes send exit and then enter;
 * buttons send down, up and click; scroll goes to the hovered object. All of these go through
 * ExecuteEvents, with the cursor position as the pointer data. Hiding the cursor clears both the
 * hovered and the pressed object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 自由焦点模式的虚拟光标：摇杆移动光标，光标下的界面元素收到进入/离开、按下/抬起/点击和滚动事件，
    /// 与鼠标操作相同
    /// </summary>
    public class FreeFocusCursorControl : MonoBehaviour
    {
        [SerializeField]
        private RectTransform cursor;

        /// <summary>
        /// 摇杆推满时每秒移动的像素
        /// </summary>
        [SerializeField]
        private float speed = 1200f;

        /// <summary>
        /// Reused for every raycast, so moving the cursor does not allocate a new list.
        /// </summary>
        private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
        private IFreeFocusUser freeFocusUser;
        private Vector2 cursorPos;
        private bool visible;
        private GameObject hovered;
        private GameObject pressed;

        public bool Visible => visible;

        /// <summary>
        /// 光标的屏幕坐标
        /// </summary>
        public Vector2 CorsorPos => cursorPos;

        /// <summary>
        /// 光标下最上层的界面物体
        /// </summary>
        public GameObject CurrentFocusedGameObject => hovered;

        public void SetVisible(bool isVisible)
        {
            visible = isVisible;
            if (cursor)
            {
                cursor.gameObject.SetActive(isVisible);
            }

            if (!isVisible)
            {
                // Clearing hover through SetHovered sends the exit event to the object that was
                // under the cursor.
                SetHovered(null);
                pressed = null;
            }
        }

        public void SetFreeFocusUser(IFreeFocusUser user)
        {
            freeFocusUser = user;
            if (user != null)
            {
                // Jumps the cursor to the new user's last focus position, which also refreshes
                // hover.
                MoveTo(user.FocusPos);
            }
        }

        /// <summary>
        /// 按摇杆输入移动光标，限制在屏幕内
        /// </summary>
        public void UpdateCursorPosition(Vector2 input)
        {
            // Uses unscaled time so the cursor still moves while the game is paused. Example:
            // input (1,0) held for 0.01 s at 1200 px/s moves the cursor 12 pixels right.
            MoveTo(cursorPos + input * speed * Time.unscaledDeltaTime);
        }

        private void MoveTo(Vector2 position)
        {
            cursorPos = new Vector2(Mathf.Clamp(position.x, 0, Screen.width), Mathf.Clamp(position.y, 0, Screen.height));
            if (freeFocusUser != null)
            {
                freeFocusUser.FocusPos = cursorPos;
            }

            if (cursor)
            {
                cursor.position = cursorPos;
            }

            SetHovered(Raycast());
        }

        public void UpdateScrollDelta(Vector2 scrollDelta)
        {
            if (!hovered)
            {
                return;
            }

            var eventData = CreateEventData(PointerEventData.InputButton.Left);
            eventData.scrollDelta = scrollDelta;
            // ExecuteHierarchy bubbles the scroll up from the hovered object to the first ancestor
            // that handles it.
            ExecuteEvents.ExecuteHierarchy(hovered, eventData, ExecuteEvents.scrollHandler);
        }

        /// <summary>
        /// 按键按下/抬起；在同一物体上按下并抬起时算一次点击
        /// </summary>
        public void UpdateState(PointerEventData.InputButton button, bool isPress)
        {
            var eventData = CreateEventData(button);
            if (isPress)
            {
                // pressed becomes the object that handled pointer down, or the hovered object
                // itself when nothing handled it, so the later up and click still have a target.
                pressed = hovered ? ExecuteEvents.ExecuteHierarchy(hovered, eventData, ExecuteEvents.pointerDownHandler) ?? hovered : null;
                return;
            }

            if (pressed)
            {
                ExecuteEvents.ExecuteHierarchy(pressed, eventData, ExecuteEvents.pointerUpHandler);
                // A click fires only when the release happens over the pressed object or one of
                // its children; releasing elsewhere sends up but no click.
                if (hovered && (hovered == pressed || hovered.transform.IsChildOf(pressed.transform)))
                {
                    eventData.clickCount = 1;
                    ExecuteEvents.ExecuteHierarchy(pressed, eventData, ExecuteEvents.pointerClickHandler);
                }
            }

            pressed = null;
        }

        private PointerEventData CreateEventData(PointerEventData.InputButton button)
        {
            return new PointerEventData(EventSystem.current)
            {
                position = cursorPos,
                button = button,
            };
        }

        private GameObject Raycast()
        {
            var eventSystem = EventSystem.current;
            if (!eventSystem)
            {
                return null;
            }

            raycastResults.Clear();
            eventSystem.RaycastAll(CreateEventData(PointerEventData.InputButton.Left), raycastResults);
            // RaycastAll returns results sorted front to back, so index 0 is the topmost hit.
            return raycastResults.Count > 0 ? raycastResults[0].gameObject : null;
        }

        private void SetHovered(GameObject target)
        {
            // Returning early when nothing changed keeps enter and exit from repeating while the
            // cursor stays over one object.
            if (target == hovered)
            {
                return;
            }

            var eventData = CreateEventData(PointerEventData.InputButton.Left);
            if (hovered)
            {
                ExecuteEvents.ExecuteHierarchy(hovered, eventData, ExecuteEvents.pointerExitHandler);
            }

            hovered = target;
            if (hovered)
            {
                ExecuteEvents.ExecuteHierarchy(hovered, eventData, ExecuteEvents.pointerEnterHandler);
            }
        }
    }
}
