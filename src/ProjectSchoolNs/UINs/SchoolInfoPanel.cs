/*
 * Shows the school's level title, level icon and progress bar, plus hover tips for the school name
 * and the level score. The buttons reset the UI stack and open the data panel on the "成绩" or "概览"
 * tab, or open the milestone panel. Update redraws the title and icon only when the level changes.
 * It refreshes the bar at most every half second of unscaled time. OnEnable runs Update at once,
 * so the title is correct when the panel appears.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class SchoolInfoPanel : UIPanelBase
	{
		[SerializeField] private TipsBlock schoolBadgeTips;
		[SerializeField] private Image LvBar;
		[SerializeField] private Image schoolLevelIcon;
		[SerializeField] private ButtonEvent schoolTitleTips;

		[SerializeField] private Button dataBtn;
		[SerializeField] private Button levelBtn;
		[SerializeField] private Button schoolBtn;
		[SerializeField] private TextMeshProUGUI SchoolTitle;
		/// <summary>
		/// -100 never matches a real level, so the first Update always sets the title and icon.
		/// </summary>
		private int oldLevel = -100;
		/// <summary>
		/// This countdown is in seconds. It survives disabling, and because it starts at .5, the
		/// first bar fill happens after about half a second.
		/// </summary>
		private float time = .5f;

		private void Awake()
		{
			schoolTitleTips.GetTipsObject = GetTipsObject;
			schoolBadgeTips.getTipsObject = GetSchoolNameTips;
			dataBtn.onClick.AddListener(OnClickData);
			levelBtn.onClick.AddListener(OnClickLevel);
			schoolBtn.onClick.AddListener(OnClickSchool);
		}

		private void OnClickSchool()
		{
			UI_Main.Instance.PopAllStates();
			UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
			UI_Main.Instance.dataPanel.TabControl.SelectTab("成绩");
		}

		private void OnClickLevel()
		{
			UI_Main.Instance.uiMainPanel.OpenMileStonePanel();
		}

		private void OnClickData()
		{
			UI_Main.Instance.PopAllStates();
			UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
			UI_Main.Instance.dataPanel.TabControl.SelectTab("概览");
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.Update();
		}

		

		private GameObject GetSchoolNameTips()
		{
			return TipsUtility.GetTextTips(Module<SchoolModule>.Instance.SchoolName);
		}
		
		private GameObject GetTipsObject()
		{
			string strBase = Framework.I18nMgr.GetText("当前学园等级：");
			var schoovTitleText = Module<SchoolModule>.Instance.SchoovTitleText;
			string StrToNextLevel = Framework.I18nMgr.GetText("升级学园所需评分：");
			string strCurrentEXP = Module<SchoolScoreModule>.Instance.ScoreCache.ToString();
			string strToNextLevelExp;
			// NextLevelExp comes from the current level's row. For example, a score of 120 and a
			// NextLevelExp of 300 produce "120/300" on the second tip line.
			SchoolLoopConfig.lvObjective cureentLvObjective = ResourcesLoader.schoolLoopConfig.lvTable[Module<SchoolModule>.Instance.schoolLv];
			strToNextLevelExp = cureentLvObjective.NextLevelExp.ToString();
			// 基础描述 + 当前学园等级名称\z + 当前等级 经验+ 距离下级经验+/n
			return TipsUtility.GetTextTips(strBase + schoovTitleText +"\n" + StrToNextLevel +	strCurrentEXP +"/" + strToNextLevelExp);
		}

		private void Update()
		{
			if (oldLevel != Module<SchoolModule>.Instance.schoolLv)
			{
				oldLevel = Module<SchoolModule>.Instance.schoolLv;
				// The title is read through SchoolModule's config, while the icon on the next line
				// comes from ResourcesLoader's config.
				SchoolTitle.text = Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[oldLevel].GetTitle();
				schoolLevelIcon.sprite = SpriteTable.GetSprite(ResourcesLoader.schoolLoopConfig.lvTable[oldLevel].bigIcon);
				
			}

			// Unscaled time keeps the bar updating while the game's time scale is zero.
			time -= Time.unscaledDeltaTime;
			if (time > 0)
			{
				return;
			}
			
			time = .5f;
			// At max level the bar is forced full instead of reading LevelProgress.
			LvBar.fillAmount = Module<SchoolModule>.Instance.isMaxLevel ? 1 : Module<SchoolModule>.Instance.LevelProgress;
		}
	}
}
