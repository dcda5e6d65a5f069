/*
 * Opens a UI balloon over each agent of the bound actor when the clip plays, fills it with
 * localised texts processed against the dynamic properties, and registers each balloon with
 * CutsceneModule. When every balloon is destroyed or completed, UpdateCheck jumps the director to
 * the clip's end. With PauseOnBalloonOpen, a pause at the clip's end rewinds the director to the
 * clip's start until that confirmation arrives, so the timeline holds on this clip. Balloons are
 * closed when the playable is destroyed, or at such a pause when no rewind happens.
 */
using ProjectSchoolNs;
using UnityEngine.Playables;
using Zennerix.CharacterSystem;
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CharacterBalloonBehaviour : CustomBehaviour
{
    private CharacterBalloon clipAsset => (CharacterBalloon)this.clip.asset;
    /// <summary>
    /// Only ever set to true, so every later OnBehaviourPlay returns at once; this keeps the rewind
    /// in OnBehaviourPause from opening a second set of balloons.
    /// </summary>
    private bool isStart;
    public List<BalloonBaseComponent> balloon;
    private List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;

    /// <summary>
    /// True once no open balloon remains; OnBehaviourPause rewinds only while this is false.
    /// </summary>
    private bool isConfirm;





    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (isStart)
        {
            return;
        }
        isConfirm = false;
        isStart = true;
        ClearBalloon();
        base.OnBehaviourPlay(playable, info);
        balloon = new List<BalloonBaseComponent>();

        CutSceneConfig skip = null;
        // A skipping CutSceneConfig on the bound object, or a skipping CutSceneV2 event circle,
        // shows no balloons, and because isStart is already set they are not opened on a later
        // play either.
        currentGameObject.TryGetComponent<CutSceneConfig>(out skip);
        if (skip != null) //编辑器里面的
        {
            if (skip.isSkipping)
            {
                return;
            }
        }

        if (currentEventCircle != null)
        {
            CutSceneV2 skipCutscene = currentEventCircle as CutSceneV2;
            if (skipCutscene != null)
            {
                if (skipCutscene.isSkipping)
                {
                    return;
                }
            }
        }



        if (currentActor != null)
        {
            // The texts are resolved once and shared by all agents.
            string data1 = clipAsset.data1I18n.GetText().TextProcess(porperty);
            string data2 = clipAsset.data2I18n.GetText().TextProcess(porperty);
            string data3 = clipAsset.data3I18n.GetText().TextProcess(porperty);

            foreach (var v in currentActor.agentList)
            {
                if (clipAsset.SetEmote)
                {
                    // The emote is set for every agent, including those without a Character.
                    v.emote = clipAsset.emote;
                }
                if (v.Character != null)
                {
                    BalloonParameter p = new BalloonParameter();
                    // With a fake actor the balloon follows the agent object, otherwise its
                    // Character.
                    p.Target = currentEventCircle != null && currentEventCircle.useFakeActor ? v as I_FollowableTarget : v.Character as I_FollowableTarget;
                    p.Follow = clipAsset.follow;
                    p.StayTime = clipAsset.lifeTime;
                    p.Key = clipAsset.BalloonUIKey;
                    p.Data1 = data1;
                    p.Data2 = data2;
                    p.Data3 = data3;
                    p.UseUnscaleMode = clipAsset.UseUnscaleTime;
                    p.UIlayer = clipAsset.layer;
                    // Overrides the localised Data2 with the character id when the clip asks for it.
                    if (clipAsset.UseCharacterGUIDtoData2)
                    {
                        p.Data2 = v.Character.Id.ToString();
                    }
                    p.checkFloor = true;
                    var c = FrameworkNs.Module<UIBalloonSystem>.Instance.CreateUIBalloon(p);
                    if (c)
                    {
                        // Each balloon's destruction re-runs UpdateCheck.
                        c.OnDestory += UpdateCheck;
                        balloon.Add(c);
                        //在这里进行注册
                        FrameworkNs.Module<CutsceneModule>.Instance.RegisterCutsceneBalloon(c);
                    }
                }
            }
        }
    }

    void ClearBalloon()
    {
        if (balloon != null)
        {
            foreach (var v in balloon)
            {
                FrameworkNs.Module<CutsceneModule>.Instance?.CloseCutsceneBalloon(v);
            }
            balloon.Clear();
        }
    }


    /// <summary>
    /// isConfirm ends true only when every tracked balloon is null, destroyed or completed, and an
    /// empty list counts as confirmed. If the director is then still before clip.end, it jumps
    /// there and evaluates at once; for example, a clip spanning 2s to 5s whose balloons close at
    /// 3s continues from 5s.
    /// </summary>
    void UpdateCheck()
    {
        isConfirm = true;
        if (balloon != null)
        {
            foreach (var v in balloon)
            {
                if (v && !v.isDestory && !v.IsCompleted)
                {
                    isConfirm = false;
                }
            }
        }

        if (isConfirm && currentEventCircle && currentEventCircle.director && currentEventCircle.director.time < clip.end)
        {
            currentEventCircle.director.time = clip.end;
            currentEventCircle.director.Evaluate();
        }
    }


    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        var time = playable.GetTime();

        // Only a pause at the clip's end counts: the local time is compared with the duration as
        // floats, for example 3.0 against 3.0 for a 3-second clip.
        if (clipAsset.PauseOnBalloonOpen && Mathf.Approximately((float)time, (float)clip.duration))
        {
            if (Application.isPlaying && !isConfirm && currentEventCircle != null)
            {
                // Rewinding keeps the director replaying this clip while balloons are open; the
                // replay opens no new balloons because isStart is already set.
                currentEventCircle.director.time = clip.start;
                currentEventCircle.director.Evaluate();
            }
            else
            {
                ClearBalloon();
            }
        }
        base.OnBehaviourPause(playable, info);
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        base.OnPlayableDestroy(playable);
        // Closes the balloons when the graph destroys this playable, so they are not left open.
        ClearBalloon();
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        base.ProcessFrame(playable, info, playerData);
    }

}
