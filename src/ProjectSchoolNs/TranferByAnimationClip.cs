/*
 * Plays keyframed position and rotation clips from GameItemAnimationConfig on a game item. Each
 * update advances the clip time and evaluates the clip. When the item is attached to a slot,
 * furniture or character the result is written as hold-style offsets; a free item is placed in the
 * world relative to startPoint. OnVisable fixes startPoint at the current pose, loads the clip for
 * currentAnimationID and rolls the random offset; subclasses steer playback through
 * currentAnimationID, speed and enablePlay.
 */
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Jobs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 动画姿态的改变
    /// </summary>
    public class TranferByAnimationClip : Animationable
    {
        // 是否播放动画
        public float speed = 1;
        public bool enablePlay = true;
        public float currentClipTime;
        
        //记录一开始动画时建筑物的位置
        //每次动画执行的时候会将绝对坐标转变为相对坐标一起使用
        [HideInInspector]
        public UnityEngine.Matrix4x4 startPoint;
        // 动画结束的时候是否把动画重置到开始的地方
        public bool ResetStartPosOnFinish;
        // 动画是否循环
        public bool clipIsLoop;
        
        public bool destoryOnClipPlayFinish;

        public bool DisableOnAttachFurniture;
        
        
        // 动画数据id列表,在随机动画的实现中有用到
        [GameItemAnimationSelecter] public long[] animationDataIdList;

        // 如上
        [SerializeField] private int _currentAnimationID;

        /// <summary>
        /// Setting a new index restarts the clip and loads the data for that entry of
        /// animationDataIdList; setting the same index changes nothing.
        /// </summary>
        public int currentAnimationID
        {
            get => _currentAnimationID;

            set
            {
                if (_currentAnimationID!=value)
                {
                    currentClipTime = 0;
                    _currentAnimationID = value;
                    animationData = GameItemAnimationConfig.globalConfig.GetData(animationDataIdList[currentAnimationID]);
                }
            }
        }
        

       
        //建筑生成时随机生成的偏移量
        public UnityEngine.Matrix4x4 offset;

        // 是否允许随机旋转
        public bool randomRotation;
        
        // 是否允许随机偏移
        public bool randomPosition;
        
        // 随机偏移生成范围
        public Vector3 randomPositionRange;
        


        // 动画数据
        private GameItemAnimationConfig.AnimationData animationData;
        
        public override void OnVisable()
        {
            // startPoint is taken before any clip data is applied, so clip positions are relative
            // to where the item stood when it became visible.
            startPoint = Matrix4x4.TRS(item.position, Quaternion.Euler(0, item.rotationY, 0), Vector3.one);
            
            base.OnVisable();
            if (animationDataIdList!=null)
            {
                animationData = GameItemAnimationConfig.globalConfig.GetData(animationDataIdList[currentAnimationID]);
            }

            float rot = 0;
            Vector3 Pos = Vector3.zero;
            if (randomPosition)
            {
                Pos = new Vector3(Random.Range(-randomPositionRange.x, randomPositionRange.x),
                    Random.Range(-randomPositionRange.y, randomPositionRange.y),
                    Random.Range(-randomPositionRange.z, randomPositionRange.z));
            }

            if (randomRotation)
            {
                rot = Random.Range(0f, 360f);
            }
            
            // The random offset is used only in the furniture branch of OnUpdate.
            offset.SetTRS(Pos, Quaternion.Euler(0,rot,0),Vector3.one);
        }

        public override void OnUpdate(float dt)
        {
            base.OnUpdate(dt);
            
            if(!enablePlay)
            {
                return;
            }
            
            
            if (DisableOnAttachFurniture && item.AttachedFurniture)
            {
                return;
            }
            
            // Speed 0 holds the clip at its current time; 2 plays it twice as fast.
            currentClipTime += dt*speed;
            
            if (animationData == null)
            {
                return;
            }

            // Looping re-anchors startPoint at the item's current pose unless
            // ResetStartPosOnFinish is set, so a clip moving 2 units forward keeps advancing 2
            // units per loop; with the flag set every loop replays from the same origin.
            if (clipIsLoop&&currentClipTime > animationData.length)
            {
                currentClipTime = 0;
                animationData =  GameItemAnimationConfig.globalConfig.GetData(animationDataIdList[currentAnimationID]);
                if (ResetStartPosOnFinish == false)
                {
                    startPoint = Matrix4x4.TRS(item.position, Quaternion.Euler(0, item.rotationY, 0), Vector3.one);
                }
            }

            GameItemAnimationConfig.EvaluateData data = GameItemAnimationConfig.EvaluateData.Data;
            // The evaluation fills a shared instance that is read straight away.
            animationData.Evaluate(currentClipTime,data);
            //将state切换到当前时间为开始时间
            if(currentState!=data.state)
            {
                // A new state from the clip restarts the inherited state timer.
                currentTime = 0;
            }
            currentState = data.state;
            LoopCount = 0;
            //gameItem的本地坐标下一个单位对应1mX1m的大的物体一个单位,再乘上1除sqrt2
            float itemUnitFactor = 1/item.scaleMul*Mathf.Sqrt(2);
            // The factor works out as sqrt(2)/scaleMul: about 1.414 for a scale multiplier of 1
            // and 0.707 for 2.
            if (item.attachedInteractiveID != 0 && item.TryGetAttachSlot(out var slot))
            {
                item.currentHoldStyle.positionOffset = data.pos*itemUnitFactor;
                // Rotation offsets are the clip's Euler angles negated.
                item.currentHoldStyle.rotateOffset = data.rot.eulerAngles*-1;
                item.currentHoldStyle.scaleOffset = Vector3.one;
                item.currentHoldStyle.bone = CharacterBonePart.Root;
            }
            else if (item.attachedfurnitureID != 0 && item.TryGetAttachFurniture(out var furnitureInstance))
            {
                // On furniture the clip pose also passes through the random offset.
                item.currentHoldStyle.positionOffset = offset.MultiplyPoint(data.pos*itemUnitFactor);
                item.currentHoldStyle.rotateOffset = (offset.rotation * data.rot).eulerAngles*-1;
                item.currentHoldStyle.scaleOffset = Vector3.one;
                item.currentHoldStyle.bone = CharacterBonePart.Root;
            }
            else if (item.AttachedCharacterId != 0 && item.AttachedCharacter)
            {
                item.currentHoldStyle.positionOffset = data.pos*itemUnitFactor;
                item.currentHoldStyle.rotateOffset = data.rot.eulerAngles*-1;
                item.currentHoldStyle.scaleOffset = Vector3.one;
                item.currentHoldStyle.bone = CharacterBonePart.Root;
            }
            else
            {
                // A free item uses the clip position unscaled and only the yaw of the combined
                // rotation.
                item.position = startPoint.MultiplyPoint( data.pos );
                item.rotationY = ( startPoint.rotation * data.rot ).eulerAngles.y;
            }
            
            // Looping clips had their time reset above, so this destroys only non-looping clips
            // once they pass their length.
            if (destoryOnClipPlayFinish && currentClipTime > animationData.length)
            {
                item.DestroySelf();
            }
        }
    }
}
