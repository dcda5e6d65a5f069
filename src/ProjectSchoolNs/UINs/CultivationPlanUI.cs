/*
 * Displays one cultivation plan as a list cell, showing its growth amount, ability icon, assigned
 * teacher, repeat counter and remaining time. The cell subscribes to the bound plan's
 * OnStateChanged, so a state change redraws it. While the plan is cultivating, Update re-polls the
 * timer and progress bar every frame. Buttons open the start panel, the finish panel or a cancel
 * confirmation. A quick double click on a cultivating plan selects the teacher on the map. A tips
 * agent shows the teacher's character tips on hover.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class CultivationPlanUI : DataUIWidgetBase<CultivationPlan>
    {
        [SerializeField]
        GameObject emptyBlock;
        [SerializeField]
        GameObject cultivatingBlock;
        [SerializeField]
        GameObject finishBlock;
        [SerializeField]
        SampleSlider progress;
        [SerializeField]
        Image icon;
        [SerializeField]
        Image typeIcon;
        [SerializeField] private Image iconBg;
        [SerializeField]
        TextMeshProUGUI teacherName;
        [SerializeField]
        TextMeshProUGUI catgory;
        [SerializeField]
        TextMeshProUGUI timeRemaining;
        [SerializeField]
        TextMeshProUGUI counter;

        [SerializeField]
        Button StartButton;
        [SerializeField]
        Button FinishButton;
        [SerializeField]
        Button cancel;
        [SerializeField]
        Button cultivatingButton;

        [SerializeField] TipsAgent teacherAgent;

        /// <summary>
        /// Time of the previous click on the cultivating button, used for double-click detection in
        /// OnClickPlan.
        /// </summary>
        float lastclick;
        private void Awake()
        {
            StartButton.onClick.AddListener(ShowStartPanel);
            FinishButton.onClick.AddListener(ShowFinishPanel);
            cancel.onClick.AddListener(Cancel);
            cultivatingButton.onClick.AddListener(OnClickPlan);

            // The tips agent asks this cell for the tips object to show and hands it back when
            // hiding it.
            teacherAgent.GetTips += GetTeacherTips;
            teacherAgent.DestoryTips += DestoryTips;
        }
        
        
        protected override void BeforeChangeData(CultivationPlan oldData)
        {
            base.BeforeChangeData(oldData);
            if (oldData == null)
            {
                return;
            }

            // Unsubscribing before the cell is rebound stops a reused cell from redrawing when a
            // plan it no longer shows changes state.
            oldData.OnStateChanged -= RefreshUI;
        }

        protected override void AfterChangeData(CultivationPlan newData)
        {
            base.AfterChangeData(newData);
            if (newData == null)
            {
                return;
            }

            // Subscribes RefreshUI so that state changes of the new plan redraw the cell.
            newData.OnStateChanged += RefreshUI;
        }


        protected override void RefreshUI(CultivationPlan data)
        {
            if (data==null)
            {
                return;
            }
            
            catgory.text = "+" + TextTable.GetTwoColorNumber(data.growUp);
            typeIcon.sprite = SpriteTable.GetStaffAbilityIcon(data.type,SpriteTable.Size.small);
            // Picks the visible blocks by state: idle shows only the empty block, cultivating
            // shows the cultivating block, and finish shows both the cultivating and finish
            // blocks. Any other state hides all three.
            switch (data.State)
            {
                case CultivationPlanState.idle:
                    cultivatingBlock.SetActive(false);
                    finishBlock.SetActive(false);
                    emptyBlock.SetActive(true);
                    break;
                case CultivationPlanState.cultivating:
                    emptyBlock.SetActive(false);
                    finishBlock.SetActive(false);
                    cultivatingBlock.SetActive(true);
                    break;
                case CultivationPlanState.finish:
                    emptyBlock.SetActive(false);
                    finishBlock.SetActive(true);
                    cultivatingBlock.SetActive(true);
                    break;
                default:
                    emptyBlock.SetActive(false);
                    cultivatingBlock.SetActive(false);
                    finishBlock.SetActive(false);
                    break;
            }

            // With no staff assigned, the teacher icon, name and background keep whatever they
            // showed before.
            if (data.Staff != null)
            {
                icon.sprite = data.Staff.CharacterEntity.CharacterInfo.Icon;
                teacherName.text = data.Staff.CharacterEntity.CharacterInfo.CharacterName;

                if (iconBg != null)
                {
                    iconBg.sprite = data.Staff.portraitBG;
                }
            }

            // The counter appears only for plans that need more than one run; e.g. count 1 and
            // needCount 3 gives "(1/3)". Otherwise its parent object is hidden.
            if (data.needCount > 1)
            {
                counter.transform.parent.gameObject.SetActive(true);
                counter.text = $"({data.count}/{data.needCount})";
            }
            else
            {
                counter.transform.parent.gameObject.SetActive(false);
            }
            RefreshProgress();
        }

        void Update()
        {
            if (GenericData == null)
            {
                return;
            }

            // Progress is polled every frame only while cultivating; other states keep the values
            // RefreshUI last drew.
            if (GenericData.State == CultivationPlanState.cultivating)
            {
                RefreshProgress();
            }
        }

        void RefreshProgress()
        {
            timeRemaining.text = TextTable.GetTimeByRealSecond(GenericData.timeRemaining);
            progress.value = GenericData.progress;
        }


        void OnClickPlan()
        {
            // Two clicks less than 0.2 seconds apart count as a double click, which selects the
            // teacher's character on the map and calls Focus on it. A single click only records
            // the time.
            if (Time.time - lastclick < 0.2f)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(GenericData.Staff.CharacterEntity);
                GenericData.Staff.CharacterEntity.Focus(0.1f);
            }
            lastclick = Time.time;
        }

        
        GameObject GetTeacherTips()
        {
            // Without an assigned teacher, a localized text tip is returned instead of character
            // tips.
            if (GenericData.Staff == null)
            {
                return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("未分配"));
            }
            else
            {
                // Reuses the shared CharacterTips instance, filling it with the teacher and
                // activating it before handing it to the agent.
                CharacterTips.Instance.SetData(GenericData.Staff.CharacterEntity);
                var characterTipsOb = CharacterTips.Instance.gameObject;
                characterTipsOb.SetActive(true);
                return characterTipsOb;
            }
        }

        void DestoryTips(GameObject tipsObject)
        {
            // The tips object is hidden and moved under the top UI group rather than destroyed, so
            // the shared CharacterTips instance remains for the next hover.
            tipsObject.gameObject.SetActive(false);
            tipsObject.transform.SetParent(UI_Main.Instance.TopGroup);
        }

        void ShowStartPanel()
        {
            // Opens the start panel for this plan with no preselected staff and the default
            // teaching ability type.
            ShowStartPanel(GenericData, null);
        }

        void ShowFinishPanel()
        {
            GenericData.ShowFinishPanel();
        }

        void Cancel()
        {
            string title = Framework.I18nMgr.GetText("取消进修", "取消进修");
            string mainInfo = Framework.I18nMgr.GetFormartText("要取消{0}教师的进修计划么？将损失进修进度", "要取消{0}教师的进修计划么？将损失进修进度",
                GenericData.Staff.CharacterEntity.CharacterInfo.CharacterName);
            // Confirming calls the plan's OnCultivationCancel; the cancel button is given no
            // callback.
            CommonButton.CommonButtonConfig[] configs = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfig(GenericData.OnCultivationCancel),
                CommonButton.NewCancelConfig(null)
            };
            CommonMessageBox.NewBox(title, mainInfo, "I_icon_dispatch_00", configs,
                false,
                null,
                "CommonMessageBox", true, true, 999);
        }

        public static void ShowStartPanel(CultivationPlan plan,Staff staff, StaffAbilityType type = StaffAbilityType.TeachingAbility)
        {
            // Gets the start panel component on the top UI layer, fills it with the plan, staff
            // and ability type, then pushes it as a new UI state.
            var uiComponment = ObjectTable.GetUIDataInstanceComponment<CultivationStartPanel>("CultivationStartPanel",UILayer.TopUI);
            uiComponment.SetCultivationData(plan, staff, type);
            UI_Main.Instance.PushState(uiComponment);
        }
    }
}
