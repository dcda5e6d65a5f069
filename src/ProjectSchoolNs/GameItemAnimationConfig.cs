/*
 * Holds keyframed transform animations for game items as per-channel curves and samples them by
 * time. GetData finds an AnimationData by id in dataLinker. Its Evaluate wraps the time by its
 * WrapMode and writes position, rotation, scale and an integer state into an EvaluateData such as
 * the shared EvaluateData.Data.
 */
using FrameworkNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "Create GameItemAnimationConfig", fileName = "GameItemAnimationConfig", order = 0)]
    public class GameItemAnimationConfig : SerializedScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        public List<AnimationClip> ClipList;
        public List<AnimationData> dataList;

        public Dictionary<long, AnimationData> dataLinker;

        public static GameItemAnimationConfig globalConfig => Zennerix.ResourcesLoader.gameItemAnimationConfig;

        /// <summary>
        /// TryGetValue leaves ret null, so an unknown id returns null.
        /// </summary>
        public AnimationData GetData(long animationDataId)
        {
            AnimationData ret = null;
            dataLinker.TryGetValue(animationDataId, out ret);
            return ret;
        }


        public class AnimationData
        {
            public string name;

            [UniqueId]
            public long id;
            public float length;
            public WrapMode wrapMode;

            public AnimationCurve posX;
            public AnimationCurve posY;
            public AnimationCurve posZ;

            public AnimationCurve rotX;
            public AnimationCurve rotY;
            public AnimationCurve rotZ;
            public AnimationCurve rotW;

            public AnimationCurve scaleX;
            public AnimationCurve scaleY;
            public AnimationCurve scaleZ;

            public AnimationCurve state;

            public void Evaluate(float time, EvaluateData data)
            {
                switch (wrapMode)
                {
                    case (WrapMode.Once):
                        time = Mathf.Clamp(time, 0, length);
                        break;
                    case WrapMode.Loop:
                        // Float remainder: length 2 and time 5.5 give 1.5; a length of 0 yields
                        // NaN here and in PingPong.
                        time = time % length;
                        break;
                    case WrapMode.PingPong:
                        // Example with length 2: time 3.5 stays 3.5 % 4 = 3.5, which is above
                        // length, so it maps back to 0.5.
                        time = time % (length * 2);
                        if (time > length)
                        {
                            time = length - (time - length);
                        }
                        break;
                    case WrapMode.Default:
                        time = time;
                        break;
                    case WrapMode.ClampForever:
                        time = Mathf.Clamp(time, 0, length);
                        break;
                }

                data.time = time;
                data.pos = new Vector3(posX.Evaluate(time), posY.Evaluate(time), posZ.Evaluate(time));
                // The components come from the four curves as they are, with no normalisation.
                data.rot = new Quaternion(rotX.Evaluate(time), rotY.Evaluate(time), rotZ.Evaluate(time), rotW.Evaluate(time));
                data.scale = new Vector3(scaleX.Evaluate(time), scaleY.Evaluate(time), scaleZ.Evaluate(time));
                // The cast truncates, so a curve value of 1.9 gives state 1.
                data.state = (int)state.Evaluate(time);
            }
        }

        public class EvaluateData
        {
            public float time;
            public Vector3 pos;
            public Quaternion rot;
            public Vector3 scale;
            public int state;

            private EvaluateData() { }
            /// <summary>
            /// Single shared instance behind a private constructor, so each Evaluate into it
            /// overwrites the previous result; copy values out before the next call.
            /// </summary>
            public static readonly EvaluateData Data = new EvaluateData();

        }
    }

    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = false)]
    public class GameItemAnimationSelecterAttribute : System.Attribute { public GameItemAnimationSelecterAttribute() { } }

}
