/*
 * Base panel for choosing which characters fill a club's lineup, with the list itself rebuilt by
 * subclasses in RefreshSubstitudes. InitClub stores the club and an optional court, sets the title
 * and runs the subclass OnInit hook. It then rebuilds the sort tabs: talent, then power, then one
 * tab for each talent usage in the club config. Picking a tab writes its sort function and usage
 * into shared fields and triggers a refresh. OnPush locks time updates and hides the main UI, and
 * OnPop unlocks time and restores that UI through RecoverAll. Apply and Cancel each run their hook
 * and then Close, and the back action goes through Cancel.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UINs.ClubNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs
{
    public abstract class ClubCharacterPlanPanel : UIPanelBase
    {
        [SerializeField] protected Image titleIconImg;
        [SerializeField] protected TMP_Text titleNameTxt;
        [SerializeField] protected Button applyBtn;
        [SerializeField] protected Button cancelBtn;

        public Transform sortButtonRoot;
        public SimpleTabTitle sortButtonPrefab;

        [SerializeField] private TabControl tabControl;
        public GameObject emptyMark;
        [SerializeField] protected GridView characterSelectGridView;

        [SerializeField] protected ClubCharacterCard ballGameCharacterCardPrefab;

        public Transform pointRoot;

        protected readonly List<CharacterEntity> characterEntities = new List<CharacterEntity>();
        protected ClubBase club;
        /// <summary>
        /// Members sort by scoreFloat until a selected tab replaces this function.
        /// </summary>
        protected Func<ClubMember, float> sortFunc = member => member.scoreFloat;
        /// <summary>
        /// Static, so every instance sees the usage of the last tab that was turned on. The talent
        /// and power tabs set it to null.
        /// </summary>
        public static ClubPropertyUsage _currentUsage = null;

        public abstract ClubFormationPlaner CurClubFormationPlaner { get; }

        public Toggle showallStaff;
        /// <summary>
        /// InitClub overwrites this on each call, and it stays null when no court is passed.
        /// </summary>
        [NonSerialized] public IClubTrainCourt CurrentSelectCourt;
        public abstract void GetAllClubFormationPlaner(List<ClubFormationPlaner> clubFormationPlaners);


        protected override void Awake()
        {
            base.Awake();
            // The field is static, so a value left by an earlier panel is cleared here.
            _currentUsage = null;
            cancelBtn.onClick.AddListener(Cancel);
            applyBtn.onClick.AddListener(Apply);
            // The toggle is set on before the listener is added, so this first change does not
            // trigger a refresh.
            showallStaff.isOn = true;
            showallStaff.onValueChanged.AddListener(OnCharacterListDisplayModeChanged);
        }



        private void OnCharacterListDisplayModeChanged(bool arg0)
        {
            RefreshSubstitudes();
        }

        private void AddSortButton(Sprite icon, string name, Func<ClubMember, float> sortFunc,
            ClubPropertyUsage currentUsage)
        {
            var sortButton = Instantiate(sortButtonPrefab, sortButtonRoot);
            sortButton.GetComponentInChildren<TextMeshProUGUI>().text = name;
            sortButton.transform.GetChild(0).GetComponent<Image>().sprite = icon;

            tabControl.AddTabTitle(sortButton);
            var cur = currentUsage;
            // Each tab adds its own listener to the shared OnSelectChanged event, so every
            // listener runs on any change. Only the tab whose button is on applies its usage and
            // sort function.
            tabControl.OnSelectChanged.AddListener(() =>
            {
                if (sortButton.IsOn)
                {
                    _currentUsage = cur;
                    this.sortFunc = sortFunc;
                    RefreshSubstitudes();
                }
            });
        }

        protected virtual void InitTitle()
        {
            titleIconImg.sprite = club.ClubConfig.TrainIcon;
        }

        public void InitClub(ClubBase club, IClubTrainCourt court = null)
        {
            UI_Main.Instance.PopAllStates();
            this.club = club;
            CurrentSelectCourt = court;
            InitTitle();
            OnInit();
            // Old sort buttons are destroyed and the tab titles are cleared so that repeated
            // InitClub calls do not stack tabs.
            Helpers.DestroyAllChild(sortButtonRoot);
            tabControl.TabTitles.Clear();
            // The localized format has a {0} slot, which each tab fills with its property name.
            var format = Framework.I18nMgr.GetText("{0}的排序");
            var clubModule = Module<ClubModule>.Instance;
            AddSortButton(clubModule.config.talentDefinition.icon,
                string.Format(format, clubModule.config.talentDefinition.name),
                member => member.talent, null);
            AddSortButton(clubModule.config.powerDefinition.icon,
                string.Format(format, clubModule.config.powerDefinition.name), member => member.scoreFloat,
                null);
            for (var i = 0; i < club.ClubConfig.TelentUsage.Length; i++)
            {
                var currentUsage = club.ClubConfig.TelentUsage[i];
                AddSortButton(currentUsage.GetSprite(), string.Format(format, currentUsage.GetPropertyName()),
                    currentUsage.SortFuncmember, club.ClubConfig.TelentUsage[i]);
            }

            // The talent tab was added first, so it becomes the initial selection.
            tabControl.SelectFirstTab();
        }

        protected virtual void OnInit()
        {
        }



        public virtual void Cancel()
        {
            OnCancel();
            Close();
        }

        public virtual void Apply()
        {
            OnApply();
            Close();
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnApply()
        {
        }

        public override void OnPush()
        {
            base.OnPush();
            // The panel itself is the lock key, and the pop methods remove the same object.
            Module<TimeModule>.Instance.AddTimeUpdateLocker(this);
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);
            UI_Main.Instance.SetFacilityUIRootState(false);
            UI_Main.Instance.HideMainButtomPanel();
            Module<MapModule>.Instance.MapSelecterSubModule.Disable(true);
            if (SingletonMonoBehaviour<ManagementModule>.Instance)
            {
                SingletonMonoBehaviour<ManagementModule>.Instance.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pops the base and releases the time lock, but unlike OnPop it does not call RecoverAll,
        /// so the hidden UI stays hidden.
        /// </summary>
        protected void UIPanelBasePop()
        {
            base.OnPop();
            Module<TimeModule>.Instance.RemoveTimeUpdateLocker(this);
        }

        public override void OnPop()
        {
            base.OnPop();
            Module<TimeModule>.Instance.RemoveTimeUpdateLocker(this);
            RecoverAll();
        }

        /// <summary>
        /// Static, so it can be called without a panel. It undoes the UI hiding done in OnPush but
        /// not the time lock.
        /// </summary>
        public static void RecoverAll()
        {
            Module<MapModule>.Instance.MapSelecterSubModule.Enable();
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);
            UI_Main.Instance.SetFacilityUIRootState(true);
            UI_Main.Instance.ShowMainButtomPanel();
            if (SingletonMonoBehaviour<ManagementModule>.Instance)
            {
                SingletonMonoBehaviour<ManagementModule>.Instance.gameObject.SetActive(true);
            }
        }
        protected virtual void Close()
        {
            UI_Main.Instance.CloseClubMiniGame();
        }

        public override bool BigBack()
        {
            // Back is handled as Cancel, and returning true marks it as consumed.
            Cancel();
            return true;
        }

        /// <summary>
        /// Subclasses rebuild the character list using sortFunc, _currentUsage and the showallStaff
        /// toggle.
        /// </summary>
        public abstract void RefreshSubstitudes();

        protected virtual void Update()
        {
        }
    }
}
