/*
 * Moves a basketball item in a straight line from where it is to a target point, adding height
 * from a supplied curve, a free-fall blend or a bounce curve. SetTarget starts a flight by setting
 * progress to 0. OnUpdate, which runs through the UpdatableManager registration made in Init, then
 * raises progress toward 1. SetTargetDelay stores a target and a wait, so a throw leaves the hand
 * only when the animation reaches its effect time. OnAttach clears that stored target along with
 * the pass bookkeeping. While a character holds the ball it does not move on its own, and a
 * resting ball more than 0.5 units off the nav mesh is sent back onto it.
 */
using FrameworkNs;
using UnityEngine;
using UnityExtensions.Tween;
using Zennerix.GameItemSystem;

namespace ProjectSchoolNs.ClubNs.BasketballNs
{
    public class BallItem : GameItemBehaviour, IUpdatable
    {
        /// <summary>
        /// Start point of the current flight, taken from the item's position when SetTarget runs.
        /// </summary>
        Vector3 start;
        Vector3 target;
        /// <summary>
        /// Length of the flight from its start to its target; progress grows in inverse proportion
        /// to it.
        /// </summary>
        float distance;
        /// <summary>
        /// Fraction of the flight done, from 0 to 1; at 1 the ball is at rest, which is what
        /// canChase reports.
        /// </summary>
        float progress;
        /// <summary>
        /// Travel speed in units per second: with distance 5, speed 10 and dt 0.1, progress grows
        /// by 0.2 per frame, so the flight takes 5 frames.
        /// </summary>
        public float speed;
        /// <summary>
        /// Sampled at Clamp01(progress * distance), so the bounce covers only the first unit
        /// travelled: with distance 5, the sample reaches 1 when progress is 0.2.
        /// </summary>
        public Interpolator BunceCurve;
        public bool freeFall;
        AnimationCurve yCurve;
        public float bunceMul = 1;
        [System.NonSerialized] public bool useUnscaledTime;
        bool allowUnscaleTime;
        [System.NonSerialized] public BasketballTeam team;
        [System.NonSerialized] public BasketballPlayer receiver;
        public bool canChase=> progress >= 1;
        /// <summary>
        /// A pass in flight names a receiver, so the ball can be caught before it lands; a ball
        /// that already has a holder can never be taken this way.
        /// </summary>
        public bool canHold => item.attachCharacter == null && (canChase || canReceive);
        public bool canReceive => receiver != null;
        /// <summary>
        /// Fires only when a flight that has a y curve finishes, and is cleared right after, so
        /// each subscription runs at most once.
        /// </summary>
        public event System.Action onReachTarget;
        public override void Init(GameItemInstance item)
        {
            base.Init(item);
            Singleton<UpdatableManager>.Instance.Register(this);
            // The ball starts at rest, so OnUpdate does not lerp between start and target points
            // that were never set.
            progress = 1;
        }

        Vector3 bufferedPos;
        AnimationCurve bufferedCurve;
        float waitTime;
        /// <summary>
        /// Does not move the ball. OnUpdate counts waitTime down, then detaches the holder and
        /// calls SetTarget with nav mesh sampling skipped, so an exact point such as a basket is
        /// kept.
        /// </summary>
        public void SetTargetDelay(Vector3 pos, BasketballGameConfig.StateConfig state)
        {
            bufferedPos = pos;
            bufferedCurve = state.ballYCurve;
            waitTime = state.GetEffectStartTime();
        }

        public void SetTarget(Vector3 Pos, AnimationCurve curve = null,bool dontsamplePosition=false, bool allowUnscaleTime=false)
        {
            // Either the argument or the useUnscaledTime field turns on the unscaled-time fallback
            // for this flight.
            this.allowUnscaleTime = allowUnscaleTime || useUnscaledTime;
            start = item.GetPosition();
            target = Pos;
            // Unless sampling is skipped, the target becomes the nearest nav mesh point within 10
            // units, written through the out parameter.
            if(!dontsamplePosition)Module<WorldNs.MapModule>.Instance.NavMeshSubModule.SamplePosition(Pos, out target, 10);
            distance = Vector3.Distance(item.position, target);
            progress = 0;
            yCurve = curve;
        }

        public override void OnDestory()
        {
            Singleton<UpdatableManager>.Instance.Unregister(this);
        }

