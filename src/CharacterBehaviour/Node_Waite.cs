/*
 * Makes a character wait for a set time, or until a break condition input turns true, and then
 * leaves through outOnEndWaite. The time comes from the waiteTime port or from the length of the
 * wait animation. Animations can optionally play when the wait starts, when it resumes and when it
 * ends. When ShowIcon is on, a ProgressState becomes the character's special status while waiting.
 * OnUpdate feeds it the elapsed fraction so a progress icon above the character fills up. OnEnd
 * removes the status.
 */
using System;
using ProjectSchoolNs;
using UnityEngine;
using XNode;
using Sirenix.OdinInspector;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;


namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class WaiteNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outOnEndWaite;

        /// <summary>
        /// Default wait in seconds; a connected waiteTime port overrides it. Used only when
        /// useAnimationTime is off.
        /// </summary>
        public float waiteTime;
        public bool BreakCondition;
        public bool playerAnimation;
        public PlayCharacterAnimation WaiteAnimation;
        public bool playerEndAnimation;
        public PlayCharacterAnimation EndAnimation;
        /// <summary>
        /// Takes the wait duration from the wait animation's length at its playback speed. OnStart
        /// applies this only when playerAnimation is also on.
        /// </summary>
        public bool useAnimationTime;


        public bool ShowIcon;
 
        public string IconKey;
        public string ProgressIconKey;
        /// <summary>
        /// Nullable. When set, the progress icon uses this one colour at every progress value.
        /// </summary>
        public Color? Color;
        public SceneIconElementGroup.IconLocation IconLocation;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new WaiteNodeBehaviour();
        }

        public class WaiteNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<WaiteNode>
        {
            private float startTime;
            /// <summary>
            /// Duration resolved in OnStart, compared against the time elapsed since startTime.
            /// </summary>
            private float tempWaiteTime;
            /// <summary>
            /// Created on the first start and reused on later starts of this behaviour. IconKey,
            /// colour and location are fixed at creation; only ProgressIconKey is refreshed on each
            /// start.
            /// </summary>
            private ProgressState  progressState;
            /// <summary>
            /// Seeded from the node's field at start. Each update then reads the BreakCondition
            /// port, using the last value as the default.
            /// </summary>
            public bool breakCondition;
            protected override void OnStart()
            {
                // The port value, when present, takes the place of the node's own WaiteAnimation.
                // It is read even when playerAnimation is off.
                PlayCharacterAnimation playerAnimation = GetInputValue<PlayCharacterAnimation>(nameof(Node.WaiteAnimation),Node.WaiteAnimation);
                this.breakCondition = Node.BreakCondition;
                if (Node.ShowIcon)
                {
                    if (progressState == null)
                    {
                        progressState = new ProgressState();
                        progressState.IconKey = Node.IconKey;
                        if (Node.Color != null)
                        {
                            progressState.OnGetColorFromProgress += (_) => { return (Color)Node.Color; };
                        }
                        progressState.IconLocation = Node.IconLocation;
                    }
                    progressState.ProgressIconKey = Node.ProgressIconKey;
                    CharacterEntity.SetSpecialStatus(progressState);
                }
                this.startTime = CurrentTime;
                if (Node.playerAnimation)
                {
                    playerAnimation.Play(this.CharacterEntity);
                    if (Node.useAnimationTime)
                    {
                        this.tempWaiteTime = playerAnimation.animationConfig.GetAnimationLength(playerAnimation.Speed);
                    }
                }


                if (!Node.useAnimationTime)
                {
                    this.tempWaiteTime = GetInputValue<float>(nameof(Node.waiteTime), Node.waiteTime);
                }
            }

            protected override void OnUpdate()
            {
                this.breakCondition = GetInputValue<bool>(nameof(Node.BreakCondition), this.breakCondition);
                
                if (progressState != null)
                {
                    // A zero duration shows a full bar at once. Otherwise progress is elapsed time
                    // over duration, clamped to 0..1; for example, 1.5 s into a 3 s wait gives
                    // 0.5.
                    float percent = this.tempWaiteTime == 0f ? 1f : Mathf.Clamp01((CurrentTime - this.startTime) / this.tempWaiteTime);
                    progressState.SetProgress(percent);
                }

                // The comparison is strictly greater, so even a zero duration needs some time to
                // pass. A true break condition ends the wait on the same update.
                if (CurrentTime - this.startTime > this.tempWaiteTime || breakCondition)
                {
                    this.OutPutNodeName = nameof(Node.outOnEndWaite);
                    this.End();
                }
            }

            protected override void OnEnd()
            {
                if (progressState != null)
                {
                    // The status is cleared only if it is still the character's special status, so
                    // a status set by something else in the meantime is left in place.
                    if (CharacterEntity.SpecialStatus == progressState)
                    {
                        CharacterEntity.SetSpecialStatus(null);
                    }
                }
                
                // The port value is read even when playerEndAnimation is off, though it is played
                // only when that flag is on.
                PlayCharacterAnimation endAnimation = GetInputValue<PlayCharacterAnimation>(nameof(Node.EndAnimation),Node.EndAnimation);
                if (Node.playerEndAnimation)
                {
                    endAnimation.Play(this.CharacterEntity);
                }
            }

            /// <summary>
            /// Replays the wait animation after the step is resumed. startTime is not reset, so
            /// time spent paused still counts toward the wait.
            /// </summary>
            protected override void OnResume()
            {
                if (!Node.playerAnimation) return;
                PlayCharacterAnimation playerAnimation = GetInputValue<PlayCharacterAnimation>(nameof(Node.WaiteAnimation),Node.WaiteAnimation);
                playerAnimation.Play(this.CharacterEntity);
            }
        }
    }

    /// <summary>
    /// A character status that draws an icon with a progress bar over its character. StartStatus
    /// creates the icon on first use and then shows or hides it by the character's visibility.
    /// SetProgress updates the fill, and EndStatus hides the icon and drops it, so the next
    /// StartStatus creates a new one.
    /// </summary>
    public class ProgressState : CharacterStatus
    {
        public string IconKey;
        public string ProgressIconKey;
        public float _duration = -1;

        SceneIconElementGroup sceneiconEffect;

        public Emote GetEmote => Emote.Normal;
        public Func<float, Color> OnGetColorFromProgress;
        public SceneIconElementGroup.IconLocation IconLocation;


        public string key { get { return "ProgressState"; } }

        public float priority
        {
            get
            {
                return 999;
            }
        }

        public string textCmoounicateData
        {
            get
            {
                return "";
            }
        }

        public CharacterButtonConfig[] ButtonsConfig
        {
            get
            {
                return null;
            }
        }

        public CharacterEntity character { get; set; }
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

        public void SetProgress(float progress)
        {
            // Has no effect before StartStatus has made the icon, or after EndStatus.
            if (sceneiconEffect != null)
            {
                SceneIconElementGroup.UpdateProgress(sceneiconEffect, IconKey, progress, ProgressIconKey, OnGetColorFromProgress, IconLocation);
            }
        }

        public void StartStatus()
        {
            if (sceneiconEffect == null)
            {
                // Without an IconKey no icon is created, and the status shows nothing.
                if (!string.IsNullOrEmpty(IconKey))
                    sceneiconEffect = SceneIconElementGroup.CreateProgress(IconKey, 0, ProgressIconKey, character, audioOverWride: null, OnGetColorFromProgress, Vector3.up, inltAndShow: true, IconLocation);
            }

            if (sceneiconEffect != null)
            {
                sceneiconEffect.Target = character;
                sceneiconEffect.Inlt();
                // Visibility is matched to the character only here, when the status starts.
                if (character.IsVisible)
                {
                    sceneiconEffect.Show();
                }
                else
                    sceneiconEffect.Hide();
            }
        }

        public void EndStatus()
        {
            if (sceneiconEffect != null)
            {
                sceneiconEffect.Hide();
                sceneiconEffect = null;
            }
        }
    }

}
