/*
 * Counts how many times characters interact with furniture of one chosen type through one chosen
 * kind of interactive slot, and advances the condition by one per matching interaction. OnStart
 * sets the target from NeedCount and subscribes to the map furniture sub-module's interaction
 * event. OnEnd removes that handler, so interactions are only counted while the condition is
 * active.
 */
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_FurnitureUseCount : ConditionNode
    {
        public FurnitureTypeSelector furnirtue;

        public InteractiveSlotSelector slotType;
        
        public int NeedCount = 1;
        protected override string OnGetMissionText()
        {
            var typeText = furnirtue.furnitureTypeBlock.GetText();
            return FrameworkNs.Framework.I18nMgr.GetFormartText("任务项：使用人次", "{0}使用人次{1}", typeText, FormartProgress(CurrentValue, TargetValue));
        }

        protected override void OnStart()
        {
            base.OnStart();
            TargetValue = NeedCount;
            FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule.OnCharacterInteractiveFurniture += OnCharacterInteractiveFurniture;
        }
        
        protected override void OnEnd()
        {
            base.OnEnd();
            FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule.OnCharacterInteractiveFurniture -= OnCharacterInteractiveFurniture;
        }

        private void OnCharacterInteractiveFurniture(FurnitureInstance currentFurniture, InteractiveSlot slot)
        {
            // Both checks must pass: an interaction with the right furniture through a different
            // slot type is not counted.
            if (currentFurniture.PlaceableBase.FurnitureType == furnirtue && slot.Type == slotType)
            {
                this.IncrementAndCheck();
            }
        }

    }
}
