/*
 * Plays one dialogue block for each agent of the bound actor. On play it looks up a DialogueConfig
 * in the dynamic properties by the clip's Name, picks a chapter (fixed or read from a property),
 * chooses a block for each agent and opens a balloon with that block's text. Each frame,
 * ProcessFrame then drives every agent's animation key from its block's animation. With root
 * motion it moves the actor point or sets the agent offset, and it applies the block's emote as a
 * character status. The chosen blocks live in dalogueBlocks, indexed like agentList, and
 * OnBehaviourPlay must fill it before frames have any effect.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.DialogueNs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Scripting;
using EventCircle;
using System;
using Zennerix.CharacterSystem;

[System.Serializable]
public class CharacterDialogBehaviour : CustomBehaviour
{
    private CharacterDialogClip clipAsset => (CharacterDialogClip)this.clip.asset;
    /// <summary>
    /// One block per agent index; it stays empty until OnBehaviourPlay succeeds, and agents beyond
    /// its length are skipped each frame.
    /// </summary>
    DialogueBlock[] dalogueBlocks = new DialogueBlock[0];

    /// <summary>
    /// Local clip time of the previous frame, used as the start of each root-motion delta.
    /// </summary>
    private float curTime = 0;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // cacheTime keeps the previous time so the delta covers only this frame; for example,
        // 1.20s to 1.25s yields 0.05s of motion.
        float cacheTime = curTime;
        curTime = Convert.ToSingle(playable.GetTime());
        if (currentActor == null)
        {
            return;
        }
        for (var i = 0; i < currentActor.agentList.Count; i++)
        {
            if (i < dalogueBlocks.Length)
            {
                var dialogue = dalogueBlocks[i];
                if (dialogue.Animation != null)
                {
                    var agent = currentActor.agentList[i];
                    // Samples the animation key at the local clip time with the block's speed.
                    agent.animationKey = dialogue.Animation.Value.animationConfig.CalcutaleAnimationKey(0, dialogue.Animation.Value.Speed, curTime, false, 0);
                    if (dialogue.Animation.Value.UseRootMotion)
                    {
                        // With no layout and an actor point, the root-motion delta moves the point
                        // itself: xyz is rotated by the point's local rotation and w is added as
                        // yaw. Otherwise the absolute position at curTime becomes the agent's
                        // offset.
                        if (agent.actor.getLayout == null && agent.actor.actorPoint)
                        {
                            var deltaPos = dialogue.Animation.Value.config.CalcDeltaPos(dialogue.Animation.Value.animationConfig, 0, dialogue.Animation.Value.Speed, cacheTime, curTime, false, 0);


                            agent.actor.actorPoint.localPosition += agent.actor.actorPoint.localRotation * deltaPos.ToVector3();
                            agent.actor.actorPoint.localEulerAngles += new Vector3(0, deltaPos.w, 0);
                        }
                        else
                        {
                            agent.Offset = dialogue.Animation.Value.config.CalcPos(dialogue.Animation.Value.animationConfig, 0, dialogue.Animation.Value.Speed, curTime);
                        }
                    }
                }
            }
        }

        // Emotes are applied in a second pass, and agents without a Character are skipped.
        for (var i = 0; i < currentActor.agentList.Count; i++)
        {
            if (i < dalogueBlocks.Length)
            {
                var agent = currentActor.agentList[i];
                if (agent.Character != null)
                {
                    var dialogue = dalogueBlocks[i];
                    if (dialogue.UseEmote)
                    {
                        EmoteStatus status = new EmoteStatus(dialogue.Emote);
                        // Applied again every frame as a status with priority 999 and duration -1.
                        agent.Character.SetSpecialStatus(status);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Does not call the base; it resets the blocks and the actor first, so any failed lookup below
    /// leaves ProcessFrame with nothing to do, and it resolves the actor itself by BindingKey.
    /// </summary>
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        dalogueBlocks = new DialogueBlock[0];
        // Root-motion timing starts at the play time, so the first frame's delta is measured from
        // there.
        curTime = Convert.ToSingle(playable.GetTime());
        currentEventCircle = currentGameObject.GetComponent<EventCircleInstanceV2>();
        currentActor = null;
        if (currentEventCircle == null)
        {
            return;
        }

        DialogueConfig config;
        // Name is a property key whose value must be a DialogueConfig; a missing one logs an error
        // and ends the play.
        if (!this.porperty.TryGetPorpertyValue(clipAsset.Name, out config))
        {
            Debug.LogError(string.Format("没有剧本: {0}", clipAsset));

            return;
        }


        if (config.DialogueChapters == null)
        {
            Debug.LogError(string.Format("没有剧本: {0} {1}", clipAsset, config.name));
            return;
        }

        //按照动态修改章节
        var clipchapter = clipAsset.Chapter;
        // When ChapterDynamicName names a property that holds an int, that int replaces Chapter.
        if (clipAsset.ChapterDynamicName != null)
        {
            if (this.porperty.TryGetPorpertyValue(clipAsset.ChapterDynamicName, out int targetChapter))
            {
                clipchapter = targetChapter;
            }
        }

        // With 3 chapters only 0 to 2 pass; anything else logs and returns.
        if (clipchapter < 0 || clipchapter >= config.DialogueChapters.Count)
        {
            Debug.LogError(string.Format("没有找到指定的章节: {0} {1} {2}", clipAsset, config.name, clipchapter));
            return;
        }

        DialogueChapter chapter = config.DialogueChapters[clipchapter];
        if (chapter.DialogueBlocks == null || chapter.DialogueBlocks.Count <= 0)
        {
            return;
        }

        // A fixed Index must fall within the chapter's blocks; random choice skips this check.
        if (!clipAsset.RandomChoise)
        {
            if (clipAsset.Index < 0 || clipAsset.Index >= chapter.DialogueBlocks.Count)
            {
                return;
            }
        }

        // If several actors share the name, the last one wins.
        foreach (var v in currentEventCircle.Actors) //  向对应的演员身上添加效果
        {
            if (v.actornName == BindingKey)
            {
                currentActor = v;
            }
        }

        if (currentActor == null) return;
        if (currentActor.agentList.Count <= 0) return;

        // Sized to agentList as it is now, and ProcessFrame later indexes both by the same i.
        dalogueBlocks = new DialogueBlock[currentActor.agentList.Count];
        for (var i = 0; i < currentActor.agentList.Count; i++)
        {
            var agent = currentActor.agentList[i];

            DialogueBlock curDBlock;
            if (clipAsset.RandomChoise == true)
            {
                // Each agent draws its own block; GetCurOne receives each block's Probility.
                curDBlock = chapter.DialogueBlocks.GetCurOne((t) => { return t.Probility; });
            }
            else
            {
                curDBlock = chapter.DialogueBlocks[clipAsset.Index];
            }

            dalogueBlocks[i] = curDBlock;

            var balonConfi = config.Balloon;

            // A block's own OverrideBalloon replaces the config's balloon settings.
            if (curDBlock.OverrideBalloon != null)
            {
                balonConfi = curDBlock.OverrideBalloon;
            }

            // A balloon opens only with non-empty dialogue text, a balloon type name and a
            // Character; otherwise the block is still stored and drives animation.
            if (!string.IsNullOrEmpty(curDBlock.DialogueI18n.Value) && !string.IsNullOrEmpty(balonConfi.TypeName) && agent.Character != null)
            {
                BalloonParameter p = new BalloonParameter();
                p.Target = agent.Character;
                p.Follow = balonConfi.Follow;
                p.StayTime = balonConfi.LifeTime;
                p.Key = balonConfi.TypeName;
                p.Data1 = curDBlock.GetDialogue();
                p.UseUnscaleMode = balonConfi.UseUnscaleTime;
                p.UIlayer = balonConfi.UILayer;
                p.checkFloor = true;
                FrameworkNs.Module<UIBalloonSystem>.Instance.CreateUIBalloon(p);
            }
        }
    }

    /// <summary>
    /// Pausing leaves the balloons and statuses as they are.
    /// </summary>
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        var time = playable.GetTime();
    }
    /// <summary>
    /// Character status that only carries an emote; its key, priority and default duration are
    /// fixed, and StartStatus and EndStatus do nothing.
    /// </summary>
    private class EmoteStatus : CharacterBehaviour.CharacterStatus
    {
        public EmoteStatus(Emote emote)
        {
            GetEmote = emote;
        }
        public Emote GetEmote { get; set; }
        public string key => "emoteStatus";
        public float priority => 999;
        public string textCmoounicateData => "";
        public CharacterBehaviour.CharacterButtonConfig[] ButtonsConfig => null;
        public CharacterEntity character { get; set; }
        public float _duration = -1.0f;
        public float duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }
        public float StartTime { get; set; }

        public void StartStatus()
        {

        }
        public void EndStatus()
        {

        }
    }

}
