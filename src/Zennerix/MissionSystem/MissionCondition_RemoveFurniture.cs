/*
 * Two mission conditions that track furniture removal. The first snapshots the count of a
 * furniture type at start, saves that snapshot with the node state, and derives progress as the
 * drop from it on each removal event. Its trace cycles the camera and the selection through
 * matching furniture. The second counts removal events one at a time, matching by furniture type
 * or by template id, against a target that can come from an input port.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class MissionCondition_RemoveFurniture : ConditionNode
    {
        /// <summary>
        /// Type count taken in OnStart; progress is measured against this baseline rather than
        /// against absolute counts.
        /// </summary>
        int startCount;

        public FurnitureTypeSelector FurnitureType;
        public int needCount;

        public override bool ShowProgressText => true;

        protected override string OnGetMissionText()
        {
            string text = FurnitureType.furnitureTypeBlock.GetText();
            return Framework.I18nMgr.GetFormartText("拆除X个家具", "拆除{0}个{1}",
                TargetValue,text);
        }
        /// <summary>
        /// Cursor into the filtered furniture list; it advances on every trace call, so repeated
        /// traces step through the matches.
        /// </summary>
        int Index;
        protected override void OnTrace()
        {
            using (CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var list))
            {
                Module<MapModule>.Instance.MapFurnitureSubModule.
                    GetFurnitureTypeList(FurnitureType, list);


                // Iterates backwards so that removing an entry does not shift the indices still to
                // be visited; only furniture whose position passes CheckPointIsHold stays.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (!Module<MapModule>.Instance.
                        MaplandSubModule.CheckPointIsHold(list[i].pos))
                    {
                        list.Remove(list[i]);
                    }
                }
                // Index is incremented before use, so with three matches successive traces visit
                // 1, 2, 0, 1. With one or no matches Index falls back to 0.
                Index++;
                if(Index >= list.Count)
                {
                    Index = 0;
                }
                if (list.Count > 0)
                {
                    list[Index].Focus(0.1f);

                    Module<MapModule>.Instance.MapSelecterSubModule.
                    SelectObject(list[Index]);
                }
            }
        }
        protected override void OnStart()
        {
            base.OnStart();


            TargetValue = needCount;

            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemove += CheckCondition;

            startCount = Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeCount(FurnitureType);

        }

        protected override void OnEnd()
        {
            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemove -= CheckCondition;
            base.OnEnd();
        }
        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            // Progress is the drop from the baseline: a start count of 5 and a current count of 3
            // give CurrentValue 2. Furniture of that type added after the start lowers the figure.
            CurrentValue = startCount - Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeCount(FurnitureType);
        }

        // The baseline is saved, so removals before a load still count after it.
        protected override void OnWriteToStateData()
        {
            base.OnWriteToStateData();
            NodeStateData.SetValue("startCount", startCount);
        }

        protected override void OnReadFromStateData()
        {
            base.OnReadFromStateData();
            startCount = NodeStateData.GetValue("startCount", startCount);
        }
    }


    public class MissionCondition_RemoveFurnitureV2 :
    ConditionNode
    {
        [SerializeField]
        private bool useType;
        [SerializeField]
        private FurnitureTypeSelectorV2 furnitureType;
        [SerializeField]
        [FurnitureSelector]
        private long furnitureId;

        public float removeCount;
        protected override string OnGetMissionText()
        {
            if (useType)
            {
                return Framework.I18nMgr.GetFormartText("拆除X个家具", "拆除{0}个{1}",
                       TargetValue, furnitureType.furnitureTypeBlock.GetText());
            }
            else
            {
                if (Module<MapModule>.Instance.
                    MapFurnitureSubModule.TryGetFurnitureTemplate(furnitureId, out var temp))
                {
                    return Framework.I18nMgr.GetFormartText("拆除X个家具", "拆除{0}个{1}",
                        TargetValue, temp.GetFurnitureName());
                }
                // Returned when no template is found for furnitureId.
                return "";
            }

        }
        protected override void OnStart()
        {
            base.OnStart();
            // A connected removeCount port overrides the field; the float is truncated to int, so
            // 2.9 gives a target of 2.
            TargetValue = (int)GetInputValue("removeCount", removeCount);

            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemoveV2 += OnRemoveFurniture;
        }
        protected override void OnEnd()
        {
            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemoveV2 -= OnRemoveFurniture;
            base.OnEnd();
        }

        void OnRemoveFurniture(FurnitureInstance furnitureInstance)
        {
            if (furnitureInstance != null)
            {
                // useType picks the match rule: furniture type equality, or template id equal to
                // furnitureId. Each match adds one through IncrementAndCheck.
                if (useType ? furnitureInstance.PlaceableBase.FurnitureType == furnitureType
                    : furnitureInstance.TempleteId == furnitureId)
                {
                    IncrementAndCheck();
                }
            }
        }
    }
}
