/*
 * Describes what an outside plot can hold and how the next content is chosen. Each
 * OutsideBlockContent asset lists its effects, display prefab, owning force, duration in days and
 * an UpgradeConfig of weighted successors. Each weight is a ProbabilityList whose elements add up
 * a fixed number, a random number, or a curve sampled from current school, influence or
 * satisfaction values. GenNext computes every weight at the moment of the call, floors it at zero,
 * and lets ProbabilityTool.GetCurOne pick an entry.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Helpers2;
using Zennerix;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using ProjectSchoolNs.MissionNs;
using UnityEngine;

namespace ProjectSchoolNs.OutsideBlock
{
    public abstract class ProbabilityElement
    {
        public abstract float GetProbability();
    }

    public class ProbabilityList:List<ProbabilityElement>
    {
        /// <summary>
        /// Sums every element and floors the total at zero: 0.3 plus a curve giving -0.8 is -0.5,
        /// so 0 is returned.
        /// </summary>
        public float GetValue()
        {
            float temp = 0;
            foreach (ProbabilityElement variable in this)
            {
                temp += variable.GetProbability();
            }

            return Mathf.Max(temp, 0);
        }
    }

    public class RandomValue:ProbabilityElement
    {
        public Vector2 randomRange;

        public override float GetProbability()
        {
           // Drawn anew on each call, so the same list can give a different weight each time it is
           // evaluated.
           return UnityEngine.Random.Range(randomRange.x,randomRange.y);
        }
    }


    public class StaticValue:ProbabilityElement
    {
        public float staticValue;
        public override float GetProbability()
        {
            return staticValue;
        }
    }

    public class CurveBySchoolSmoothLv:ProbabilityElement
    {
        public AnimationCurve curveBySchoolSmoothLv;
        public override float GetProbability()
        {
            return curveBySchoolSmoothLv.Evaluate(Module<SchoolNs.SchoolModule>.Instance.SmoothLv);
        }
    }

    public class CurveByInfluenceExpectRatio:ProbabilityElement
    {
        public AnimationCurve curveByInfluenceExpectRatio;

        public override float GetProbability()
        {
            return curveByInfluenceExpectRatio.Evaluate(Module<InfluenceModule>.Instance.InfluenceExpectRatio);
        }
    }

    public class CurveByStudentSatisfaction : ProbabilityElement
    {
        public AnimationCurve curveByStudentSatisfaction;

        public override float GetProbability()
        {
            return curveByStudentSatisfaction.Evaluate(Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfaction);
        }
    }

    [CreateAssetMenu(menuName = "DataTable/OutsideBlock/OutsideBlockContent")]
    public class OutsideBlockContent:SerializedScriptableObject
    {
        [UniqueId]
        public long id;
        public I18nText contentName;
        public I18nText describe;
        public Sprite icon;
        public OutAreaEffect[] effect;
        public GameObject display;
        public OtherForces holder;
        /// <summary>
        /// Days the content stays; 0 makes OutsideBlock replace it on the next frame.
        /// </summary>
        public int duration;

        /// <summary>
        /// Each entry pairs a weight list with the content it leads to.
        /// </summary>
        public List<ValueTuple<ProbabilityList,OutsideBlockContent>> UpgradeConfig;

        /// <summary>
        /// 0 means no mission; otherwise OutsideBlock opens this template with links to itself when
        /// the content opens.
        /// </summary>
        [MissionSelector]
        public long LinkMissionTempleteID;

        public OutsideBlockContent GenNext()
        {
            if (UpgradeConfig!=null)
            {
                List<float> list = new List<float>();
                
                foreach (var variable in UpgradeConfig)
                {
                    float temp = variable.Item1.GetValue();
                    list.Add(Mathf.Max(temp,0));
                }

                // The index from ProbabilityTool.GetCurOne chooses the entry whose content is
                // returned.
                int index = ProbabilityTool.GetCurOne(list);
                return UpgradeConfig.TryGet(index).Item2;
            }
            else
            {
                // With no upgrade table the plot falls back to the collector's empty content.
                return Module<MapModule>.Instance.OutSideBlockSubModule.config.emptyContent;
            }
             
        }
    }
}
