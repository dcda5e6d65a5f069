/*
 * Lets the player choose the school song and the lesson start and end ringtones from the built-in
 * default plus the music scores made in the music editor. Opening the panel mutes gameplay music
 * and locks the BGM state; closing it removes the lock and resumes the season music. Apply writes
 * only the selectors the player changed into SchoolModule and then pops the panel state.
 */
namespace ProjectSchoolNs.UINs
{
    using System.Collections.Generic;
    using System.Linq;
    using FrameworkNs;
    using ProjectSchoolNs.AudioNs;
    using ProjectSchoolNs.MusicEditorNs;
    using ProjectSchoolNs.SchoolNs;
    using UnityEngine;
    using UnityEngine.UI;

    public class SchoolMusicPanel : UIPanelBase
    {
        [SerializeField]
        Button applyBtn;

        [SerializeField]
        MusicSelectWidget schoolMusic;

        [SerializeField]
        MusicSelectWidget lessonStartMusic;

        [SerializeField]
        MusicSelectWidget lessonEndMusic;

        protected override void Awake()
        {
            base.Awake();
            applyBtn.onClick.AddListener(this.Apply);
        }

        protected override void OnDisable()
        {
            // The locker keyed on this panel is removed before PlaySeason is requested, undoing
            // OnEnable in reverse order.
            Singleton<BGMManager>.Instance.RemoveStateChangeLocker(this);
            Singleton<BGMManager>.Instance.PlaySeason();
            base.OnDisable();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Singleton<BGMManager>.Instance.PlayGamePlayMute();
            Singleton<BGMManager>.Instance.AddStateChangeLocker(this);

            // schoolMusic
            var schoolLi = new List<IAudio>();
            // Each list starts with the default event audio, which stays selected unless a score's
            // Muv matches the stored one. For example, scores A and B with B matching give the
            // list [default, A, B] with B selected; with no match the default stays selected.
            IAudio schoolAudio = new EventAudio(Module<SchoolModule>.Instance.SchoolModuleConfig.SchoolSong, Framework.I18nMgr.GetText("默认"));
            schoolLi.Add(schoolAudio);
            // Only scores of type Song are offered for the school song, while both lesson lists
            // take Ringtones.
            foreach (var i in Module<MusicEditorModule>.Instance.MusicScoreDict.Values.Where(t => t.Type == MusicType.Song))
            {
                IAudio newA = new MusicScoreAudio(i);
                schoolLi.Add(newA);
                if (i.Muv == Module<SchoolModule>.Instance.SchoolSongMuv)
                {
                    schoolAudio = newA;
                }
            }

            schoolMusic.SetData(schoolLi, schoolAudio);

            // lessonStartMusic
            var lessonStartLi = new List<IAudio>();
            IAudio lessonStartAudio = new EventAudio("event:/Main/LessonStart", Framework.I18nMgr.GetText("默认"));
            lessonStartLi.Add(lessonStartAudio);
            foreach (var i in Module<MusicEditorModule>.Instance.MusicScoreDict.Values.Where(t => t.Type == MusicType.Ringtones))
            {
                IAudio newA = new MusicScoreAudio(i);
                lessonStartLi.Add(newA);
                if (i.Muv == Module<SchoolModule>.Instance.LessonStartSongMuv)
                {
                    lessonStartAudio = newA;
                }
            }

            lessonStartMusic.SetData(lessonStartLi, lessonStartAudio);

            // lessonEndMusic
            var lessonEndLi = new List<IAudio>();
            IAudio lessonEndAudio = new EventAudio("event:/Main/LessonEnd", Framework.I18nMgr.GetText("默认"));
            lessonEndLi.Add(lessonEndAudio);
            // The ringtone scores are enumerated a second time, so the end list gets its own
            // MusicScoreAudio objects, separate from those in the start list.
            foreach (var i in Module<MusicEditorModule>.Instance.MusicScoreDict.Values.Where(t => t.Type == MusicType.Ringtones))
            {
                IAudio newA = new MusicScoreAudio(i);
                lessonEndLi.Add(newA);
                if (i.Muv == Module<SchoolModule>.Instance.LessonEndSongMuv)
                {
                    lessonEndAudio = newA;
                }
            }

            lessonEndMusic.SetData(lessonEndLi, lessonEndAudio);
        }

        public void Apply()
        {
            // Unchanged selectors are skipped, so applying without edits keeps every stored value.
            if (schoolMusic.IsChanged)
            {
                IAudio schoolMusic = this.schoolMusic.CurrentAudio;
                // Choosing the default entry resets the stored Muv to its default value, while
                // choosing a score stores that score's Muv.
                if (schoolMusic is EventAudio)
                {
                    Module<SchoolModule>.Instance.SchoolSongMuv = default;
                }
                else if (schoolMusic is MusicScoreAudio audio2)
                {
                    Module<SchoolModule>.Instance.SchoolSongMuv = audio2.MusicScore.Muv;
                }
            }

            if (lessonStartMusic.IsChanged)
            {
                IAudio lessonStartMusic = this.lessonStartMusic.CurrentAudio;
                if (lessonStartMusic is EventAudio)
                {
                    Module<SchoolModule>.Instance.LessonStartSongMuv = default;
                }
                else if (lessonStartMusic is MusicScoreAudio audio2)
                {
                    Module<SchoolModule>.Instance.LessonStartSongMuv = audio2.MusicScore.Muv;
                }
            }

            if (lessonEndMusic.IsChanged)
            {
                IAudio lessonEndMusic = this.lessonEndMusic.CurrentAudio;
                if (lessonEndMusic is EventAudio)
                {
                    Module<SchoolModule>.Instance.LessonEndSongMuv = default;
                }
                else if (lessonEndMusic is MusicScoreAudio audio2)
                {
                    Module<SchoolModule>.Instance.LessonEndSongMuv = audio2.MusicScore.Muv;
                }

            }

            // PopState runs whether or not any selector changed.
            this.PopState();
        }
    }
}
