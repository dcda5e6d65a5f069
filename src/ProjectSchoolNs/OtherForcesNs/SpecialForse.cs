/*
 * Holds three parts: a quantity dialog for shop purchases, scriptable config assets for other
 * forces, and a value type of ten interest weights. The dialog keeps the buy count between bounds
 * from GetBuyRange, which weighs the shop-adjusted price against the player's currency. It also
 * rebuilds the localized confirmation text whenever the count changes. FriendlySchool gathers
 * tuning data for a rival school: relation-rank dialogue tables looked up by rank, development
 * curves, exam ratios, closure thresholds and starting resources. InterestingnessConfig combines
 * its weights field by field through its operators. SetBuyItemData must run before the bar is
 * used, because price reads the shop it stores.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.OtherForcesNs {
	/// <summary>
	/// Dialog that picks how many units of one item to buy; BuyCount is the value the caller reads
	/// after confirmation.
	/// </summary>
	public class BuyItemMessageBox : UINs.CommonMessageBox {
		public QuantityBar bar;

		private GameItem item;

		/// <summary>
		/// 购买的数量
		/// </summary>
		[NonSerialized]
		public int BuyCount;

		private Shop shop;
		private int  maxCount;

		private int singlePrice;
		public  TMPro.TextMeshProUGUI ItemName;

		/// <summary>
		/// Recomputed on every read from BuyCount and the current scaled price. For example,
		/// singlePrice 10 with coefficient 1.25 gives price 12 (floor of 12.5), so 3 units total
		/// 36.
		/// </summary>
		public int totalPric => BuyCount * price;
		/// <summary>
		/// Rounds down after applying the shop coefficient; shop is null until SetBuyItemData has
		/// run.
		/// </summary>
		public int price => Mathf.FloorToInt(singlePrice * shop.GetPriceCoefficient());

		public void SetBuyItemData(GameItem item, Shop shop, int maxCount, int singlePrice) {
			this.singlePrice   = singlePrice;
			this.maxCount      = maxCount;
			this.item          = item;
			this.shop          = shop;
			ItemName.text      = item.GetName();
			// Count is reset to 1 before the bar is bound, so the bar starts at the lowest value
			// GetBuyRange allows.
			BuyCount           = 1;
			// The bar gets both callbacks: OnValueChanged receives new counts and GetBuyRange is
			// asked for the allowed bounds.
			bar.SetData(BuyCount, OnValueChanged, GetBuyRange);
			// Uses the same format as OnValueChanged: the currency icon text joined to the total
			// price.
			InfoMessage.text
				= Framework.I18nMgr.GetFormartText(
					  "购买提示", "确定花费{0}购买物品吗？",
					  TextTable.GlobalTable.CurrencyIconText(this.shop.useCurrencyType) + totalPric
				  );
		}

		/// <summary>
		/// Upper bound is the smallest of three values: how many units the wallet covers (integer
		/// division by price), 99, and maxCount. With currency 250, price 30 and maxCount 5: 250/30
		/// = 8, min(8, 99, 5) = 5, giving (1, 5). If one unit is unaffordable the result is (1, 0).
		/// </summary>
		private Vector2Int GetBuyRange() {
			// A zero price would divide by zero below, so free items get a fixed 1..99 range that
			// ignores maxCount.
			if(price == 0)
				return new Vector2Int(1, 99);

			var buyCount = Mathf.Min(SchoolModule.Instance.GetCurrency(shop.useCurrencyType) / price, 99, maxCount);
			return new Vector2Int(1, Mathf.FloorToInt(buyCount));
		}

		/// <summary>
		/// The count is stored before the text is rebuilt, so the total shown uses the new count.
		/// </summary>
		private void OnValueChanged(int newCount) {
			BuyCount = newCount;
			InfoMessage.text = Framework.I18nMgr.GetFormartText(
				"购买提示", "确定花费{0}购买物品吗？",
				TextTable.GlobalTable.CurrencyIconText(shop.useCurrencyType) + totalPric);
		}
	}

	[CreateAssetMenu(
		fileName = "OtherForces_FriendlySchool", menuName = "DataTable/GamePlay/OtherForces/OtherForces_FriendlySchool"
	)]
	public class FriendlySchool : OtherForces, ISchoolConfig {
		[SpecifiedCharacterSelecter]
		public string president;

		public bool DefaultVisible;

		public float studentCountMul              = 5;
		public Color studentSourcePieChartColor = Color.white;

		public int   level     = 1;
		public float dailyIncome = 0.05f;

		public float dailyInvestment = 0.03f;

		public float walletCapacity = 0.5f;

		public float improperCareFactor = 0.5f;

		public float localInterstingAdded = 0.1f;

		public Sprite Icon;

		public Sprite disabledBuilding;
		public Sprite highlightedBuilding;
		public Sprite pressedBuilding;

		public Sprite disabledBuildingDestory;
		public Sprite highlightedBuildingDestory;
		public Sprite pressedBuildingDestory;

		/// <summary>
		/// 发展量系数
		/// </summary>
		public AnimationCurve developmentCoefficientBySchoolSmoothLv;

		public float InitDevelopment;
		public int InitScore;

		/// <summary>
		/// 发展量系数人数
		/// </summary>
		public AnimationCurve DevelopmentCoefficientByCharacterCount;

		public                                   SecondProperty                 分布;

		public                                   ExamRatioConfig[]              examSoreConfig;

		public ParticleSystem.MinMaxCurve moneyCurve;

		/// <summary>
		/// Seeded with one entry per relation rank. GetRankChangeDialogue finds an entry by
		/// scanning for the first matching FriendlyRelationType.
		/// </summary>
		[I18nText(true)]
		public RankChangeDialogue[] RankChangeDialogues = {
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.breakOff,
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.discontented
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.general
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.friendly
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.cooperativePartner
			}
		};

		/// <summary>
		/// Holds one leisure dialogue per relation rank, looked up in the same way by
		/// GetLeisureRankDialogue.
		/// </summary>
		public LeisureRankDialogue[] LeisureRankDialogues = {
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.breakOff,
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.discontented
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.general
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.friendly
			},
			new()
			{
				FriendlyRelationType = OtherForcesRelationRank.cooperativePartner
			}
		};

		public InterestingnessConfig          InterestingnessConfig;

		/// <summary>
		/// 废校阈值
		/// 每个对方的学校会有一个 保底最大人数，当他有大于该 保底最大人数 的时候，
		/// 检查当前他的人数是不是比最大人数的 otherSchoolDeadRatio 要大，如果是则表示是废校。
		/// 比如他当前有30个然后最大人数有32个，然后废校阈值是0.1那么 掉到满编节点的时候，当满编为31-32时(向上取整)该学校还不会变成废校。
		/// 需要满编减少2个时(即满编为30时)会变成废校。
		/// 小数点向上取整。
		/// </summary>
		[Tooltip("高于保底最大人数后，如果当前人数低于最大人数比该值则废校")]
		public                                   float                          otherSchoolDeadRatio;

		/// <summary>
		/// 归属当前学校判断变成废校的最少学生数
		/// </summary>
		[Tooltip("当学校的人数超过该数字时判断是否废校")]
		public                                   int                            minSafeStudentCount;

		public int FractionalThreshold     = 1000;
		public float speedCutLimit = 300;
		public float speedUpLimit = -20;
		public float speedCutThreshold = 0.2f;
		public float speedUpThreshold  = 2;
		public float slowDownSpeed     = 0.5f;

		public override string InspectorUIName => "FriendlySchoolInspector";

		[DialogueConfigSelecter]
		public long DialogConfigId;

		public List<SecificCharacterAsset> inltTeachers;
		public List<ItemStack>             inltItems;
		public List<Furniture>            inltFurnitures;
		public CurrencyPacket              InltCurrencyPacket;
		/// <summary>
		/// These explicit implementations are reachable only through an ISchoolConfig reference,
		/// and they forward to the base members.
		/// </summary>
		long ISchoolConfig.                id             => Id;
		string ISchoolConfig.              name           => GetforceName;
		Sprite ISchoolConfig.              icon           => GetforceIcon;

		/// <summary>
		/// Linear scan that returns the first entry whose rank matches, so later duplicates are
		/// ignored. With no match it returns null, and callers must handle that.
		/// </summary>
		public RankChangeDialogue GetRankChangeDialogue(OtherForcesRelationRank friendlyRelationType) {
			for(var i = 0; i < RankChangeDialogues.Length; i++)
				if(RankChangeDialogues[i].FriendlyRelationType == friendlyRelationType)
					return RankChangeDialogues[i];

			return default;
		}

		/// <summary>
		/// Works the same way over LeisureRankDialogues: first match wins, and null comes back when
		/// the rank is absent.
		/// </summary>
		public LeisureRankDialogue GetLeisureRankDialogue(OtherForcesRelationRank friendlyRelationType) {
			for(var i = 0; i < LeisureRankDialogues.Length; i++)
				if(LeisureRankDialogues[i].FriendlyRelationType == friendlyRelationType)
					return LeisureRankDialogues[i];

			return default;
		}

		[Serializable]
		public class RankChangeDialogue {
			//使用该种类型做键
			public OtherForcesRelationRank FriendlyRelationType;

			/// <summary>
			/// The up and down arrays hold the lines used when the relation rank rises or falls.
			/// </summary>
			[I18nText(true)]
			public RankChangeDialogueElement[] UpDialogues;

			[I18nText(true)]
			public RankChangeDialogueElement[] DownDialogues;
		}

		[Serializable]
		public class LeisureRankDialogue {
			public OtherForcesRelationRank FriendlyRelationType;

			public string Dialogue;
		}

		[Serializable]
		public struct ExamRatioConfig {
			public float passRatio;
			public float passDot60Ratio;
			public float prefactRatio;
			public float filedRatio;
		}

		[Serializable]
		public struct RankChangeDialogueElement {
			public float   P;
			public I18nText MessageI18n;
		}
	}

	[Serializable]
	public class InterestingnessConfig {
		public float Culture = 0.1f;
		public float Science = 0.1f;
		public float Arts    = 0.1f;
		public float Sports  = 0.1f;
		public float Money   = 0.1f;
		public float Discipline  = 0.1f;
		public float Talent  = 0.1f;
		public float temp1    = 0.1f;
		public float temp2   = 0.1f;
		public float temp3   = 0.1f;

		public float total {
			// Sums all ten fields, temp1 to temp3 included, so any change to those fields also
			// changes the total.
			get { return Culture + Science + Arts + Sports + Money + Discipline + Talent + temp1 + temp2 + temp3; }
		}

		/// <summary>
		/// Adds the two configs field by field. Summing the defaults gives 0.2 in each field and a
		/// total of about 2.
		/// </summary>
		public static InterestingnessConfig operator +(InterestingnessConfig a, InterestingnessConfig b) {
			return new InterestingnessConfig
				{
					Culture = a.Culture + b.Culture,
					Science = a.Science + b.Science,
					Arts    = a.Arts + b.Arts,
					Sports  = a.Sports + b.Sports,
					Money   = a.Money + b.Money,
					Discipline  = a.Discipline + b.Discipline,
					Talent  = a.Talent + b.Talent,
					temp1    = a.temp1 + b.temp1,
					temp2    = a.temp2 + b.temp2,
					temp3    = a.temp3 + b.temp3,
				};
		}

		/// <summary>
		/// Subtracts field by field. Results can go negative, because nothing is clamped.
		/// </summary>
		public static InterestingnessConfig operator -(InterestingnessConfig a, InterestingnessConfig b) {
			return new InterestingnessConfig
				{
					Culture = a.Culture - b.Culture,
					Science = a.Science - b.Science,
					Arts    = a.Arts - b.Arts,
					Sports  = a.Sports - b.Sports,
					Money   = a.Money - b.Money,
					Discipline  = a.Discipline - b.Discipline,
					Talent  = a.Talent - b.Talent,
					temp1    = a.temp1 - b.temp1,
					temp2    = a.temp2 - b.temp2,
					temp3    = a.temp3 - b.temp3,
				};
		}

		/// <summary>
		/// Scales every field by the same factor. Defaults times 3 give 0.3 per field, a total of
		/// about 3.
		/// </summary>
		public static InterestingnessConfig operator *(InterestingnessConfig a, float b) {
			return new InterestingnessConfig
				{
					Culture = a.Culture * b,
					Science = a.Science * b,
					Arts    = a.Arts * b,
					Sports  = a.Sports * b,
					Money   = a.Money * b,
					Discipline  = a.Discipline * b,
					Talent  = a.Talent * b,
					temp1    = a.temp1 * b,
					temp2    = a.temp2 * b,
					temp3    = a.temp3 * b,
				};
		}

		/// <summary>
		/// Multiplies field by field, not as a dot product. To get the weighted sum, read total on
		/// the result.
		/// </summary>
		public static InterestingnessConfig operator *(InterestingnessConfig a, InterestingnessConfig b) {
			return new InterestingnessConfig
				{
					Culture = a.Culture * b.Culture,
					Science = a.Science * b.Science,
					Arts    = a.Arts * b.Arts,
					Sports  = a.Sports * b.Sports,
					Money   = a.Money * b.Money,
					Discipline  = a.Discipline * b.Discipline,
					Talent  = a.Talent * b.Talent,
					temp1    = a.temp1 * b.temp1,
					temp2    = a.temp2 * b.temp2,
					temp3    = a.temp3 * b.temp3,
				};
		}
	}

	[CreateAssetMenu(
		fileName = "OtherForces_Community", menuName = "DataTable/GamePlay/OtherForces/OtherForces_Community"
	)]
	public class Community : OtherForces {
		public Zennerix.CharacterSystem.FamilyCircumstancesType Circumstances;

		/// <summary>
		/// Getter-only auto-property with no initializer, so it returns null.
		/// </summary>
		public override string InspectorUIName {
			get;
		}
	}
}
