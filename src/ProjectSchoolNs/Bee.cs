/*
 * Drives a game item that waits, chases a nearby character, strikes it and then disappears, as a
 * three-state machine on top of the clip player it extends. Each frame the base class first places
 * the item from the clip relative to startPoint. The state handler then picks the clip and, while
 * chasing, moves startPoint itself toward the target, so the item's motion comes from that anchor.
 * Effects fire once when a chase starts and once on contact.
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
using Zennerix.Map;
using ProjectSchoolNs.GameItemNs;



namespace ProjectSchoolNs
{
    public class Bee: TranferByAnimationClip
    {
        public enum State
        {
            Idle,
            follow,
            die,
        }
        
        public State state;

        /// <summary>
        /// Seconds between neighbourhood searches while idle; with 10, an idle bee looks for a
        /// character at most once every 10 seconds.
        /// </summary>
        public float FindEnemyCoolDown = 10;

        private float curFindEnemyCoolDown;

        public float FindDistance = 3;

        [GameItemAnimationSelecter] public long idleAnimation;

        public float followPosSpeed = 0.5f;

        public float followRotSpeed = 0.5f;

        public float followTime = 10;

        public float destoryTime = 5;

        public CharacterEntity target;
        
        private float currentStateTime;

        public CharacterEventEffect[] followEffect;
        
        public CharacterEventEffect[] AttackEffect;
        
        /// <summary>
        /// Scratch set shared by every Bee instance; it is cleared before each search so results
        /// never carry over between bees or frames.
        /// </summary>
        private static HashSet<CharacterEntity> list = new HashSet<CharacterEntity>();
        

        public override void OnVisable()
        {
            base.OnVisable();
            // A zero cooldown makes the first idle frame after becoming visible search at once.
            curFindEnemyCoolDown = 0;
        }
        
        public override void OnUpdate( float dt )
        {
            base.OnUpdate( dt );
            
            currentStateTime += dt;

            switch (state)
            {
                case State.Idle:
                    UpdateIdle(dt);
                    break;
                case State.follow:
                    UpdateFollow(dt);
                    break;
                case State.die:
                    UpdateDie(dt);
                    break;
                default:
                    break;
            }
                    
        }
        
        

        private void UpdateIdle(float dt)
        {
            if (list == null)
            {
                list = new HashSet<CharacterEntity>();
            }
            // The values given to currentAnimationID here and below (0 idle, 1 follow, 3 die)
            // index animationDataIdList; the setter reloads clip data only when the index changes.
            currentAnimationID = 0;

            curFindEnemyCoolDown -= dt;
            

            list.Clear();
            if (curFindEnemyCoolDown <= 0)
            {
                // The query box is sized from FindDistance; the loop below then keeps only
                // characters strictly closer than FindDistance in straight-line distance and takes
                // the first one found.
                Module<CharacterModule>.Instance.GetNearbyCharacter( item.GetPosition() ,new Vector3(FindDistance,1,FindDistance),list);
                
                if (list != null)
                {
                    foreach (var chars in list)
                    {
                        if (Vector3.Distance(chars.Position,item.GetPosition())<FindDistance)
                        {
                            target = chars;
                            state = State.follow;
                            currentStateTime = 0;
                            
                            // Anchoring startPoint at the current position and yaw, then
                            // detaching, puts the item on the base class's free branch, where its
                            // position is derived from startPoint.
                            startPoint = Matrix4x4.TRS(item.GetPosition(),Quaternion.Euler(0,item.rotationY,0),Vector3.one);
                            item.DeattchAll();
                            //施加行为
                            if (followEffect != null)
                            {
                                foreach (var effect in followEffect)
                                {
                                    effect.Invoke(target);
                                }             
                            }

                            break;
                        }
                    }
                }

                // The cooldown restarts whether or not a target was found.
                curFindEnemyCoolDown = FindEnemyCoolDown;
                
            }
            
        }


        private void UpdateFollow(float dt)
        {
            // Heading is measured from the anchor, not the rendered position; facing turns by
            // followRotSpeed*dt per frame, while the movement direction uses the full look
            // rotation, so the item travels straight at the target even while still turning.
            Quaternion lookQuat = Quaternion.LookRotation(target.GetPosition() - startPoint.GetPosition(), Vector3.up);
            Quaternion forwardQuat = Quaternion.Lerp(startPoint.rotation,lookQuat,followRotSpeed*dt);

            Vector3 direction = (lookQuat * Vector3.forward).normalized;
            // Lerp from p to p+direction by t equals p + direction*t for a unit direction, so the
            // anchor moves followPosSpeed units per second; with 0.5 and dt 0.02 it moves 0.01 per
            // frame.
            startPoint = Matrix4x4.TRS(Vector3.Lerp(startPoint.GetPosition(),startPoint.GetPosition()+direction,dt*followPosSpeed),forwardQuat,Vector3.one);

            currentAnimationID = 1;
            
            // Contact is checked with the rendered position within one unit of the target;
            // reaching it applies AttackEffect once and switches to dying.
            if(Vector3.Distance(item.GetPosition(),target.GetPosition())<1)
            {
                //施加行为
                if (AttackEffect != null)
                {
                    foreach (var effect in AttackEffect)
                    {
                        effect.Invoke(target);
                    }             
                }
                state = State.die;
                currentStateTime = 0;
                return;
            }

            // A chase that outlasts followTime seconds returns to idle, leaving the anchor where
            // the chase stopped.
            if (currentStateTime > followTime)
            {
                state = State.Idle;
                currentStateTime = 0;
            }
        }

        private void UpdateDie(float dt)
        {
            currentAnimationID = 3;
            if (currentStateTime >= destoryTime)
            {
                // Removal comes once destoryTime seconds have passed in the die state.
                Module<GameItemModule>.Instance.RemoveGameItem(item);
                currentStateTime = 0;
            }
        }
    }
}
