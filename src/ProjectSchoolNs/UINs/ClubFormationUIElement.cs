/*
 * Shows one training court's formation panel: court name and icon, the current strategy's icon and
 * name, team score, proficiency bars and one job row per strategy requirement. Buttons open the
 * strategy chooser, open the court's training panel, or focus the court. SetData binds the court
 * and subscribes to its strategy-change event. That handler repaints the strategy parts. OnEnable
 * and OnDisable keep the subscription matched to the component's active state. Update repaints the
 * score and the estimated proficiency bar every frame, because those can change without the event
 * firing. Every widget is optional and is checked before use.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClubFormationUIElement : MonoBehaviour, I_Tipsable
    {
        [SerializeField]
        private TextMeshProUGUI   courtNameText;
        [SerializeField]
        private Image             courtIcon;
        [SerializeField]
        private Image             miniIcon;
        [SerializeField]
        private TextMeshProUGUI   strategyNameText;
        [SerializeField]
        private TextMeshProUGUI   scoreText;
        
        /// <summary>
        /// 阵型(掌握度)图片
        /// </summary>
        [SerializeField]
        private Image             proficiencyImage;
        /// <summary>
        /// 预期(掌握度增加)图片
        /// </summary>
        [SerializeField]
        private Image             estimateProficiencyImage;
        
        [SerializeField]
        private TextMeshProUGUI   proficiencyText;
        [SerializeField]
        private Button strategyButton;
        [SerializeField]
        private RectTransform     jobElementContainer;
        [SerializeField]
        private ClubMemberJobUIElement jobElementPrefab;
        /// <summary>
        /// Exposed for other code. This class adds no listener to it.
        /// </summary>
        public Toggle             applyButton;
        [SerializeField]
        private Button currentPanelButton;
        public Button EditButton;
        public Button focuseButton;
        
        /// <summary>
        /// Created on the first repaint that has a job container, and reused after that.
        /// </summary>
        SimpleElementContainer<ClubMemberJobUIElement> jobElementPool;
        IClubTrainCourt court;
        /// <summary>
        /// Runtime from the last strategy repaint. Update reads its category proficiency to redraw
        /// the estimate bar.
        /// </summary>
        IClubStrategyRuntime strategyRuntime;
        
        
        
        /// <summary>
        /// Optional. Focus records the focused court on it as the current selection.
        /// </summary>
        public ClubCharacterPlanPanel planPanel;
        
        
        /// <summary>
        /// Both currentPanelButton and focuseButton route to Focus. Button handlers dereference
        /// court, so SetData must have run before a click.
        /// </summary>
        private void Awake()
        {
            if (strategyButton)
            {
                strategyButton.onClick.AddListener(OpenStrategyBox);
            }
            if (currentPanelButton)
            {
                currentPanelButton.onClick.AddListener(Focus);
            }

            if (EditButton)
            {
                EditButton.onClick.AddListener(EditCourt);
            }

            if (focuseButton)
            {
                focuseButton.onClick.AddListener(Focus);
            }
        }

        void EditCourt()
        {
            UI_Main.Instance.OpenClubTrainPanel(court.Club, court);
        }
        
        /// <summary>
        /// Asks the court's current furniture to focus, then tells the plan panel which court is
        /// selected.
        /// </summary>
        public void Focus()
        {
            court.CurrentFurniture.Focus();
            if (planPanel)
            {
                planPanel.CurrentSelectCourt = court;
            }
        }
        
        
        
        public void SetData(IClubTrainCourt court)
        {
            // 移除旧的Setdata订阅
            if (this.court != null)
            {
                // Detaches from the previous court first, so a court that is replaced no longer
                // repaints this element. A null argument only detaches; the old reference and the
                // display stay as they were.
                this.court.OnStrategyCategoryRuntimeChange -= StrategyCategoryRuntime;
            }
            if (court == null)
            {
                return;
            }
            
            this.court = court;
            // Strategy changes made elsewhere, such as the chooser's Apply, repaint this element
            // through this event.
            court.OnStrategyCategoryRuntimeChange += StrategyCategoryRuntime;
            if (courtNameText)
            {
                courtNameText.text = court.CurrentFurniture.furniture.GetFurnitureName();
            }
            if (courtIcon)
            {
                courtIcon.sprite = court.CurrentFurniture.furniture.icon;
            }
            
            // Repaints straight away, because the event only reports later changes.
            StrategyCategoryRuntime(court.StrategyCategoryRuntime);
        }

        private void StrategyCategoryRuntime(IClubStrategyCategoryRuntime strategyCategoryRuntime)
        {
            strategyRuntime = strategyCategoryRuntime.GetStrategyRuntime();
            // With no runtime the method stops here, so the earlier visuals, score and job rows
            // stay on screen.
            if (strategyRuntime.IsNull())
            {
                return;
            }
            if (miniIcon)
            {
                miniIcon.sprite = strategyRuntime.Icon;
            }

            if (strategyNameText)
            {
                strategyNameText.text = strategyRuntime.Name;
            }

            if (scoreText)
            {
                scoreText.text = court.Teams[0].GetScore().ToString();
            }
            
            var proficiency = strategyCategoryRuntime.Proficiency;
            if (proficiencyImage)
            {
                // Proficiency uses a 0–100 scale and is mapped to a 0–1 fill. For example, 45
                // gives 0.45.
                proficiencyImage.fillAmount = proficiency / 100f;
            }

            if (estimateProficiencyImage)
            {
                var trainProficiency = court.Club.GetTrainProficiency(court);
                // Adds the gain expected from training. For example, proficiency 45 plus training
                // 10 fills to 0.55, showing the expected increase beyond the current bar.
                estimateProficiencyImage.fillAmount = (proficiency + trainProficiency) / 100f;
            }

            if (proficiencyText)
            {
                // The cast truncates, so 45.7 is shown as "45%".
                proficiencyText.text = ((int)proficiency).ToString() + "%";
            }
            
            if (jobElementContainer)
            {
                if (jobElementPool == null)
                {
                    // Clears whatever children the container already has, once, before the pool
                    // starts creating rows in it.
                    Helpers.DestroyAllChild(jobElementContainer);
                    jobElementPool = new(()=>Instantiate(jobElementPrefab, jobElementContainer));
                }
                // One pooled row is taken for each job the strategy requires. Each row shows the
                // court's members for that job against the required count. The scope is disposed
                // when the method returns.
                using var scope = jobElementPool.InitVisibleElementByScope();
                foreach (var (jobType, requirementCount) in strategyRuntime.Jobs)
                {
                    scope.TakeOne().ShowMemberCount(court, jobType, requirementCount);
                }
            }
        }

        private void OnEnable()
        {
            if (court == null)
            {
                return;
            }
            // Removing before adding keeps a single subscription when SetData has already
            // subscribed and the component is then enabled.
            court.OnStrategyCategoryRuntimeChange -= StrategyCategoryRuntime;
            court.OnStrategyCategoryRuntimeChange += StrategyCategoryRuntime;
        }


        private void OnDisable()
        {
            // 移除Setdata订阅
            if (court != null)
            {
                // Stops repaints while hidden. OnEnable reattaches them.
                court.OnStrategyCategoryRuntimeChange -= StrategyCategoryRuntime;
            }
        }

        void OpenStrategyBox()
        {
            // Declared before the box is built so the confirm callback can capture it. It is
            // assigned right after creation, before any click can happen.
            ClubStrategyMessageBox csmb = null;
            var messageBox = CommonMessageBox.NewBox(
                Framework.I18nMgr.GetText("选择战术"),
                null,
                (Sprite)null,
                new []
                {
                    CommonButton.NewConfirmConfigPositive(() =>
                    {
                        // Confirm commits the strategy last chosen in the chooser to the court.
                        csmb.Apply();
                    })
                },
                false
                ,
                null,
                "ClubStrategyMessageBox", true, true, 999f
                );
            csmb = messageBox.GetComponent<ClubStrategyMessageBox>();
            // Binds the chooser to this court so it opens on the court's current strategy.
            csmb.SetData(court);
        }
        private void Update()
        {
            if (court == null)
            {
                return;
            }

            if (scoreText)
            {
                // Refreshed every frame, because the team's score can change without a strategy
                // change.
                scoreText.text = court.Teams[0].GetScore().ToString();
            }

            if (strategyRuntime == null)
            {
                return;
            }
            if (!estimateProficiencyImage)
            {
                return;
            }
            // Read from the cached runtime's category each frame, because both the proficiency and
            // the training gain can change while the panel is shown.
            var proficiency = strategyRuntime.Category.Proficiency;
            if (estimateProficiencyImage)
            {
                var trainProficiency = court.Club.GetTrainProficiency(court);
                estimateProficiencyImage.fillAmount = (proficiency + trainProficiency) / 100f;
            }
        }


        /// <summary>
        /// Returns null while no court is bound. Otherwise it builds the tooltip for the court's
        /// first team, including training deltas.
        /// </summary>
        GameObject I_Tipsable.GetTipsData()
        {
            if (court == null)
            {
                return null;
            }
            var tips  = ObjectTable.GetUIDataInstanceComponment<ClubFormationTips>("");
            tips.SetData(court.Teams[0], court);
            return tips.gameObject;
        }
    }
}
