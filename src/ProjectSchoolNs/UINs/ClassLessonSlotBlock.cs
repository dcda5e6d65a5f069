/*
 * Shows one lesson slot of a class. Cell i shows the slot's layer i, and only the cell whose layer
 * is the slot's ActiveLayer is visible. RefreshData binds a class and slot, and Refresh applies
 * the layers to the cells. A right click on any cell resets the active layer to its default and
 * refreshes. Null cells are skipped everywhere.
 */
using System;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 课表中的一节课：每个 LessonSlot.Layer 对应一个 LessonCell（按层序号索引），只显示当前生效的层。
    /// 右键清空当前层
    /// </summary>
    public class ClassLessonSlotBlock : MonoBehaviour
    {
        /// <summary>
        /// Sized to LessonSlot.MaxLayerCount, because the array index is the layer number passed to
        /// GetLayer.
        /// </summary>
        [SerializeField]
        private LessonCell[] cells = new LessonCell[LessonSlot.MaxLayerCount];

        /// <summary>
        /// 所在的一天（由 ClassLessonPlanBlock 在 Awake 中设置）
        /// </summary>
        [NonSerialized]
        public ClassLessonPlanBlock row;

        /// <summary>
        /// 鼠标悬停于此格的帧号与所悬停课程增益的类别（由 LessonBigCell 每帧写入）
        /// </summary>
        [NonSerialized]
        public int lastHoveredTime;
        [NonSerialized]
        public CategoryType[] hoveredBenefitOtherCourse;

        private Class curClass;
        private LessonSlot lessonSlot;

        public LessonCell[] Cells => cells;
        public LessonSlot LessonSlot => lessonSlot;
        public Class CurClass => curClass;

        private void Awake()
        {
            foreach (var cell in cells)
            {
                if (cell)
                {
                    // Hooked up once in Awake, so every cell's right click clears the active layer
                    // rather than that cell's own layer.
                    cell.OnRightClick = OnRightClickCharacterElement;
                }
            }
        }

        /// <summary>
        /// 绑定到班级的一节课；isNew 时各格播放出现动画
        /// </summary>
        public void RefreshData(Class curClass, LessonSlot lessonSlot, bool isNew)
        {
            this.curClass = curClass;
            this.lessonSlot = lessonSlot;
            Refresh();
            if (!isNew)
            {
                return;
            }
            // Only the visible cell plays the animation, since Refresh has just hidden the cells
            // for other layers.
            foreach (var cell in cells)
            {
                if (cell && cell.gameObject.activeSelf)
                {
                    cell.OnNew();
                }
            }
        }

        public void Refresh()
        {
            // Before any slot is bound there is nothing to show.
            if (lessonSlot == null)
            {
                return;
            }
            var activeLayer = lessonSlot.ActiveLayer;
            for (int i = 0; i < cells.Length; i++)
            {
                var cell = cells[i];
                if (!cell)
                {
                    continue;
                }
                var layer = lessonSlot.GetLayer(i);
                cell.gameObject.SetActive(layer == activeLayer);
                // Hidden cells are given their layer's data too.
                cell.SetData(layer);
            }
        }

        public void SetCellsRaycasts(bool enable)
        {
            foreach (var cell in cells)
            {
                if (cell && cell.CanvasGroup)
                {
                    // With blocksRaycasts off, pointer events pass through the cells to whatever
                    // lies beneath them.
                    cell.CanvasGroup.blocksRaycasts = enable;
                }
            }
        }

        /// <summary>
        /// 清空当前生效的层（晨会、社团课回到默认课程），然后刷新
        /// </summary>
        public void OnRightClickCharacterElement()
        {
            // An active layer that is not set has nothing to clear, so no refresh happens.
            if (lessonSlot == null || !lessonSlot.ActiveLayer.IsSet)
            {
                return;
            }
            lessonSlot.ActiveLayer.SetDefault(true, true, true);
            Refresh();
        }
    }
}
