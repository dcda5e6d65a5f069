/*
 * Inspector panel for a wonder still under construction. SetTarget looks the selected organization
 * up in the wonder sub-module's dictionary and binds the wonder. SetData fills the fixed parts and
 * shows one progress element per configured stage. Update then redraws stage bars, buttons, and
 * either the cost or the remaining time every frame. The three buttons forward to the bound wonder
 * and do nothing while none is bound. Once the wonder is completely finished, Update only
 * deselects and reselects its organization.
 */
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class UnfinishedWonderInspector : MonoBehaviour, IObjectInspector
    {
        public TextMeshProUGUI titleText;
        public Image facilityIcon;
        public Image post;
        /// <summary>
        /// Update indexes this array up to stageCount - 1, so it needs at least as many entries as
        /// the wonder has stages.
        /// </summary>
        public ProgressUIElement[] progressElements;
        public TextMeshProUGUI stageText;
        public GameObject costRoot;
        public SchoolCurrencyGroupUI priceGroup;
        public TextMeshProUGUI timeNeededText;
        public GameObject timeLeftRoot;
        public TextMeshProUGUI timeLeftText;
        public GameObject buildingProgressRoot;
        public Button startBuildingButton;
        public Button completeButton;
        public Button focusButton;

        Wonder wonder;

        private void Awake()
        {
            startBuildingButton.onClick.AddListener(() =>
            {
                wonder?.AskBuild();
            });
            completeButton.onClick.AddListener(() =>
            {
                wonder?.FinishCompletely();
            });
            focusButton.onClick.AddListener(() =>
            {
                wonder?.organization.Focus();
            });
        }

        private void SetData(Wonder wonder)
        {
            this.wonder = wonder;
            // A null wonder clears the binding, which makes Update and the buttons idle; texts and
            // icons keep their last values.
            if (wonder == null) { return; }
            titleText.text = wonder.organization.GetName();
            facilityIcon.sprite = wonder.organization.GetIcon(false);
            if (post)
            {
                post.sprite = wonder.config.post;
            }
            for (int i = 0; i < progressElements.Length; i++)
            {
                progressElements[i].gameObject.SetActive(i < wonder.config.stageCount);
            }

        }

        void Update()
        {
            if (wonder == null) { return; }
            if (wonder.isCompletelyFinished)
            {
                // While this inspector stays active and bound to a completely finished wonder,
                // this deselect and reselect runs every frame and nothing else is drawn.
                Module<MapModule>.Instance.MapSelecterSubModule.DeSelect(wonder.organization);
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(wonder.organization);
                return;
            }
            // stageToDisplay indexes the ordinal word table, and the word is then placed into the
            // localized stage format.
            string storeyString = TextTable.GlobalTable.numberOrderWords[wonder.stageToDisplay].GetText();
            stageText.text = Framework.I18nMgr.GetFormartText("第n期", "{0}期", storeyString);
            for (int i = 0; i < wonder.config.stageCount; i++)
            {
                var element = progressElements[i];
                // Example with 3 stages and stage 1: element 0 has its start and point shown and a
                // full bar; element 1 has its start shown, no point, and a bar at
                // currentStageProgress; element 2 has its start hidden and an empty bar.
                element.startGO.SetActive(i <= wonder.stage);
                element.point.gameObject.SetActive(i < wonder.stage);
                if (i == wonder.stage)
                {
                    element.bar.fillAmount = wonder.currentStageProgress;
                }
                else if (i < wonder.stage)
                {
                    element.bar.fillAmount = 1.0f;
                    // stageTweenCounter lives on the wonder and counts stages whose completion
                    // tween has played, so each tween plays once; counter 0 with stage 2 plays
                    // elements 0 and 1 in one frame and leaves the counter at 2.
                    if (i >= wonder.stageTweenCounter)
                    {
                        TweenUtil.PlayForwardFromStart(element.completeTween);
                        wonder.stageTweenCounter++;
                    }
                }
                else
                {
                    element.bar.fillAmount = 0.0f;
                }
            }

            // The start button and cost show only when neither building nor finished; the
            // time-left row shows only while building.
            bool isBuilding = wonder.isBuilding;
            bool isFinished = wonder.isFinished;

            startBuildingButton.gameObject.SetActive(!isBuilding && !isFinished);
            buildingProgressRoot.SetActive(isBuilding);
            costRoot.SetActive(!isBuilding && !isFinished);
            timeLeftRoot.SetActive(isBuilding);
            completeButton.gameObject.SetActive(wonder.isWaitingForCompletelyFinished);

            if (isBuilding)
            {
                // Remaining and needed times are both scaled by the building time factor before
                // formatting.
                float timeLeft = wonder.timeLeft * Module<MapModule>.Instance.BuildingSubModule.buildingTimeFactor;
                timeLeftText.text = TextTable.GetTimeByRealSecond(timeLeft);
            }
            else if (!wonder.isFinished)
            {
                // Price and interactability are recomputed each frame, so the start button follows
                // the school's funds.
                priceGroup.SetData(wonder.currentStage.price);
                startBuildingButton.interactable = Module<SchoolModule>.Instance.CanConsume(wonder.currentStage.price);
                float time = wonder.currentStage.time * Module<MapModule>.Instance.BuildingSubModule.buildingTimeFactor;
                timeNeededText.text = TextTable.GetTimeByRealSecond(time);
            }
        }

        void IObjectInspector.SetTarget(object target)
        {
            // A target that is not an Organization, or has no wonder entry, leaves the earlier
            // binding in place.
            if (target is Organization org
                && Module<MapModule>.Instance.wonderSubModule.orgDict.TryGetValue(org.Id, out var wonder))
            {
                SetData(wonder);
            }
        }

        /// <summary>
        /// This inspector reacts to none of show, hide or the close callback.
        /// </summary>
        void IObjectInspector.OnShow()
        {
        }

        void IObjectInspector.OnHide()
        {
        }

        void IObjectInspector.SetCloseCallback(Action onClickClose)
        {
        }
    }
}
