/*
 * Drives a flock of birds that are all drawn by one GPU instancing renderer shared by every party.
 * Each party creates its birds on Start and registers them in that renderer. It then steps a
 * party-wide state machine on timers. A state change only becomes a bird's target state, which
 * each bird adopts after its own random delay, so the flock does not switch all at once. Each
 * frame the party moves a virtual target along a circle, advances its timer, updates every bird's
 * position, rotation and animation range, and then asks the renderer to upload and draw. A static
 * counter lets the last destroyed party release the shared GPU buffers.
 */
using UnityEngine;
using PlaceFinderTools;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;

public class BirdParty : MonoBehaviour
{
    /// <summary>
    /// 用于绘制全体的_BirdRenderer
    /// </summary>
    public static GPUInstanceDrawerV2 BirdRenderer;
    /// <summary>
    /// Number of parties currently using BirdRenderer
    /// </summary>
    private static int partyCount;
    public Mesh birdMesh;
    public Material BirdMat;
    /// <summary>
    /// Number of birds created in Inlt. Bird i uses home i, or the last home when there are fewer
    /// homes than birds.
    /// </summary>
    public int Count;
    /// <summary>
    /// 实例化的类集合
    /// </summary>
    [System.NonSerialized] public List<Bird> birdList;

    /// <summary>
    /// Party-wide state. Birds follow it through Bird.targetState, each after its own lag.
    /// </summary>
    [System.NonSerialized] public State GlobalState;

    /// <summary>
    /// 飞鸟动画配置
    /// </summary>
    public List<AnimationConfig> AnimationConfigs;
    /// <summary>
    /// Seconds spent in each party state before the timer in Update moves on. idleTime, flyTime,
    /// foodTime and agazedTime belong to the matching State cases.
    /// </summary>
    public float idleTime;
    public float flyTime;
    public float foodTime;
    public float agazedTime;
    /// <summary>
    /// Radius of the circle the virtual target follows around this object. 0 turns the orbit off
    /// and leaves the target where it is.
    /// </summary>
    public float flyRadius;
    /// <summary>
    /// Linear speed along the orbit. It is divided by the radius to get angular speed: speed 2 with
    /// radius 4 gives 0.5 radians per second.
    /// </summary>
    public float flySpeed;
    /// <summary>
    /// Absolute world y given to the orbiting target, not an offset from this object.
    /// </summary>
    public float flyHeight;

    /// <summary>
    /// Evaluated with a per-bird sine value in 0..1, so each bird's speed rises and falls over
    /// time.
    /// </summary>
    public AnimationCurve followSpeedCurve;
    /// <summary>
    /// Maps a bird's current speed to a BirdAnimation. The float result is truncated by the enum
    /// cast in Fly.
    /// </summary>
    public AnimationCurve followSpeedAnimation;
    /// <summary>
    /// Maps the distance to the destination to a speed factor, so birds can close large gaps
    /// faster.
    /// </summary>
    public AnimationCurve distanceSpeedMulCurve;
    /// <summary>
    /// Min and max of each bird's random personal speed factor, drawn once in the Bird constructor.
    /// </summary>
    public Vector2 speedMul;

    /// <summary>
    /// 食物容器配置
    /// </summary>
    [SerializeReference] public FindPlaceConfig FoodPlaceFinder;
    /// <summary>
    /// 选择的食物点
    /// </summary>
    public Transform foodPlace;

    /// <summary>
    /// Bird的家配置容器
    /// </summary>
    [System.NonSerialized] public List<Transform> birdHome;
    /// <summary>
    /// Only BirdHome-tagged objects closer than this to the target count as homes.
    /// </summary>
    public float HomeSearchRange;

    /// <summary>
    /// 默认的巢穴
    /// </summary>
    public Transform defualtHome;
    /// <summary>
    /// 默认的食物源
    /// </summary>
    public Transform defualtFoodPlace;

