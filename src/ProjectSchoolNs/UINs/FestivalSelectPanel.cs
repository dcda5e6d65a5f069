/*
 * Lets the player pick a festival valid for the current season and start it. Awake fills a tab
 * list with one FestivalOption per eligible festival. Each tab selection runs OnSelect, which
 * stores the chosen festival and rebuilds the detail view with its unlocks and rewards. Confirm
 * closes the panel and then starts the stored festival.
 */
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class FestivalSelectPanel : UIPanelBase
	{
		public Button cancelButton;
		public Button confirmButton;
		public Transform festivalRoot;
		public TabControl tabControl;
		public TextMeshProUGUI festivalTitleText;
		public TextMeshProUGUI festivalDescText;
		public Image festivalPost;
		public Transform unlockRoot;
		public GameObject noUnlockGO;
		public Transform missionRewardRoot;
		public GameObject noMissionRewardGO;
		
		/// <summary>
		/// Set by OnSelect; confirm uses whichever festival was selected last.
		/// </summary>
		FestivalConfig festival;
		void Awake()
		{
			cancelButton.onClick.AddListener(PopState);
			confirmButton.onClick.AddListener(
				() =>
				{
					PopState();
					Module<FestivalModule>.Instance.StartFestival(festival);
				});
			
			festivalRoot.DestroyAllChild();
			var currentSeason = Module<MapModule>.Instance.SeasonModule.CurrentSeason;
			foreach (var pair in Module<FestivalModule>.Instance.festivalDict)
			{
				var item = pair.Value;
				// An empty seasons array makes a festival available in every season.
				if (item.seasons.Length == 0 || item.seasons.Contains(currentSeason))
				{
					var festivalOption = Zennerix.ObjectTable.GetUIDataInstanceComponment<FestivalOption>("", UILayer.MiddleUI, festivalRoot);
					festivalOption.SetData(item);
					tabControl.AddTabTitle(festivalOption.tabTitle);
				}
			}
			// The listener is hooked before SelectFirstTab so that the initial selection, if it
			// raises OnSelectChanged, fills the details and sets festival.
			tabControl.OnSelectChanged.AddListener(OnSelect);
			tabControl.SelectFirstTab();
		}

		void OnSelect()
		{
			FestivalOption option = tabControl.GetCurrentSelectTab().GetComponent<FestivalOption>();
			festival = option.festival;
			festivalTitleText.text = festival.titleI18n.GetText();
			festivalDescText.text = festival.descI18n.GetText();
			festivalPost.sprite = festival.initialPost;
			
			// Both roots are cleared before refilling so entries from the previously selected
			// festival do not remain.
			unlockRoot.DestroyAllChild();
			missionRewardRoot.DestroyAllChild();

			// The unlock area is filled in this order: given item stacks, saleable items with
			// their count hidden, furniture templates and suit part groups. Ids that fail lookup
			// are skipped.
			foreach (var itemStackV2 in festival.itemGiven)
			{
				Module<GameItemModule>.Instance.CreateUIItem(itemStackV2.id, unlockRoot)
				                       .SetData(itemStackV2);
			}
			foreach (var itemId in festival.saleableItems)
			{
				if (Module<GameItemModule>.Instance.TryGetGameItemById(itemId, out var item))
				{
					var itemUI = Module<GameItemModule>.Instance.CreateUIItem(item, unlockRoot);
					itemUI.SetData(item);
					itemUI.countGO.SetActive(false);
				}
			}
			foreach (var furnitureID in festival.furnitures)
			{
				if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnitureID,out var furniture))
				{
					var uiFurniture = Zennerix.ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>("", UILayer.MiddleUI, unlockRoot);
					uiFurniture.SetData(furniture);
				}
			}
			foreach (var partGroupID in festival.suits)
			{
				if (CharacterPartSubModule.GetPartGroup(partGroupID, out var group))
				{
					var item=Module<GameItemModule>.Instance.CreateUIItem(partGroupID, unlockRoot);
					item.SetData(group);
					item.countGO.SetActive(false);
				}
			}
			
			
			foreach (var itemStackV2 in festival.itemReward)
			{
				var item= Module<GameItemModule>.Instance.CreateUIItem(itemStackV2.id, missionRewardRoot);
				// Reward stacks are filled only when CreateUIItem actually yields an item UI for
				// the id.
				if (item)
				{
					item.SetData(itemStackV2);
				}
			}
			foreach (var modifyCurrency in festival.GetCurrencyReward())
			{
				var item=Zennerix.ObjectTable.GetUIDataInstanceComponment<SimpleContentUI>("CommonRewardBlockV2",UILayer.MiddleUI,missionRewardRoot);
				item.SetData(modifyCurrency.value.ToString(),modifyCurrency.GetIcon());
			}
			// Each "none" marker's visibility follows whether its root's childCount is zero.
			noUnlockGO.SetActive(unlockRoot.childCount==0);
			noMissionRewardGO.SetActive(missionRewardRoot.childCount==0);
		}

		public override bool BigBack()
		{
			return false;
		}
	}
}
