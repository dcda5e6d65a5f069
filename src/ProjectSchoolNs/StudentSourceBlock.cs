/*
 * Shows one student source site in a list: its name, icon, weekly student count, recruiting state,
 * and a pie chart of each school's stake in the source. SetData rewires the buttons to the given
 * source and rebuilds the chart. UpdateState refreshes only the state text and the resume button,
 * from isRecruiting. Pausing goes through a confirmation box; resuming calls StartRecruting
 * directly.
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
using ProjectSchoolNs.SchoolNs;
using XCharts;
using static FrameworkNs.Framework;
namespace ProjectSchoolNs
{ 
    public class StudentSourceBlock : MonoBehaviour
    {
        public TextMeshProUGUI siteNameTMP;//站点名字
        public TextMeshProUGUI raceNameTMP;//生源类型名字
        public Image RaceIcon;
        public TextMeshProUGUI stateText;//招生状态
        public TextMeshProUGUI studentCountText;//学生数量

        public Button inspectButton;//查看详情
        public Button resumeButton;//恢复招生

        public CommonButton closeButton;//是否暂停招生

        StudentSourceInstance studentSource;
        public Image progressBar;

        public TextMeshProUGUI timeRemainText;
        public GameObject progressRoot;

        public PieChart pieChart;

        public void SetData(StudentSourceInstance studentSource)
        {
            this.studentSource = studentSource;
            siteNameTMP.text = studentSource.config.siteNameI18n.GetText();
            RaceIcon.sprite = studentSource.config.characterPost;
            studentCountText.text = $"+{studentSource.playerTotalStudentCount}人/周";
            // Earlier runtime listeners are removed first and the close callback is reassigned,
            // so calling SetData again replaces the handlers.
            inspectButton.onClick.RemoveAllListeners();
            resumeButton.onClick.RemoveAllListeners();
            inspectButton.onClick.AddListener(studentSource.OpenInspector);
            resumeButton.onClick.AddListener(Resume);
            // The confirm button of the box calls PauseRecruiting on the source captured here.
            closeButton.OnClick = () =>
            {
                var title = I18nMgr.GetText("暂停招生");
                var message = I18nMgr.GetText("您确定要暂停招生吗？");
                CommonMessageBox.NewBox(title, message, "removeIcon", new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfigNegative(studentSource.PauseRecruiting),
                    CommonButton.NewCancelConfig()
                });        
            };
            // The chart is cleared before it is refilled, so repeated calls replace the slices
            // instead of adding to them.
            pieChart.ClearData();
            pieChart.series.GetSerie(0).name = I18nMgr.GetText("生源比例");
            var colors = new List<Color32>();
            // The largest stakes come first, and colors are added in the same loop, so palette
            // entry n matches slice n. Stakes below 0.00001 get neither a slice nor a color.
            foreach (var item in studentSource.investors.Values.OrderByDescending(i => i.stake))
            {
                if (item.stake < 0.00001f) { continue; }
                pieChart.AddData(0, item.stake, item.school.config.GetforceName);
                var c = item.school.config.studentSourcePieChartColor;
                colors.Add(c);
            }
            pieChart.theme.colorPalette = colors;
        }

        private void Resume()
        {
            studentSource.StartRecruting();
        }
        public void Update()
        {
        }
        public void UpdateState(CurrencyPacket totalFee,bool isPassingWeek)
        {
            // Rich-text color tags show recruiting in green and paused in red; the resume button
            // appears only while recruiting is paused.
            stateText.text = studentSource.isRecruiting ?"<color=#246C00>"+I18nMgr.GetText("招生中") : "<color=#CD1616>" + I18nMgr.GetText("暂停招生");
            resumeButton.gameObject.SetActive(!studentSource.isRecruiting);

        }
    }
}
