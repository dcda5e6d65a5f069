/*
 * Base class for effects that a placed object triggers on a target. Invoke applies two gates
 * before calling the subclass's Excuate. First, when globalParameter is set, the global variable
 * must equal isTrue. Second, a random roll must not exceed actionFrequency, which is raised for
 * statue furniture.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;

namespace Zennerix.Map.Object
{
    [I18nText(true)]
    public abstract class PlaceableEventBase
    {
        public float actionFrequency;
        public string globalParameter;
        public bool isTrue;

        public abstract void Excuate(I_FollowableTarget target);

        public void Invoke(I_FollowableTarget target)
        {
            if (!string.IsNullOrEmpty(globalParameter) && isTrue != FrameworkNs.Module<GlobalVariableModule>.Instance.SVC.GetValue(globalParameter, false))
            {
                return;
            }

            float frequency = actionFrequency;
            if (target is FurnitureInstance furnitureInstance && furnitureInstance.furniture.FurnitureType.FurnitureTypeID == FrameworkNs.Module<FestivalModule>.Instance.config.statueTypeID)
            {
                frequency += FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule.extraStatueAttraction.Value;
            }

            // For example, a frequency of 0.3 plus a statue bonus of 0.2 fires when the roll is at
            // most 0.5. A frequency of 1 or more always fires.
            if (UnityEngine.Random.Range(0f, 1f) > frequency)
            {
                return;
            }

            Excuate(target);
        }
    }
}
