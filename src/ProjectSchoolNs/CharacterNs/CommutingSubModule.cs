/*
 * Tracks dormitory placement for students whose commuting type is Stay. New Stay students are
 * placed at once. Every 30 frames, the list of Stay students with no sub-organization is rebuilt,
 * and onCheckDormitory is raised. Automatic placement during that scan runs only when the dirty
 * flag is set: by a capacity change of either dormitory service, or after a map load. Placements
 * that happen close together are merged into one short-lived message.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UtilitiesNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.AI;
using TMPro;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.CharacterNs
{
    public class CommutingSubModule : CharacterSubModule, IUpdatable
    {
        public event Action onCheckDormitory;
        public readonly HashSet<DormitoryWidget> dormitories = new HashSet<DormitoryWidget>();
        
        public readonly List<CharacterEntity> noDormitoryStudents = new List<CharacterEntity>();
        /// <summary>
        /// Set by SetAutoAllocateFlag and cleared on the next 30-frame scan, so many capacity
        /// changes lead to a single placement pass.
        /// </summary>
        private readonly DirtyFlag autoAllocateFlag = new DirtyFlag();
        /// <summary>
        /// Students already named in the open message, so the same student is never added twice.
        /// </summary>
        private readonly HashSet<CharacterEntity> bufferedAutoCheckInStudents = new HashSet<CharacterEntity>();
        public readonly Dictionary<CommutingType,Property<int>> commutingExtraFeeDict = new Dictionary<CommutingType, Property<int>>();

        private CommonMessageBox softBox;
        private string namesText;
        protected override void OnLoad()
        {
            base.OnLoad();
            CharacterModule.Instance.StudentSubModule.OnStudentAdded += OnStudentAdded;
            // Capacity handlers are attached once the map has loaded, and the flag is set so the
            // next scan tries to place waiting students.
            MapModule.Instance.OnLoadMapCompelete += ()=>
            {
                if (FacilityServiceModule.Instance.runtimeData.TryGetValue(FacilityServiceModule.Instance.Config.maleDormitory,out var male))
                {
                    male.onCapacityChange += SetAutoAllocateFlag;
                }
                if (FacilityServiceModule.Instance.runtimeData.TryGetValue(FacilityServiceModule.Instance.Config.femaleDormitory,out var female))
                {
                    female.onCapacityChange += SetAutoAllocateFlag;
                }
                SetAutoAllocateFlag();
            };
            // One fee property for each commuting type, so a lookup by any enum value finds an
            // entry.
            foreach (CommutingType type in EnumUtil<CommutingType>.values)
            {
                commutingExtraFeeDict[type] = new Property<int>();
            }
        }
        
        public void SetAutoAllocateFlag()=>autoAllocateFlag.SetDirty();
        private void OnStudentAdded(CharacterEntity character)
        {
            if (character.CharacterInfo.rawCommutingType == CommutingType.Stay)
            {
                AutoFindDormitory(character);
            }
        }
        /// <summary>
        /// Places the character in the first auto-check-in dormitory with free room whose offer
        /// condition passes (the set's order decides which one is first); it returns false if none
        /// fits.
        /// </summary>
        public bool AutoFindDormitory(CharacterEntity character)
        {
            foreach (var widget in dormitories)
            {
                if(!widget.autoCheckIn) continue;
                var slot = widget.jobSlot;
                if (slot.MemberCount >= slot.Capacity) continue;
                var condition = slot.GetOfferCondition();
                if (condition != null && !condition.IsPassed(character)) continue;
                slot.SetupCharacter(character,false);
                
                // The first placement, or one after the message has closed, opens a new 5-second
                // message and resets the list of names.
                if(!softBox)
                {
                    namesText = "<color=#3278A0>" + character.Name + "</color>";
                    string text = Framework.I18nMgr.GetFormartText("某某进入了宿舍","{0}被安排到{1}住宿",namesText + " ",
                        "<color=#148278>" + widget.organization.GetName() + "</color>");
                    softBox = CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("加入宿舍"),text,
                        SpriteTable.GetSprite("I_icon_reminderDropout_00"),
                        lifeTime: 5);
                    bufferedAutoCheckInStudents.Clear();
                    bufferedAutoCheckInStudents.Add(character);
                }   
                else if(bufferedAutoCheckInStudents.Add(character))
                {
                    string namesTextV2 = namesText;
                    // Names are added up to three; after that, the first three stay and a count is
                    // added, so students A, B, C and D give "A，B，C" followed by the phrase for 4
                    // people.
                    if(bufferedAutoCheckInStudents.Count > 3)
                    {
                        string count = $"<color=#CD1616>{bufferedAutoCheckInStudents.Count}</color>";
                        namesTextV2 += Framework.I18nMgr.GetFormartText("key等x个人","等{0}人",count);
                    }
                    else
                    {
                        namesText += "，<color=#3278A0>" + character.Name + "</color>";
                        namesTextV2 = namesText;
                    }
                    // The message names the dormitory of the latest placement.
                    namesTextV2 = Framework.I18nMgr.GetFormartText("某某进入了宿舍","{0}被安排到{1}住宿",namesTextV2,
                        "<color=#148278>" + widget.organization.GetName() + "</color>");
                    softBox.InfoMessage.text =
                        "<color=#148278>" + Framework.I18nMgr.GetText("加入宿舍")+"：</color>" + namesTextV2;
                }
                return true;
            }
            return false;
        }
        void IUpdatable.OnUpdate(float dt)
        {
            // Runs only on frames that are multiples of 30, for example frames 0, 30 and 60.
            if (Time.frameCount % 30 > 0) return;
            bool autoCheckIn = autoAllocateFlag.IsDirty;
            if (autoCheckIn) autoAllocateFlag.Wash();
            noDormitoryStudents.Clear();
            foreach (CharacterEntity c in CharacterModule.Instance.StudentSubModule.studentList)
            {
                if(c.CharacterInfo.CommutingType != CommutingType.Stay) continue;
                if (c.Job.SubOrganization == null)
                {
                    // Without the flag, homeless Stay students are only listed; with it, each one
                    // gets a placement try first and is listed only if it fails.
                    if (!autoCheckIn || !AutoFindDormitory(c))
                    {
                        noDormitoryStudents.Add(c);
                    }
                }
            }
            onCheckDormitory?.Invoke();
        }
    }
}
