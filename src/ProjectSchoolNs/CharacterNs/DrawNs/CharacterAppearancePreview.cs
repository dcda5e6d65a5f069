/*
 * Runs in edit and play mode. On each Update it copies the object's position and Y angle into its
 * drawer and draws the character, using unscaled or scaled delta time as configured. Rotating the
 * preview turns the transform around Y, and the next Update picks that up.
 */
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.DrawNs
{
    /// <summary>
    /// 外观预览脚本
    /// </summary>
    [ExecuteAlways]
    public class CharacterAppearancePreview : MonoBehaviour
    {
        /// <summary>
        /// 绘制器
        /// </summary>
        public CharacterAppearanceDrawer Drawer => drawer;

        /// <summary>
        /// 绘制器
        /// </summary>
        [SerializeField] private CharacterAppearanceDrawer drawer;

        /// <summary>
        /// 是否忽略时间缩放之影响
        /// </summary>
        [SerializeField] private bool ignoreTimeScale;

        [SerializeField] private bool editorDraw;

        private void Update()
        {
            drawer.UpdateTrans(transform.position, transform.eulerAngles.y);
            // With ignoreTimeScale set, the animation keeps advancing while Time.timeScale is 0.
            drawer.DrawCharacter(ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        /// <summary>
        /// 旋转角色
        /// </summary>
        public void RotateCharacterPreview(Vector2 offset)
        {
            this.transform.Rotate(0, offset.x, 0);
        }
    }
}