        /// <summary>
        /// When the ball becomes visible more than 0.5 units from its nav mesh sample, it rolls
        /// back onto the mesh.
        /// </summary>
        public override void OnVisable()
        {
            if (Module<WorldNs.MapModule>.Instance.NavMeshSubModule.SamplePosition(item.position, out var sample, 10))
            {
                if (Vector3.Distance(sample, item.position) > 0.5f)
                {
                    SetTarget(sample);
                }
            }
        }

        public void OnUpdate(float dt)
        {
            // Once the character module instance is null, the ball unregisters itself and stops
            // updating for good.
            if (Module<CharacterNs.CharacterModule>.Instance == null)
            {
                Singleton<UpdatableManager>.Instance.Unregister(this);
                return;
            }
            if (item.isVisable == false) return;
            if (item == null) return;
            // Lets the ball wait and move while the game is paused when unscaled time is allowed, as in a match,
            // whose panel holds the clock.
            if (dt == 0 && (allowUnscaleTime || useUnscaledTime)) dt = Time.unscaledDeltaTime;
            // While a delayed target is pending, no other motion runs; the frame in which the wait
            // ends only starts the flight.
            if (waitTime > 0)
            {
                waitTime -= dt;
                if (waitTime > 0) return;
                // Detaching first makes canHold's attachCharacter check pass again and lets the
                // ball leave the holder.
                item.DeattchAll();
                SetTarget(bufferedPos, bufferedCurve, true);
                return;
            }

            // A held ball follows its holder, so its own movement is skipped.
            if(item.TryGetAttachCharacter(out var ch)) return;
            var gridPos = WorldNs.TiledMapTransfrom.WorldPosToGridPos(item.position);
            // Flooring the grid y gives the ground cell under the ball; converting back yields a
            // world point near floor level to sample the nav mesh from.
            gridPos.y = Mathf.FloorToInt(gridPos.y);
            var worldPos = WorldNs.TiledMapTransfrom.GridPosToworldPos(gridPos);
            if (progress >= 1 && Module<WorldNs.MapModule>.Instance.NavMeshSubModule.SamplePosition(worldPos, out var worldNavMeshPos, 2)
                && Vector3.Distance(worldNavMeshPos,item.position)>0.5f)
            {
                SetTarget(worldNavMeshPos);
            }
            if (progress < 1)
            {
                if(distance<=0) return;
                
                // Progress is clamped so the final step lands exactly on the target and never
                // overshoots.
                progress += (dt/distance)*speed;
                progress = Mathf.Clamp01(progress);
                item.position = Vector3.Lerp(start,target,progress);
                if (yCurve != null)
                {
                    // The curve value is added on top of the straight line; when the flight
                    // completes, the position snaps to the target after the callback runs.
                    item.position.y += yCurve.Evaluate(progress);
                    if (progress >= 1)
                    {
                        onReachTarget?.Invoke();
                        onReachTarget = null;
                        item.position = target;
                    }
                }
                else if (freeFall)
                {
                    // Squaring progress makes height change slowly at first and then faster, like
                    // a drop: at progress 0.5 only 25% of the height change is done.
                    item.position.y = Mathf.Lerp(start.y,target.y,progress*progress);
                }
                else
                {
                    // With distance 4 and progress 0.1, p is 0.4, and the height gains (1 -
                    // BunceCurve[0.4]) * bunceMul.
                    var p = Mathf.Clamp01(progress * distance);
                    item.position.y += (1-BunceCurve[p])*bunceMul;
                }
                // A ball that comes within 0.2 of a nav mesh edge is sent to the edge point, and
                // progress restarts at 0 there.
                if (!freeFall && UnityEngine.AI.NavMesh.FindClosestEdge(item.position, out var hit) && hit.distance<0.2f)
                {
                    SetTarget(hit.position);
                }
            }
        }

        /// <summary>
        /// Does not stop a flight outright: it starts a new flight to the sampled nav mesh point
        /// only when the ball is more than 0.5 away; otherwise the current flight goes on.
        /// </summary>
        public void RemoveTarget()
        {
            if (Module<WorldNs.MapModule>.Instance.NavMeshSubModule.SamplePosition(item.position, out var sample, 10))
            {
                if (Vector3.Distance(sample, item.position) > 0.5f)
                {
                    SetTarget(sample);
                }
            }
        }

        /// <summary>
        /// Being picked up cancels any pending delayed throw, the receiver, the team tag and the
        /// reach callback, so none of them leaks into a later flight.
        /// </summary>
        public override void OnAttach(I_FollowableTarget target)
        {
            base.OnAttach(target);
            waitTime = 0;
            receiver = null;
            team = null;
            onReachTarget = null;
        }
    }
}
