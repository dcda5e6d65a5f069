/*
 * Holds per-character animation data as a ScriptableObject: a list of animation blocks plus a
 * per-frame table of root-motion positions. Each block turns elapsed time into a frame at a fixed
 * 30 frames per second. It reads the frame either from the StartEnd frame range or by stepping
 * through an explicit KeyFrame list, with loop, reverse and offset options. CalcPos does a similar
 * time-to-frame step for a block and indexes rootMotionsPos with the result. The CalcDeltaPos
 * overloads subtract two such samples to give the movement between two keys or two times, and
 * GetAnimation looks blocks up by index.
 */
using ProjectSchoolNs;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "DataTable/Character/CharacterAnimationConfig")]
public class CharacterAnimationConfig : ScriptableObject
{
    [System.Serializable]
    [I18nText]
    public class AnimationBlock
    {
        /// <summary>
        /// StartToEnd plays the frame range StartEnd.x to StartEnd.y; PerKey steps through
        /// KeyFrame, whose entries are the frame numbers to show.
        /// </summary>
        public enum AnimationType { StartToEnd, PerKey }
        public AnimationType type;
        public string Name;
        public I18nText NameI18n;
        public int[] KeyFrame;
        public Vector2Int StartEnd;
        public bool enableRootMotions;
        /// <summary>
        /// When set, elapsed frames wrap around the block's length instead of clamping at the end,
        /// and CalcPos adds one end position per finished loop.
        /// </summary>
        public bool isLoop;
        private int key;
        /// <summary>
        /// 获取指定速度的动画的播放时长
        /// </summary>
        public float GetAnimationLength(float speed)
        {
            // Both cases assume 30 frames per second: StartEnd (10, 70) at speed 2 gives 60 / 60 =
            // 1 second, and a 12-entry KeyFrame at speed 1 gives 0.4 seconds.
            switch (type)
            {
                case AnimationType.StartToEnd:
                    return (StartEnd.y - StartEnd.x) / (30 * speed);
                case AnimationType.PerKey:
                    return KeyFrame.Length / (30 * speed);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 计算出某次动画开始经过指定时间后所处的动作关键帧
        /// </summary>
        /// <param name="startTime">动作开始播放的时间</param>
        /// <param name="speed">播放速度</param>
        /// <param name="curTime">该次动作开始经过的时间</param>
        /// <param name="reverse">是否反转</param>
        /// <param name="offset">播放动画开始时，跳过的播放偏移量</param>
        /// <returns>返回运动关键帧</returns>
        public int CalcutaleAnimationKey(float startTime, float speed, float curTime, bool reverse = false, float offset = 0)
        {
            // Elapsed seconds since the clip started, less the skipped offset; it is turned into
            // frames below as range * 30 * speed.
            float range = curTime - startTime - offset;

            int start = 0;
            int end = 0;
            switch (type)
            {
                case AnimationType.StartToEnd:
                    end = StartEnd.y;
                    start = StartEnd.x;
                    break;
                case AnimationType.PerKey:
                    end = KeyFrame.Length;
                    break;
            }


            int length = end - start;

            int keyFrame = 0;
            // An empty span (PerKey with no keys, or StartEnd.y not above StartEnd.x) returns
            // start straight away, which also keeps the integer modulus below from dividing by
            // zero.
            if (length <= 0)
            {
                return start;
            }

            if (range < 0)
            {
                // Negative time is wrapped into one positive cycle. The modulus here is the cycle
                // length in seconds, the same unit as range.
                range %= length / (30f * speed);
                // Example: a 2 s cycle and range -0.5 give -0.5 % 2 = -0.5, then +2 = 1.5, because
                // the C# float remainder keeps the sign of the dividend.
                range += length / (30f * speed);
            }

            if (isLoop)
            {
                //根据动画的播放时间，来取得需要读取关键帧的索引
                keyFrame = Mathf.Clamp((int)(range * 30 * speed) % length, 0, length);

                // Worked case with StartEnd (10, 70), speed 1 and range 2.5 s: 75 frames wrap to
                // 75 % 60 = 15, giving frame 25, or 60 - 15 + 10 = 55 when reversed; a reversed
                // clip at step 0 lands on the end frame.
                if (reverse)
                {
                    keyFrame = length - keyFrame;
                }
                keyFrame += start;

            }
            else
            {
                // Without looping the frame count is clamped to 0..length, so the same 2.5 s on
                // StartEnd (10, 70) holds at frame 70, and a reversed clip holds at 10.
                keyFrame = Mathf.Clamp((int)(range * 30 * speed), 0, length);
                if (reverse)
                {
                    keyFrame = length - keyFrame;
                }

                keyFrame += start;
            }

            if (type == AnimationType.PerKey)
            {
                // PerKey maps the step index through KeyFrame. An index equal to Length is held at
                // the last key.
                keyFrame = KeyFrame[Mathf.Min(keyFrame, KeyFrame.Length - 1)];
            }

            return keyFrame;
        }
    }

    /// <summary>
    /// 动画列表
    /// </summary>
    [I18nText]
    public System.Collections.Generic.List<AnimationBlock> animationList = new System.Collections.Generic.List<AnimationBlock>();

    /// <summary>
    /// RootMotions动画坐标集合
    /// </summary>
    public Vector4[] rootMotionsPos;

    /// <summary>
    /// RootMotions位移差集合
    /// </summary>
    public Vector4[] rootMotionsDeltaPos;

    public StatureMapConfig StatureMapConfig;

    /// <summary>
    /// 计算出2个动画的rootMotions的差值
    /// </summary>
    /// <param name="preAnimationKey">上一个动画关键帧</param>
    /// <param name="curAnimationKey">当前的动态关键帧</param>
    /// <returns>返回出2者之间的rootMotions差值</returns>
    public Vector4 CalcDeltaPos(int preAnimationKey, int curAnimationKey)
    {
        // Both keys index rootMotionsPos directly and must lie within its bounds; the result is
        // the position change going from preAnimationKey to curAnimationKey.
        return rootMotionsPos[curAnimationKey] - rootMotionsPos[preAnimationKey];
    }

    /// <summary>
    /// 计算出某次动画在上一次和当前时间的rootMotions的差值用来处理位移
    /// </summary>
    /// <param name="animationBlock">动画块</param>
    /// <param name="startTime">动画起始时间</param>
    /// <param name="speed">播放速度</param>
    /// <param name="lastTime">上次记录的时间</param>
    /// <param name="curTime">当前时间</param>
    /// <param name="reverse">是否反转</param>
    /// <param name="offset">跳过的动画</param>
    public Vector4 CalcDeltaPos(AnimationBlock animationBlock, float startTime, float speed, float lastTime, float curTime,
        bool reverse = false, float offset = 0)
    {
        // Samples the same block with identical start, speed, reverse and offset at both times, so
        // only the elapsed time differs and the result is the root-motion change between lastTime
        // and curTime.
        return CalcPos(animationBlock, startTime, speed, curTime, reverse, offset) -
               CalcPos(animationBlock, startTime, speed, lastTime, reverse, offset);
    }

    /// <summary>
    /// 计算出某次动画经过指定时间后的根运动坐标
    /// </summary>
    /// <param name="animationBlock">动画块</param>
    /// <param name="startTime">动画起始时间</param>
    /// <param name="speed">播放速度</param>
    /// <param name="curTime">当前时间</param>
    /// <param name="reverse">是否反向</param>
    /// <param name="offset">跳过的时间</param>
    public Vector4 CalcPos(AnimationBlock animationBlock, float startTime, float speed, float curTime, bool reverse = false, float offset = 0)
    {
        //计算得到的动画经过的时间
        float range = curTime - startTime - offset;

        int start = 0;//realRDOffsetStart
        int end = 0;//realRDOffsetEnd
        int rainDropNum = 0;
        switch (animationBlock.type)
        {
            case AnimationBlock.AnimationType.StartToEnd:
                end = animationBlock.StartEnd.y;
                start = animationBlock.StartEnd.x;
                break;
            case AnimationBlock.AnimationType.PerKey:
                end = animationBlock.KeyFrame.Length;
                break;
        }


        int length = end - start;//动画长度

        int keyFrame = 0;//关键帧索引

        //如果范围小于0，就处理播放的回溯问题
        if (range < 0)
        {
            range %= length * 30 * speed;
            range += length * 30 * speed;
        }
        //如果是循环动画的话
        if (animationBlock.isLoop)
        {
            //根据动画的播放时间，来取得需要读取关键帧的索引
            keyFrame = Mathf.Clamp((int)(range * 30 * speed) % length, 0, length);

            if (reverse)
            {
                keyFrame = length - keyFrame;
            }


            keyFrame += start;

            // Counts finished loops: with length 60 and 150 elapsed frames this is 2, while
            // keyFrame is start + 30.
            rainDropNum = (int)(range * 30 * speed) / length;
        }
        else
        {
            keyFrame = Mathf.Clamp((int)(range * 30 * speed), 0, length);
            if (reverse)
            {
                keyFrame = length - keyFrame;
            }
            keyFrame += start;
        }

        if (animationBlock.type == AnimationBlock.AnimationType.PerKey)
        {
            keyFrame = animationBlock.KeyFrame[keyFrame];
        }
        if (rainDropNum > 0)//这个是无限循环动画里的第几次循环
        {
            // Each finished loop adds rootMotionsPos at StartEnd.y once, so the example above
            // returns 2 * rootMotionsPos[StartEnd.y] + rootMotionsPos[start + 30].
            return rootMotionsPos[animationBlock.StartEnd.y] * rainDropNum + rootMotionsPos[keyFrame];
        }

        return rootMotionsPos[keyFrame];
    }

    public AnimationBlock GetAnimation(int animationID)
    {
        // Any id outside 0..Count-1, including negative ones, falls back to the first block, so
        // animationList needs at least one entry.
        if (animationID < 0 || animationID >= animationList.Count)
        {
            return animationList[0];
        }
        return animationList[animationID];
    }
}
