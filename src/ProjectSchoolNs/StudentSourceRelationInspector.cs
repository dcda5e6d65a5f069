/*
 * Shows how a student source's stake is shared among investors: one pie slice per investor with a
 * stake that is not near zero, and name and percentage blocks for the three largest. SetData binds
 * and rebuilds everything once, and Update refreshes only the student count each frame.
 */
using Zennerix;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Framework=FrameworkNs.Framework;
using XCharts;


namespace ProjectSchoolNs
{
    public class StudentSourceRelationInspector : MonoBehaviour
    {
        public PieChart pieChart;
        public RectTransform schoolParent;
        public TextMeshProUGUI studentCountText;
        public TextMeshProUGUI SourceDescription;
        public TextMeshProUGUI title;

        StudentSourceInstance studentSource;

        
        public void SetData(StudentSourceInstance Source)
        {
            studentSource = Source;
            Refresh();
        }

        void Update()
        {
            if(studentSource==null)
                return;
            
            // Shows the player's student count against the current level's total, for example
            // "12/40".
            studentCountText.text =
                $"{studentSource.playerTotalStudentCount}/{studentSource.currentLevel.totalCount}";
        }
        
        void Refresh()
        {

            SourceDescription.text = studentSource.config.descriptionI18n.GetText();
            title.text = studentSource.config.siteNameI18n.GetText();
            // Old investor blocks and chart data are cleared first, so calling Refresh again does
            // not duplicate entries.
            Helpers.DestroyAllChild(schoolParent);
            pieChart.ClearData();
            pieChart.series.GetSerie(0).name = Framework.I18nMgr.GetText("生源比例");

            int i = 0;
            List<Color32> colors = new List<Color32>();
            // Sorting by stake in descending order puts the largest investors in the first three
            // blocks. i counts only included investors, because skipped ones continue before the
            // increment.
            foreach (var investor in studentSource.investors.Values.OrderByDescending(i => i.stake))
            {
                // Near-zero stakes get neither a slice nor a block.
                if (investor.stake<0.00001f)
                {
                    continue;
                }

                //pieChart
                pieChart.AddData(0,investor.stake,investor.school.config.GetforceName);
                var color=investor.school.config.studentSourcePieChartColor;
                // Colours are collected in slice order, so slice n gets palette colour n when the
                // palette is assigned after the loop.
                colors.Add(color);
                //堆叠
                if (i < 3)
                {
                    var instance = ObjectTable.GetUIDataInstanceComponment<StudentSourceInvestorBlock>("", UILayer.MiddleUI, schoolParent);
                    instance.schoolNameText.text = investor.school.config.GetforceName;
                    instance.stakeText.text = TextUtil.Percent(investor.stake);
                    // The block's head image is tinted with the same colour as the investor's
                    // slice.
                    instance.head.color = color;
                }

                i++;
            }
            pieChart.theme.colorPalette = colors;
        }
    }
}
