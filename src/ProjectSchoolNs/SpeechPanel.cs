/*
 * Runs the speech mini-game panel. StartSpeech binds the event circle, resets the listener state
 * and atmosphere, and collects the themes that have at least one usable topic; SetData then builds
 * one clickable block per option of a SpeechBranchNode. A click plays a clip, and the director's
 * stopped event chains into OnEndPlayPrinciple, which applies the option's state transition and
 * atmosphere change, then into OnEndPlayStudent, which picks an output port and advances the node.
 * branchNode, pickedOption, pickedOptionID, currentTheme and topics carry the choice across these
 * callbacks, so StartSpeech must run before SetData.
 */
using Cinemachine;
using FrameworkNs.UINs;
using Helpers2;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FrameworkNs;
using Zennerix.MissionSystem;
using Extensions = FrameworkNs.Extensions;
using Zennerix.School.Speech;
using EventCircle;
using FrameworkNs.UtilitiesNs;
using TMPro;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    class SpeechPanel : SingletonMonoBehaviour<SpeechPanel>
    {
        /// <summary>
        /// Denominator of the score text; the atmosphere itself is 0..1.
        /// </summary>
        const int max = 100;

        [SerializeField] TextMeshProUGUI title;
        [SerializeField] RectTransform themePanel;
        [SerializeField] RectTransform buttonPanel;

        [SerializeField] SampleSlider valueSlider;
        [SerializeField] TextMeshProUGUI valueText;

        [SerializeField] TextMeshProUGUI levelText;

        [SerializeField] TextMeshProUGUI stateText;
        [SerializeField] Image stateIcon;

        /// <summary>
        /// One colour per atmosphere level; SpeechEnd copies this array.
        /// </summary>
        public Color[] levelColors;
        public TweenPlayer UpTween;
        public TweenPlayer DownTween;
        public TweenPlayer TopicSelectTween;
        [SerializeField] TweenPlayer atmosphereChangeTween;

        public TweenPlayer GetbuffTween;

        [SerializeField] TextMeshProUGUI atmosphereChangeText;
        public TextMeshProUGUI GetbuffText;

        [FormerlySerializedAs("slider")] public SampleSlider remainslider;
        public TextMeshProUGUI remainTime;

        /// <summary>
        /// Current listener state; its id is what the option transitions match against.
        /// </summary>
        SpeechState studentState;

        public I18nText[] levelNamesI18n => TextTable.GlobalTable.levelNamesI18n;
        EventCircleInstanceV2 eventCircle;
        
        float _atmosphere;
        public float atmosphere
        {
            get => _atmosphere;
            private set
            {
                value = Mathf.Clamp01(value);
                _atmosphere = value;

                this.valueSlider.value = value;
                // Rounded up for display, unlike the result screen, so 0.305 shows 31/100.
                this.valueText.text = $"{Mathf.CeilToInt(value * 100)}/{max}";

                // Same banding as the result screen: 0.3 gives level 1, and 1.0 is capped to 3.
                int level = (int)(value / 0.25f);
                if (level > 3)
                {
                    level = 3;
                }
                if (levelNamesI18n?.Length > level)
                {
                    this.levelText.text = levelNamesI18n[level].GetText();
                }
            }
        }
        [SerializeField] Color decreaseAtmosphereColor;
        [SerializeField] Color increaseAtmosphereColor;

        /// <summary>
        /// Theme picked in the last theme round; its topics feed the next topic round.
        /// </summary>
        SpeechTheme currentTheme;

        /// <summary>
        /// Theme rounds left; set in StartSpeech and decremented by each theme round in SetData.
        /// </summary>
        int themeCount;

        SpeechBranchNode branchNode;

        SpeechOption pickedOption;
        /// <summary>
        /// Index of the clicked option: in theme rounds it indexes the configured theme list, in
        /// topic rounds the topics list, otherwise it becomes the output port number.
        /// </summary>
        int pickedOptionID;

        [SerializeField] SpeechStageUI[] stageBlocks;
        SpeechStageUI currentStageBlock;

        /// <summary>
        /// Read by SpeechEnd.SetData, which skips entries with a zero delta.
        /// </summary>
        public readonly List<(CharacterEventEffect buff, int delta)> buffs = new List<(CharacterEventEffect buff, int delta)>();
        /// <summary>
        /// Themes still on offer; a theme leaves this list once it is picked.
        /// </summary>
        readonly List<SpeechTheme> availableThemes = new List<SpeechTheme>();

        /// <summary>
        /// Mission ids of the topic options in the order they were shown, so pickedOptionID maps
        /// back to a sub-mission.
        /// </summary>
        readonly List<long> topics = new List<long>();

        protected override void Awake()
        {
            base.Awake();
            this.Clear();
            // Assigned to the field directly, bypassing the setter, so the slider and texts are
            // not touched here.
            this._atmosphere = 0;
            this.remainTime.gameObject.SetActive(false);
            this.remainslider.gameObject.SetActive(false);
        }

        public void StartSpeech(EventCircleInstanceV2 eventCircle)
        {
            this.eventCircle = eventCircle;

            // Passing false only updates the state label, colour and icon, with no clip or sound.
            this.SetStudentState(SpeechStateID.平静, false);
            this.atmosphere = 0.1f;

            this.availableThemes.Clear();
            // A theme is kept when any of its topics is unlocked in topicUnlockDict, has a mission
            // graph, and has a first SpeechTopicNode that is absent, has no condition, or passes
            // it.
            this.availableThemes.AddRange(Module<SpeechModule>.Instance.SpeechModuleConfig.themes.Where((SpeechTheme theme) =>
            {
                return theme.topics.Any((long topic) =>
                {
                    if (!(Module<SpeechModule>.Instance.topicUnlockDict.TryGetValue((SpeechModule.MissionID)topic, out bool unlocked) && unlocked) ||
                        !Module<MissionModule>.Instance.TryGetMissionGrphAsset(topic, out var grph))
                    {
                        return false;
                    }
                    var topicNode = grph.nodes.FirstT<SpeechTopicNode>();
                    return !(topicNode && topicNode.condition != null && !topicNode.condition.IsPassed(null));
                });
            }));
            // Rounds are capped by both the module setting and the usable themes: a setting of 3
            // with 2 usable themes gives 2.
            this.themeCount = Mathf.Min(Module<SpeechModule>.Instance.availableThemeCount, this.availableThemes.Count);

            // Must come after themeCount is set, since the number of visible stage blocks depends
            // on it.
            this.InitStages();
        }

        public void ModifyAtmosphere(float delta, bool playAnimation)
        {
            // delta is in percentage points: 15 added to 0.1 gives 0.25, which is level 1; the
            // setter clamps the sum.
            atmosphere += delta / 100;
            // The change text and its tween update even when playAnimation is false; only the up
            // and down tweens depend on it.
            this.atmosphereChangeTween.SetForwardDirectionAndEnabled();

            // A delta of zero takes the decrease colour.
            var color = delta > 0 ? this.increaseAtmosphereColor : this.decreaseAtmosphereColor;
            // Uses the current state's name, so a caller that changes the state first gets the new
            // name.
            this.atmosphereChangeText.text = FrameworkNs.Framework.I18nMgr.GetFormartText("key演讲氛围改变", "听众现在感到很{0}，气氛{1}", this.studentState.nameI18n.GetText(), TextUtil.AddOrMinus(delta).ColorRichText(color));
            if (!playAnimation)
            {
                return;
            }
            if (delta < 0)
            {
                this.DownTween.SetForwardDirectionAndEnabled();
            }
            else if (delta > 0)
            {
                this.UpTween.SetForwardDirectionAndEnabled();
            }
        }

        /// <param name="playClip">学生是否以说话的方式进入该状态</param>
        public void SetStudentState(SpeechStateID id, bool playClip)
        {
            // Zero means keep the current state; its entry is then read again from stateDict.
            if (id == 0)
            {
                id = this.studentState.id;
            }
            // An id missing from stateDict leaves everything unchanged, including the sound.
            if (Module<SpeechModule>.Instance.stateDict.TryGetValue(id, out SpeechState state))
            {
                this.studentState = state;
            }
            else { return; }


            stateText.text = studentState.nameI18n.GetText();
            stateText.color = studentState.color;
            stateIcon.sprite = studentState.icon;

            if (playClip)
            {
                // The clip plays only if the event circle owns it; the sound below plays either
                // way.
                if (studentState.clip != null && eventCircle.Clips.Contains(studentState.clip))
                {
                    eventCircle.porperty.SetPorperty("学生说话剧本", studentState.dialogue);
                    var director = eventCircle.director;
                    // With no extrapolation the director stops at the clip's end and raises
                    // stopped, which the handlers below rely on.
                    director.extrapolationMode = DirectorWrapMode.None;
                    foreach (var track in studentState.clip.GetOutputTracks())
                    {
                        // Each Cinemachine track is bound to the cutscene camera brain before
                        // playing.
                        if (track is CinemachineTrack)
                        {
                            director.SetGenericBinding(track, CutsceneModule.Instance.CutsceneCameraControl.CinemachineBrain);
                        }
                    }

                    this.eventCircle.PlayClip(studentState.clip);
                }
                Singleton<AudioManager>.Instance.PlayOneShot(studentState.SFX);
            }
        }

        public void SetData(SpeechBranchNode node)
        {
            IReadOnlyList<SpeechOption> options;
            if (node.isChoosingTheme)
            {
                // A theme round with no rounds or no themes left exits through the noTheme port
                // and builds nothing.
                if (this.themeCount == 0 || this.availableThemes.Count == 0)
                {
                    node.Activate("noTheme");
                    return;
                }

                // Counts this round against the limit set in StartSpeech.
                this.themeCount--;
            }
            else
            {
                TopicSelectTween.SetForwardDirectionAndEnabled();
            }

            this.branchNode = node;

            if (node.hasSubMission)
            {
                List<SpeechOption> _options = new List<SpeechOption>();
                options = _options;
                if (node.isChoosingTheme)
                {
                    // All configured themes are added, not only available ones, so option i
                    // matches themes[i]; unavailable ones are skipped in the loop below.
                    foreach (var theme in Module<SpeechModule>.Instance.SpeechModuleConfig.themes)
                    {
                        _options.Add(theme.button);
                    }
                }
                else
                {
                    // Topics are filtered again by unlock state, mission graph and condition, but
                    // here a topic without a SpeechTopicNode is dropped; topics stays parallel to
                    // the options list.
                    this.topics.Clear();
                    foreach (long missionID in this.currentTheme.topics)
                    {
                        if (Module<SpeechModule>.Instance.topicUnlockDict.GetValueOrDefault((SpeechModule.MissionID)missionID, false) &&
                            Module<MissionModule>.Instance.TryGetMissionGrphAsset(missionID, out MissionGrph grph))
                        {
                            SpeechTopicNode topicNode = grph.nodes.FirstT<SpeechTopicNode>();
                            if (topicNode)
                            {
                                if (topicNode.condition is null || topicNode.condition.IsPassed(null))
                                {
                                    _options.Add(topicNode.topic);
                                    this.topics.Add(missionID);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a sub-mission the node's own buttons are shown.
                options = node.Buttons;
            }

            // Always false here, so vote marks stay hidden.
            bool showVoteMark = false;

            var parent = node.isChoosingTheme ? this.themePanel : this.buttonPanel;
            var assetName = node.isChoosingTheme ? "SpeechThemeBlock" : "SpeechWordBlockV2";
            // The theme panel is shown only in theme rounds; buttonPanel's visibility is not
            // changed.
            themePanel.gameObject.SetActive(node.isChoosingTheme);


            this.title.text = node.titleI18n.GetText();
            
            // Blocks from earlier rounds are not cleared here; OnSelectOption clears them after a
            // click.
            for (int i = 0; i < options.Count; i++)
            {
                if (node.isChoosingTheme)
                {
                    var theme = Module<SpeechModule>.Instance.SpeechModuleConfig.themes[i];

                    // Skipping keeps i unchanged, so a click still indexes the full theme list.
                    if (!this.availableThemes.Contains(theme))
                    {
                        continue;
                    }

                }

                var option = options[i];

                // Both prefab names are looked up through the same SpeechWordBlockV2 component.
                var block = UnityEngine.Object.Instantiate(Zennerix.ObjectTable.GetUIData(assetName), parent).GetComponent<SpeechWordBlockV2>();

                block.title.text = option.GetText();
                block.description.text = option.GetDescription();
                block.tips.OverrideTipsData = option.GetDescription();
                block.post.sprite = option.icon;
                if (block.vote)
                {
                    block.vote.gameObject.SetActive(showVoteMark);
                }
                if (block.topVoteMark)
                {
                    block.topVoteMark.SetActive(showVoteMark);
                }

                // Copied per iteration so each listener keeps its own index rather than the loop's
                // final value.
                var temp = i;
                block.button.onClick.AddListener(() =>
                {
                    this.pickedOptionID = temp;
                    this.pickedOption = options[temp];

                    this.OnSelectOption();
                });
            }



        }

        void OnSelectOption()
        {
            // Removes the option blocks and title, so the options cannot be clicked again while
            // the clips play.
            this.Clear();

            // Any talk balloons still open on the front UI layer are closed.
            foreach (var balloon in FrameworkNs.Singleton<UIManager>.Instance.GetLayerTransform(UILayer.FrontUI).GetComponentsInChildren<TalkBalloon>())
            {
                balloon.DestroyBalloon();
            }

            // The picked option's dialogue is set before the clip starts.
            eventCircle.porperty.SetPorperty("校长说话剧本", this.pickedOption.principleDialogue);

            var director = this.eventCircle.director;
            director.extrapolationMode = DirectorWrapMode.None;
            // Always the clip at index 4 of the event circle.
            var clip = eventCircle.Clips[4];
            foreach (var track in clip.GetOutputTracks())
            {
                if (track is CinemachineTrack)
                {
                    director.SetGenericBinding(track, CutsceneModule.Instance.CutsceneCameraControl.CinemachineBrain);

                }

            }
            this.eventCircle.PlayClip(clip);

            // Removing first keeps exactly one subscription even if an earlier one was never
            // raised.
            director.stopped -= this.OnEndPlayPrinciple;
            director.stopped += this.OnEndPlayPrinciple;

            // The topic picker slides back out only in non-theme rounds, matching where SetData
            // slid it in.
            if (!this.branchNode.isChoosingTheme)
            {
                this.TopicSelectTween.SetBackDirectionAndEnabled();
            }
        }

        void OnEndPlayPrinciple(PlayableDirector director)
        {
            // One-shot: unsubscribing stops later stops of the same director from running this
            // again.
            director.stopped -= this.OnEndPlayPrinciple;

            if (this.pickedOption.stateTransitions is not null)
            {
                SpeechStateTransition? valueOrNullable = null;
                // A transition from the current state wins; failing that, the first one with
                // source None is used as a fallback.
                foreach (var transition in this.pickedOption.stateTransitions)
                {
                    if (transition.source == this.studentState.id)
                    {
                        valueOrNullable = transition;
                        break;
                    }
                }
                if (valueOrNullable is null)
                {
                    foreach (var transition in this.pickedOption.stateTransitions)
                    {
                        if (transition.source == SpeechStateID.None)
                        {
                            valueOrNullable = transition;
                            break;
                        }
                    }
                }
                if (valueOrNullable is SpeechStateTransition transition2)
                {
                    // A target of 0 keeps the current state, as SetStudentState does.
                    var targetID = transition2.target == 0 ? this.studentState.id : transition2.target;
                    // Evaluated with the same test SetStudentState uses, before the state changes,
                    // to know whether a clip will start and so raise another stop.
                    bool clipWillPlay = Module<SpeechModule>.Instance.stateDict.TryGetValue(targetID, out SpeechState targetState) &&
                        targetState.clip != null && this.eventCircle.Clips.Contains(targetState.clip);
                    this.SetStudentState(transition2.target, true);
                    // Runs after the state change, so the atmosphere message names the new state.
                    this.ModifyAtmosphere(transition2.deltaAtmosphere, true);
                    // If a clip plays, wait for its stop; otherwise continue at once below.
                    if (clipWillPlay)
                    {
                        director.stopped -= this.OnEndPlayStudent;
                        director.stopped += this.OnEndPlayStudent;
                        return;
                    }
                }
            }
            // Reached when the option has no transitions, none of them matches, or no clip was
            // started.
            this.OnEndPlayStudent(director);
        }

        void OnEndPlayStudent(PlayableDirector director)
        {
            director.stopped -= this.OnEndPlayStudent;

            string port;
            if (branchNode.isChoosingTheme)
            {
                // A picked theme sets the sub-mission and is removed from availableThemes so later
                // rounds cannot offer it again.
                port = "onPickTheme";

                this.currentTheme = Module<SpeechModule>.Instance.SpeechModuleConfig.themes[pickedOptionID];
                branchNode.subMissionID = this.currentTheme.themeSubMission;

                this.availableThemes.Remove(currentTheme);
            }
            else if (branchNode.isChoosingTopic)
            {
                port = "onPickTopic";
                // topics was built parallel to the options, so the index maps to the chosen
                // mission id.
                branchNode.subMissionID = this.topics[pickedOptionID];
            }
            else
            {
                // Plain branches leave through the port for the button index, e.g. output 2 for
                // the third button.
                port = $"output {pickedOptionID}";
            }

            this.branchNode.TryActionConnectNode(port);

        }

        void InitStages()
        {
            // Block 0 is always shown; blocks 1 to 3 only up to themeCount, so 2 shows blocks 1
            // and 2. stageBlocks needs at least four entries.
            for (int i = 1; i < 4; i++)
            {
                this.stageBlocks[i].gameObject.SetActive(i <= this.themeCount);
            }

            this.currentStageBlock = this.stageBlocks[0];
        }

        /// <summary>
        /// Each stage takes two calls: the first shows its enter background, the second marks it
        /// finished and moves on.
        /// </summary>
        public void ForwardStage()
        {
            if (!this.currentStageBlock.enterBackground.gameObject.activeSelf)
            {
                this.currentStageBlock.enterBackground.gameObject.SetActive(true);
                return;
            }

            this.currentStageBlock.enterBackground.gameObject.SetActive(false);
            this.currentStageBlock.finishMark.gameObject.SetActive(true);
            if (currentStageBlock.text)
            {
                this.currentStageBlock.text.gameObject.SetActive(false);
            }

            var index = Extensions.IndexOf(this.stageBlocks, currentStageBlock);
            // Moves to the next block that is still shown, skipping hidden ones; if none is left,
            // the finished block stays current.
            if (index < this.stageBlocks.Length - 1)
            {
                do index++; while (index < this.stageBlocks.Length && !this.stageBlocks[index].gameObject.activeSelf);
                if (index < this.stageBlocks.Length)
                {
                    this.currentStageBlock = this.stageBlocks[index];
                }
            }
        }
        void Clear()
        {
            // Destroys all option blocks in both panels.
            Helpers.DestroyAllChild(this.themePanel);
            Helpers.DestroyAllChild(this.buttonPanel);

            this.title.text = null;
        }
    }


}
