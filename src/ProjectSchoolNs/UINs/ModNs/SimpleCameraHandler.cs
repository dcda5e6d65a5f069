/*
 * Orbits a preview camera around a pivot. The yaw/pitch angles and the distance are the only
 * state: Update changes them from left-drag and the wheel, and Apply rebuilds the camera's
 * position and rotation from them every frame. Awake calls ResetCamera, so the camera starts at
 * the default pose.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 预览模型用的环绕相机：模型放在 Pivot 下，相机围绕 Pivot 转动（按住左键拖动）和缩放（滚轮），
    /// ResetCamera 回到初始角度和距离
    /// </summary>
    public class SimpleCameraHandler : MonoBehaviour
    {
        [SerializeField] private Transform pivot;
        [SerializeField] private Camera cam;
        [SerializeField] private Vector2 defaultAngles = new Vector2(30, 45);
        [SerializeField] private float defaultDistance = 5f;
        [SerializeField] private Vector2 distanceRange = new Vector2(1, 20);
        [SerializeField] private float rotateSpeed = 3f;
        [SerializeField] private float zoomSpeed = 1f;

        private Vector2 angles;
        private float distance;

        public Transform Pivot => pivot;

        private void Awake()
        {
            ResetCamera();
        }

        public void ResetCamera()
        {
            angles = defaultAngles;
            distance = defaultDistance;
            Apply();
        }

        private void Update()
        {
            if (Input.GetMouseButton(0))
            {
                angles.y += Input.GetAxis("Mouse X") * rotateSpeed;
                // Pitch is clamped to ±89 so the camera never reaches straight up or down, where
                // the view would flip.
                angles.x = Mathf.Clamp(angles.x - Input.GetAxis("Mouse Y") * rotateSpeed, -89, 89);
            }
            distance = Mathf.Clamp(distance - Input.mouseScrollDelta.y * zoomSpeed, distanceRange.x, distanceRange.y);
            Apply();
        }

        private void Apply()
        {
            if (!pivot || !cam)
            {
                return;
            }
            var rotation = Quaternion.Euler(angles.x, angles.y, 0);
            // Puts the camera distance units behind the pivot along its own forward, facing it.
            // For example, distance 5 with no rotation places it at the pivot minus (0,0,5).
            cam.transform.position = pivot.position - rotation * Vector3.forward * distance;
            cam.transform.rotation = rotation;
        }
    }
}
