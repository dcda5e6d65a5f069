/*
 * Snaps positions to a pixel grid that is aligned with the main pixel camera's rotation, and
 * converts between world, screen and zoom-adjusted screen positions. All state is static. Start
 * records the screen size, sets a pixel to 1/32 of a unit, then calls Setdir, which needs
 * mainPixCamera to be assigned first. PixelPerfect depends on the matrices that Setdir builds.
 */
using Zennerix.pixCamera;

using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Zennerix
{
    public class PixelPerfactHelper : SingletonMonoBehaviour<PixelPerfactHelper>
    {
        public static Vector2Int ScreenSize;
        public static float PerPixSize;

        public static Matrix4x4 localMatrix;
        public static Matrix4x4 worldMatrix;
        public static PixelCamera mainPixCamera;


        void Start()
        {
            ScreenSize = new Vector2Int(Screen.width, Screen.height);
            // One pixel equals 0.03125 world units.
            PerPixSize = 1 / 32.0f;
            Setdir();
        }

        /// <summary>
        /// Rotates the point into camera-aligned axes, rounds each axis to a whole pixel, then
        /// rotates back. For example, 0.05 becomes 0.05/0.03125 = 1.6, rounds to 2, and gives
        /// 0.0625.
        /// </summary>
        public static Vector3 PixelPerfect(Vector3 input)
        {
            var a = localMatrix.MultiplyPoint(input);
            a = new Vector3(Mathf.Round(a.x / PerPixSize) * PerPixSize, Mathf.Round(a.y / PerPixSize) * PerPixSize, Mathf.Round(a.z / PerPixSize) * PerPixSize);
            return worldMatrix.MultiplyPoint(a);
        }

        /// <summary>
        /// These matrices hold rotation only and go stale if the camera turns, so this must be
        /// called again after any change to the camera's rotation.
        /// </summary>
        internal static void Setdir()
        {
            worldMatrix = Matrix4x4.TRS(Vector3.zero, mainPixCamera.cameraComponent.transform.rotation, Vector3.one);
            localMatrix = worldMatrix.inverse;
        }

        /// <summary>
        /// Scales a position about the screen centre by ShaderZoom. With zoom 2 and a width of
        /// 1000, x = 500 maps to 1000 − 500 = 500, so the centre stays fixed.
        /// </summary>
        public static Vector3 GetRealScreenPos(Vector3 pos)
        {
            var shaderZoom = mainPixCamera.cameraZoon.ShaderZoom;

            return new Vector3(pos.x * shaderZoom + (1 - shaderZoom) / 2 * Screen.width, pos.y * shaderZoom + (1 - shaderZoom) / 2 * Screen.height, pos.z);
        }

        /// <summary>
        /// Reverses that zoom about the centre. With zoom 2 and a width of 1000, screen x 500 maps
        /// to 250 + 250 = 500. Points with z below −0.5 are moved to (100000, 100000), far off
        /// screen. Without a camera the result is zero.
        /// </summary>
        public static Vector3 WorldPosToRealScreenPos(Vector3 pos)
        {
            if (mainPixCamera != null)
            {
                var shaderZoom = mainPixCamera.cameraZoon.RealshaderZoom;
                var worldpos = mainPixCamera.cameraComponent.WorldToScreenPoint(pos);
                var newpos = new Vector3(worldpos.x / shaderZoom - (Screen.width / shaderZoom - Screen.width) / 2, worldpos.y / shaderZoom - (Screen.height / shaderZoom - Screen.height) / 2, worldpos.z);
                if (newpos.z < -0.5f)
                {
                    newpos.y = 100000f;
                    newpos.x = 100000f;
                }
                newpos.z = 0;
                return newpos;
            }
            else
            {
                return new Vector3();
            }
        }
    }
}
