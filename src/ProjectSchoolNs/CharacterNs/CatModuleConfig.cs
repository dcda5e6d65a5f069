using System;
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.ScheduleNs;
using Sirenix.OdinInspector;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.Video;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(fileName = "new CatModuleConfig", menuName = "DataTable/Character/CatModuleConfig")]
    public class CatModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public Schedule BaseSchedule;
        public CatTypePart[] CatTypeParts;
        public ProbabilityItem<CatTypePart>[] TypeGenerator;
        
        // 猫咪需要动画
        public CharacterAnimationConfig CatAnimationConfig;
        
        // 由猫咪召募员派生的任务自动加入猫咪的任务列表，完成时对猫咪的服务[召募员]置为true
        [MissionSelector]public long AdoptCatMission;
        
        public float catRecruiterTimeRange = 3000;
        
        // 猫咪睡眠的衰减系数
        public float CatSleepFactor ;
        // 猫咪饥饿的衰减系数
        public float CatHungerFactor ;
        // 猫咪好玩的衰减系数
        public float CatEntertainmentFactor ;
        
        public SpecialCatConfig[] specialCats;

        public Character GenerateCat(CatTypePart type = null)
        {
            var character = new Character(Utilities.NewUniqueLongId());
            character.Age = (byte)CydaLin.Kit.GetRandomRange(1, 1);
            character.Name.Value =
                Module<RandomNameLibraryModule>.Instance.GetCurrent()?.cat?.GenerateName(RandomNameType.none);
            var cat = new Cat();
            cat.friendliness = 0;
            character.SetJob(cat);
            Module<CharacterModule>.Instance.CharacterGeneratorConfig.GenSex(character);
            // 随机生成猫咪外貌
            var catType = type != null ? type : ProbabilityTool.ProbabilityRandomGetElement(TypeGenerator);
            var appearance = character.Appearance;
            appearance.Head = catType.id;
            appearance.Physique = catType.size.x;
            appearance.fat = catType.size.y;
            character.Appearance = appearance;
            character.Icon = catType.icon;
            return character;
        }
    }

    [Serializable,I18nText]
    public class SpecialCatConfig
    {
        public CatTypePart type;
        public I18nText name;
        public string[] codes;
        [MissionSelector] public long postRecruitMissionID;

        // 随机对话
        public List<RandomListItem<I18nText>> randomTalks = new List<RandomListItem<I18nText>>();
    }
}