    /// <summary>
    /// 目标，或者说是飞的中心
    /// </summary>
    public Transform target;
    /// <summary>
    /// 在外界调用函数的时候，需要在目标位置加上个偏移，不然都飞到一个中心点去了
    /// </summary>
    [System.NonSerialized] public float curProgress;
    /// <summary>
    /// Half-extent per axis of each bird's random offset, so birds spread around the target instead
    /// of meeting at one point.
    /// </summary>
    public Vector3 offsetRange;

    /// <summary>
    /// Decides where the next fly phase ends: true leads to food, false to idle.
    /// </summary>
    [System.NonSerialized] public bool isFood;
    /// <summary>
    /// Set at the end of Inlt. Update does nothing until then.
    /// </summary>
    [System.NonSerialized] public bool isInlt;
    /// <summary>
    /// 用于旋转的角度
    /// </summary>
    [System.NonSerialized]
    public float theta;

    private void Start()
    {
        Inlt();
    }

    /// <summary>
    /// Homes are found first because each new bird's start position is read from birdHome.
    /// </summary>
    private void Inlt()
    {
        // 初始化先寻找家
        FindHome();

        // The first party creates the shared renderer with room for 10000 instances. Later parties
        // reuse it, so their birdMesh and BirdMat are not used.
        if (BirdRenderer == null)
        {
            BirdRenderer = new GPUInstanceDrawerV2();
            BirdRenderer.MaxCount = 10000;
            BirdRenderer.Inlt(birdMesh, BirdMat);
        }
        // Counted so OnDestroy can tell when the last party using the renderer is gone.
        partyCount++;
        this.birdList = new List<Bird>();
        for (int i = 0; i < Count; i++)
        {
            Bird bird = new Bird(i, defualtHome.position, this);
            // Replaces the constructor position with the bird's assigned home. The index is
            // clamped, so bird 5 with 3 homes uses home 2.
            bird.PosCfg = this.birdHome[Mathf.Clamp(bird.index, 0, birdHome.Count - 1)].position;
            this.birdList.Add(bird);
            BirdRenderer.PartList.Add(bird);
        }
        // The flock starts flying with isFood false, so the first fly phase ends in idle.
        this.SetState(State.fly);
        this.isFood = false;
        this.isInlt = true;
    }
    /// <summary>
    /// 虚拟物体飞行速度频率
    /// </summary>
    public float lastDLerpSpeed = 0.3f;

    /// <summary>
    /// 强制修改全体状态，在某些特定时间需要的时候需要使用
    /// </summary>
    /// <param name="state"></param>
    private void SetState(State state)
    {
        this.GlobalState = state;
        foreach (var bird in this.birdList)
        {
            // Birds only receive a target state. Each one switches after its own lazy delay in
            // Bird.Update.
            bird.targetState = state;
        }
        // The food place is chosen when eating starts, from the target's position at that moment.
        if (state == State.food)
        {
            this.FindFoodPlace();
        }
        if (state == State.idle)
        {
            // 进入空闲的时候执行一次查找家
            FindHome();
        }
    }

    /// <summary>
    /// 查找Bird的家
    /// </summary>
    private void FindHome()
    {
        if (this.birdHome == null)
        {
            this.birdHome = new List<Transform>();
        }
        // Cleared on every call, so homes that fall out of range after the target moves are
        // dropped.
        this.birdHome.Clear();
        var homes = GameObject.FindGameObjectsWithTag("BirdHome");
        if (homes.Length != 0)
        {
            foreach (var home in homes)
            {
                // Distance is measured to the moving target, not to this object.
                if (Vector3.Distance(home.transform.position, target.transform.position) < this.HomeSearchRange)
                {
                    birdHome.Add(home.transform);
                }
            }
        }
        // Falls back to defualtHome so birdHome is never empty. The index clamps in Inlt and
        // UpdateIdle rely on this.
        if (birdHome.Count == 0)
        {
            this.birdHome.Add(defualtHome);
        }
    }
    /// <summary>
    /// 查找食物源
    /// </summary>
    private void FindFoodPlace()
    {
        // Food is searched from the target's ground projection, converted to a grid cell for the
        // finder.
        Vector3 pos = this.target.transform.position;
        pos.y = 0;
        var place = this.FoodPlaceFinder.Find(TiledMapTransfrom.WorldPosToGridPosToVector3Int(pos));
        if (place != null)
        {
            // The found place's grid corner is converted back to a world position and set on the
            // ground.
            var v = TiledMapTransfrom.GridPosToworldPos(place.bounds.position);
            v.y = 0;
            this.foodPlace.transform.position = v;
            return;
        }
        // No place found, so the default food source is used.
        this.foodPlace.transform.position = this.defualtFoodPlace.transform.position;
    }

