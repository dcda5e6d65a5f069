/*
 * Manages the live users who join from chat: their persisted records, a wait list, the in-game
 * lookup tables and the score and exam rankings. AddUserToWait builds a joining user from a stored
 * or new record plus a score entry. AddUserToGame or AddWaitUsersToGame then creates the character
 * and registers it by guid, character id and name. Changes here only set dirty flags; the module's
 * per-frame update rebuilds the rankings and raises the change events. RemoveLiveUser and
 * TryRemoveLastPlayUser take users back out of the in-game tables.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.LiveNs
{
    public partial class LiveGamePlayModule
    {
        public event Action? OnUserScoreRankChanged;
        public event Action? OnUserExamScoreRankChanged;
        public event Action? OnWaitUserListChanged;
        public event Action? OnUserListChanged;

        /// <summary>
        /// These return the module's own dictionaries, so callers see and can change the live
        /// state.
        /// </summary>
        public Dictionary<string, LiveUser> GuidLiveUserDict => guidLiveUserDict;
        public Dictionary<long, LiveUser> CharacterIdLiveUserDict => characterIdLiveUserDict;
        public Dictionary<string, LiveUser> WaitLiveUserDict => waitToAddLiveUserDict;



        private void InitLiveUsers()
        {
            LoadLiveUsers();
        }

        /// <summary>
        /// Rebuilds liveUserPOs from the JSON file. A missing file leaves it empty, and an empty
        /// file is read as an empty object.
        /// </summary>
        private void LoadLiveUsers()
        {
            liveUserPOs.Clear();
            if (!File.Exists(liveUsersPath))
            {
                return;
            }
            string json = File.ReadAllText(liveUsersPath);
            if (string.IsNullOrEmpty(json))
            {
                json = "{}";
            }
            var data = JsonUtility.FromJson<LiveUser_PO>(json);
            // A parsed object without user elements ends loading with the table empty.
            if (data?.LiveUserElements == null)
            {
                return;
            }
            foreach (var item in data.LiveUserElements)
            {
                long uid = item.UID;
                // Records keyed only by a numeric UID are moved to string guids; the UID becomes
                // both guid and character id, so UID 42 gives guid "42" and character id 42.
                if (uid != 0 && string.IsNullOrEmpty(item.Guid))
                {
                    item.Guid = uid.ToString();
                    item.CharacterId = uid;
                }
                if (!string.IsNullOrEmpty(item.Guid))
                {
                    // UID is zeroed so the record is saved under its guid only; records with
                    // neither a UID nor a guid are dropped.
                    item.UID = 0;
                    liveUserPOs[item.Guid] = item;
                }
            }
        }

        /// <summary>
        /// Writes every persisted record, including those of users not currently in the game,
        /// overwriting the file.
        /// </summary>
        private void SaveLiveUsers()
        {
            if (!Directory.Exists(liveDataFolder))
            {
                Directory.CreateDirectory(liveDataFolder);
            }
            LiveUser_PO data = new LiveUser_PO()
            {
                LiveUserElements = liveUserPOs.Values.ToArray(),
            };
            string json = JsonUtility.ToJson(data);
            File.WriteAllText(liveUsersPath, json);
        }

        /// <summary>
        /// Empties the wait list first, then calls Remove on each in-game user before clearing the
        /// name, guid and character id tables.
        /// </summary>
        public void RemoveAllLiveUsers()
        {
            RemoveAllWaitLiveUsers();
            userNameList.Clear();
            foreach (var (key, value) in guidLiveUserDict)
            {
                value.Remove();
            }
            guidLiveUserDict.Clear();
            characterIdLiveUserDict.Clear();
        }

        /// <summary>
        /// Zeroes both current and total score for every stored score, including users not in the
        /// game, but only in-game users get a change notification.
        /// </summary>
        public void ClearAllLiveUserScore()
        {
            foreach (var (key, value) in liveUserScoreDict)
            {
                value.Score = 0;
                value.TotalScore = 0;
            }
            foreach (var (_, user) in guidLiveUserDict)
            {
                user.NotifyScoreChanged();
            }
            DirtyScoreChange();
        }

        /// <summary>
        /// Adds a red point prompt for each waiting guid, then empties the list and raises the
        /// wait-list event at once rather than on the next update.
        /// </summary>
        public void RemoveAllWaitLiveUsers()
        {
            if (waitToAddLiveUserDict.Count <= 0)
            {
                return;
            }
            foreach (var guid in waitToAddLiveUserDict.Keys)
            {
                RedPointHelper.AddRedPointPrompt(Singleton<RedPointManager>.Instance, "LiveUserPanel" + ".{0}", guid);
            }
            waitToAddLiveUserDict.Clear();
            OnWaitUserListChanged?.Invoke();
        }

        /// <summary>
        /// Appends, without clearing the list, up to top users from the last computed ranking; a
        /// top of -1 means all. With 5 ranked users, top 3 appends 3 and top 10 appends 5.
        /// </summary>
        public void GetTopLiveUsersByScore(List<LiveUser> liveUsers, int top)
        {
            int count = Mathf.Min(liveUserScoreRanks.Count, top == -1 ? liveUserScoreRanks.Count : top);
            for (int i = 0; i < count; i++)
            {
                liveUsers.Add(liveUserScoreRanks[i]);
            }
        }

        public void GetTopLiveUsersByExamScore(List<LiveUser> liveUsers, int top)
        {
            int count = Mathf.Min(liveUserExamScoreRanks.Count, top == -1 ? liveUserExamScoreRanks.Count : top);
            for (int i = 0; i < count; i++)
            {
                liveUsers.Add(liveUserExamScoreRanks[i]);
            }
        }

        /// <summary>
        /// Marks everything derived from the user set for rebuilding on the next OnUpdate.
        /// </summary>
        private void DirtyUserChanged()
        {
            scoreDirty = true;
            liveUserDirty = true;
            scoreRankDirty = true;
            examScoreRankDirty = true;
            engagementScoreDirty = true;
        }

        private void DirtyWaitUserChanged()
        {
            waitToAddLiveUserDirty = true;
        }

        private void DirtyExamScoreRank()
        {
            examScoreRankDirty = true;
        }

        private void UpdateLiveUserRank()
        {
            UpdateLiveUserScoreRank();
            UpdateLiveUserExamScoreRank();
        }

        /// <summary>
        /// Orders in-game users by total score, highest first, and gives each its 1-based position;
        /// because OrderByDescending is stable, ties keep dictionary enumeration order.
        /// </summary>
        private void UpdateLiveUserScoreRank()
        {
            scoreRankDirty = false;
            liveUserScoreRanks.Clear();
            foreach (var (_, user) in guidLiveUserDict.OrderByDescending(t => t.Value.TotalScore))
            {
                liveUserScoreRanks.Add(user);
                user.SetScoreRank(liveUserScoreRanks.Count);
            }
            OnUserScoreRankChanged?.Invoke();
        }

        /// <summary>
        /// Same as the score ranking, but ordered by ExamResult.
        /// </summary>
        private void UpdateLiveUserExamScoreRank()
        {
            examScoreRankDirty = false;
            liveUserExamScoreRanks.Clear();
            foreach (var (_, user) in guidLiveUserDict.OrderByDescending(t => t.Value.ExamResult))
            {
                liveUserExamScoreRanks.Add(user);
                user.SetExamScoreRank(liveUserExamScoreRanks.Count);
            }
            OnUserExamScoreRankChanged?.Invoke();
        }

        public bool TryGetLiveUserByGuid(string guid, out LiveUser liveUser)
        {
            return guidLiveUserDict.TryGetValue(guid, out liveUser);
        }

        public bool TryGetLiveUserByCharacterId(long characterId, out LiveUser liveUser)
        {
            return characterIdLiveUserDict.TryGetValue(characterId, out liveUser);
        }

        /// <summary>
        /// Searches only in-game users by display name; two users with the same name share one
        /// entry, which holds the one added later.
        /// </summary>
        public bool TryGetLiveUserByName(string userName, out LiveUser liveUser)
        {
            return userNameList.TryGetValue(userName, out liveUser);
        }

        public bool TryGetWaitLiveUser(string guid, out LiveUser liveUser) => waitToAddLiveUserDict.TryGetValue(guid, out liveUser);


        /// <summary>
        /// Checks the in-game table first, then the wait list.
        /// </summary>
        public bool TryGetWaitOrGamingLiveUser(string guid, out LiveUser liveUser)
        {
            return guidLiveUserDict.TryGetValue(guid, out liveUser) || waitToAddLiveUserDict.TryGetValue(guid, out liveUser);
        }

        /// <summary>
        /// Does nothing if the guid is already waiting or in the game. A user without a persisted
        /// record gets a new one with a fresh unique character id, grade 1, the active platform's
        /// default suit and a clone of its default property.
        /// </summary>
        public void AddUserToWait(string guid, string name, string icon, CharacterJobType type, string colorHex = "#FFFFFF")
        {
            if (waitToAddLiveUserDict.ContainsKey(guid))
            {
                return;
            }
            if (guidLiveUserDict.ContainsKey(guid))
            {
                return;
            }
            bool isNew = false;
            if (!liveUserPOs.TryGetValue(guid, out var liveUserPO))
            {
                LiveGamePlatformConfig liveGamePlatformConfig = GetLiveGamePlatformConfig();
                liveUserPO = new LiveUserElement_PO()
                {
                    UID = 0,
                    Guid = guid,
                    CharacterId = Utilities.NewUniqueLongId(),
                    Appearance = new Appearance()
                    {
                        Suit = liveGamePlatformConfig.DefaultLiveUserSuit
                    },
                    Property = liveGamePlatformConfig.DefaultLiveUserProperty.Clone(),
                    GradeLevel = 1,
                };
                liveUserPOs[guid] = liveUserPO;
                isNew = true;
            }
            // A guid seen for the first time starts with both current and total score at the
            // configured initial score.
            if (!liveUserScoreDict.TryGetValue(guid, out var score))
            {
                score = new LiveUserScore(guid);
                score.Score = config.InitScore;
                score.TotalScore = config.InitScore;
                liveUserScoreDict[guid] = score;
            }
            LiveUser liveUser = new LiveUser(liveUserPO, score, name, icon, type, isNew, colorHex);
            // Stamped with the current time so that TryRemoveLastPlayUser does not pick the user
            // straight away.
            liveUser.LastPlayTime = DateTime.Now.Ticks;
            // Exam result changes for this user mark only the exam ranking dirty.
            liveUser.OnExamResultChanged += DirtyExamScoreRank;
            waitToAddLiveUserDict[guid] = liveUser;
            RedPointHelper.AddRedPointPrompt(Singleton<RedPointManager>.Instance, "LiveUserPanel" + ".{0}", liveUser.Guid);
            // Only the wait-list flag is set; the user joins the rankings when added to the game.
            DirtyWaitUserChanged();
        }

        /// <summary>
        /// Moves one waiting user into the game and clears that guid's red point; an unknown guid
        /// does nothing.
        /// </summary>
        public void AddUserToGame(string guid)
        {
            if (!waitToAddLiveUserDict.Remove(guid, out var liveUser))
            {
                return;
            }
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "LiveUserPanel" + ".{0}", guid);
            InternalAddUserToGame(liveUser);
            DirtyUserChanged();
            DirtyWaitUserChanged();
        }

        /// <summary>
        /// Creates the character, then registers the user under guid, character id and name. It
        /// shows one shared welcome box whose callback selects and focuses the character.
        /// </summary>
        private void InternalAddUserToGame(LiveUser liveUser)
        {
            liveUser.CreateCharacter();
            guidLiveUserDict[liveUser.Guid] = liveUser;
            characterIdLiveUserDict[liveUser.CharacterId] = liveUser;
            userNameList[liveUser.Name] = liveUser;
            var text = Framework.I18nMgr.GetFormartText("恭喜{0}同学加入{1}", @"恭喜{0}同学加入{1}", liveUser.Name, Module<SchoolModule>.Instance.SchoolName);
            // A box that still exists is reused and only gets the new text.
            if (welcomeMessageBox == null || welcomeMessageBox.isDestory)
            {
                welcomeMessageBox = CommonMessageBox.NewSoftMessageBoxV2(null, "", null, null, "CommonSoftMessageBoxV2", 5);
            }
            welcomeMessageBox.SetData(text, "", null, () =>
            {
                // The user may have been removed before the box is clicked.
                if (liveUser.CharacterEntity == null)
                {
                    return;
                }
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(liveUser.CharacterEntity);
                liveUser.CharacterEntity.Focus(0.1f);
            });
        }

        /// <summary>
        /// Adds every waiting user; a failure for one is logged and the rest still join, and all
        /// are removed from the wait list afterwards.
        /// </summary>
        public void AddWaitUsersToGame()
        {
            if (waitToAddLiveUserDict.Count <= 0)
            {
                return;
            }
            foreach (var (_, value) in waitToAddLiveUserDict)
            {
                try
                {
                    InternalAddUserToGame(value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (var guid in waitToAddLiveUserDict.Keys)
            {
                RedPointHelper.AddRedPointPrompt(Singleton<RedPointManager>.Instance, "LiveUserPanel" + ".{0}", guid);
            }
            waitToAddLiveUserDict.Clear();
            DirtyUserChanged();
            DirtyWaitUserChanged();
        }

        /// <summary>
        /// Score is stored even for a guid that is neither waiting nor in the game; only known
        /// users get a new last play time and a notification.
        /// </summary>
        public void AddLiveUserScoreByGuid(string guid, int modifyScore)
        {
            AddScore(guid, modifyScore, false);
            if (!TryGetWaitOrGamingLiveUser(guid, out var liveUser))
            {
                return;
            }
            liveUser.LastPlayTime = DateTime.Now.Ticks;
            liveUser.NotifyScoreChanged();
            // The ranking and engagement total are rebuilt on the next OnUpdate.
            engagementScoreDirty = true;
            scoreDirty = true;
            scoreRankDirty = true;
        }

        public void AddLiveUserScoreByCharacterId(long characterId, int modifyScore)
        {
            if (characterIdLiveUserDict.TryGetValue(characterId, out var liveUser))
            {
                AddLiveUserScoreByGuid(liveUser.Guid, modifyScore);
            }
        }

        public void RemoveLiveUser(LiveUser liveUser)
        {
            // The entry returned by Remove replaces the argument, so the instance actually stored
            // under that guid is the one cleaned up.
            if (!guidLiveUserDict.Remove(liveUser.Guid, out liveUser))
            {
                return;
            }
            characterIdLiveUserDict.Remove(liveUser.CharacterId);
            if (!string.IsNullOrEmpty(liveUser.Name))
            {
                userNameList.Remove(liveUser.Name);
            }
            // A failing Remove is logged, and the dirty flags are still set afterwards.
            try
            {
                liveUser.Remove();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            DirtyUserChanged();
        }

        /// <summary>
        /// 30 minutes in ticks: 10,000,000 ticks per second times 60 times 30.
        /// </summary>
        private const long MinRemoveTimeTicks = 30 * 60 * 10000000L;

        /// <summary>
        /// Finds the in-game user with the oldest LastPlayTime and removes them only if they have
        /// been idle at least 30 minutes. A user last active 20 minutes ago blocks removal, and the
        /// method returns false.
        /// </summary>
        public bool TryRemoveLastPlayUser()
        {
            long minTime = long.MaxValue;
            LiveUser? removeUser = null;
            foreach (var (_, liveUser) in guidLiveUserDict)
            {
                if (liveUser.LastPlayTime < minTime)
                {
                    minTime = liveUser.LastPlayTime;
                    removeUser = liveUser;
                }
            }
            // No users are in the game.
            if (removeUser == null)
            {
                return false;
            }
            if (DateTime.Now.Ticks - minTime < MinRemoveTimeTicks)
            {
                return false;
            }
            RemoveLiveUser(removeUser);
            return true;
        }
    }
}
