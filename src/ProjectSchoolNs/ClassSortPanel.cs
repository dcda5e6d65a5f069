/*
 * Lets the player reorder or delete the classes of three grade levels. RefreshGrid rebuilds a
 * level's agent list from the organization module and adds empty placeholders for skipped numbers.
 * MoveUp, MoveDown and DeleteClass edit the list, then ResetIndex renumbers it from 1 into each
 * class's InstanceNumber, so the next RefreshGrid rebuilds that order. OpenPanel creates the
 * lists, so it must run before any move or delete.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ClassSortPanel : UIPanelBase
    {
        public static ClassSortPanel instance;
        public ClassVerticalView[] GrideView;

        /// <summary>
        /// One list per grid level 0 to 2; position p holds the entry numbered p + 1.
        /// </summary>
        public List<ClassSortAgent>[] grideList;
        public ClassSortCell cell;
        /// <summary>
        /// Level (x) and 0-based position (y) of the last moved entry, which RefreshGrid flags; its
        /// default (0,0) flags the first entry of level 0.
        /// </summary>
        public Vector2Int LastSortClass;

        protected override void Awake()
        {
            base.Awake();
            instance = this;
        }
        public override void OpenPanel()
        {

            base.OpenPanel();
            grideList = new List<ClassSortAgent>[3] { new List<ClassSortAgent>(), new List<ClassSortAgent>(), new List<ClassSortAgent>() };
            UpdateArchiveList();
        }

        public void MoveUp(ClassSortAgent data)
        {
            var gridLevel = data.gridLevel;
            // index is 1-based, so index 3 (position 2) is reinserted at position 1, and the first
            // entry stays where it is. raw is read before ResetIndex overwrites index.
            if (data.index > 1)
            {
                grideList[gridLevel].Remove(data);
                grideList[gridLevel].Insert(data.index - 2, data);
                int raw = data.index - 2;
                ResetIndex(gridLevel);
                LastSortClass = new Vector2Int(gridLevel, raw);
                RefreshGrid(gridLevel);
            }
        }
        public void MoveDown(ClassSortAgent data)
        {
            var gridLevel = data.gridLevel;
            // The last entry has index equal to Count and stays. After Remove, Insert at index
            // lands one slot later: index 2 (position 1) goes to position 2.
            if (data.index < grideList[gridLevel].Count)
            {
                grideList[gridLevel].Remove(data);
                grideList[gridLevel].Insert(data.index, data);
                int raw = data.index;
                ResetIndex(gridLevel);
                LastSortClass = new Vector2Int(gridLevel, raw);
                RefreshGrid(gridLevel);
            }
        }
        void ResetIndex(int gride)
        {
            int index = 1;
            foreach (var item in grideList[gride])
            {
                item.index = index;
                // Real classes take the new index as InstanceNumber, so removing a placeholder
                // closes the gap: A(1), empty(2), B(3) becomes A(1), B(2).
                if (item.curclass != null)
                {
                    item.curclass.InstanceNumber = (ulong)index;
                    item.curclass.RefreshInstanceName();
                }
                index++;
            }
        }
        void UpdateArchiveList()
        {
            RefreshGrid(0);
            RefreshGrid(1);
            RefreshGrid(2);
        }

        public void DeleteClass(ClassSortAgent data)
        {
            if (data.curclass != null)
            {
                // Real classes are deleted only when they have a map facility and building may
                // start; the list changes in the callback.
                if (data.curclass.MapFacility == null) return;
                if (!GlobalToolsModule.organizationMover.CheckCanStartBuild()) return;
                var gride = data.gridLevel;
                GlobalToolsModule.mapObjectDeleter.DeleteOrganization(data.curclass, false, () =>
                {
                    if (data.curclass.MapFacility.IsDestroy)
                    {
                        if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
                        {
                            UI_BuildMode_OrganizationModePanel.instance.ApplyDelete();
                            grideList[gride].Remove(data);

                            ResetIndex(gride);
                            RefreshGrid(gride);
                        }
                    }
                    // Runs even when the facility was not destroyed, rebuilding the level from the
                    // module.
                    ResetIndex(gride);
                    RefreshGrid(gride);
                });
            }
            else
            {
                var gride = data.gridLevel;
                grideList[gride].Remove(data);
                ResetIndex(gride);
                RefreshGrid(gride);
            }
        }

        void RefreshGrid(int gridIndex)
        {


            grideList[gridIndex].Clear();
            // Grades are 1-based, hence gridIndex + 1. In InstanceNumber order, each skipped
            // number gets a placeholder: numbers 1 and 4 give class 1, empty 2, empty 3, class 4.
            if (Module<OrganizationModule>.Instance.ClassSubModule.TryGetGradeClasses(gridIndex + 1, out var classes))
            {
                bool showMove = false;
                ulong lastOrder = 0;
                foreach (var item in classes.OrderBy(t => t.InstanceNumber))
                {


                    if (item.InstanceNumber - lastOrder > 1)
                    {
                        for (ulong i = lastOrder + 1; i < item.InstanceNumber; i++)
                        {
                            // Once set, showMove stays true for the rest of this gap.
                            if (gridIndex == LastSortClass.x && (int)i - 1 == LastSortClass.y)
                            {
                                showMove = true;
                            }
                            grideList[gridIndex].Add(new ClassSortAgent(null, (int)i, gridIndex, showMove));
                        }
                    }
                    showMove = false;
                    // Without a gap, lastOrder equals this entry's 0-based position.
                    if (gridIndex == LastSortClass.x && (int)lastOrder == LastSortClass.y)
                    {
                        showMove = true;
                    }
                    grideList[gridIndex].Add(new ClassSortAgent(item, (int)item.InstanceNumber, gridIndex, showMove));
                    lastOrder = item.InstanceNumber;
                }
            }
            GrideView[gridIndex].ListViewContext.ClearSelect();
            GrideView[gridIndex].SetCellComponentPrefab(cell);
            GrideView[gridIndex].UpdateContents(grideList[gridIndex]);
        }

        /// <summary>
        /// 数据中介
        /// </summary>
        public class ClassSortAgent
        {
            /// <summary>
            /// 0-based; the grade is gridLevel + 1.
            /// </summary>
            public int gridLevel;
            public bool isModify;
            public int index;

            /// <summary>
            /// Null for a placeholder filling a skipped number.
            /// </summary>
            public Class curclass;

            public ClassSortAgent(Class curclass, int index, int gridLevel, bool isModify)
            {
                this.curclass = curclass;
                this.index = index;
                this.gridLevel = gridLevel;
                this.isModify = isModify;
            }
        }


    }
}
