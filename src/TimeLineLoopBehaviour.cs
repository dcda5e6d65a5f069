/*
 * Holds timeline playback inside this clip until a global flag is set. Each frame it reads the
 * boolean global variable named by the clip, with false as the default. Once the value is true, it
 * marks the loop passed and moves the director to the clip's end and evaluates it. If the clip
 * pauses in play mode before the loop is passed, the director is set back to the clip start and
 * evaluated, so the section repeats.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using Zennerix;
using EventCircle;
using ProjectSchoolNs;
using FrameworkNs;
[System.Serializable]
public class TimeLineLoopBehaviour : CustomBehaviour
{
    TimeLineLoop clipAsset => (TimeLineLoop)clip.asset;
    /// <summary>
    /// Lets OnBehaviourPlay's setup run once per behaviour instance, and keeps OnBehaviourPause
    /// from acting on a clip that never started.
    /// </summary>
    bool isStart = false;
    public bool isPass = false;

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (isStart)
        {
            return;
        }
        isStart = true;
        base.OnBehaviourPlay(playable, info);

        CutSceneConfig cutSceneConfig = null;
        currentGameObject.TryGetComponent<CutSceneConfig>(out cutSceneConfig);
        if (cutSceneConfig != null && cutSceneConfig.isSkipping)
        {
            return;
        }

        if (currentEventCircle != null)
        {
            if (currentEventCircle is ProjectSchoolNs.CutSceneV2 cutSceneV2)
            {
                if (cutSceneV2.isSkipping)
                {
                    return;
                }
            }
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (!isStart)
        {
            return;
        }

        // Outside play mode, such as editor scrubbing, the director is left where it is.
        if (Application.isPlaying)
        {
            if (!isPass)
            {
                if (currentEventCircle)
                {
                    currentEventCircle.director.time = clip.start;
                    currentEventCircle.director.Evaluate();
                }
            }

        }


        base.OnBehaviourPause(playable, info);
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        base.ProcessFrame(playable, info, playerData);
        if (Module<GlobalVariableModule>.Instance.SVC.GetValue(clipAsset.GlobalValue, false))
        {
            isPass = true;
        }

        if (isPass && currentEventCircle != null)
        {
            currentEventCircle.director.time = clip.end;
            currentEventCircle.director.Evaluate();
        }
    }
}
