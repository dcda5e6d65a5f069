/*
 * Shows a student source on the map. A pie chart gives investor stakes, block entries list the top
 * three investors, and a ring plus a count text show recruiting progress. SetData must be called
 * first; after that, RefreshChart reruns on each stake-change event and each time the bubble is
 * enabled. Update refreshes the ring and count every frame. Tips are offered only while the bubble
 * is expanded, and they reuse one TipsRoot object.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.SchoolNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XCharts;

namespace Zennerix.DispatchSystem
{
    public class StudentSourceMapBubble : MonoBehaviour, IShowStudentScouresinvestor
    {
        [SerializeField]
        private UI_Shape progressfill;
        private StudentSourceInstance studentSource;
        public UnityExtensions.Tween.TweenPlayer explanTween;
        public PieChart pieChart;
        public Transform TipsRoot;

        public Transform emelentRoot;

        public TextMeshProUGUI studentCountText;
        public TextMeshProUGUI SourceDescription;
        public ProjectSchoolNs.UINs.TipsAgent agent;
        private bool isOnEnable;

        /// <summary>
        /// The agent handlers are removed before being added, so calling SetData again leaves one
        /// registration of each.
        /// </summary>
        public void SetData(StudentSourceInstance studentSource)
        {
            if (this.studentSource != null) this.studentSource.onStakeChange -= RefreshChart;
            this.studentSource = studentSource;
            pieChart.ClearData();
            // 生源比例
            pieChart.series.GetSerie(0).name = Framework.I18nMgr.GetText("生源比例");
            // The handler is moved from the previous source to this one, so it is registered once.
            studentSource.onStakeChange += RefreshChart;
            RefreshChart();
            agent.GetTips -= GetTipsData;
            agent.GetTips += GetTipsData;
            agent.DestoryTips -= DestoryTipsData;
            agent.DestoryTips += DestoryTipsData;
        }

        void OnDestroy()
        {
            if (studentSource != null) studentSource.onStakeChange -= RefreshChart;
        }

        void OnEnable()
        {
            if (studentSource == null || studentSource.investors == null) return;
            // isOnEnable is true only during this refresh, so the chart animates when it is shown
            // again but not on stake changes.
            isOnEnable = true;
            RefreshChart();
            isOnEnable = false;
        }

        private void RefreshChart()
        {
            // Refreshes are skipped while the component is disabled; OnEnable picks up any changes
            // made meanwhile.
            if (enabled == false) return;
            int index = 0;
            List<Color32> colors = new List<Color32>();
            Helpers.DestroyAllChild(emelentRoot);
            pieChart.ClearData();
            pieChart.AnimationEnable(isOnEnable);
            // Example: stakes 0.5, 0.3, 0.15 and 0.05 give four slices but three blocks. Skipped
            // near-zero stakes do not advance index, and colors stay in slice order.
            foreach (var invest in studentSource.investors.Values.OrderByDescending(i => i.stake))
            {
                if (invest.stake < 0.00001f) continue;
                pieChart.AddData(0, invest.stake, invest.school.config.GetforceName);
                var color = invest.school.config.studentSourcePieChartColor;
                colors.Add(color);
                if (index < 3)
                {
                    var investorBlock = ObjectTable.GetUIDataInstanceComponment<StudentSourceInvestorBlock>("",
                        ProjectSchoolNs.UINs.UILayer.MiddleUI,
                        emelentRoot);
                    investorBlock.schoolNameText.text = invest.school.config.GetforceName;
                    investorBlock.stakeText.text = ProjectSchoolNs.UtilitiesNs.TextUtil.Percent(invest.stake);
                    investorBlock.head.color = color;
                }

                index++;
            }

            SourceDescription.text = studentSource.config.descriptionI18n.GetText();
            pieChart.theme.colorPalette = colors;
        }

        /// <summary>
        /// Tips are available only while the bubble is expanded.
        /// </summary>
        public bool Tipsable => isExplan;

        public GameObject GetTipsData()
        {
            // Detaching TipsRoot lets it show outside the bubble's hierarchy and scale;
            // DestoryTipsData puts it back and hides it, so the same object is reused.
            TipsRoot.SetParent(null);
            TipsRoot.transform.localScale = Vector3.one;
            TipsRoot.gameObject.SetActive(true);
            return TipsRoot.gameObject;
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            destoryObject.transform.SetParent(transform);
            destoryObject.SetActive(false);
            return;
        }

        private void Update()
        {
            if (studentSource == null) return;
            if (studentSource.isRecruiting)
            {
                // Example: progress 0.25 draws a 90 degree arc; when not recruiting the ring is
                // empty.
                progressfill.toAngle = studentSource.progress * 360;
            }
            else
            {
                progressfill.toAngle = 0;
            }

            progressfill.SetAllDirty();
            // Shows the player's students against the current level's total.
            studentCountText.text = $"{studentSource.playerTotalStudentCount}/{studentSource.currentLevel.totalCount}";
        }

        private bool isExplan;

        /// <summary>
        /// Plays the expand tween forward or backward and stores the state that Tipsable reports.
        /// </summary>
        public void Explan(bool isExplan)
        {
            if (isExplan)
            {
                explanTween.SetForwardDirectionAndEnabled();
            }
            else
            {
                explanTween.SetBackDirectionAndEnabled();
            }

            this.isExplan = isExplan;
        }
    }
}
