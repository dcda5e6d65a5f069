/*
 * Turns a pointer press-and-drag into per-frame offsets. While the pointer is held, Update sends
 * the mouse movement since the last frame, reversed and scaled by speed, through onValueChanges.
 * NotifyOffset sends an outside offset through the same path.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class DragOffsetHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private float speed;
        [SerializeField] private UnityEvent<Vector2> onValueChanges;
        
        public float Speed
        {
            get => speed;
            set => speed = value;
        }
        public UnityEvent<Vector2> OnValueChanged => onValueChanges;
        
        private Vector2 dir;
        private Vector2 curPos;
        private Vector2 lastPos;
        private bool isDrag;
        
        private void Update()
        {
            if (!isDrag)
            {
                return;
            }
            curPos = Input.mousePosition;
            // Last minus current reverses the motion: a move from (100,50) to (110,50) with speed
            // 2 sends (-20,0).
            dir = lastPos - curPos;
            
            onValueChanges.Invoke(dir * speed);
            
            lastPos = curPos;
        }

        public void NotifyOffset(Vector2 dir)
        {
            onValueChanges.Invoke(dir * speed);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            isDrag = true;
            // Both positions start at the press point, so the first frame's offset is zero.
            curPos = Input.mousePosition;
            lastPos = Input.mousePosition;
        }
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            isDrag = false;
            
            curPos = Vector2.zero;
            lastPos = Vector2.zero;
        }
    }
}
