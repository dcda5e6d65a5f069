/*
 * Shows an organization's star rank, its progress toward the next level and its efficiency, and
 * hides itself while the organization's facility is closed. When the bound organization changes,
 * the score and rank events move from the old organization to the new one so either change redraws
 * the widget. The facility's open-state event toggles visibility directly.
 */
using FrameworkNs;
using Helpers2;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.UtilitiesNs;

namespace ProjectSchoolNs.UINs
{
    public class SimpleOrganizationLevelWidget : DataUIBase<Organization>
    {

        [SerializeField]
        TextMeshProUGUI levelText;
        [SerializeField]
        TextMeshProUGUI levelExpText;
        [SerializeField]
        Image levelExpProgress;
        [SerializeField]
        TipsBlock tipsBlock;
        [SerializeField]
        ValueElementCell_Tips efficiency;
        /// <summary>
        /// The last organization bound in AfterChangeData, kept so its facility handler can be
        /// removed; BeforeChangeData uses its own parameter instead.
        /// </summary>
        Organization oldData;
        protected override void BeforeChangeData(Organization oldData)
        {
            base.BeforeChangeData(oldData);
            // Nothing to unhook when no organization was bound before.
            if (oldData == null)
                return;
            oldData.OnScoreChanged -= RefreshUI;
            oldData.OnStarRankChanged -= RefreshUI;
        }
        protected override void AfterChangeData(Organization newData)
        {
            base.AfterChangeData(newData);
            if (newData == null)
                return;
            newData.OnScoreChanged += RefreshUI;
            newData.OnStarRankChanged += RefreshUI;
            // The oldData field holds the previously bound organization, so its facility handler
            // is removed before the new facility's handler is added.
            if (oldData && oldData.MapFacility != null)
            {
                oldData.MapFacility.OnOpenStateChanged -= SetState;
            }
            if (newData.MapFacility != null)
                newData.MapFacility.OnOpenStateChanged += SetState;
            oldData = newData;
        }
        private void SetState(bool open)
        {
            // The open-state event can fire after the widget is destroyed; Unity's destroyed check
            // stops the call there.
            if (!this)
            {
                return;
            }
            gameObject.SetActive(open);
        }
        protected override void RefreshUI(Organization org)
        {
            if (!org)
            {
                return;
            }
            // Without a facility the widget is hidden.
            SetState(org.MapFacility?.IsOpen ?? false);
            tipsBlock.getTipsObject = GetTips;
            if (levelText)
            {
                levelText.text = org.StarRank.ToString();
            }
            if (levelExpText)
            {
                // Example: a total of 120 against 300 level points reads "120/300" and fills the
                // bar to 0.4; with no next level the max-level text shows and the bar is full.
                levelExpText.text = org.nextLevel != null ? string.Format("{0}/{1}", org.OrganizationScore.Total, (int)org.nextLevel.requirement.LevelPoints) : Framework.I18nMgr.GetText("已升至最高级", "已升至最高级");
            }
            if (levelExpProgress)
            {
                levelExpProgress.fillAmount = org.nextLevel != null ? org.OrganizationScore.Total / org.nextLevel.requirement.LevelPoints : 1;
            }
            if (efficiency)
            {
                var pct = org.efficiency;
                // Zero or negative efficiency leaves the cell unchanged.
                if (pct > 0)
                {
                    var text = org.CustomEfficiencyI18nText.GetText();
                    // A custom efficiency title wins; an empty one falls back to the default
                    // label.
                    var title = string.IsNullOrEmpty(text) ? Framework.I18nMgr.GetText("key设施当前效率", "设施当前效率") : text;
                    efficiency.SetData(title, null, string.Format("{0}%", pct.PercentNoSignInt()), ColorPlatteUtil.GlobalTable.KeyColor_notgood);
                }
            }
        }
        /// <summary>
        /// tipsBlock calls this to build the star tips panel under this widget, bound to the
        /// current data.
        /// </summary>
        GameObject GetTips()
        {
            var tipsBlock = ObjectTable.GetUIDataInstance("UIOrganizationStarTips", UILayer.MiddleUI, transform);
            tipsBlock.GetComponent<OrganizationLevelWidget>().SetData(GenericData);
            return tipsBlock;
        }
    }
}
