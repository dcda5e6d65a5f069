/*
 * Runs a timed examination mini-game. EnterExaminationGame builds a scene from the given config
 * and copies teachers and students into temporary characters seated on desk slots. It binds those
 * characters to the scene's timeline and waits for the player to confirm. StartExamination then
 * plays the timeline, and OnUpdate advances Progress, spawns thinking balloons whose callback
 * raises Score, and refreshes the panel. When Progress reaches gameTime, StopExamination shows a
 * closing box. Its confirm runs LerpToEndExam, which removes the copies behind a background
 * transition and calls EndExamination to destroy the scene and leave the global state.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Playables;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// Asset-editable settings that OnLoad copies into the module; gameTime is the exam length in
    /// unscaled seconds, since Progress grows by Time.unscaledDeltaTime.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MiniGame/ExaminationMiniGameModuleConfig", fileName = "ExaminationMiniGameModuleConfig")]
    public class ExaminationMiniGameModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// Slot types that PrepareContent compares with each InteractiveSlot.Type to find student
        /// seats and the invigilator seat.
        /// </summary>
        public InteractiveSlotSelectorV2 ClassDesk;
        public InteractiveSlotSelectorV2 TeacherDesk;
        public string AudioKey;

        public float gameTime = 5f;
    }

    /// <summary>
    /// Per-run content passed to EnterExaminationGame.
    /// </summary>
    [Serializable]
    public class ExaminationMiniGameConfig
    {
        public GameObject Scene;
        public Vector3 SceneOffset;
        /// <summary>
        /// Both curves are evaluated at Progress / gameTime, so their x axis runs from 0 at the
        /// start to 1 at the end; density is the chance per roll of spawning a balloon, and
        /// lifetime is passed to each balloon.
        /// </summary>
        public AnimationCurve BalloonDensity;
        public AnimationCurve BalloonLifeTime;

        /// <summary>
        /// Upper bounds only: the real counts are also capped by the available teachers, students
        /// and desks.
        /// </summary>
        public int StudentCount;
        public int InvigilatorCount;
    }

    public class ExaminationMiniGameModule : Module<ExaminationMiniGameModule>, IUpdatable, I_GlobalState
    {
        /// <summary>
        /// Gates OnUpdate; true only between StartExamination and StopExamination.
        /// </summary>
        public bool isOnExam = false;
        public float Progress;
        public int Score;

        public PlayableDirector director;
        public List<CharacterEntity> Invigilator;
        public List<CharacterEntity> ShowStudents;
        /// <summary>
        /// Filled by PrepareContent; if several desks match TeacherDesk, the last one found wins,
        /// and every invigilator is placed at this one slot.
        /// </summary>
        public InteractiveSlot InvigilatorSet;
        public List<InteractiveSlot> StudenSet;
        public GameObject SceneGo;
        public float gameTime = 5f;
        public Action OnExamEnd;
        public ExaminationPanel panel;

        public InteractiveSlotSelectorV2 ClassDesk;

        public InteractiveSlotSelectorV2 TeacherDesk;
        public string AudioKey;

        /// <summary>
        /// Registered with the camera module on entry and unregistered in LerpToEndExam.
        /// </summary>
        private CinemachineCameraControl cinemachineCameraControl = new CinemachineCameraControl();
        private ExaminationMiniGameConfig config;
        /// <summary>
        /// Zoom saved at start and restored by StopExamination, because OnUpdate forces the zoom to
        /// 1 every frame of the exam.
        /// </summary>
        private int tempZoom;

        protected override void OnLoad()
        {
            base.OnLoad();
            var c = GetConfig<ExaminationMiniGameModuleConfig>();
            this.gameTime = c.gameTime;
            this.ClassDesk = c.ClassDesk;
            this.TeacherDesk = c.TeacherDesk;
            this.AudioKey = c.AudioKey;
        }

        /// <summary>
        /// PrepareContent must run first: it creates the scene, the director, the Invigilator list
        /// and the desk slots that the rest of this method uses.
        /// </summary>
        public void EnterExaminationGame(ExaminationMiniGameConfig config)
        {
            Score = 0;
            this.config = config;
            PrepareContent();

            cinemachineCameraControl.Init(Module<CameraModule>.Instance.MainControl);
            Module<CameraModule>.Instance.RegisterControl(cinemachineCameraControl);
            Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.Default;
            Module<MapModule>.Instance.HideMap();
            Singleton<BGMManager>.Instance.PlayExamination();

            var teachers = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;

            // Example: InvigilatorCount 3 with 2 teachers gives 2 invigilators, copied from
            // teacherList[0] and [1].
            for (int i = 0; i < Mathf.Min(config.InvigilatorCount, teachers.Count); i++)
            {
                var characater = teachers[i];
                var app = characater.CharacterInfo.Appearance;

                // 这里复制教师生成一个监考老师 保留教师
                var character = new Character(Utilities.NewUniqueLongId());
                character.SetJob(new Teacher());
                // The loop variable is reassigned to the new entity, so the original teacher is
                // only read for its Appearance and stays untouched; Appearance is set before
                // GenerateIcon so the icon uses it.
                characater = Module<CharacterModule>.Instance.AddCharacterInstance(character);
                character.Appearance = app;
                character.GenerateIcon();
                characater.isLogicPause = true;
                characater.SetVisable(true);
                characater.SetPosition(InvigilatorSet.transform.position);
                characater.SetRotation(InvigilatorSet.transform.eulerAngles.y);

                Invigilator.Add(characater);

                BindCharacter(characater, "监考老师");
            }

            ShowStudents = new List<CharacterEntity>();
            // Copies min(StudentCount, studentList.Count, StudenSet.Count) students; e.g. 30, 25
            // and 20 give 20, with studentList[i] seated at StudenSet[i].
            for (int i = 0;
                 i < Mathf.Min(new int[]
                 {
                     config.StudentCount, Module<CharacterModule>.Instance.StudentSubModule.studentList.Count,
                     StudenSet.Count
                 });
                 i++)
            {
                var student = Module<CharacterModule>.Instance.StudentSubModule.studentList[i];
                var app = student.CharacterInfo.Appearance;
                var character = new Character(Utilities.NewUniqueLongId());
                // Every student copy gets a Student job with Level 4, whatever the source
                // student's level.
                character.SetJob(new Student() {Level = 4});
                student = Module<CharacterModule>.Instance.AddCharacterInstance(character);
                character.Appearance = app;
                character.GenerateIcon();
                student.isLogicPause = true;
                student.SetVisable(true);
                student.SetPosition(StudenSet[i].transform.position);
                student.SetRotation(StudenSet[i].transform.eulerAngles.y);

                ShowStudents.Add(student);
            }

            Module<CharacterModule>.Instance.HideAllCharacterSpecialBagItem(Invigilator);
            Module<CharacterModule>.Instance.HideAllCharacterSpecialBagItem(ShowStudents);

            // Students are bound together under one track name, while each invigilator was bound
            // in the loop above with its own one-element list.
            this.BindCharacters(ShowStudents, "考生");
            for (int i = 0; i < ShowStudents.Count; i++)
            {
                ShowStudents[i].ClearAllBehaviour();
            }

            var Panel = ObjectTable.GetUIDataInstance("ExaminationPanel", UILayer.FrontUI);
            panel = Panel.GetComponent<ExaminationPanel>();
            panel.OpenPanel();

            // The exam does not start here; the confirm button of this box calls StartExamination.
            CommonButton.CommonButtonConfig[] buttonConfigs = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfig(StartExamination)
            };
            CommonMessageBox.NewBox(FrameworkNs.Framework.I18nMgr.GetText("学生们开始考试了"),
                FrameworkNs.Framework.I18nMgr.GetText("结果会怎么样？让我们拭目以待。"), "Effect_presidentPower", buttonConfigs,
                false, null, "CommonMessageBox2", false, false, 999f);
            
            // The exam clock uses Time.unscaledDeltaTime, so it keeps running regardless of
            // Time.timeScale.
            Module<TimeModule>.Instance.SetTimeSpeed(0);
            Module<GlobalStateModule>.Instance.EnterState(this);
        }

        private void StartExamination()
        {
            tempZoom = Module<CameraModule>.Instance.MainControl.Zoom;
            GlobalToolsModule.instance.StopActiveBuilder();
            Progress = 0;
            isOnExam = true;
            director.Play();
            // Paired with UnregisterPriorityReason("exam") in StopExamination.
            Singleton<UIManager>.Instance.RegisterPriorityReason("exam", 1000);
        }

        /// <summary>
        /// Hides the main and scene UI, then places the scene prefab at the map root position plus
        /// SceneOffset, with the root's scale and rotation.
        /// </summary>
        private void PrepareContent()
        {
            new UI_Main.GameEvent_HideMainUI().Invoke();
            UI_Main.Instance.SceneUIRoot.gameObject.SetActive(false);
            SceneGo = GameObject.Instantiate(config.Scene);
            SceneGo.transform.position = Module<MapModule>.Instance.MapRootTrans.position + config.SceneOffset;
            SceneGo.transform.localScale = Module<MapModule>.Instance.MapRootTrans.localScale;
            SceneGo.transform.rotation = Module<MapModule>.Instance.MapRootTrans.rotation;
            // The director must be on the scene's root object; binding, Play and the casts in
            // BindCharacters all depend on it.
            director = SceneGo.GetComponent<PlayableDirector>();

            Invigilator = new List<CharacterEntity>();

            StudenSet = new List<InteractiveSlot>();
            // Desks are collected in hierarchy order, which decides which student sits where; a
            // desk whose type matches both selectors is used for both roles.
            var desks = SceneGo.GetComponentsInChildren<InteractiveSlot>();
            foreach (var desk in desks)
            {
                if (desk.Type == ClassDesk)
                {
                    StudenSet.Add(desk);
                }

                if (desk.Type == TeacherDesk)
                {
                    InvigilatorSet = desk;
                }
            }
        }

        /// <summary>
        /// The cast throws if the director's playable asset is not a CustomTimeAssets.
        /// </summary>
        private void BindCharacters(List<CharacterEntity> characters,string name)
        {
            var playable = (CustomTimeAssets) director.playableAsset;
            playable.BindingObject(name, characters);
        }
        
        private void BindCharacter(CharacterEntity character,string name)
        {
            var playable = (CustomTimeAssets) director.playableAsset;
            var list = new List<CharacterEntity>();
            list.Add(character);
            playable.BindingObject(name, list);
        }

        /// <summary>
        /// Runs once: clearing isOnExam stops OnUpdate from calling UpdateExam again, so the box is
        /// shown a single time.
        /// </summary>
        private void StopExamination()
        {
            Module<CameraModule>.Instance.MainControl.Zoom = tempZoom;
            Singleton<AudioManager>.Instance.PlayOneShot("event:/Examination/Whistle");
            isOnExam = false;
            var sp = SpriteTable.GetSprite("Eventpic_exam");
            CommonButton.CommonButtonConfig[] buttonConfigs = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfig(LerpToEndExam)
            };
            CommonMessageBox.NewBox(FrameworkNs.Framework.I18nMgr.GetText("考试结束"),
                FrameworkNs.Framework.I18nMgr.GetText("学生们考得怎么样呢？"), sp, buttonConfigs,
                false, null, "CommonMessageBox3", false, false, 999f);
            Singleton<UIManager>.Instance.UnregisterPriorityReason("exam");
        }

        /// <summary>
        /// The cleanup is passed as the callback of a 0.5-second background change; each removal is
        /// wrapped in its own try/catch so one failing character does not keep the rest, the panel
        /// close or EndExamination from running.
        /// </summary>
        public void LerpToEndExam()
        {
            SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(
                BackGroundManager.BackGroundType.BG, true, 0.5f, () =>
                {
                    foreach (var invigilator in Invigilator)
                    {
                        try
                        {
                            Module<CharacterModule>.Instance.RemoveCharacterInstance(invigilator);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    foreach (var student in ShowStudents)
                    {
                        try
                        {
                            Module<CharacterModule>.Instance.RemoveCharacterInstance(student);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    Invigilator.Clear();
                    ShowStudents.Clear();

                    panel.ClosePanel();
                    Module<CameraModule>.Instance.UnregisterControl(cinemachineCameraControl);
                    EndExamination();
                });
        }

        /// <summary>
        /// Destroys the scene before OnExamEnd runs, then leaves the global state entered in
        /// EnterExaminationGame.
        /// </summary>
        public void EndExamination()
        {
            GameObject.Destroy(SceneGo);
            OnExamEnd?.Invoke();
            Module<GlobalStateModule>.Instance.ExitState(this);
        }

        /// <summary>
        /// cd accumulates unscaled time between balloon rolls; temp holds the last student chosen
        /// for a balloon.
        /// </summary>
        private float cd;
        private CharacterEntity temp;

        /// <summary>
        /// dt is not used; both the roll timer and Progress use Time.unscaledDeltaTime.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (isOnExam)
            {
                Module<CameraModule>.Instance.MainControl.Zoom = 1;

                cd += Time.unscaledDeltaTime;
                // A roll happens once cd passes 0.1 s and cd then resets to 0, dropping the
                // excess, so there are slightly fewer than ten rolls per second; with density 0.5
                // about half of them spawn a balloon.
                if (cd > 0.1f)
                {
                    if (ShowStudents.Count > 0 && UnityEngine.Random.Range(0f, 1f) <=
                        config.BalloonDensity.Evaluate(Progress / gameTime))
                    {
                        // The integer overload excludes the maximum, so index stays within
                        // 0..Count-1.
                        var index = UnityEngine.Random.Range(0, ShowStudents.Count);
                        temp = ShowStudents[index];
                        // AddScore is the balloon's callback, so Score rises only when the balloon
                        // calls it, not when it is created.
                        Module<UIBalloonSystem>.Instance.CreateUIBalloon(new BalloonParameter(temp, true,
                            config.BalloonLifeTime.Evaluate(Progress / gameTime),
                            "ThinkingBalloon", "...", "Data2",
                            "Data3", true, UILayer.FrontUI, AddScore, null,
                            AudioKey));
                    }

                    cd = 0;
                }

                UpdateExam();
            }
        }

        public void AddScore()
        {
            Score++;
        }

        /// <summary>
        /// Progress is increased before the check; with gameTime 5 the exam stops on the first
        /// frame where Progress reaches 5.
        /// </summary>
        private void UpdateExam()
        {
            Progress += Time.unscaledDeltaTime;

            panel.Refresh(Progress, Score, gameTime);

            if (Progress >= gameTime)
            {
                StopExamination();
            }
        }

        /// <summary>
        /// Interruptions from the global state module are only logged as errors; the exam keeps
        /// running.
        /// </summary>
        void I_GlobalState.Interrupt(string reason)
        {
            Debug.LogError(reason);
        }
    }
}
