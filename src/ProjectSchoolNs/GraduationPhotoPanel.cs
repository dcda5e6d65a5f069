/*
 * Runs the graduation photo screen. Opening it creates a fresh photo record, loads the pose
 * config, sets a title from the school name and term, and builds emote and pose buttons. Picking
 * an emote or a pose changes the "校长" actor in the album module's current cutscene and stores the
 * choice in the record. Taking a picture hides the selection UI, renders the current camera into
 * RT at the end of the frame, stores the cutscene and pose timings, and shows the photo. Finish
 * saves the record to the album and closes the scene. ResetPhoto goes back to selection without
 * clearing earlier choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AlbumNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class GraduationPhotoPanel : UIPanelBase
    {
        [SerializeField]
        public TextMeshProUGUI titleText;
        public Transform poseRoot;
        public Transform emoteRoot;
        public Transform frameRoot;
        public Transform filterRoot;
        public GraduationPhotoConfig config;
        public GameObject SelectPanelUI;
        public RawImage TexShower;
        public Button takePicButton;
        public TweenPlayer photoShower;
        public GameObject mask;
        public Button finishButton;
        public Button resetButton;
        RenderTexture RT;
        GraduationPhotoData graduationPhotoData;

        /// <summary>
        /// Stays null until a pose has been applied, and CaptureScreenshot reads null as no pose
        /// animation.
        /// </summary>
        float? animationStartTime;

        protected override void Awake()
        {
            base.Awake();
            // The listeners are added once in Awake, so opening the panel again does not stack
            // handlers.
            takePicButton.onClick.AddListener(TakePicture);
            finishButton.onClick.AddListener(Finish);
            resetButton.onClick.AddListener(ResetPhoto);
        }

        public override void OpenPanel()
        {
            // Each opening starts a new record, so choices from an earlier session are not carried
            // over.
            graduationPhotoData = Module<AlbumModule>.Instance.CreateGraduationPhotoData();

            var module = Module<CharacterModule>.Instance;
            config = module.GetConfig<GraduationPhotoConfig>();
            base.OpenPanel();

            var schoolName = Module<SchoolModule>.Instance.SchoolName;
            var term = Module<SchoolModule>.Instance.Term.ToString();
            // The localized key has a fallback format in which {0} is the school name and {1} is
            // the term.
            titleText.text = Framework.I18nMgr.GetFormartText("毕业照标题", "{0}第{1}届 毕业留影", schoolName, term);

            GenEmoteSelection();
            GenPoseSelection();
        }


        void TakePicture()
        {
            SelectPanelUI.SetActive(false);

            var camera = Module<CameraModule>.Instance.CurrentControl.Camera;
            camera.Render();
            StartCoroutine(CaptureScreenshot());
        }

        void ShowPhoto()
        {
            mask.SetActive(true);
            photoShower.gameObject.SetActive(true);
            photoShower.normalizedTime = 0;
            photoShower.SetForwardDirectionAndEnabled();
        }

        void Finish()
        {
            Module<CharacterModule>.Instance.StudentSubModule.NotifyGraduationPhoto();
            Module<AlbumModule>.Instance.AddGraduationPhoto(graduationPhotoData);
            Module<AlbumModule>.Instance.CloseGraduationPhotoScene();
            ClosePanel();
        }

        void ResetPhoto()
        {
            photoShower.gameObject.SetActive(false);
            SelectPanelUI.SetActive(true);
            mask.SetActive(false);
        }


        IEnumerator CaptureScreenshot()
        {
            // Waiting until the end of the frame lets the earlier SelectPanelUI.SetActive(false)
            // take effect before capture.
            yield return new WaitForEndOfFrame();
            if (RT == null)
            {
                // Created once at 960x540 and reused for later shots. TexShower keeps pointing at
                // it, and OnDestroy frees it.
                RT = new RenderTexture(960, 540, 1, RenderTextureFormat.ARGB32);
            }
            Singleton<CursorManager>.Instance.CursorVisible = false;
            var camera = Module<CameraModule>.Instance.CurrentControl.Camera;
            camera.targetTexture = RT;
            camera.Render();
            // Clearing the target returns the camera to drawing on screen, while RT keeps the
            // captured frame.
            camera.targetTexture = null;
            TexShower.texture = RT;
            Singleton<CursorManager>.Instance.CursorVisible = true;
            
            graduationPhotoData.ShotTime = Module<AlbumModule>.Instance.currentCS.director.time;

            if (animationStartTime != null)
            {
                // For example, a pose chosen at unscaled time 12.0 and shot at 15.5 gives a
                // ShotAnimTime of 3.5 seconds.
                graduationPhotoData.ShotAnimTime = Time.unscaledTime - animationStartTime.Value;
            }
            else
            {
                graduationPhotoData.ShotAnimTime = -1;
            }
            

            ShowPhoto();
        }

        void SelectEmote(Zennerix.CharacterSystem.Emote currentEmote)
        {
            graduationPhotoData.Emote = currentEmote;
            var data = Module<AlbumModule>.Instance.currentCS;
            // Only the first agent of the "校长" actor gets the emote.
            data.ActorsDic["校长"].agentList[0].emote = currentEmote;
        }

        void SelectPose(GraduationPhotoConfig.PoseConfig variable)
        {
            // Any missing piece ends the method early without touching PoseId, so the record keeps
            // the previous pose.
            var cs = Module<AlbumModule>.Instance?.currentCS;
            if (cs == null)
                return;
            if (cs.porperty == null)
                return;
            var animConfig = variable.aniamtion.animationConfig;
            if (animConfig == null)
                return;

            if (!cs.ActorsDic.TryGetValue("校长", out var actor))
                return;
            if (actor == null || actor.agentList == null || actor.agentList.Count <= 0)
                return;

            

            if (!cs.porperty.TryGetPorpertyValue("PresidentAnimation", out CharacterPlayAnimationBehaviourV2 animation))
                return;
            if (animation.clipAsset == null)
                return;

            animation.clipAsset.animationId = variable.aniamtion;
            // The timeline behaviour, the agent and animationStartTime all take the same unscaled
            // time, so ShotAnimTime measures from this selection.
            animation.startTime = Time.unscaledTime;



            var agent = actor.agentList[0];
            agent.animationKey = animConfig.CalcutaleAnimationKey(0, 1, 3, false, 0);
            agent.animationStartTime = Time.unscaledTime;
            animationStartTime = Time.unscaledTime;

            graduationPhotoData.PoseId = variable.Id;
        }

        void GenEmoteSelection()
        {
            // Old buttons are cleared first so that opening the panel again does not duplicate
            // them.
            Helpers.DestroyAllChild(emoteRoot);
            var dic = CharacterPartConfigV2.characterPartConfigV2.defualtCharacterEyeConfig.emoteBlock;
            
            foreach(var VARIABLE in dic)
            {
                var current = ObjectTable.GetUIDataInstanceComponment<CommonButton>("CommonTableButton_SquareIconText", UILayer.TopUI);
                current.transform.SetParent(emoteRoot);
                var config = CommonButton.NewConfirmConfig();
                // Each foreach iteration has its own VARIABLE, so each button selects its own
                // emote key.
                config.OnClick += () =>
                {
                    SelectEmote(VARIABLE.Key);
                };
                config.OverrideText = TextTable.GetEmoteText(VARIABLE.Key);
                current.SetData(config, 1);
                current.buttonIcon.sprite = VARIABLE.Value.icon;
            }
        }

        void GenPoseSelection()
        {
            Helpers.DestroyAllChild(poseRoot);

            foreach (var VARIABLE in config.poseConfig)
            {
                var current = ObjectTable.GetUIDataInstanceComponment<CommonButton>("CommonTableButton_SquareIconText", UILayer.TopUI);
                current.transform.SetParent(poseRoot);
                // This local button config is separate from the panel's config field read in the
                // loop header above.
                var config = CommonButton.NewConfirmConfig();
                config.OnClick += () =>
                {
                    SelectPose(VARIABLE);
                };
                config.OverrideText = VARIABLE.poseName.GetText();
                current.SetData(config, 1);
                current.buttonIcon.sprite = VARIABLE.icon;
            }
        }



        protected override void OnDestroy()
        {
            // Frees the lazily created capture texture before the base cleanup.
            if (RT)
            {
                DestroyImmediate(RT, true);
            }
            RT = null;
            base.OnDestroy();
        }
    }
}
