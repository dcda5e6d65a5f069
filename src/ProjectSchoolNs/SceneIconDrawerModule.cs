using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 场景图标的绘制数据：每帧由 SceneIconModule 交来可见的图标组，各组按相机朝向展开成绘制元素。
    /// 有锁（如开场界面、考试演出）时本帧不收集，场景图标全部隐藏
    /// </summary>
    public class SceneIconDrawerModule : Module<SceneIconDrawerModule>
    {
        /// <summary>
        /// 一个图标面片：transform 的 xyz 为世界位置、w 为大小；data 为图集中的区域；time 的 x 为动画时间偏移
        /// </summary>
        public struct SceneIconDrawElement
        {
            public Vector4 transform;
            public Vector4 data;
            public Vector4 color;
            public Vector3 time;
            public SceneIconLayer layer;
        }

        private readonly HashSet<object> drawerLockers = new HashSet<object>();
        private readonly List<SceneIconDrawElement> drawElements = new List<SceneIconDrawElement>();

        /// <summary>
        /// 本帧要绘制的元素
        /// </summary>
        public IReadOnlyList<SceneIconDrawElement> DrawElements => drawElements;

        public bool IsLocked => drawerLockers.Count > 0;

        public void AddDrawerLocker(object locker)
        {
            drawerLockers.Add(locker);
            drawElements.Clear();
        }

        public void RemoveDrawerLocker(object locker)
        {
            drawerLockers.Remove(locker);
        }

        /// <summary>
        /// groups 中只有前 count 个有效。图标偏移按相机旋转转到世界方向，使图标始终面向相机
        /// </summary>
        public void AddDrawElementGroup(SceneIconElementGroupBase[] groups, int count)
        {
            drawElements.Clear();
            if (IsLocked)
            {
                return;
            }
            var camera = Module<CameraModule>.Instance?.MainControl?.Camera;
            Matrix4x4 localToWorld = camera ? Matrix4x4.Rotate(camera.transform.rotation) : Matrix4x4.identity;
            for (int i = 0; i < count; i++)
            {
                groups[i].AddDrawData(localToWorld, 1f, drawElements);
            }
        }
    }
}
