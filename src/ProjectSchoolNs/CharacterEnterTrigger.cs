/*
 * Makes a furniture-attached item fire a set of effects on characters standing close to its
 * furniture and restart a trigger animation each time, then wait a cooldown before firing again.
 * The clip player it extends is frozen at speed 0 from Init and only advances while the item is
 * visible and attached to furniture.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine.Jobs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 角色进入时会播放动画并发动某些效果的建筑
    /// </summary>
    public class CharacterEnterTrigger: TranferByAnimationClip
    {
        public CharacterEventEffect[] effects;

        public float coolDown = 10;

        public float triggerDistance = 1;

        public bool isAOE = true;
        
        
        private float curcoolDown = 0;
        

        public int triggerAnimationState;
        public float delayTime;
        
        public override void Init(GameItemInstance item)
        {
            base.Init(item);
            // delayTime is the wait before the first trigger; it is restored on Init, on becoming
            // visible and on attaching to furniture.
            curcoolDown = delayTime;
            speed = 0;
            currentClipTime = 0;
            
        }

        public override void OnVisable()
        {
            base.OnVisable();
            curcoolDown = delayTime;
        }

        public override void OnAttach(I_FollowableTarget taget)
        {
            base.OnAttach(taget);
            
            if (item.AttachedFurniture)
            {
                curcoolDown = delayTime;
            }
        }

        /// <summary>
        /// Scratch set shared by every instance, cleared before each search.
        /// </summary>
        private static HashSet<CharacterEntity> list;

        public override void OnUpdate(float dt)
        {
            if (item.isVisable && item.TryGetAttachFurniture(out var furnitureInstance))
            {
                if (list == null)
                {
                    list = new HashSet<CharacterEntity>();
                }

                list.Clear();

                // The base clip update runs only inside this check, so the animation pauses while
                // the item is hidden or unattached.
                base.OnUpdate(dt);
                if (item.IsDestroy)
                {
                    return;
                }
            
                curcoolDown -= dt;

                if (curcoolDown > 0)
                {
                    return;
                }
                
                Module<CharacterModule>.Instance.GetNearbyCharacter(furnitureInstance.GetPosition(), Vector3.one, list);

                foreach (var chars in list)
                {
                    // The query box is one unit around the furniture; characters must also be
                    // closer than triggerDistance.
                    if (Vector3.Distance(chars.Position, furnitureInstance.GetPosition()) >= triggerDistance)
                        continue;

                    // Each effect is invoked on the character, the clip restarts in
                    // triggerAnimationState at speed 1, and the cooldown starts over.
                    foreach (var effect in effects)
                    {
                        effect.Invoke(chars);
                        curcoolDown = coolDown;
                        currentState = triggerAnimationState;
                        LoopCount = 0;
                        currentTime = 0;
                        speed = 1;
                        currentClipTime = 0;
                        enablePlay = true;
                    }

                    // Without AOE only the first qualifying character is affected; with it, every
                    // character within range.
                    if (isAOE == false)
                    {
                        return;
                    }
                }
            }
        }
    }
}
