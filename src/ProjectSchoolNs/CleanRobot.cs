/*
 * Drives a cleaning robot item as a state machine run from OnUpdate. Find searches the grid around
 * its home for a cell below the cleanliness threshold, and clean moves there and raises that
 * cell's cleanliness. goHome returns to the home furniture, recharge refills power, and reset
 * waits out a cooldown after a failed move before heading home. Movement goes through MoveModule
 * quests, with the robot as its own I_Mover, so the module writes position and rotation back to
 * the item.
 */
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GPUInstanceNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Diagnostics;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class CleanRobot : GameItemBehaviour, IUpdatable, I_Mover
    {
        public float Speed = 1;
        public float maxPower = 100;
        /// <summary>
        /// Cells whose Cleanliness is at or above this value are skipped by the search.
        /// </summary>
        public float CleanlinessThreshold = 0.8f;
        public float defualtRange = 5;
        [NonSerialized]
        public float power = 100;
        public float rotateOffset = 90;
        public float rechargeSpeed;

        [NonSerialized]
        public FurnitureInstance home;

        public enum State
        {
            Find,
            clean,
            goHome,
            recharge,
            reset,
        }
        [NonSerialized]
        public State state;
        /// <summary>
        /// Seconds of TimeModule time between starting searches in Find; reset also waits this
        /// long.
        /// </summary>
        public float checkCoolDown = 0;
        [NonSerialized]
        public Vector3 target;
        [NonSerialized]
        public float lastCheckTime;
        public string Name => item.template.DebugNameI18n.Value;
        public Vector3 Position => item.GetPosition();
        /// <summary>
        /// SetRotation adds rotateOffset and this subtracts it, so with the default 90 the mover
        /// reads 0 when item.rotationY is 90.
        /// </summary>
        public float RotationY => item.rotationY - rotateOffset;
        /// <summary>
        /// Seconds of update time, counted in tempinltTime, that the robot waits before its state
        /// machine first runs.
        /// </summary>
        public float inltTime = 3;
        float tempinltTime;

        public override void Init(ProjectSchoolNs.GameItemInstance item)
        {
            this.item = item;
            // Starts fully charged, replacing the field's initial 100 with maxPower.
            power = maxPower;
        }

        public override void OnVisable()
        {
            base.OnVisable();
            Singleton<UpdatableManager>.Instance.Register(this);
        }
        public override void OnUnVisable()
        {
            base.OnUnVisable();
            Singleton<UpdatableManager>.Instance.Unregister(this);
        }

        float lastResetTime;
        public override void OnAttach(I_FollowableTarget target)
        {
            base.OnAttach(target);
            // Attaching to a furniture instance records it as home; other targets leave home
            // unchanged.
            if (target is FurnitureInstance furnitureInstance)
            {
                home = furnitureInstance;
            }
        }
        [NonSerialized]
        private PlaceFinderTools.PointSearchI3Enumerable.PointSearchI3Enumerator pointSearchI3Enumerator;
        public void OnUpdate(float dt)
        {
            if (Module<MapModule>.Instance == null)
            {
                // Without a map the robot stops receiving updates until something registers it
                // again.
                Singleton<UpdatableManager>.Instance.Unregister(this);
                return;
            }

            tempinltTime += dt;
            if (tempinltTime < inltTime)
            {
                return;
            }


            switch (state)
            {
                case State.Find:
                    FindDirty();
                    break;
                case State.clean:
                    UpdateClean(dt);
                    break;
                case State.goHome:
                    UpdateGoHome(dt);
                    break;
                case State.recharge:
                    UpdateRecharge(dt);
                    break;
                case State.reset:
                    UpdateReset(dt);
                    break;
            }
        }

        private void UpdateReset(float dt)
        {
            // The robot stays in reset until TimeModule.totalTime exceeds lastResetTime by more
            // than checkCoolDown.
            if (Module<TimeModule>.Instance.totalTime - lastResetTime > checkCoolDown)
            {
                state = State.goHome;
                // With no home the state remains goHome, and its update returns early on each
                // tick.
                if (this.home == null)
                {
                    return;
                }

                Module<MoveModule>.Instance.RegisterQuest(this, home.GetPosition(), this, CharacterBehaviour.DestinationType.Point,false,null);
            }
        }

        private void UpdateRecharge(float dt)
        {
            power += dt * rechargeSpeed;
            // Example: from 0 power with rechargeSpeed 20 and maxPower 100, the robot returns to
            // Find after five seconds; a rechargeSpeed of 0 keeps it here.
            if (power >= maxPower)
            {
                state = State.Find;
            }
        }

        private void UpdateGoHome(float dt)
        {
            if (this.home == null || !UpdateMove(dt))
            {
                return;
            }
            state = State.recharge;
            // The robot is attached back to home, with hold style 0, only on arrival.
            item.AttchFurnitureByHoldStyleID(home, 0);
        }

        /// <summary>
        /// Returns true only when the quest succeeds; failed, timeout and characterNotFound end the
        /// quest and switch to reset, while moving and rotating keep it running.
        /// </summary>
        private bool UpdateMove(float dt)
        {
            var res = Module<MoveModule>.Instance.MoveTick(this, this.Speed, dt, this);
            switch (res)
            {
                case MoveQuestState.succeed:
                    EndMove(true);
                    return true;
                case MoveQuestState.failed:
                    EndMove(false);
                    break;
                case MoveQuestState.timeout:
                    EndMove(false);
                    break;
                case MoveQuestState.characterNotFound:
                    EndMove(false);
                    break;
                case MoveQuestState.moving:
                    break;
                case MoveQuestState.rotating:
                    break;
            }
            return false;
        }

        private void EndMove(bool success)
        {
            // The quest is removed on both outcomes; on success the caller chooses the next state.
            Module<MoveModule>.Instance.RemoveQuest(this);
            if (!success)
            {
                state = State.reset;
            }
        }

        private void UpdateClean(float dt)
        {
            if (UpdateMove(dt))
            {
                Module<MapModule>.Instance.CleanlinessSubModule.ModifyCleanliness(TiledMapTransfrom.WorldPosToGridPosToVector3Int(target), 1, false);
                state = State.Find;
            }
            // Power drains one unit per second of cleaning, including time spent travelling to the
            // cell.
            power -= dt;
            if (power <= 0)
            {
                state = State.goHome;
                // EndMove(false) overwrites the goHome just set with reset, so the robot waits in
                // reset before its goHome step.
                EndMove(false);
                if (home != null)
                {
                    Module<MoveModule>.Instance.RegisterQuest(this, home.GetPosition(), this, CharacterBehaviour.DestinationType.Point);
                }
            }
        }

        /// <summary>
        /// Shared by all robots: the stopwatch is reset only on the first search of each frame, so
        /// the 1 ms budget below covers every robot's searching in that frame.
        /// </summary>
        static Stopwatch checkStopwatch = new Stopwatch();
        static int checkFrameCount = 0;
        private void FindDirty()
        {
            if (pointSearchI3Enumerator.IsValid)
            {
                if (checkFrameCount != Time.frameCount)
                {
                    checkFrameCount = Time.frameCount;
                    checkStopwatch.Reset();
                }
                checkStopwatch.Start();
                bool succeedFind = false;
                while (true)
                {
                    if (!pointSearchI3Enumerator.MoveNext())
                    {
                        pointSearchI3Enumerator = default;
                        break;
                    }
                    var point = pointSearchI3Enumerator.Current;

                    if (!Module<MapModule>.Instance.CheckPointInMap(point))
                    {
                        // Rejected points check the budget; past 1 ms the loop exits with the
                        // enumerator still valid, and the next update resumes the search where it
                        // stopped.
                        if (checkStopwatch.ElapsedMilliseconds > 1)
                            break;
                        continue;
                    }

                    if (Module<MapModule>.Instance.GetBlockUnsafe(point).Cleanliness >= CleanlinessThreshold)
                    {
                        if (checkStopwatch.ElapsedMilliseconds > 1)
                            break;
                        continue;
                    }
                    var worldPos = TiledMapTransfrom.GridPosToworldPos(point);
                    // A dirty cell is taken only if a move quest to it can be registered;
                    // otherwise the search moves on.
                    if (!Module<MoveModule>.Instance.TryRegisterQuest(this, worldPos, this, CharacterBehaviour.DestinationType.Point, null, -1f, FindPathStrategyMask.Forward))
                    {
                        if (checkStopwatch.ElapsedMilliseconds > 1)
                            break;
                        continue;
                    }

                    target = worldPos;
                    state = State.clean;
                    item.DeattchAll();
                    succeedFind = true;
                    break;
                }
                checkStopwatch.Stop();
                if (succeedFind)
                {
                    pointSearchI3Enumerator = default;
                    return;
                }
                // The enumerator ran out of points without finding a target, so the robot heads
                // home.
                if(!pointSearchI3Enumerator.IsValid)
                {
                    state = State.goHome;
                    return;
                }

            }else if (Module<TimeModule>.Instance.totalTime - lastCheckTime >= checkCoolDown)
            {
                int3 center;
                var range = defualtRange;
                if (home != null)
                {
                    center = new int3(home.pos.x, home.pos.y, home.pos.z);
                    // A home's overrideServiceRange replaces defualtRange as the search radius.
                    range = home.furniture.overrideServiceRange;
                }
                else
                {
                    center = TiledMapTransfrom.WorldPosToGridPosToInt3(item.position);
                }

                
                // This update only builds the enumerator; the points are scanned from the next
                // Find update on.
                pointSearchI3Enumerator = new PlaceFinderTools.PointSearchI3Enumerable.PointSearchI3Enumerator(center, (int)range);

                lastCheckTime = Module<TimeModule>.Instance.totalTime;
            }
        }

        public override void OnDestory()
        {
            Singleton<UpdatableManager>.Instance.Unregister(this);
        }


        public float GetRunSpeed()
        {
            return Speed;
        }

        public float GetWalkSpeed()
        {
            return Speed;
        }

        public void SetPosition(Vector3 pos)
        {
            item.position = pos;
        }

        public void SetRotation(float Rot)
        {
            item.rotationY = Rot + rotateOffset;
        }
    }

}
