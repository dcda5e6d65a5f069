/*
 * Runs the trade screen between the player's school and one friendly school. SetData fills four
 * sets of Tradable entries: each side's holdings and each side's offer. Click handlers on the
 * entries move them between holdings and offer, and each move calls RefreshData. RefreshData
 * recomputes the offer values, the reply text, the bargaining sliders and whether the deal button
 * is enabled. Confirming a deal calls Deal on every offered entry on both sides and then shifts
 * the relation by relationModify. Awake must run before SetData, because SetData, RefreshData and
 * relationModify all read config, and Update reads the school that SetData stores.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace ProjectSchoolNs
{
    public class OtherSchoolShopPanel : UIPanelBase
    {
        /// <summary>
        /// Assigned in Awake, so it points at the most recently awakened panel.
        /// </summary>
        public static OtherSchoolShopPanel instance;
        /// <summary>
        /// Element pools for TradeBlock views, created lazily in SetData with Storeroom as their
        /// parent; RefreshData hands them out to the four roots.
        /// </summary>
        public SimpleElementContainer<TradeBlock> cellBlockContainer;
        public SimpleElementContainer<TradeBlock> verticalBlockContainer;

        public TradeBlock cellBlockPrefab;
        public TradeBlock verticalBlockPrefab;

        public Transform Storeroom;
        /// <summary>
        /// Views for each side's holdings. OurDealRoot and TargetDealRoot below show the offers,
        /// and the *Null objects are shown when an offer is empty.
        /// </summary>
        public TradableRescourceRoot OurRoot;
        public TradableRescourceRoot TargetRoot;

        /// <summary>
        /// The resource sets hold entries still owned and not offered; the TradableItem sets hold
        /// the offers. Entries move between a side's two sets and never cross sides.
        /// </summary>
        private HashSet<Tradable> ourRescourcelist = new();
        private HashSet<Tradable> targetRescourcelist = new();
        private HashSet<Tradable> ourTradableItemList = new();
        private HashSet<Tradable> targetTradableItemList = new();

        public Slider stakeSlider;
        public TextMeshProUGUI stakeText;
        public Image stakeIcon;
        public TipsBlock stakeTips;

        public TradableRescourceRoot OurDealRoot;
        public GameObject OurDealRootNull;
        public TradableRescourceRoot TargetDealRoot;
        public GameObject TargetDealRootNull;
        public SampleSlider bargainingSlider_P;
        public SampleSlider bargainingSlider_N;
        public TextMeshProUGUI relationValue;
        public TextMeshProUGUI ourName;
        public TextMeshProUGUI targetName;

        public Image ourBossIcon;
        public Image targetBossIcon;

        public Image ourBgIcon;
        public Image targetBgIcon;

        /// <summary>
        /// Sums of Value over ourTradableItemList and targetTradableItemList, recomputed by
        /// CalculateValue; SettlementRescources reads the values left from the last refresh.
        /// </summary>
        public float ourValue;
        public float targetValue;

        public CommonCommunicateText text;

        public TradeModuleConfig config;

        public Button dealButton;

        /// <summary>
        /// Positive when the player offers more value than it asks for; for example ourValue 300
        /// and targetValue 100 give 200.
        /// </summary>
        public float tradeWillingness => ourValue - targetValue;

        /// <summary>
        /// Willingness scaled and clamped to the config range; with, say, a multiplier of 0.0005
        /// and a range of -0.05..0.05, willingness 200 gives 0.1, clamped to 0.05.
        /// </summary>
        public float relationModify => Mathf.Clamp(tradeWillingness * config.relationModifyMul, config.relationModifyMinMax.x, config.relationModifyMinMax.y);

        [Zennerix.UIPrefabAsset(typeof(CharacterGroupFilter))]
        public string[] SelecterFilters;

        public ClassifyType classify;


        /// <summary>
        /// Set in SetData from config curves, one by the score gap between the two schools and one
        /// by the current relation.
        /// </summary>
        public float SchoolScoreGapMul;
        public float SchoolRelationMul;
        private FriendlySchoolInstance targetschool;
        /// <summary>
        /// Publishes the instance, wires the deal button and loads TradeModuleConfig; everything
        /// that reads config depends on this running first.
        /// </summary>
        private void Awake()
        {
            instance = this;
            dealButton.onClick.AddListener(Deal);
            config = Framework.ConfigMgr.GetConfig<TradeModuleConfig>();
        }

        /// <summary>
        /// Asks for confirmation before settling. A red warning line is appended if any student
        /// group is in the player's offer.
        /// </summary>
        private void Deal()
        {
            var offersStudent = false;
            foreach (Tradable tradable in ourTradableItemList)
            {
                if (tradable is TradableStudent)
                {
                    offersStudent = true;
                    break;
                }
            }
            var text = Framework.I18nMgr.GetText("确定与对方学校进行交换吗？", null);
            if (offersStudent)
                text = text + "\n" + TextTable.SetRichTextColor(ColorPlatteUtil.GlobalTable.KeyColor_bad, Framework.I18nMgr.GetText("注意：交换学生给其他学校将使你失去该学生并且影响您与相关生源地的关系。", null));
            CommonMessageBox.NewBox(
                Framework.I18nMgr.GetText("交换确认", null),
                text,
                "",
                new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfigPositive(delegate
                    {
                        // Settlement has to finish before the panel closes; the cancel handler
                        // does nothing, so the current offers stay in place.
                        SettlementRescources();
                        ClosePanel();
                    }),
                    CommonButton.NewCancelConfig(delegate
                    {
                    })
                });
        }
        /// <summary>
        /// Calls Deal on the player's offers first, then on the target's offers, then changes the
        /// relation once.
        /// </summary>
        private void SettlementRescources()
        {
            foreach (Tradable tradable in ourTradableItemList)
            {
                tradable.Deal();
            }

            foreach (Tradable tradable in targetTradableItemList)
            {
                tradable.Deal();
            }

            // Uses the clamped relationModify, which comes from the values of the last refresh
            // rather than recomputed ones.
            targetschool.config.ModifyRelation(relationModify);
        }

        public override void OpenPanel()
        {
            base.OpenPanel();
        }

        /// <summary>
        /// Opens a trade with one school. It stores the school, computes both multipliers, sets
        /// names and icons, rebuilds every set from scratch, then refreshes.
        /// </summary>
        public void SetData(FriendlySchoolInstance targetschool)
        {
            this.targetschool = targetschool;
            // The curve input is the player's total score minus the target school's score, so it
            // is positive when the player leads.
            SchoolScoreGapMul = config.SchoolScoreGapFactor.Evaluate(Module<SchoolScoreModule>.Instance.GetTotalScore() - targetschool.Score);
            SchoolRelationMul = config.SchoolRelationCurve.Evaluate(targetschool.config.Relation);

            // Containers are built only once, so reopening the panel reuses the same pools.
            if (cellBlockContainer == null)
            {
                cellBlockContainer = new SimpleElementContainer<TradeBlock>(cellBlockPrefab, Storeroom);
            }
            if (verticalBlockContainer == null)
            {
                verticalBlockContainer = new SimpleElementContainer<TradeBlock>(verticalBlockPrefab, Storeroom);
            }

            ourBossIcon.sprite = Module<PresidentModule>.Instance.President.CharacterInfo.Icon;
            targetBgIcon.sprite = targetschool.config.ForceBG;
            var siren = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(targetschool.config.president);
            // If the target's president entity is not found, targetBossIcon keeps whatever sprite
            // it already had.
            if (siren != null)
                targetBossIcon.sprite = siren.CharacterInfo.Icon;
            ourName.text = Module<SchoolModule>.Instance.SchoolName;
            targetName.text = targetschool.config.GetforceName;
            // Both collections replace the sets, so entries and offers left from a previous trade
            // are discarded.
            CollectOurSchoolRescources();
            CollectTargetSchoolRescources();

            RefreshData();
        }
        /// <summary>
        /// Refreshes the relation display every frame. Because it reads targetschool, SetData must
        /// have run whenever stakeSlider is assigned.
        /// </summary>
        private void Update()
        {
            if (stakeSlider != null)
            {
                var forceinstance = Module<OtherForcesModule>.Instance;
                // Takes the first stake level in list order whose maxStake exceeds the relation,
                // so the list order decides the band; if no level qualifies, First throws.
                StakeLevel l = forceinstance.config.stakeLevels.First(l => l.maxStake > targetschool.config.Relation);
                stakeSlider.value = targetschool.config.Relation;
                stakeText.text = TextUtil.Percent(targetschool.config.Relation);
                stakeTips.OverrideTipsData = Framework.I18nMgr.GetFormartText("势力好感度tips", "好感度\n当前好感度：<color=#DC5A5A>{0}</color>", l.textI18n.GetText());
                stakeIcon.sprite = SpriteTable.GetSprite(l.icon);
            }

        }

        /// <summary>
        /// Recomputes value and tradability for every entry in all four sets, but only the offer
        /// sets add to ourValue and targetValue, each starting from zero.
        /// </summary>
        void CalculateValue()
        {
            foreach (Tradable tradable in ourRescourcelist)
            {
                tradable.CalculateValue();
                tradable.CalculateTradable();
            }
            foreach (Tradable tradable in targetRescourcelist)
            {
                tradable.CalculateValue();
                tradable.CalculateTradable();
            }
            {
                ourValue = 0;
                foreach (Tradable tradable in ourTradableItemList)
                {
                    tradable.CalculateValue();
                    tradable.CalculateTradable();
                    ourValue += tradable.Value;
                }
            }
            {
                targetValue = 0;
                foreach (Tradable tradable in targetTradableItemList)
                {
                    tradable.CalculateValue();
                    tradable.CalculateTradable();
                    targetValue += tradable.Value;
                }
            }
        }


        void RefreshData()
        {
            CalculateValue();
            // Scales willingness into the slider range; for example willingness 200 with a
            // multiplier of 0.002 gives 0.4.
            var value = tradeWillingness * config.TradeSliderValueMul;
            string text;
            // Picks one of ten replies in quarter steps, from the harshest at value ≤ -1 to the
            // warmest above 1; 0.4 falls in the 0.25–0.5 band.
            if (value <= -1)
            {
                text = Framework.I18nMgr.GetText("有感受到冒犯...");
            }
            else if (value <= -0.75f)
            {
                text = Framework.I18nMgr.GetText("你开玩笑？");
            }
            else if (value <= -0.5f)
            {
                text = Framework.I18nMgr.GetText("我都懒得搭理你。");
            }
            else if (value <= -0.25f)
            {
                text = Framework.I18nMgr.GetText("我觉得贵校缺乏诚意。");
            }
            else if (value <= 0f)
            {
                text = Framework.I18nMgr.GetText("勉勉强强吧。");
            }
            else if (value <= 0.25f)
            {
                text = Framework.I18nMgr.GetText("好的，我同意。");
            }
            else if (value <= 0.5f)
            {
                text = Framework.I18nMgr.GetText("不错的想法，可以合作。");
            }
            else if (value <= 0.75f)
            {
                text = Framework.I18nMgr.GetText("哇！你真的好慷慨。");
            }
            else if (value <= 1f)
            {
                text = Framework.I18nMgr.GetText("我代表全校师生感谢你。");
            }
            else
            {
                text = Framework.I18nMgr.GetText("好耶好耶好耶好耶好耶！");
            }
            this.text.SetData(text);
            this.text.gameObject.SetActive(true);
            // One scope of each kind is shared by ref across all four roots in a fixed order and
            // disposed only after the last root has used it.
            var verticalscope = verticalBlockContainer.InitVisibleElementByScope();
            var cellscope = cellBlockContainer.InitVisibleElementByScope();
            OurRoot.RefreshData(this, ourRescourcelist, ref verticalscope, ref cellscope);
            TargetRoot.RefreshData(this, targetRescourcelist, ref verticalscope, ref cellscope);
            OurDealRoot.RefreshData(this, ourTradableItemList, ref verticalscope, ref cellscope);
            // The placeholder appears exactly when an offer set is empty.
            if (ourTradableItemList.Count == 0)
            {
                OurDealRootNull.SetActive(true);
            }
            else
            {
                OurDealRootNull.SetActive(false);
            }
            TargetDealRoot.RefreshData(this, targetTradableItemList, ref verticalscope, ref cellscope);
            if (targetTradableItemList.Count == 0)
            {
                TargetDealRootNull.SetActive(true);
            }
            else
            {
                TargetDealRootNull.SetActive(false);
            }

            verticalscope.Dispose();
            cellscope.Dispose();

            // Only one slider moves at a time: value 0.4 puts 0.4 on the positive slider and 0 on
            // the negative one, while -0.3 puts 0 and 0.3.
            bargainingSlider_P.value = Mathf.Max(value, 0);
            bargainingSlider_N.value = -Mathf.Min(value, 0);
            OurDealRoot.RefreshActive();
            TargetDealRoot.RefreshActive();
            // A deal needs willingness of at least minTradeDealValue and at least one entry in
            // either offer.
            if (tradeWillingness < config.minTradeDealValue || (ourTradableItemList.Count == 0 && targetTradableItemList.Count == 0))
            {
                dealButton.interactable = false;
                relationValue.text = " ";
            }
            else
            {
                dealButton.interactable = true;
                // Shows the relation change as a whole percent, rounded down: a relationModify of
                // 0.037 shows 3.
                relationValue.text = Framework.I18nMgr.GetText("关系：") + TextUtil.AddOrMinusWithColor(Mathf.FloorToInt(relationModify * 100f)) + "%";
            }
        }

        private void CollectOurSchoolRescources()
        {
            // A fresh resource set and offer list are created on each collect.
            ourRescourcelist = new HashSet<Tradable>();
            ourTradableItemList = new HashSet<Tradable>();
            // Currency, then students, then items go into the new sets; the click lambdas capture
            // these set objects, so later moves act on them.
            CollectCurrency(true, ourRescourcelist, ourTradableItemList, Module<SchoolModule>.Instance.CurrencyPacket);
            CollectTradableStudent(true, ourRescourcelist, ourTradableItemList, Module<CharacterModule>.Instance.StudentSubModule.studentList);
            CollectTradableItem(true, ourRescourcelist, ourTradableItemList, Module<SchoolBagModule>.Instance.SchoolgameItem);
        }

        private void CollectTargetSchoolRescources()
        {
            targetRescourcelist = new HashSet<Tradable>();
            targetTradableItemList = new HashSet<Tradable>();
            // The target side offers currency, teachers, items and furniture. Students are
            // collected only for the player's side.
            CollectCurrency(false, targetRescourcelist, targetTradableItemList, targetschool.CurrencyPacket);
            CollectTradableTeacher(false, targetRescourcelist, targetTradableItemList, targetschool.teachers);
            CollectTradableItem(false, targetRescourcelist, targetTradableItemList, targetschool.items);
            CollectTradableFurniture(false, targetRescourcelist, targetTradableItemList, targetschool.furnitures);
        }
        private void CollectTradableTeacher(bool isSelf, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, List<SecificCharacterAsset> targetschoolTeachers)
        {
            foreach (var teacher in targetschoolTeachers)
            {
                // Only non-null teachers that the recruit submodule reports as recruitable elites
                // are listed.
                if (teacher != null && Module<CharacterModule>.Instance.teacherRecruitSubModule.CanRecruitElite(teacher.Id))
                {
                    var tracherBlock = new TradableTeacher(isSelf, targetschool);
                    tracherBlock.isTradItem = false;
                    tracherBlock.teacher = teacher;
                    // Before the first move, both clicks send the teacher from holdings to the
                    // offer.
                    tracherBlock.onLiftClick = () =>
                    {
                        TransferTeacher(rescourcelist, tradableList, tracherBlock);
                    };
                    tracherBlock.onRightClick = () =>
                    {
                        TransferTeacher(rescourcelist, tradableList, tracherBlock);
                    };
                    rescourcelist.Add(tracherBlock);
                }
            }
        }

        /// <summary>
        /// Moves a teacher from the first set to the second. The moved entry is the same object,
        /// only relocated.
        /// </summary>
        void TransferTeacher(HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, TradableTeacher scource)
        {
            if (!scource.tradable)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key关系不够好无法交换该内容", "需要和对方好感度达到{0}才可交换", TextUtil.Percent(scource.RelationNeed)));
                return;
            }
            // The flag flips on every move, so moving an entry twice restores its original value.
            scource.isTradItem = !scource.isTradItem;
            tradableList.Add(scource);
            rescourcelist.Remove(scource);
            // The handlers are rewired with the sets swapped, so the next click sends the teacher
            // back where it came from.
            scource.onLiftClick = () =>
            {
                TransferTeacher(tradableList, rescourcelist, scource);
            };
            scource.onRightClick = () =>
            {
                TransferTeacher(tradableList, rescourcelist, scource);
            };
            RefreshData();
        }

        /// <summary>
        /// Adds one entry for each of the five currency types with a nonzero balance.
        /// </summary>
        private void CollectCurrency(bool isSelf, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, CurrencyPacket currency)
        {
            CollectCurrencyByType(isSelf, rescourcelist, tradableList, currency, CurrencyType.Gold);
            CollectCurrencyByType(isSelf, rescourcelist, tradableList, currency, CurrencyType.CultureScore);
            CollectCurrencyByType(isSelf, rescourcelist, tradableList, currency, CurrencyType.ScienceScore);
            CollectCurrencyByType(isSelf, rescourcelist, tradableList, currency, CurrencyType.ArtsScore);
            CollectCurrencyByType(isSelf, rescourcelist, tradableList, currency, CurrencyType.SportsScore);
        }
        private void CollectCurrencyByType(bool isSelf, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, CurrencyPacket currency, CurrencyType type)
        {
            if (currency.Get(type) != 0)
            {
                var currenty = new TradableCurrency(isSelf, targetschool);
                currenty.type = type;
                currenty.count = currency.Get(type);
                currenty.isTradItem = false;
                // StartValue keeps the full balance at collection time; all later splits between
                // holdings and offer are measured against it.
                currenty.StartValue = currenty.count;
                // For gold a left click preselects min(balance, 1000), so 600 gold preselects 600.
                var count = GetTradCurrencyDefultCount(currenty.type);
                currenty.onLiftClick = () =>
                {
                    SelectTradableCurrency(currenty, null, rescourcelist, tradableList, Mathf.Min(currenty.count, count));
                };
                // A right click offers the whole starting balance at once.
                currenty.onRightClick = () =>
                {
                    TransferCurrency(currenty, rescourcelist, tradableList, currenty.StartValue);
                };
                rescourcelist.Add(currenty);
            }
        }

        /// <summary>
        /// Step size for each currency type: 1000 for gold, 50 for each score, and 0 for any other
        /// type. It serves both as the default amount and as the selector's snap.
        /// </summary>
        private static int GetTradCurrencyDefultCount(CurrencyType currentyType)
        {
            var count = 0;
            switch (currentyType)
            {
                case CurrencyType.Gold:
                    count = 1000; break;
                case CurrencyType.ArtsScore:
                    count = 50; break;
                case CurrencyType.ScienceScore:
                    count = 50; break;
                case CurrencyType.CultureScore:
                    count = 50; break;
                case CurrencyType.SportsScore:
                    count = 50; break;
                default:
                    break;
            }

            return count;
        }

        /// <summary>
        /// Opens an amount picker for one currency. The amount chosen goes to TransferCurrency as
        /// the new offered amount.
        /// </summary>
        public void SelectTradableCurrency(TradableCurrency scource, TradableCurrency target, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, int defualtCount)
        {
            if (!scource.tradable)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key关系不够好无法交换该内容", "需要和对方好感度达到{0}才可交换", TextUtil.Percent(scource.RelationNeed)));
                return;
            }
            // Without a given target, it looks for an offer entry of the same type; if several
            // match, the last one found wins.
            if (target == null)
            {
                foreach (var tradable in tradableList)
                {
                    var item = tradable as TradableCurrency;
                    if (item != null && item.type == scource.type)
                    {
                        target = item;
                    }
                }
            }

            var count = GetTradCurrencyDefultCount(scource.type);
            var Count = 0;
            // From a holdings entry, the default amount is preselected unless an offer already
            // exists, in which case that offered amount is preselected. For example, with 1500
            // gold already offered the picker opens at 1500.
            if (!scource.isTradItem)
            {
                Count = defualtCount;
                if (target != null)
                {
                    Count = target.count;
                }
            }
            else
            {
                if (target != null)
                {
                    Count = scource.count;
                }
            }

            var panel = ObjectTable.GetUIDataInstanceComponment<CurrencySelecter>("CurrencySelecter", UILayer.TopUI);
            // Snaps the picker to the type's step, 1000 for gold and 50 for scores.
            panel.pointHander.valueSnap = count;
            panel.SetData(Framework.I18nMgr.GetText("选择交易的数量"), SpriteTable.GetCurrenyTypeIcon(scource.type), 1, scource.StartValue, Count);
            var tempscource = scource;
            // The apply handler captures the source and both sets, so the transfer acts on the
            // same entries even if the panel state changes before the player applies.
            panel.onApply = Count =>
            {
                TransferCurrency(tempscource, rescourcelist, tradableList, Count);
            };
            UI_Main.Instance.PushState(panel);
            // Moving the panel to the last sibling draws it above the other children of its
            // parent.
            panel.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Splits one currency between holdings and offer, with targetValue as the amount placed on
        /// the other entry. There is at most one offer entry per type; a new one copies StartValue
        /// and gets the opposite flag.
        /// </summary>
        void TransferCurrency(TradableCurrency scource, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, int targetValue)
        {
            if (!scource.tradable)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key关系不够好无法交换该内容", "需要和对方好感度达到{0}才可交换", TextUtil.Percent(scource.RelationNeed)));
                return;
            }
            TradableCurrency targetCurrency = null;
            // Like the search in SelectTradableCurrency, the last entry of the same type wins.
            foreach (var tradable in tradableList)
            {
                var item = tradable as TradableCurrency;
                if (item != null && item.type == scource.type)
                {
                    targetCurrency = item;
                }
            }
            if (targetCurrency == null)
            {
                targetCurrency = new TradableCurrency(scource.self, targetschool);
                targetCurrency.StartValue = scource.StartValue;
                targetCurrency.isTradItem = !scource.isTradItem;
                targetCurrency.type = scource.type;
            }
            var count = GetTradCurrencyDefultCount(scource.type);
            if (!scource.isTradItem)
            {
                // For a holdings source, StartValue 5000 and targetValue 1000 leave 4000 in
                // holdings and put 1000 on offer; a targetValue of 0 returns the full 5000.
                scource.count = Mathf.Min(scource.StartValue - targetValue, scource.StartValue);
                targetCurrency.count = targetValue;

                // The offer entry's left click reopens the picker on the holdings entry, and its
                // right click sets the offer to 0, which moves everything back.
                targetCurrency.onLiftClick = () =>
                {
                    SelectTradableCurrency(scource, null, rescourcelist, tradableList, Mathf.Min(scource.StartValue, count));
                };
                targetCurrency.onRightClick = () =>
                {
                    TransferCurrency(scource, rescourcelist, tradableList, 0);
                };
            }
            else
            {
                // When the source is itself flagged as traded, targetValue is what the source
                // keeps and the other entry receives the rest of StartValue.
                scource.count = targetValue;
                targetCurrency.count = Mathf.Min(scource.StartValue - targetValue, scource.StartValue);

                targetCurrency.onLiftClick = () =>
                {
                    SelectTradableCurrency(targetCurrency, null, rescourcelist, tradableList, Mathf.Min(scource.StartValue, count));
                }; targetCurrency.onRightClick = () =>
                {
                    TransferCurrency(targetCurrency, rescourcelist, tradableList, 0);
                };
            }
            // The offer entry is added first. A holdings entry that was emptied earlier is
            // re-added here once its count is positive again.
            tradableList.Add(targetCurrency);
            if (scource.count <= 0)
            {
                rescourcelist.Remove(scource);
            }
            else
            {
                rescourcelist.Add(scource);
            }
            // An offer of zero is taken out again, so a right click that resets the offer to 0
            // makes it disappear.
            if (targetCurrency.count <= 0)
            {
                tradableList.Remove(targetCurrency);
            }
            RefreshData();
        }

        /// <summary>
        /// Builds one entry per student source containing every student from it. Each entity's Job
        /// is cast to Student, and the cast throws if any entity has another job.
        /// </summary>
        private void CollectTradableStudent(bool isSelf, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, IEnumerable<CharacterEntity> students)
        {
            var groups = new Dictionary<StudentSourceInstance, List<CharacterEntity>>();
            foreach (var student in students)
            {
                var instance = (Student)student.Job;
                if (!groups.ContainsKey(instance.studentSource))
                {
                    groups.Add(instance.studentSource, new());
                }
                groups[instance.studentSource].Add(instance.CharacterEntity);
            }
            // Only a left click is wired; it opens the student picker.
            foreach (var k in groups)
            {
                var scource = new TradableStudent(isSelf, targetschool);
                scource.isTradItem = false;
                scource.scource = k.Key;
                scource.students = k.Value.ToHashSet();

                scource.onLiftClick = () =>
                {
                    SelectTradableStudent(scource, null, rescourcelist, tradableList);
                };

                rescourcelist.Add(scource);
            }
        }

        /// <summary>
        /// Opens the group picker, with the source's students as candidates and any students
        /// already moved for the same source as the preselection.
        /// </summary>
        public void SelectTradableStudent(TradableStudent scource, TradableStudent target, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList)
        {
            if (!scource.tradable)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key关系不够好无法交换该内容", "需要和对方好感度达到{0}才可交换", TextUtil.Percent(scource.RelationNeed)));
                return;
            }
            if (target == null)
            {
                foreach (var tradable in tradableList)
                {
                    var item = tradable as TradableStudent;
                    if (item != null && item.scource == scource.scource)
                    {
                        target = item;
                    }
                }
            }
            // With no matching entry on the other side, the picker starts with nothing selected.
            HashSet<CharacterEntity> characterEntities;
            if (target != null)
            {
                characterEntities = target.students;
            }
            else
            {
                characterEntities = new();
            }
            var panel = ObjectTable.GetUIDataInstanceComponment<CharacterGroupSelecterV2>("CharacterGroupSelecterV2", UILayer.TopUI);
            panel.SetData(scource.students.ToList(), characterEntities.ToList(), SelecterFilters, SelecterFilters, classify);
            var tempscource = scource;
            // The result is added with +=, and the selected set goes to TransferStudent.
            panel.OnApply += (originalCharacter, selectedCharacter) =>
            {
                TransferStudent(tempscource, rescourcelist, tradableList, selectedCharacter.ToHashSet());
            };
            UI_Main.Instance.PushState(panel);
            panel.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Moves the selected students from the source entry into the single entry for that source
        /// on the other side, creating that entry with the opposite flag if it does not exist.
        /// </summary>
        void TransferStudent(TradableStudent scource, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, HashSet<CharacterEntity> selectedCharacter)
        {
            if (!scource.tradable)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key关系不够好无法交换该内容", "需要和对方好感度达到{0}才可交换", TextUtil.Percent(scource.RelationNeed)));
                return;
            }
            TradableStudent targetStudent = null;
            foreach (var tradable in tradableList)
            {
                var item = tradable as TradableStudent;
                if (item != null && item.scource == scource.scource)
                {
                    targetStudent = item;
                }
            }
            if (targetStudent == null)
            {
                targetStudent = new TradableStudent(scource.self, targetschool);
            }
            targetStudent.isTradItem = !scource.isTradItem;
            targetStudent.scource = scource.scource;
            // Adding to a HashSet ignores students that are already there, so preselected students
            // are not duplicated.
            foreach (var item in selectedCharacter)
            {
                targetStudent.students.Add(item);
            }
            // Iterates over a copy because a right click passes targetStudent.students as the
            // selection, and removing from the collection being enumerated would throw.
            foreach (var item in new HashSet<CharacterEntity>(selectedCharacter))
            {
                scource.students.Remove(item);
            }
            // An emptied source is dropped, and the null it leaves makes the next picker search
            // the other set by student source.
            if (scource.getCount <= 0)
            {
                rescourcelist.Remove(scource);
                scource = null;
            }

            // The left click reopens the picker from this entry with the sets swapped; the right
            // click sends every student in it back.
            targetStudent.onLiftClick = () =>
            {
                SelectTradableStudent(targetStudent, scource, tradableList, rescourcelist);
            };
            targetStudent.onRightClick = () =>
            {
                TransferStudent(targetStudent, tradableList, rescourcelist, targetStudent.students);
            };
            tradableList.Add(targetStudent);
            RefreshData();
        }
        private void CollectTradableItem(bool isSelf, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, List<GameItemInstance> items)
        {
            List<ItemStack> stacks = new();
            // Groups the item instances into stacks first, so each stack becomes one entry.
            Module<GameItemModule>.Instance. RefreshItemStacks(items, stacks, null);
            CollectTradableItem(isSelf, rescourcelist, tradableList, stacks);
        }
        /// <summary>
        /// Lists every stack whose item exists and can be traded; each stack becomes a holdings
        /// entry whose left click moves one unit.
        /// </summary>
        private void CollectTradableItem(bool isSelf, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, List<ItemStack> items)
        {
            foreach (var item in items)
            {
                var interiorItem = item.GameItem;
                if (interiorItem && interiorItem.CanTrade)
                {
                    // From the other school, items the player already has unlocked are skipped:
                    // clothing part groups, saleable items and management-function items.
                    if (!isSelf)
                    {
                        if (interiorItem is CharacterPartGroup partGroup && Module<ClothModule>.Instance.unlockSet.Contains(partGroup))
                            continue;
                        if (interiorItem.saleable && Module<GameItemModule>.Instance.UnlockedSaleableItems.Contains(interiorItem.Id))
                            continue;
                        if (interiorItem.isManagerFunction && Module<GameItemModule>.Instance.UnlockedManagermentCoreItems.Contains(interiorItem.Id))
                            continue;
                    }

                    var scource = new TradableGameItem(isSelf, targetschool);
                    scource.item = item;
                    scource.isTradItem = true;
                    scource.onLiftClick = () =>
                    {
                        TransferItem(scource, rescourcelist, tradableList, 1);
                    };

                    rescourcelist.Add(scource);
                }
            }
        }

        void TransferItem(TradableGameItem scource, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, int count)
        {
            if (!scource.tradable)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key关系不够好无法交换该内容", "需要和对方好感度达到{0}才可交换", TextUtil.Percent(scource.RelationNeed)));
                return;
            }
            // Moves min(count, units left); with nothing left the call returns without changing
            // anything.
            var loadcount = Mathf.Min(count, scource.getCount);
            if (loadcount == 0)
                return;
            TradableGameItem targetItem = null;
            foreach (var tradable in tradableList)
            {
                var item = tradable as TradableGameItem;
                // Entries are matched by item Id, so units of the same item accumulate in one
                // entry on the receiving side.
                if (item != null && item.item.GameItem.Id == scource.item.GameItem.Id)
                {
                    targetItem = item;
                }
            }
            if (targetItem == null)
            {
                targetItem = new TradableGameItem(scource.self, targetschool);
            }
            targetItem.item.GameItem = scource.item.GameItem;
            targetItem.item.Count = targetItem.item.Count + loadcount;

            // The left click returns one unit; the right click returns all units, read at click
            // time. For example, an offer of 3 units goes back in full.
            targetItem.onLiftClick = () =>
            {
                TransferItem(targetItem, tradableList, rescourcelist, 1);
            };
            targetItem.onRightClick = () =>
            {
                TransferItem(targetItem, tradableList, rescourcelist, targetItem.getCount);
            };
            targetItem.isTradItem = !scource.isTradItem;

            tradableList.Add(targetItem);
            // The source stack shrinks by the moved amount and is removed from its set once it
            // reaches zero.
            scource.item.Count -= loadcount;
            if (scource.getCount <= 0)
            {
                rescourcelist.Remove(scource);
            }
            RefreshData();
        }

        private void CollectTradableFurniture(bool isSelf, HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, List<Furniture> furnitures)
        {
            foreach (var furniture in furnitures)
            {
                // Only non-null furniture that the player's school has not unlocked is listed.
                if (furniture != null && !Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(furniture))
                {
                    var scource = new TradableFurniture(isSelf, targetschool);
                    scource.isTradItem = true;
                    scource.furniture = furniture;

                    scource.onLiftClick = () =>
                    {
                        TransferFurniture(rescourcelist, tradableList, scource);
                    };

                    rescourcelist.Add(scource);
                }
            }
        }

        /// <summary>
        /// Works like TransferTeacher: it flips the flag, moves the same entry across and rewires
        /// both clicks to move it back.
        /// </summary>
        void TransferFurniture(HashSet<Tradable> rescourcelist, HashSet<Tradable> tradableList, TradableFurniture scource)
        {
            if (!scource.tradable)
            {
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("key关系不够好无法交换该内容", "需要和对方好感度达到{0}才可交换", TextUtil.Percent(scource.RelationNeed)));
                return;
            }
            scource.isTradItem = !scource.isTradItem;
            tradableList.Add(scource);
            rescourcelist.Remove(scource);
            scource.onLiftClick = () =>
            {
                TransferFurniture(tradableList, rescourcelist, scource);
            };
            scource.onRightClick = () =>
            {
                TransferFurniture(tradableList, rescourcelist, scource);
            };
            RefreshData();
        }
    }
}
