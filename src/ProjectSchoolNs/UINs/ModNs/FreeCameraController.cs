/*
 * Moves this object's transform every frame from raw input. Right-drag turns it, the axis keys and
 * Q/E move it, and the wheel pushes it along its facing. Look mode is decided once, when the right
 * button goes down, and it ends on release. This lets CanStartLook veto a drag without being
 * polled every frame.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 编辑界面中自由观察场景的相机：按住右键拖动转动视角（开始时需 CanStartLook 允许），
    /// WASD/QE 平移，滚轮前后推进
    /// </summary>
    public class FreeCameraController : MonoBehaviour
    {
        [SerializeField] private Camera cam;
        [SerializeField] private float lookSpeed = 3f;
        [SerializeField] private float moveSpeed = 5f;
        [SerializeField] private float scrollSpeed = 2f;

        /// <summary>
        /// 为 null 或返回 true 时才可以开始转动视角
        /// </summary>
        public Func<bool> CanStartLook;

        private bool isLooking;

        public Camera Camera => cam;

        private void Update()
        {
            if (Input.GetMouseButtonDown(1))
            {
                isLooking = CanStartLook == null || CanStartLook();
            }
            if (!Input.GetMouseButton(1))
            {
                isLooking = false;
            }
            if (isLooking)
            {
                var euler = transform.eulerAngles;
                euler.y += Input.GetAxis("Mouse X") * lookSpeed;
                euler.x -= Input.GetAxis("Mouse Y") * lookSpeed;
                transform.eulerAngles = euler;
            }

            var move = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            if (Input.GetKey(KeyCode.Q))
            {
                move.y -= 1;
            }
            if (Input.GetKey(KeyCode.E))
            {
                move.y += 1;
            }
            // Uses unscaled time, so keyboard movement keeps working while the time scale is 0.
            // The wheel step is added after scaling, so it counts per notch rather than per
            // second.
            move *= moveSpeed * Time.unscaledDeltaTime;
            move.z += Input.mouseScrollDelta.y * scrollSpeed;
            transform.position += transform.rotation * move;
        }
    }
}
