/*
 * Fills the tooltip for one technology tree node with its name, comment, recommended research
 * points, estimated time and a colored status line. It then passes the node's unlock data to an
 * UnlockDataContentTips. All research state is read from the TechnologyModule singleton at the
 * start of SetData. The status is chosen in a fixed order: researching, then can-research, then
 * researched, else locked. A node that reports more than one of these shows the first match.
 */
using UnityEngine;
using TMPro;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.WorldNs;
using Zennerix.School.Subject;
using ProjectSchoolNs.TechnologyNs;
using UnityEngine.UI;
using static FrameworkNs.Framework;
using System.Linq;

namespace ProjectSchoolNs
{
    public class TechBlockTips :MonoBehaviour
    {
        TechnologyNode currentNode;
        public TextMeshProUGUI TecName;
        public TextMeshProUGUI status;
        public TextMeshProUGUI describe;
        public UnlockDataContentTips contentTips;
        [SerializeField]
        private TMP_Text researchPointTxt;
        [SerializeField]
        private TMP_Text researchTimeTxt;

        public void SetData(TechnologyNode technologyNode)
        {
            var researchProgress = Module<TechnologyModule>.Instance.GetResearchProgress(technologyNode);
            var isResearching    = Module<TechnologyModule>.Instance.CheckIsResearching(technologyNode);
            var canResearch      = Module<TechnologyModule>.Instance.CheckCanResearch(technologyNode);
            var isResearched     = Module<TechnologyModule>.Instance.CheckIsResearched(technologyNode);

            currentNode = technologyNode;
            TecName.text = technologyNode.GetName();

            describe.text = technologyNode.GetComment();
            researchPointTxt.text = technologyNode.RecommendedResearchPoints.ToString();
            // The time line is only written when the module has an item for this node's Id;
            // otherwise researchTimeTxt keeps its previous text.
            if (Module<TechnologyModule>.Instance.TryGetTechnologyItemInfo(technologyNode.Id,
                                                                            out var techTreeItem))
            {
                var value = Module<TechnologyModule>.Instance.CalculateDaysLeftAll(techTreeItem);
                // A negative day count selects the second localized text instead of a number; zero
                // or more is shown as days.
                if (value >= 0)
                {
                    // Values below 0.1 are raised to 0.1, so a nearly finished item never reads 0;
                    // for example, 0.04 shows as 0.1, 2.46 shows as 2.5 and 3 shows as 3 with
                    // format 0.#.
                    researchTimeTxt.text = Mathf.Max(value, 0.1f).ToString("0.#")+ I18nMgr.GetText("天", null);
                }
                else
                {
                    researchTimeTxt.text = I18nMgr.GetText("无研究员", null);
                }
            }

            if (currentNode != null)
            {
                if (isResearching)
                {
                    var value = Module<TechnologyModule>.Instance.GetResearchProgress(technologyNode);
                    // Progress is taken as a 0 to 1 fraction and cut to a whole percent; for
                    // example, 0.456 becomes 45.6 and is shown as 45.
                    status.text  = I18nMgr.GetFormartText("研究中进度", "研究中：<size=22>{0}</size>%",(int) (value * 100) );
                    status.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                }
                else if (canResearch)
                {
                    status.text  = I18nMgr.GetText("可研究", null);
                    status.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                }
                else if (isResearched)
                {
                    status.text  = I18nMgr.GetText("研究完成", null);
                    status.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
                else
                {
                    status.text  = I18nMgr.GetText("未解锁", null);
                    status.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
            }

            // The node's unlock content, attached content, dynamic furniture flag and tech level
            // are passed on unchanged for the lower section of the tooltip.
            contentTips.SetData(currentNode.unlockContent,
                                currentNode.AttachContent,
                                currentNode.UseDynamicFurnitrueGroup,
                                currentNode.techLevel);
        }
    }
}
