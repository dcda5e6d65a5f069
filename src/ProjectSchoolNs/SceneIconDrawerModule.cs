using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 场景图标的绘制数据：每帧由 SceneIconModule 交来可见的图标组。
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

        private readonly LogicLock drawerLocker = new LogicLock();

        /// <summary>
        /// 本帧要绘制的图标组，只有前 GroupCount 个有效；绘制时各组按相机朝向展开成绘制元素
        /// </summary>
        public SceneIconElementGroupBase[] Groups { get; private set; }

        public int GroupCount { get; private set; }

        public bool IsLocked => drawerLocker.IsLocked;

        public void AddDrawerLocker(object locker)
        {
            drawerLocker.Lock(locker);
            GroupCount = 0;
        }

        public void RemoveDrawerLocker(object locker)
        {
            drawerLocker.Unlock(locker);
        }

        /// <summary>
        /// groups 中只有前 count 个有效
        /// </summary>
        public void AddDrawElementGroup(SceneIconElementGroupBase[] groups, int count)
        {
            Groups = groups;
            GroupCount = IsLocked ? 0 : count;
        }
    }
}
