/*
 * Fills a tooltip that describes a student source: family circumstance, management difficulty,
 * visible tags, midpoint ability values and a tuition explanation. Tags are resolved through
 * TagAndBuffModule and shown as CharacterTagBlock prefabs chosen by tag type, with one pooled list
 * serving both passes. The ability rows come from a PropertySliderGroupUI that is first filled
 * from an empty BaseProperty, then overwritten from the source's ability ranges.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zennerix;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ProjectSchoolNs;
using ProjectSchoolNs.TagBuffNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using static FrameworkNs.Framework;
namespace ProjectSchoolNs
{
    public class StudentRaceTips : MonoBehaviour
    {
        public TextMeshProUGUI family;
        public TextMeshProUGUI familydescribe;
        
        public TextMeshProUGUI managementText;

        public Transform goodTagContainer;
        public Transform badTagContainer;
        public GameObject sourceTagRoot ;
        public PropertySliderGroupUI ability;
        public void SetData(StudentSourceInstance studentSource)
        {
            family.text = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type);
            managementText.text = string.Format("{0}", studentSource.morality.baseManagementDifficulty) + "<size=14>/" + I18nMgr.GetText("人");

            // Old tag blocks are removed first, so repeated SetData calls do not stack tags.
            Helpers.DestroyAllChild(goodTagContainer);
            Helpers.DestroyAllChild(badTagContainer);

            // The pooled list is returned when this using block ends, so everything that reads it
            // stays inside the block.
            using (CollectionPool.GetCollectionScope(out List<Tag> goodTagList))
            {
                foreach (var item in studentSource.allRandomTags)
                {
                    // Null entries, tags marked not to display and ids the tag module does not
                    // know are skipped in both passes.
                    if (item == null|| (!item.display)) { continue; }
                    if (!Module<TagAndBuffModule>.Instance.TryGetTag(item.tag, out var tag)) { continue; }
                    
                    if (tag.tagType != Tag.TagType.Positive) { continue; }
                    goodTagList.Add(tag);
                }
                foreach (var item in goodTagList)
                {
                    // The prefab name is built from the tag type, so each tag type needs its own
                    // TagBlock_ prefab.
                    var uiInstance = ObjectTable.GetUIDataInstance("TagBlock_" + item.tagType, UILayer.MiddleUI, goodTagContainer);
                    CharacterTagItem data = new CharacterTagItem(item);
                    uiInstance.GetComponent<CharacterTagBlock>().SetData(data);
                }
                // The same list is reused for the non-positive pass, so it must be cleared here.
                goodTagList.Clear();
                foreach (var item in studentSource.allRandomTags)
                {
                    if (item == null||(!item.display)) { continue;}
                    if (!Module<TagAndBuffModule>.Instance.TryGetTag(item.tag, out var tag)) { continue; }
                    
                    if (tag.tagType == Tag.TagType.Positive) { continue; }
                    
                    goodTagList.Add(tag);
                }
                // Non-positive tags are ordered by tag type, descending, while positive tags keep
                // their source order.
                foreach (var item in goodTagList.OrderByDescending(t=>t.tagType))
                {
                    var uiInstance = ObjectTable.GetUIDataInstance("TagBlock_" + item.tagType, UILayer.MiddleUI, badTagContainer);
                    CharacterTagItem data = new CharacterTagItem(item);
                    uiInstance.GetComponent<CharacterTagBlock>().SetData(data);
                }
                // An empty BaseProperty sets the icons and builds ability.items if it is still
                // null, in perceptivity, intelligence, memory, corporeity order; the values are
                // replaced below.
                ability.SetData(new BaseProperty());
                foreach (var item in ability.items)
                {
                    if (item.slider.target)
                    {
                        item.slider.target.gameObject.SetActive(false);
                        item.slider.ShowTarget = false;
                    }
                } 
                SetData(ability.perceptivity, studentSource.PerceptivityAbilityRange);
                SetData(ability.memory, studentSource.MemoryAbilityRange);
                SetData(ability.corporeity, studentSource.CorporeityAbilityRange);
                SetData(ability.intelligence, studentSource.IntelligenceAbilityRange);
                // Despite its name, raceID holds the source's daily fee.
                var raceID = studentSource.dailyFee;
                // The baseline fee is the midpoint of the Normal family circumstance's range. For
                // example, a range of 100 to 200 gives 150, and a daily fee of 120 then gives diff
                // -30, the subsidy case.
                var dailyFeeRange = FamilyCircumstanceConfig.instance.Get(FamilyCircumstancesType.Normal).dailyFeeRange;
                var avgDailyFee = (dailyFeeRange.x + dailyFeeRange.y) / 2;
                var diff = raceID - avgDailyFee;
                if (diff != 0)
                {
                    // Both branches show the baseline and the family type, plus diff formatted
                    // with its sign and color by AddOrMinusWithColor.
                    if (diff < 0)
                    {
                        string familyStr = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type);
                        string stipend = ProjectSchoolNs.UtilitiesNs.TextUtil.AddOrMinusWithColor(diff);
                        familydescribe.text = I18nMgr.GetFormartText("keyTips生源点学费1", "基础学费：{0}\n因为学生家境：{1}，学校对每位学生进行补贴￥{2}",avgDailyFee, familyStr, stipend);

                    }
                    else if (diff > 0)
                    {
                        string familyStr = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type);
                        string prepayment = ProjectSchoolNs.UtilitiesNs.TextUtil.AddOrMinusWithColor(diff);
                        familydescribe.text = I18nMgr.GetFormartText("keyTips生源点学费2", "基础学费：{0}\n因为家境：{1},每位学生带来额外收入￥{2}",avgDailyFee, familyStr, prepayment);
                    }
                }
                else
                {
                    // A fee equal to the baseline shows only the base fee line.
                    familydescribe.text = I18nMgr.GetFormartText("keyTips生源点学费", "基础学费：{0}",avgDailyFee);
                }
            }
        }
        /// <summary>
        /// Shows the midpoint of an ability range truncated to an integer, with the slider scaled
        /// against 100; for example, a range of 40 to 61 gives 50.5, the text 50 and a fill of
        /// 0.505.
        /// </summary>
        private void SetData(PropertySliderBlock block,Vector2 v)
        {
            float value = (v.x + v.y) / 2;
            block.valueTMP.text = ((int)value).ToString();
            block.slider.value = value/100;
        }
    }
}
