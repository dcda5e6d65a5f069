/*
 * Turns friendly-school events into mail. OnLoad subscribes to the recognize, closure and
 * student-source events of OtherForcesModule and to the technology main-level change, and OnUnload
 * removes the same handlers. Each handler picks a dialogue key and calls
 * SendFriendlyMailByDialogue. That method filters out closed schools and duplicates, draws a
 * weighted dialogue block for the key, fills in the title and student-source name, and passes the
 * result to SendFriendlyMail. SendFriendlyMail either shows the mail at once or queues it in
 * MailModule, and reading a queued mail shows the next friendly-school mail in the mailbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Common;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.SchoolScoreNs;
using UnityEngine;
using static FrameworkNs.Framework;

// 友校信件模块：监听友校状态变化并自动发信
// 同时负责信件的播放、发送和格式化
namespace ProjectSchoolNs.OtherForcesNs
{
    /// <summary>
    /// OnLoad and OnUnload both reach into the two modules named here.
    /// </summary>
    [After(typeof(OtherForcesModule), typeof(MailNs.MailModule))]
    public class OtherForcesMailModule : Module<OtherForcesMailModule>
    {
        // 信件键名常量
        public const string recognizeKey = "相识文案";   // 与友校相识时发送
        public const string kickOutKey = "争夺生源_竞争宣言_失败"; // 友校被踢出生源时发送
        public const string enemyDieKey = "废校"; // 友校倒闭时发送

        // 敌方伤害玩家生源时的信件变体（随机选取）
        private static string[] playerHurtEnemyKey = new string[]
        {
            "争夺生源_竞争宣言_增加_关系差",  // 关系差时的回复
            "争夺生源_竞争宣言_增加_关系一般", // 关系一般时的回复
            "争夺生源_竞争宣言_增加_关系好"   // 关系好时的回复
        };

        /// <summary>
        /// 信件发送事件，供 UI 层订阅（如刷新信箱显示）
        /// </summary>
        public event Action<FriendlySchoolMail, string> onMailSent;

        protected override void OnLoad()
        {
            base.OnLoad();
            // 订阅友校核心事件
            Module<OtherForcesModule>.Instance.onRecognizeEnemy += OnRecognizeEnemy;
            Module<OtherForcesModule>.Instance.onEnemyDie += OnEnemyDie;
            Module<OtherForcesModule>.Instance.onEnemyJoinStudentSource += OnEnemyJoinStudentSource;
            Module<OtherForcesModule>.Instance.onEnemyKickedOutStudentSource += OnEnemyKickedOutStudentSource;
            Module<OtherForcesModule>.Instance.onEnemyHurtPlayerStudentSource += OnEnemyHurtPlayerStudentSource;
            Module<OtherForcesModule>.Instance.onPlayerHurtEnemyStudentSource += OnPlayerHurtEnemyStudentSource;
            // 订阅科技时代推进事件（玩家科技等级提升时触发）
            Module<TechnologyModule>.Instance.OnMainLevelChanged += OnPlayerTechLevelChanged;
        }

        protected override void OnUnload()
        {
            // 退出时取消友校事件订阅
            Module<OtherForcesModule>.Instance.onRecognizeEnemy -= OnRecognizeEnemy;
            Module<OtherForcesModule>.Instance.onEnemyDie -= OnEnemyDie;
            Module<OtherForcesModule>.Instance.onEnemyJoinStudentSource -= OnEnemyJoinStudentSource;
            Module<OtherForcesModule>.Instance.onEnemyKickedOutStudentSource -= OnEnemyKickedOutStudentSource;
            Module<OtherForcesModule>.Instance.onEnemyHurtPlayerStudentSource -= OnEnemyHurtPlayerStudentSource;
            Module<OtherForcesModule>.Instance.onPlayerHurtEnemyStudentSource -= OnPlayerHurtEnemyStudentSource;
            Module<TechnologyModule>.Instance.OnMainLevelChanged -= OnPlayerTechLevelChanged;
            base.OnUnload();
        }

        /// <summary>
        /// 玩家科技时代推进时触发（日常交际信件）
        /// 逻辑：随机选1所已相识友校，
        ///   - 友校发展水平 < 玩家校园评分 → 发[玩家领先]信
        ///   - 友校发展水平 >= 玩家校园评分 → 发[落后友校]信
        /// </summary>
        private void OnPlayerTechLevelChanged()
        {
            // 随机选取1所已相识的友校
            var candidates = new System.Collections.Generic.List<FriendlySchoolInstance>();
            // Only schools that are already recognized can write; if there are none, the loop
            // below sends nothing.
            foreach (var fs in Module<OtherForcesModule>.Instance.friendlySchoolList)
            {
                if (fs.recognized)
                    candidates.Add(fs);
            }
            // Shuffling and then taking index 0 picks one school at random.
            CollectionUtility.RandomSort(candidates);
            for (int i = 0; i < Mathf.Min(candidates.Count, 1); i++) //取一条信
            {
                // A school whose Score is strictly below the cached school score gets the first
                // key; a tie takes the second.
                if (candidates[i].Score < Module<SchoolScoreModule>.Instance.ScoreCache)
                    SendFriendlyMailByDialogue(candidates[i], "日常交际_改革_晚于玩家时");
                else
                    SendFriendlyMailByDialogue(candidates[i], "日常交际_改革_早于玩家时");
            }
        }

        /// <summary>
        /// 玩家伤害敌方生源时，友校发送回复信
        /// </summary>
        private void OnPlayerHurtEnemyStudentSource(FriendlySchoolInstance friendlySchoolInstance, StudentSourceInstance studentSourceInstance)
        {
            SendFriendlyMailByDialogue(friendlySchoolInstance, "争夺生源_竞争宣言_减少", studentSourceInstance);
        }

        /// <summary>
        /// 敌方伤害玩家生源时，发送回复信（针对被伤害的生源）
        /// </summary>
        private void OnEnemyHurtPlayerStudentSource(FriendlySchoolInstance friendlySchoolInstance, StudentSourceInstance studentSourceInstance)
        {
            // 随机选取回复变体发送
            int index = UnityEngine.Random.Range(0, playerHurtEnemyKey.Length);
            // Range with int bounds excludes the upper bound, so index is 0, 1 or 2.
            SendFriendlyMailByDialogue(friendlySchoolInstance, playerHurtEnemyKey[index], studentSourceInstance);
        }

        /// <summary>
        /// 友校被踢出生源时，友校向玩家发竞争宣言信件
        /// </summary>
        private void OnEnemyKickedOutStudentSource(FriendlySchoolInstance friendlySchoolInstance, StudentSourceInstance studentSourceInstance)
        {
            SendFriendlyMailByDialogue(friendlySchoolInstance, kickOutKey, studentSourceInstance);
        }

        /// <summary>
        /// 友校占领生源时，发出竞争宣言信件
        /// 只有已相识的友校才会宣言
        /// </summary>
        private void OnEnemyJoinStudentSource(FriendlySchoolInstance friendlySchoolInstance, StudentSourceInstance studentSourceInstance)
        {
            // Unrecognized schools join silently, while the kick-out and hurt handlers send mail
            // whether or not the school is recognized.
            if (!friendlySchoolInstance.recognized)
                return;

            SendFriendlyMailByDialogue(friendlySchoolInstance, "争夺生源_竞争宣言_入局", studentSourceInstance,true);
        }

        /// <summary>
        /// 友校倒闭时发送废校信
        /// </summary>
        private void OnEnemyDie(FriendlySchoolInstance friendlySchoolInstance)
        {
            // Passes no student source, so the duplicate check is skipped, and the closure mail is
            // shown at once.
            SendFriendlyMailByDialogue(friendlySchoolInstance, enemyDieKey, null, true);
        }

        /// <summary>
        /// 与新友校首次相识时的欢迎信
        /// </summary>
        private void OnRecognizeEnemy(FriendlySchoolInstance friendlySchoolInstance)
        {
            SendFriendlyMailByDialogue(friendlySchoolInstance, recognizeKey, null, true);
        }

        /// <summary>
        /// 根据对话键名发送友校信件（核心发信方法）
        /// </summary>
        /// <param name="friendlySchoolInstance">发信的友校</param>
        /// <param name="key">对话键名（从对话表中随机选取变体）</param>
        /// <param name="studentSourceInstance">关联的生源（可选）</param>
        /// <param name="displayedImmediately">true=立即播放，false=放入信箱</param>
        public void SendFriendlyMailByDialogue(FriendlySchoolInstance friendlySchoolInstance, string key, StudentSourceInstance studentSourceInstance = null, bool displayedImmediately = false)
        {
            // These guards run before any lookup; a closed school may still send the closure key,
            // which OnEnemyDie relies on.
            if (string.IsNullOrEmpty(key))
                return;
            // 已倒闭的友校只允许发送废校信件
            if (friendlySchoolInstance.isDestory && key != enemyDieKey)
                return;

            // 校验友校Id有效性
            if (friendlySchoolInstance.config == null || friendlySchoolInstance.config.Id <= 0)
            {
                Debug.LogError($"友校信件发信人无效: {friendlySchoolInstance.config?.GetforceName}");
                return;
            }

            // Duplicates are filtered only when a student source is given: any existing
            // FriendlySchoolMail with the same key and either the same source or the same school
            // blocks the new one, so a school sends a key only once while its earlier mail stays
            // in the mailbox.
            if (studentSourceInstance != null)
            {
                // 同一友校或同一生源的同类型信件不重复发送
                if (CollectionUtility.FilterCastWithGC<FriendlySchoolMail>(Module<MailNs.MailModule>.Instance.Mails).Count(m => (m.studentSource == studentSourceInstance || m.school == friendlySchoolInstance) && m.key == key) > 0)
                    return;
            }

            // 优先从友校自身对话配置查找，找不到则使用默认话术
            DialogueConfig dialogueConfig = Module<DialogueModule>.Instance.GetDalogueData(friendlySchoolInstance.config.DialogConfigId);
            List<(float Probability, DialogueBlock Value)> list = null;
            // Falls back to the default dialogue config when the school has no config, lacks the
            // key, or has an empty list for it.
            if (dialogueConfig == null || !dialogueConfig.dataDic.TryGetValue(key, out list) || list.Count <= 0)
            {
                Module<DialogueModule>.Instance.DefaultDialogueConfig.dataDic.TryGetValue(key, out list);
            }

            // A key missing from both configs leaves list null, and nothing is sent.
            if (list == null) return;

            // 按概率随机选取一条对话
            DialogueBlock singletonData = ProbabilityTool.ProbabilityRandomGetElement(list);
            // Guards against the weighted pick returning no block.
            if (singletonData == null) return;

            // The title is formatted with the name from PresidentModule.
            string title = I18nMgr.GetFormartText("{0}校长：", "{0}校长：", Module<PresidentModule>.Instance.President.Name);
            string message = singletonData.DialogueI18n.GetText();

            // 将对话文本中的生源点占位符替换为实际生源名称
            if (studentSourceInstance != null)
                message = message.Replace("[生源点名称]", studentSourceInstance.config.siteNameI18n.GetText());

            // key, studentSource and school are assigned after the mail is created; the duplicate
            // check above reads these fields from mails in MailModule.
            var mail = SendFriendlyMail(friendlySchoolInstance, title, message, displayedImmediately);
            mail.key = key;
            mail.studentSource = studentSourceInstance;
            mail.school = friendlySchoolInstance;

            // Raised for every mail that reaches this point, whether it is shown or queued.
            onMailSent?.Invoke(mail, key);
        }

        // 创建并发送友校信件
        // displayedImmediately: 立即播放还是放入信箱等待玩家阅读
        private FriendlySchoolMail SendFriendlyMail(FriendlySchoolInstance friendlySchoolInstance, string title, string message, bool displayedImmediately)
        {
            // Created with 0 as the first argument and the school's config Id; FriendlySchoolId is
            // then set to that same Id explicitly.
            var mail = new FriendlySchoolMail(0, friendlySchoolInstance.config.Id);
            mail.FriendlySchoolId = friendlySchoolInstance.config.Id;
            mail.Title = title;
            mail.Content = message;
            if (displayedImmediately)
            {
                // Shown immediately; after it is read, FSDieReward runs on the sending school.
                mail.ShowFriendlySchoolMail();
                // 绑定信件阅读后的回调（发放奖励）
                mail.onAfterRead += () => friendlySchoolInstance.FSDieReward();
            }
            else
            {
                // 放入信箱，阅读后打开信箱中的下一封友校信件
                Module<MailNs.MailModule>.Instance.AddMail(mail);
                // Reading a queued mail chains to the first FriendlySchoolMail still in the
                // mailbox, and FSDieReward runs for this school only when no such mail is left.
                mail.onAfterRead += () =>
                {
                    var fsMail = CollectionUtility.FirstTWithGC<FriendlySchoolMail>(Module<MailNs.MailModule>.Instance.Mails);
                    if (fsMail != null)
                        fsMail.ShowFriendlySchoolMail();
                    else
                        friendlySchoolInstance.FSDieReward();
                };
            }
            return mail;
        }
    }
}
