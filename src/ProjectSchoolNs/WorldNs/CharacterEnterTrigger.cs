/*
 * Watches for characters near a furniture piece. When one comes within TriggerRange, it fires
 * TriggerEvent, gives that character a behaviour group with its memory links, and can queue
 * deletion of the furniture after destoryDely. Update checks the cool-down, gathers nearby
 * characters from the character module into a pooled set, and stops at the first hit.
 */
using System;
using Zennerix;
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class CharacterEnterTrigger : FurnitureBehaviour
    {
        public int checkRange = 1;
        public float TriggerRange;
        public EventGroup TriggerEvent;
        public float CoolDown;
        public bool DistoryOnTrigger;
        public CharacterBehaviour.CharacterBehaviourGroupV2 AddBehaviour;
        public CharacterBehaviour.MemoryLink[] Link;
        public float destoryDely;
        [NonSerialized] public bool isDestory;

        [NonSerialized] public float curCoolDown;

        void Update()
        {
            if (isDestory)
            {
                return;
            }

            // The cool-down counts down in game time, so it follows the game clock, and no search
            // runs while it is positive.
            if (curCoolDown > 0)
            {
                curCoolDown -= Module<TimeModule>.Instance.GameDeltaTime;
                return;
            }

            var characters = FrameworkNs.PoolNs.CollectionPool.GetHashSet<CharacterEntity>();
            Module<CharacterModule>.Instance.GetNearbyCharacter(this.transform.position,
                new Vector3Int(checkRange, 0, checkRange), characters);
            foreach (var character in characters)
            {
                if (Vector3.Distance(character.Position, transform.position) < TriggerRange)
                {
                    TriggerEvent?.Invoke();
                    curCoolDown = CoolDown;
                    character.AddBehaviourGroup(AddBehaviour, Link);
                    if (DistoryOnTrigger)
                    {
                        SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(destoryDely, false, () =>
                        {
                            Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(CurrentFurniture);
                        });
                    }

                    // This is set on every trigger, not only when DistoryOnTrigger is on, so
                    // Update returns at once from then on.
                    isDestory = true;
                    break;
                }
            }

            FrameworkNs.PoolNs.CollectionPool.Recycle(characters);
        }
    }
}
