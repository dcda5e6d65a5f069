/*
 * Displays one cultivation plan, with empty, cultivating and finish blocks, the teacher's portrait
 * and name, the ability growth text, a progress bar and a count of repeats. SetData subscribes
 * RefreshState to the plan's OnStateChanged, wires the four buttons and the portrait tips, and
 * OnDestroy removes the state subscription. Update redraws time and progress every frame, but only
 * while the plan is cultivating. The buttons open the start panel, finish through the plan, cancel
 * after a confirmation box, or focus the teacher on a double click.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace ProjectSchoolNs
{
    public class UI_CultivationPlanBlock : UIInfoWidget<CultivationPlan>
    {
        public GameObject emptyBlock;           // 未分配老师时的UI界面， 显示为添加进度按钮
        public GameObject cultivatingBlock;     // 进修加载界面，  显示进度条和 3个数值
        public GameObject finishBlock;          // 进修完成时的界面， 显示[完成]按钮
        public SampleSlider progress;           // 进度条
        public Image icon;                      // 教师头像
        public Image portraiBG;                 // 教师头像背景
        public Image typeIcon;                  // 进修属性图标
        public TextMeshProUGUI teacherName;     // 进修老师姓名
        public TextMeshProUGUI catgory;         // 进修属性
        public TextMeshProUGUI timeRemaining;   // 剩余时间
        public TextMeshProUGUI counter;         // 进度倒数

        public Button StartButton;              // 开始进修按钮
        public Button FinishButton;             // 完成按钮
        public Button cancel;                   // 取消进修
        public Button cultivatingButton;        // 查看进修计划按钮
        public StaffAbilityType selectType;     // 进修类型
        string typeText;                      //进修值

        public UI_CultivationWidgetBar parent;  // 父对象
        public TipsAgent teacherAgent;          // 教师头像事件注册

        /// <summary>
        /// Time of the previous click on cultivatingButton, used to detect a double click.
        /// </summary>
        float lastclick;

        public override void SetData(CultivationPlan data)
        {
            base.SetData(data);
            // The subscription added here is removed in OnDestroy, which expects data to be set by
            // then.
            data.OnStateChanged += RefreshState;

            RefreshState();
            Refresh();
            StartButton.onClick.AddListener(ShowStartPanel);
            FinishButton.onClick.AddListener(ShowFinishPanel);
            cancel.onClick.AddListener(Cancel);
            cultivatingButton.onClick.AddListener(OnClickPlan);

            teacherAgent.GetTips += GetStaffTips;
            teacherAgent.DestoryTips += DestoryTips;
        }

        /// <summary>
        /// Hides the tips object and moves it back under TopGroup. Passing false keeps its local
        /// layout values rather than its world position.
        /// </summary>
        void DestoryTips(GameObject obj)
        {
            obj.gameObject.SetActive(false);
            obj.transform.SetParent(UI_Main.Instance.TopGroup, false);
        }

        /// <summary>
        /// With a teacher assigned, the shared CharacterTips instance is filled with that character
        /// and returned. Otherwise a plain text tip is returned.
        /// </summary>
        GameObject GetStaffTips()
        {
            if (data.Staff != null)
            {

                CharacterTips.Instance.SetData(data.Staff.CharacterEntity);
                CharacterTips.Instance.gameObject.SetActive(true);
                return CharacterTips.Instance.gameObject;
            }
            else
            {
                return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("未分配"));
            }
        }

        void OnClickPlan()
        {
            // Two clicks less than 0.2 seconds apart count as a double click. For example, clicks
            // at 10.00 and 10.15 select and focus the teacher, and a click at 10.50 only records
            // the time. This reads data.Staff, so it expects a teacher to be assigned.
            if(Time.time - lastclick < .2f)
            {
                Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject(data.Staff.CharacterEntity);
                data.Staff.CharacterEntity.Focus();
            }
            lastclick = Time.time;
        }

        private void OnDestroy()
        {
            data.OnStateChanged -= RefreshState;
        }

        void Cancel()
        {
            string title    = Framework.I18nMgr.GetText("取消进修", "取消进修");
            string text     = Framework.I18nMgr.GetFormartText("要取消{0}教师的进修计划么？将损失进修进度", "要取消{0}的进修计划么？将损失进修进度", data.Staff.CharacterEntity.CharacterInfo.CharacterName);
            // Only the confirm button calls data.OnCultivationCancel. The cancel config is given
            // no action.
            CommonButton.CommonButtonConfig[] config =
            {
                CommonButton.NewConfirmConfig(data.OnCultivationCancel),
                CommonButton.NewCancelConfig()
            };

            CommonMessageBox.NewBox(title, text, "I_icon_dispatch_00", config);
        }

        void ShowStartPanel()
        {
            ShowStartPanel(data, null);
        }

        /// <summary>
        /// This is static so other code can open the start panel with a given staff member and an
        /// optional preselected ability type.
        /// </summary>
        public static void ShowStartPanel(CultivationPlan plan, Staff staff, StaffAbilityType? type = null)
        {
            CultivationStartPanel panel = ObjectTable.GetUIDataInstanceComponment<CultivationStartPanel>("CultivationStartPanel", UILayer.TopUI);
            panel.SetCultivationData(plan,staff , type);
            UI_Main.Instance.PushState(panel);
        }

        void ShowFinishPanel()
        {
            data.ShowFinishPanel();
            // The parent bar's counter is refreshed after the plan handles finishing.
            parent.RefreshCounter();
        }

        /// <summary>
        /// All three blocks are hidden first, so exactly one case turns its own block back on. The
        /// finish case also keeps the cultivating block visible, so the full progress bar stays
        /// shown beside the finish button.
        /// </summary>
        void RefreshState()
        {
            typeText = "+" +TextTable.GetTwoColorNumber(data.growUp);
            typeIcon.sprite = SpriteTable.GetStaffAbilityIcon(data.type,ProjectSchoolNs.AssetNs.SpriteTable.Size.small);
            emptyBlock.SetActive(false);
            cultivatingBlock.SetActive(false);
            finishBlock.SetActive(false);
            switch (data.State)
            {
                case CultivationPlanState.idle:
                    {
                        emptyBlock.SetActive(true);
                    }
                    break;
                case CultivationPlanState.cultivating:
                    {
                        cultivatingBlock.SetActive(true);
                    }
                    break;
                case CultivationPlanState.finish:
                    {
                        finishBlock.SetActive(true);
                        cultivatingBlock.SetActive(true);
                    }
                    break;
            }

            // Portrait and name are updated only when a teacher is assigned. Otherwise they keep
            // what was set before.
            if(data.Staff != null)
            {
                icon.sprite = data.Staff.CharacterEntity.CharacterInfo.Icon;
                portraiBG.sprite = data.Staff.portraitBG;
                teacherName.text = data.Staff.CharacterEntity.CharacterInfo.CharacterName;
            }

            catgory.text = typeText;
        }

        private void Update()
        {
            if (data.State == CultivationPlanState.cultivating)
            {
                Refresh();
            }
        }

        void Refresh()
        {
            timeRemaining.text = TextTable.GetTimeByRealSecond(data.timeRemaining);
            progress.value = data.progress;
            // The count is shown only for plans needing more than one repeat. For example, count 1
            // and needCount 3 display "(1/3)", and needCount 1 hides the counter's parent.
            if (data.needCount > 1)
            {
                counter.transform.parent.gameObject.SetActive(true);
                counter.text = string.Format("({0}/{1})", data.count, data.needCount);
            }
            else
            {
                counter.transform.parent.gameObject.SetActive(false);
            }
        }
    }

}
