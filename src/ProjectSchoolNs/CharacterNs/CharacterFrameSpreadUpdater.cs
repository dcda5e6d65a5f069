/*
 * Runs per-character satisfaction and custom-property updates spread over frames, visiting a
 * limited number of list entries per pass. A running clock lets each character receive the full
 * time elapsed since its own last visit, not just one frame's delta.
 */
using FrameworkNs.UtilitiesNs;
using System.Collections.Generic;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色自定义函数帧同步
    /// </summary>
    public class CharacterFrameSpreadUpdater : FrameSpreadUpdater<Zennerix.CharacterSystem.CharacterEntity>
    {
        /// <summary>
        /// Running total of all deltaTime values passed to Update.
        /// </summary>
        private float time;
        public CharacterFrameSpreadUpdater(IReadOnlyList<Zennerix.CharacterSystem.CharacterEntity> listToUpdate) : base(listToUpdate, null) { }
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            time += deltaTime;
        }
        protected override int UpdateElements(float deltaTime)
        {
            var ret = 0;
            // Stops after elementsPerUpdate characters were actually updated or the list end is
            // reached. Skipped characters still advance currentIndex.
            while (ret < elementsPerUpdate && currentIndex < listToUpdate.Count)
            {
                var item = listToUpdate[currentIndex++];
                var lastTime = item.LastUpdateTime;
                //更新数据
                item.LastUpdateTime = time;
                if (!item.IsSleep && item.IsAttendance && item.IsGoOut)
                {
                    float dt;
                    // Zero or negative means no earlier visit, so one frame's delta is used.
                    // Otherwise, e.g. time 10 and lastTime 7 gives dt 3.
                    if (lastTime <= 0) dt = deltaTime;
                    else
                    {
                        dt = time - lastTime;
                    }
                    item.UpdateSatisfactionModifier(dt);
                    item.UpdateCharacterCustomProperty(dt);
                    ret++;
                }
            }
            return ret;
        }
    }
}