    private void Update()
    {
        if (!this.isInlt)
            return;
        // Uses the game-time delta when the time module exists, otherwise Unity's frame delta.
        var dt = FrameworkNs.Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance?.GameDeltaTime ?? Time.deltaTime;
        UpdateTargetSurround(dt);
        // The cycle runs fly (isFood false), idle, fly (isFood true), food, fly (isFood false),
        // idle, and so on. Each phase lasts its configured time.
        switch (this.GlobalState)
        {
            // 空闲状态几秒后飞出去
            case State.idle:
                this.curProgress += dt;
                if (this.curProgress > this.idleTime)
                {
                    SetState(State.fly);
                    // The timer resets to zero, so any time past the threshold is not carried into
                    // the next phase.
                    this.curProgress = 0;
                    this.isFood = true;
                }
                break;
            // 飞一会去食物源
            case State.fly:
                this.curProgress += dt;
                if (this.curProgress > this.flyTime)
                {
                    if (this.isFood)
                    {
                        this.SetState(State.food);
                    }
                    else
                    {
                        this.SetState(State.idle);
                    }
                    this.curProgress = 0;
                }
                break;
            // 到达食物源
            case State.agazed:
                this.curProgress += dt;
                if (this.curProgress > agazedTime)
                {
                    this.SetState(State.fly);
                    this.isFood = false;
                    this.curProgress = 0;
                }
                break;
            //吃食物时间
            case State.food:
                this.curProgress += dt;
                if (this.curProgress > foodTime)
                {
                    this.isFood = false;
                    this.SetState(State.fly);
                    this.curProgress = 0;
                }
                break;
        }
        // Birds update after the target has moved this frame, so they chase its current position.
        foreach (var b in this.birdList)
        {
            b.Update(dt);
        }
        // Uploads and draws every bird in the shared PartList, including birds of other parties.
        BirdRenderer.Update();
    }
    /// <summary>
    /// 动态更改一个虚拟目标<br/>让Bird绕着此对象飞行
    /// </summary>
    /// <param name="dt"></param>
    private void UpdateTargetSurround(float dt)
    {
        // Returning here also prevents the division by flyRadius below.
        if (this.flyRadius == 0)
            return;
        var speedToDT = this.flySpeed / this.flyRadius;
        this.theta += speedToDT * dt;
        // Keeps theta within one turn so it does not grow without bound.
        this.theta %= Mathf.PI * 2;
        // Point on a horizontal circle around this object. For example, theta 0 with radius 5
        // gives an offset of (5, 0, 0).
        Vector3 point = this.transform.position + new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta)) * this.flyRadius;
        point.y = this.flyHeight;
        this.target.transform.position = point;
    }

    private void OnDestroy()
    {
        // The renderer may already have been released, leaving nothing to remove.
        if (BirdRenderer == null)
            return;
        foreach (var bird in this.birdList)
        {
            // Removes only this party's birds from the shared list.
            BirdRenderer.PartList.Remove(bird);
        }
        partyCount--;
        // The shared renderer is released only when the last party using it is destroyed.
        if (partyCount > 0)
            return;
        // Only the last party gets here. It frees the GPU buffers and clears the static field, so
        // a later party creates a new renderer.
        BirdRenderer.Release();
        BirdRenderer = null;
    }

    /// <summary>
    ///  实际的组件类，用于描述每个飞鸟的信息<br/> 由<see cref="BirdParty"/>管理和实例化
    /// </summary>
    public class Bird : GPUInstanceDrawerV2.InstanceObject
    {
        public int index;
        /// <summary>
        /// Random delay of 0 to 2 seconds before this bird adopts a new targetState.
        /// </summary>
        public float lazy;
        /// <summary>
        /// Time waited so far for the pending state. It resets when the switch happens.
        /// </summary>
        public float lazyProgress;
        public float speedMul;
        public Vector3 offset;
        public State state;
        /// <summary>
        /// Set by the party. state catches up to it after lazy seconds.
        /// </summary>
        public State targetState;
        public Vector4 homePoint;
        public BirdParty party;
        /// <summary>
        /// Phase of the sine wave that varies this bird's speed in Fly.
        /// </summary>
        public float time;
        public Bird(int index, Vector3 position, BirdParty party)
        {
            this.index = index;
            this.party = party;
            // Fixed per bird, within the party's speedMul range.
            this.lazy = UnityEngine.Random.Range(0f, 2f);
            this.speedMul = UnityEngine.Random.Range(this.party.speedMul.x, this.party.speedMul.y);
            this.PosCfg = new Vector4(position.x, position.y, position.z, 1);
            // Random start rotation in degrees. Fly replaces it once the bird moves.
            this.RotCfg = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
            // Each axis is uniform in plus or minus offsetRange, so birds keep separate slots
            // around the target.
            this.offset = new Vector3(Random.Range(-1f, 1f) * party.offsetRange.x, Random.Range(-1f, 1f) * party.offsetRange.y, Random.Range(-1f, 1f) * party.offsetRange.z);
        }
        public void Update(float dt)
        {
            // Lag example: with lazy 1.5 and dt 0.5, progress goes 0.5, 1.0, 1.5, 2.0, so the new
            // state takes effect on the fourth update.
            if (state != targetState)
            {
                this.lazyProgress += dt;
                if (this.lazyProgress > lazy)
                {
                    lazyProgress = 0;
                    state = targetState;
                }
            }
            switch (this.state)
            {
                case State.idle:
                    this.UpdateIdle(dt);
                    break;
                case State.fly:
                    this.UpdateFly(dt);
                    break;
                case State.agazed:
                    this.UpdateAgazed(dt);
                    break;
                case State.food:
                    this.UpdateFood(dt);
                    break;
            }
        }
        #region 更新方法区
        /// <summary>
        /// 空闲的单独处理方法
        /// </summary>
        private void UpdateIdle(float dt)
        {
            var index = Mathf.Clamp(this.index, 0, party.birdHome.Count - 1);
            // A null or destroyed home falls back to defualtHome.
            var targetPos = party.birdHome[index] != null ? party.birdHome[index].position : party.defualtHome.position;

            // Within 0.01 units the bird counts as landed and shows the idle animation range
            // instead of moving.
            if (Vector3.Distance(this.PosCfg, targetPos) > 0.01f)
            {
                this.Fly(dt, targetPos);
            }
            else
            {
                // CustomData1 carries the clip range in x and y and a per-bird value, offset.x
                // times 10, in z. The renderer uploads it to _GeoBuffer.
                var temp_offset = party.AnimationConfigs[(int)BirdAnimation.idle];
                CustomData1 = new Vector4(
                    temp_offset.range.x,
                    temp_offset.range.y,
                    offset.x * 10);
            }
        }
        private void Fly(float dt, Vector3 tpos)
        {
            float distance = Vector3.Distance(this.PosCfg, tpos);
            // Time advances at 0.3 times real time, so one full speed wave takes about 21 seconds
            // (2π / 0.3).
            this.time += dt * 0.3f;
            // The sine is remapped to 0..1, and offset.z shifts the phase for each bird.
            float v = (Mathf.Sin(this.time + this.offset.z) + 1) / 2;
            float speed = party.followSpeedCurve.Evaluate(v) * party.distanceSpeedMulCurve.Evaluate(distance);
            // MoveTowards never overshoots, so the bird ends exactly on tpos.
            this.PosCfg = Vector3.MoveTowards(this.PosCfg, tpos, dt * speed * speedMul);
            // Assigning the Vector3 result dropped w. This sets w back to 1.
            this.PosCfg = new Vector4(this.PosCfg.x, this.PosCfg.y, this.PosCfg.z, 1);
            // The direction is bird minus destination. On arrival it is zero, and the rotation is
            // zeroed instead of calling LookRotation.
            Vector3 direction = (Vector3)this.PosCfg - tpos;
            if (direction == Vector3.zero)
            {
                this.RotCfg = Vector4.zero;
            }
            else
            {
                // 计算朝向方向
                Quaternion rotationToTarget = Quaternion.LookRotation(direction, Vector3.up);
                this.RotCfg = rotationToTarget.eulerAngles; // 欧拉角表示
            }

            // Speed, not distance, picks the animation. The truncated enum value indexes
            // AnimationConfigs, so that list must follow the enum order.
            var animationIndex = (BirdAnimation)party.followSpeedAnimation.Evaluate(speed);
            var temp_offset = party.AnimationConfigs[(int)animationIndex];
            CustomData1 = new Vector4(
                temp_offset.range.x,
                temp_offset.range.y,
                offset.x * 10);
        }

        /// <summary>
        /// 飞行时随机离中心点有个偏移
        /// </summary>
        /// <param name="dt"></param>

        private void UpdateFly(float dt)
        {
            var targetPos = party.target.position;
            // MultiplyVector applies the target's rotation and scale but not its position, so each
            // bird's slot turns with the target as it orbits.
            targetPos += party.target.localToWorldMatrix.MultiplyVector(this.offset);
            this.Fly(dt, targetPos);
        }

        private void UpdateAgazed(float dt)
        {
            var targetPos = party.target.position;
            targetPos += party.target.localToWorldMatrix.MultiplyVector(this.offset);
            this.Fly(dt, targetPos);
        }
        private void UpdateFood(float dt)
        {
            Vector3 offAtWorld = party.target.localToWorldMatrix.MultiplyVector(this.offset);
            // The offset is flattened so birds spread over the ground around the food place.
            offAtWorld.y = 0;
            var targetPos = party.foodPlace.position + offAtWorld;
            if (Vector3.Distance(this.PosCfg, targetPos) > 0.01f)
            {
                Fly(dt, targetPos);
            }
            else
            {
                var temp_offset = party.AnimationConfigs[(int)BirdAnimation.idle];
                CustomData1 = new Vector4(
                    temp_offset.range.x,
                    temp_offset.range.y,
                    offset.x * 10);
            }
        }
        #endregion
    }
    /// <summary>
    /// Shared by the party and its birds. agazed moves birds exactly as fly does.
    /// </summary>
    public enum State
    {
        idle,
        fly,
        agazed,
        food
    }

    /// <summary>
    /// The int values 0 to 6 are used as indices into AnimationConfigs.
    /// </summary>
    public enum BirdAnimation
    {
        normal,
        idle,
        look,
        tick,
        fly,
        glide,
        landing
    }
    /// <summary>
    /// 飞鸟动画配置
    /// </summary>
    [System.Serializable]
    public struct AnimationConfig
    {
        /// <summary>
        /// 相对应的动画ID
        /// </summary>
        public BirdAnimation BirdAnimation;
        /// <summary>
        /// 动画占用的BlockList范围；<br/>x:起始范围；y：结束范围
        /// </summary>
        public Vector2 range;
    }
}
/// <summary>
/// 用于比较飞鸟动画是否是一致的
/// </summary>
public class BirdAnimationComparer : System.Collections.Generic.EqualityComparer<BirdParty.BirdAnimation>
{
    public override bool Equals(BirdParty.BirdAnimation x, BirdParty.BirdAnimation y)
    {
        return x == y;
    }

    /// <summary>
    /// Uses the enum's int value as the hash, so equal animations hash equally.
    /// </summary>
    public override int GetHashCode(BirdParty.BirdAnimation obj)
    {
        return (int)obj;
    }
    /// <summary>
    /// One shared instance. The comparer holds no state.
    /// </summary>
    public static BirdAnimationComparer Comparer = new();
}
