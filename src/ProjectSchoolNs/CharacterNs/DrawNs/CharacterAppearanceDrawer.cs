/*
 * Holds what is needed to draw one character model: serialized appearance, emote and animation
 * settings, plus a runtime position and Y rotation. Animation has two modes. UseStaticKey draws a
 * fixed state key. AutoUpdate asks the animation config for a key from the start time, speed and
 * the drawer's own elapsed time. DrawCharacter is expected once per frame with that frame's delta,
 * because it advances that clock before it computes the key and submits the draw.
 */
using Zennerix;
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.DrawNs
{
    /// <summary>
    /// 角色衣服模型绘制类型
    /// </summary>
    [System.Serializable]
    public class CharacterAppearanceDrawer
    {
        /// <summary>
        /// 外观数据
        /// </summary>
        [SerializeField] private Appearance appearance;

        /// <summary>
        /// 动画速度
        /// </summary>
        [SerializeField] private float animationSpeed = 1f;

        /// <summary>
        /// 表情
        /// </summary>
        [SerializeField] private Emote emote;

        /// <summary>
        /// 动画模式
        /// </summary>
        [SerializeField] private AnimationMode animationMode;

        /// <summary>
        /// 静态动画
        /// </summary>
        [SerializeField] private int animationStateKey;

        /// <summary>
        /// 动态动画id
        /// </summary>
        [SerializeField] private int animationId;

        /// <summary>
        /// 外观数据
        /// </summary>
        public Appearance Appearance => appearance;

        /// <summary>
        /// 位置
        /// </summary>
        public Vector3 Position => position;

        /// <summary>
        /// y角度
        /// </summary>
        public float RotationY => rotationY;

        /// <summary>
        /// 表情
        /// </summary>
        public Emote Emote => emote;

        public AnimationMode AnimationMode => animationMode;

        public int AnimationStateKey => animationStateKey;

        public int AnimationId => animationId;

        /// <summary>
        /// This is the key computed by the last DrawCharacter call, not a stored setting.
        /// </summary>
        public int AnimationKey => animationKey;

        /// <summary>
        /// 位置
        /// </summary>
        private Vector3 position;

        /// <summary>
        /// Y角度
        /// </summary>
        private float rotationY;

        /// <summary>
        /// 动画开始时间
        /// </summary>
        private float animationStartTime;

        /// <summary>
        /// 动画时间
        /// </summary>
        private float animationTime;


        /// <summary>
        /// 动画key
        /// </summary>
        private int animationKey;

        /// <summary>
        /// 用给定的数据更新朗卡的外观数据
        /// </summary>
        public void UpdateAppearance(Appearance appearance)
        {
            this.appearance = appearance;
        }

        /// <summary>
        /// 设置表情
        /// </summary>
        /// <param name="emote"></param>
        public void SetEmote(Emote emote)
        {
            this.emote = emote;
        }

        /// <summary>
        /// 改变角色数据(根据位置和y轴角度)
        /// </summary>
        public void UpdateTrans(Vector3 position, float rotationY)
        {
            this.position = position;
            this.rotationY = rotationY;
        }

        /// <summary>
        /// 改变角色数据(根据transform)
        /// </summary>
        public void UpdateTrans(Transform trans)
        {
            this.position = trans.position;
            // Only the Y Euler angle is kept, so any pitch or roll on the transform is dropped.
            this.rotationY = trans.eulerAngles.y;
        }


        /// <summary>
        /// 设置静态动画
        /// </summary>
        public void SetStaticAnimation(int animationKey)
        {
            // The clip id and start time are kept, but only a SetAnimation call switches back to
            // AutoUpdate.
            this.animationMode = AnimationMode.UseStaticKey;
            this.animationStateKey = animationKey;
        }

        public void SetAnimation(int animationId, float animationSpeed)
        {
            this.animationMode = AnimationMode.AutoUpdate;
            // The start time is stamped with the drawer's accumulated clock, so the new clip's
            // elapsed time is measured from this call rather than from Unity's time.
            this.animationStartTime = this.animationTime;
            this.animationId = animationId;
            this.animationSpeed = animationSpeed;
        }

        /// <summary>
        /// Same as the overload above, with the clip and speed taken from a PlayCharacterAnimation.
        /// </summary>
        public void SetAnimation(PlayCharacterAnimation playCharacterAnimation)
        {
            this.animationMode = AnimationMode.AutoUpdate;
            this.animationStartTime = this.animationTime;
            this.animationId = playCharacterAnimation.Animation;
            this.animationSpeed = playCharacterAnimation.Speed;
        }

        /// <summary>
        /// 绘制角色模型(Lanka的方法)
        /// </summary>
        public void DrawCharacter(float dt)
        {
            CalculateAnimation(dt);

            // Only the Y rotation is sent, in the second component of the Vector4, and the other
            // components are zero.
            CharacterDrawSubModule.DrawCharacterAppearanceV2(this.appearance,
                position, new Vector4(0f, rotationY, 0f, 0f), animationKey, emote, true);
        }

        /// <summary>
        /// 计算动画
        /// </summary>
        private void CalculateAnimation(float dt )
        {
            // The clock advances in static mode too, so a later SetAnimation stamps a start time
            // that includes those frames.
            this.animationTime += dt;
            var character = ResourcesLoader.characterConfig.characterAnimationConfig;
            if (this.animationMode ==AnimationMode.UseStaticKey)
            {
                animationKey = this.animationStateKey;
                return;
            }

            var animationBlock = character.GetAnimation(this.animationId);
            // An unknown animationId gives a null block, and the ?? then falls back to key 0.
            this.animationKey = animationBlock?.CalcutaleAnimationKey(this.animationStartTime, this.animationSpeed,
                this.animationTime, false, 0f) ?? 0;
        }
    }
}
