/*
 * Wraps one viewer's save record and score and manages the school character that stands for them.
 * CreateCharacter builds the character from the record and hooks exam updates; Remove writes the
 * grade back, unhooks, and removes the character. Scores and ranks are computed elsewhere and
 * pushed in through NotifyScoreChanged and the rank setters. The avatar is downloaded once and
 * applied to the character whenever both exist.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using UnityEngine.Networking;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 一位加入游戏的直播观众：存档数据、积分、名次，以及在学校里代表他的角色。
    /// 在等待列表中时还没有角色，CreateCharacter 后才进入学校
    /// </summary>
    public class LiveUser
    {
        /// <summary>
        /// The save record is written here: CreateCharacter may replace its appearance and Remove
        /// updates its grade.
        /// </summary>
        private readonly LiveUserElement_PO po;
        private readonly LiveUserScore score;
        private readonly string name;
        private readonly string icon;
        private readonly string colorHex;
        private readonly CharacterJobType jobType;
        private readonly bool isNew;
        private CharacterEntity characterEntity;
        private Student student;
        private int examResult;
        private int scoreRank;
        private int examScoreRank;
        private Sprite iconSprite;
        private event Action<Sprite> onIconLoaded;
        /// <summary>
        /// True while a download is running or after one has succeeded; a failure resets it, so a
        /// later request tries again.
        /// </summary>
        private bool iconRequested;

        /// <summary>
        /// 最近一次发言、送礼或加入的时间（DateTime ticks），用于满员时移除最久不活跃的观众
        /// </summary>
        public long LastPlayTime;

        public event Action OnScoreChanged;
        public event Action OnExamResultChanged;

        public string Guid => po.Guid;
        public long CharacterId => po.CharacterId;
        public string Name => name;
        public string Icon => icon;
        public string ColorHex => colorHex;
        public CharacterJobType JobType => jobType;
        public bool IsNew => isNew;
        public ulong Score => score.Score;
        public ulong TotalScore => score.TotalScore;
        public int ScoreRank => scoreRank;
        public int ExamScoreRank => examScoreRank;
        /// <summary>
        /// 角色最近一次考试的分数，非学生为 0
        /// </summary>
        public int ExamResult => examResult;
        public CharacterEntity CharacterEntity => characterEntity;

        public LiveUser(LiveUserElement_PO po, LiveUserScore score, string name, string icon, CharacterJobType type, bool isNew, string colorHex)
        {
            this.po = po;
            this.score = score;
            this.name = name;
            this.icon = icon;
            this.jobType = type;
            this.isNew = isNew;
            this.colorHex = colorHex;
        }

        /// <summary>
        /// 按观众的身份生成角色，套用存档的 id、名字、外观、属性和年级后加入学校。
        /// 新观众的外观取生成结果换上平台默认套装，并写回存档
        /// </summary>
        public void CreateCharacter()
        {
            // A character that exists and is not destroyed means the viewer is already in school,
            // so a second call does nothing.
            if (characterEntity != null && !characterEntity.isDestroy)
            {
                return;
            }
            var generator = Module<CharacterModule>.Instance.CharacterGeneratorConfig;
            // Students are generated at grade max(1, GradeLevel), so a record holding 0 yields
            // grade 1.
            Character character = jobType == CharacterJobType.teacher
                ? generator.GenerateTeacherV2(null, null)
                : generator.GenerateStudentV2(null, Mathf.Max(1, po.GradeLevel), Module<LiveGamePlayModule>.Instance.StudentSource, false);
            character.Id = po.CharacterId;
            character.Name = I18nText.NewRawValue(name);
            // A zero HairID counts as no saved appearance; the generated look, with the stored
            // suit applied, becomes the saved one.
            if (isNew || po.Appearance.HairID == 0)
            {
                var appearance = character.Appearance;
                appearance.SetSuit(po.Appearance.Suit);
                po.Appearance = appearance;
            }
            character.Appearance = po.Appearance;
            // Stored properties overwrite the generated base values; when the record has none, the
            // generated values stay.
            po.Property?.SetTo(character.baseProperty);
            if (character.Job is Student s)
            {
                s.Level = Mathf.Max(1, po.GradeLevel);
            }
            characterEntity = Module<CharacterModule>.Instance.AddCharacterInstance(character);
            characterEntity.WakeUp(false);
            student = characterEntity.Job as Student;
            if (student != null)
            {
                // Paired with the unsubscribe in Remove, so repeated create and remove cycles keep
                // a single handler.
                student.OnUpdateExamResult += UpdateExamResult;
            }
            // If the icon finished downloading before the character existed it is applied here;
            // otherwise the download callback applies it.
            if (iconSprite != null)
            {
                character.Icon = iconSprite;
            }
        }

        /// <summary>
        /// 角色离开学校；存档数据保留，观众再次加入时沿用
        /// </summary>
        public void Remove()
        {
            if (student != null)
            {
                // The grade is saved before unhooking, so the next CreateCharacter starts at this
                // grade.
                po.GradeLevel = student.Level;
                student.OnUpdateExamResult -= UpdateExamResult;
                student = null;
            }
            if (characterEntity != null)
            {
                Module<CharacterModule>.Instance.RemoveCharacterInstance(characterEntity);
                characterEntity = null;
            }
        }

        private void UpdateExamResult()
        {
            // A missing student or exam result counts as 0, and listeners fire only on a real
            // change: 0 to 85 fires, 85 to 85 does not.
            int result = student?.ExaminationResult?.ExamScore ?? 0;
            if (result == examResult)
            {
                return;
            }
            examResult = result;
            OnExamResultChanged?.Invoke();
        }

        public void NotifyScoreChanged()
        {
            OnScoreChanged?.Invoke();
        }

        public void SetScoreRank(int rank)
        {
            scoreRank = rank;
        }

        public void SetExamScoreRank(int rank)
        {
            examScoreRank = rank;
        }

        /// <summary>
        /// 观众头像只下载一次；下载完成前的请求在完成时一并回调，失败则不回调
        /// </summary>
        public void RequestIcon(Action<Sprite> callback)
        {
            // A cached sprite answers at once, and the callback is not stored.
            if (iconSprite != null)
            {
                callback?.Invoke(iconSprite);
                return;
            }
            onIconLoaded += callback;
            // With an empty icon URL the callback is stored but no download starts, so it is never
            // called.
            if (iconRequested || string.IsNullOrEmpty(icon))
            {
                return;
            }
            iconRequested = true;
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(icon);
            www.SendWebRequest().completed += _ =>
            {
                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                    iconRequested = false;
                    return;
                }
                var texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                // The sprite covers the whole texture with its pivot at the centre.
                iconSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                if (characterEntity != null)
                {
                    characterEntity.CharacterInfo.Icon = iconSprite;
                }
                // Taking and clearing the callbacks before invoking them means each one runs
                // exactly once.
                var loaded = onIconLoaded;
                onIconLoaded = null;
                loaded?.Invoke(iconSprite);
            };
        }
    }
}
