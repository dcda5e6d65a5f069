/*
 * Runs the bidding for one leasable block as a fixed sequence of pages: a start page, three
 * bidding rounds, then an announcement. The announcement leads either to choosing what to build or
 * to the block going to the rival winner. SetData must run before OpenPanel, because it copies the
 * rival entries, appends an entry for the player's own force, fixes the start price and wires the
 * price controls. In each round the player's price, clamped by OurPrice, is ranked against each
 * rival's price scaled by its curve at the round number. The top entry becomes the current winner,
 * and its price becomes the floor for the next round.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.OutsideBlock;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    /// <summary>
    /// One row of a round's result: the bidder entry, its 1-based place, its price for that round,
    /// and flags for the player's own entry and for a waived entry.
    /// </summary>
    public class AucitionRank
    {
        public int rank;
        public Aucition.AucitionElement element;
        public bool isCurrent;
        public int price;
        public bool isWaiver;
    }

    public class AucitionPanel : UIPanelBase
    {
        /// <summary>
        /// Ordered steps of the flow; their int values index stepShower, so RefreshStepShower needs
        /// at least five indicators in that array.
        /// </summary>
        public enum AucitionStep
        {
            StartPage,
            Round1,
            Round2,
            Round3,
            SelectAucitionType,
        }

        public GameObject[] stepShower;
        public AucitionStep aucitionStep;

        public Aucition aucition;
        public UIPanelBase StartPage;
        public UIPanelBase RoundPage;
        public UIPanelBase SelectAucitionTypePage;

        #region Panel开始页

        public TextMeshProUGUI 开始页_拍卖地块名;
        public TextMeshProUGUI 开始页_拍卖地块描述;
        public TextMeshProUGUI 开始页_起拍价格;
        public TextMeshProUGUI 开始页_租赁时间;
        public Button startAucitionBtn;
        public Button cancelAucitionBtn;

        #endregion

        #region Panel拍卖页

        public TextMeshProUGUI 拍卖页_拍卖地块名;
        public TextMeshProUGUI 拍卖页_拍卖地块描述;
        public TextMeshProUGUI 拍卖页_起拍价格;
        public TextMeshProUGUI 拍卖页_租赁时间;
        public TextMeshProUGUI 拍卖页_当前最高价格;
        public GameObject inputGroup;
        public Button 拍卖页_减少出价;
        public Button 拍卖页_增加出价;
        public TMP_InputField 拍卖页_出价输入;
        public GameObject buttonGroup;
        public Button 拍卖页_Cancel;
        public Button 拍卖页_Apply;

        public GameObject nextStepGroup;
        public Button 拍卖页_NextStep;

        #endregion

        #region 拍卖页出价列表

        public Transform 拍卖页_出价列表;
        public TweenPlayer 拍卖页_出价表动画;

        #endregion

        #region 选择页

        public TextMeshProUGUI 选择页_描述;
        public Transform 选择页_建设项Root;

        #endregion

        /// <summary>
        /// Rebuilt by each CalcutalePrice call with one row per AucitionData entry; since the
        /// player's entry is always in AucitionData, the list is never empty when its first row is
        /// read.
        /// </summary>
        public List<AucitionRank> aucitionRank = new List<AucitionRank>();
        /// <summary>
        /// Entries that gave up; only the player's own entry is added, in CancelAnnounce, and
        /// SetData starts the set afresh.
        /// </summary>
        public HashSet<Aucition.AucitionElement> WaiverList = new HashSet<Aucition.AucitionElement>();
        #region 

        public int StartPrice;
        /// <summary>
        /// The price to beat: set to StartPrice on the start page and to the top row's price after
        /// each ranking; OurPrice never goes below it.
        /// </summary>
        public int currentMaxPrice;

        /// <summary>
        /// 我们的出价 另一次后台保证一定会比一次大
        /// </summary>
        public int _ourPrice;

        public int OurPrice
        {
            get => _ourPrice;
            // The value is capped at the school's money and then raised to currentMaxPrice, so the
            // floor wins when money is short. With money 5000 and floor 3000, setting 6000 gives
            // 5000 and disables increase, and setting 2000 gives 3000 and disables decrease. With
            // money 2000 and floor 3000 the result is 3000 and Apply is disabled.
            set
            {
                _ourPrice = value;
                _ourPrice = Mathf.Min(Module<SchoolModule>.Instance.money, _ourPrice);
                _ourPrice = Mathf.Max(currentMaxPrice, _ourPrice);

                //超过现金上限
                if (_ourPrice >= Module<SchoolModule>.Instance.money)
                {
                    拍卖页_增加出价.interactable = false;
                }
                else
                {
                    拍卖页_增加出价.interactable = true;
                }

                //低于当前出价 不能继续减少
                if (_ourPrice <= currentMaxPrice)
                {
                    拍卖页_减少出价.interactable = false;
                }
                else
                {
                    拍卖页_减少出价.interactable = true;
                }

                拍卖页_Apply.interactable = _ourPrice <= Module<SchoolModule>.Instance.money;
            }
        }
        #endregion

        public List<Aucition.AucitionElement> AucitionData;
        public Aucition.AucitionElement CurrentWinner;
        /// <summary>
        /// The player's entry; it is told apart from the rivals only by reference, and its content
        /// stays null, so a win leaves the build choice to the selection page.
        /// </summary>
        public Aucition.AucitionElement CurrentSchoolAucitionData;

        public void SetData(Aucition aucition)
        {
            this.aucition = aucition;
            AucitionData = new List<Aucition.AucitionElement>();
            WaiverList = new HashSet<Aucition.AucitionElement>();
            foreach (var e in aucition.aucitionMemberConfig)
            {
                AucitionData.Add(e);
            }

            // Price and curve are left empty because the player's bid is read from OurPrice, never
            // from these fields.
            CurrentSchoolAucitionData = new Aucition.AucitionElement();
            CurrentSchoolAucitionData.owner = Module<OtherForcesModule>.Instance.currentForces;
            CurrentSchoolAucitionData.content = null;
            CurrentSchoolAucitionData.price = new ProbabilityList();
            CurrentSchoolAucitionData.priceCurve = new AnimationCurve();
            AucitionData.Add(CurrentSchoolAucitionData);

            // The asking price is drawn once per SetData and converted with an int cast; it seeds
            // the input text, OurPrice and, on the start page, currentMaxPrice.
            StartPrice = (int) aucition.AskingPrice.GetValue();

            拍卖页_出价输入.SetTextWithoutNotify(StartPrice.ToString());

            // Runs the setter once so the buttons get a state; currentMaxPrice is only reset to
            // StartPrice later, in ShowStartPage.
            OurPrice = StartPrice;

            拍卖页_减少出价.onClick.AddListener(SubPrice);
            拍卖页_增加出价.onClick.AddListener(AddPrice);
            拍卖页_出价输入.onValueChanged.AddListener(ChangePrice);
        }

        /// <summary>
        /// Text that does not parse as an int is ignored; a parsed value still goes through the
        /// setter's clamp.
        /// </summary>
        void ChangePrice(string arg0)
        {
            if (int.TryParse(arg0, out var price))
            {
                OurPrice = price;
            }
        }

        void AddPrice()
        {
            // Steps of 100 go through the setter's clamp; the text is written without notify so
            // that ChangePrice does not run again on it.
            OurPrice += 100;
            拍卖页_出价输入.SetTextWithoutNotify(OurPrice.ToString());
        }

        void SubPrice()
        {
            OurPrice -= 100;
            拍卖页_出价输入.SetTextWithoutNotify(OurPrice.ToString());
        }

        
        public override void OpenPanel()
        {
            base.OpenPanel();
            ShowStartPage();
        }

        void RefreshStepShower()
        {
            // Lights the indicators of the steps before the current one: at Round2 (value 2)
            // indices 0 and 1 are on and 2 to 4 are off.
            for (int i = 0; i <= (int)AucitionStep.SelectAucitionType; i++)
            {
                if (i < (int)aucitionStep)
                {
                    stepShower[i].SetActive(true);
                }
                else
                {
                    stepShower[i].SetActive(false);
                }
            }
        }

        void ShowStartPage()
        {
            StartPage.OpenPanel();
            开始页_拍卖地块名.text = aucition.parient.blockName.GetText();
            开始页_拍卖地块描述.text =
                aucition.parient.blockInfo.GetText();
            开始页_起拍价格.text = FrameworkNs.Framework.I18nMgr.GetFormartText("AskingPrice", "{0}￥", StartPrice.ToString());
            开始页_租赁时间.text = FrameworkNs.Framework.I18nMgr.GetFormartText("leaseTime", "{0}天", aucition.duration.ToString());

            // The round counter and the price floor are reset each time the start page is shown.
            currentRound = 0;
            currentMaxPrice = StartPrice;
            startAucitionBtn.onClick.AddListener(() =>
            {
                StartPage.ClosePanel();
                ShowRound();
            });
            cancelAucitionBtn.onClick.AddListener(() => { ClosePanel(); });

            aucitionStep = AucitionStep.StartPage;
            RefreshStepShower();
        }
        /// <summary>
        /// 0 to 2 during the rounds; it is also the x value at which each rival's price curve is
        /// sampled.
        /// </summary>
        public int currentRound;

        void ShowRound()
        {
            // Rounds above 2 leave aucitionStep unchanged; after Round3 the next step goes to the
            // announcement (ShowPriceList), not to another round.
            if (currentRound == 0)
            {
                aucitionStep = AucitionStep.Round1;
            }

            if (currentRound == 1)
            {
                aucitionStep = AucitionStep.Round2;
            }

            if (currentRound == 2)
            {
                aucitionStep = AucitionStep.Round3;
            }

            RoundPage.OpenPanel();
            拍卖页_拍卖地块名.text = aucition.parient.blockName.GetText();
            拍卖页_拍卖地块描述.text =
                aucition.parient.blockInfo.GetText();
            拍卖页_起拍价格.text = FrameworkNs.Framework.I18nMgr.GetFormartText("AskingPrice", "{0}￥", StartPrice.ToString());
            拍卖页_租赁时间.text = FrameworkNs.Framework.I18nMgr.GetFormartText("leaseTime", "{0}天", aucition.duration.ToString());

            拍卖页_当前最高价格.text = FrameworkNs.Framework.I18nMgr.GetFormartText("AskingPrice", "{0}￥", currentMaxPrice.ToString());


            inputGroup.SetActive(true);
            buttonGroup.SetActive(true);
            nextStepGroup.SetActive(false);

            // Clearing first keeps exactly one handler on each button, since ShowRound runs once
            // per round and ShowPriceList may have swapped the NextStep handler.
            拍卖页_Cancel.onClick.RemoveAllListeners();
            拍卖页_Apply.onClick.RemoveAllListeners();
            拍卖页_NextStep.onClick.RemoveAllListeners();

            拍卖页_Cancel.onClick.AddListener(CancelRound);
            拍卖页_Apply.onClick.AddListener(ApplyPrice);
            拍卖页_NextStep.onClick.AddListener(NextRound);

            RefreshStepShower();
        }

        void ApplyPrice()
        {
            // Every group is hidden; ShowPriceList brings back the next-step group.
            inputGroup.SetActive(false);
            buttonGroup.SetActive(false);
            nextStepGroup.SetActive(false);
            CalcutalePrice();
            ShowPriceList();
        }

        void CalcutalePrice()
        {
            aucitionRank.Clear();
            //计算后台模拟出与我们的比较
            foreach (var element in AucitionData)
            {
                var rd = new AucitionRank();
                rd.element = element;
                rd.isCurrent = false;
                rd.isWaiver = WaiverList.Contains(element);

                if (element != CurrentSchoolAucitionData)
                {
                    // A rival's bid is its base price times its curve sampled at the round number,
                    // cast to int: a base of 1000 with a curve value of 1.5 at round 1 gives 1500.
                    var price = (int) (element.price.GetValue() * element.priceCurve.Evaluate(currentRound));
                    rd.price = price;
                }
                else
                {
                    rd.isCurrent = true;
                    // The player's bid is whatever OurPrice holds, which is at least the last top
                    // price unless CancelAnnounce set it to 0.
                    rd.price = OurPrice;
                }
                aucitionRank.Add(rd);
            }

            // Waived entries go last; the rest are sorted in descending order by price. Tie order
            // depends on List.Sort, which is not stable.
            aucitionRank.Sort((a, b) =>
            {
                if (a.isWaiver != b.isWaiver) return a.isWaiver.CompareTo(b.isWaiver);
                return b.price.CompareTo(a.price);
            });
            for (int i = 0; i < aucitionRank.Count; i++)
            {
                // Ranks are 1-based here, with the winner at 1.
                aucitionRank[i].rank = i + 1;
            }

            // The first row is the top non-waived bid; it becomes the winner and the floor for the
            // player's next bid.
            currentMaxPrice = aucitionRank[0].price;
            CurrentWinner = aucitionRank[0].element;
            拍卖页_当前最高价格.text = FrameworkNs.Framework.I18nMgr.GetFormartText("AskingPrice", "{0}￥", currentMaxPrice.ToString());

            RefreshStepShower();
        }

        /// <summary>
        /// Lists the round's bids from the highest down, then offers the next step; after the last
        /// round the next step ends the auction with its announcement.
        /// </summary>
        void ShowPriceList()
        {
            拍卖页_出价列表.DestroyAllChild();
            foreach (var rank in aucitionRank)
            {
                ObjectTable.GetUIDataInstanceComponment<AucitionRankElement>("AucitionRankElement", UILayer.MiddleUI, 拍卖页_出价列表).SetData(rank);
            }

            // Only after the third round does the next button lead to the announcement; before
            // that it keeps the NextRound handler set by ShowRound.
            if (aucitionStep == AucitionStep.Round3)
            {
                拍卖页_NextStep.onClick.RemoveAllListeners();
                拍卖页_NextStep.onClick.AddListener(ShowAnnouncementPage);
            }

            ShowNextButton();
        }

        void ShowNextButton()
        {
            nextStepGroup.SetActive(true);
        }

        void CancelRound()
        {
            var btns = new[]
            {
                CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("放弃"), CancelAnnounce),
                CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("再想想")),
            };
            CommonMessageBox.NewBox(
                FrameworkNs.Framework.I18nMgr.GetText("要放弃竞拍吗"),
                FrameworkNs.Framework.I18nMgr.GetText("放弃竞拍会使你失去对该地块的竞拍权"),
                "", btns);
        }

        void CancelAnnounce()
        {
            // Giving up marks the player's entry as waived with a bid of 0, bypassing the
            // setter's floor. The winner is then decided among freshly rolled rival bids.
            WaiverList.Add(CurrentSchoolAucitionData);
            _ourPrice = 0;
            CalcutalePrice();
            ShowAnnouncementPage();
            RoundPage.ClosePanel();
        }

        /// <summary>
        /// Advances the counter that both picks the step and samples the rivals' price curves.
        /// </summary>
        void NextRound()
        {
            currentRound++;
            ShowRound();
        }

        /// <summary>
        /// Reached either from the third round's next button or from giving up; the result rests on
        /// CurrentWinner from the last ranking.
        /// </summary>
        void ShowAnnouncementPage()
        {
            RoundPage.ClosePanel();
            aucitionStep = AucitionStep.SelectAucitionType;
            //居然赢了
            if (CurrentWinner == CurrentSchoolAucitionData)
            {
                // A win defers the build choice to ShowSelectTypePage, and the block is not
                // changed until a content is confirmed there.
                var btns = new[]
                {
                    CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("好耶！"), ShowSelectTypePage),
                };
                var tittle = FrameworkNs.Framework.I18nMgr.GetText("恭喜！竞标成功");
                var schoolName = Module<SchoolModule>.Instance.SchoolName;
                var blockName = aucition.parient.blockName.GetText();
                var time = aucition.duration.ToString();
                var desc = FrameworkNs.Framework.I18nMgr.GetFormartText("竞标成功描述",
                    "恭喜{0},以{1}￥的价格拿下了{2}的{3}天租赁权!", schoolName, currentMaxPrice, blockName, time);
                CommonMessageBox.NewBox(
                    tittle, desc, "", btns, false, null, "AuctionSuffecePanel");
            }
            else
            {
                // On a loss the panel is closed and destroyed once the player confirms, but the
                // block is handed to the winning rival's content for the lease duration right
                // away, without waiting for that confirmation.
                var btns = new[]
                {
                    CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("好的"),
                        () =>
                        {
                            ClosePanel();
                            DestoryPanel();
                        }),
                };
                var tittle = FrameworkNs.Framework.I18nMgr.GetText("可惜...竞标失败");
                var schoolName = Module<SchoolModule>.Instance.SchoolName;
                var blockName = aucition.parient.blockName.GetText();
                var time = aucition.duration.ToString();
                var theWinner = CurrentWinner.owner.GetforceName;
                var desc = FrameworkNs.Framework.I18nMgr.GetFormartText("竞标失败描述",
                    "{0}的竞标失败了,最终结果是{4}以{1}￥的价格拿下了{2}的{3}天租赁权!", schoolName, currentMaxPrice, blockName,
                    time,theWinner);
                CommonMessageBox.NewBox(
                    tittle, desc, "", btns);
                //失败
                aucition.parient.SetContent(CurrentWinner.content,aucition.duration, true);
            }
        }


        void ShowSelectTypePage()
        {
            SelectAucitionTypePage.OpenPanel();
            RefreshStepShower();
            //显示地块选择
            foreach (var element in Module<MapModule>.Instance.OutSideBlockSubModule.config.schoolBuildContent)
            {
                // One selectable entry per content in the school build list; each entry reports
                // its content back through OnSelectBlock.
                var 地块项 = ObjectTable.GetUIDataInstanceComponment<AucitionBuildSelection>("AucitionBuildSelection",
                    UILayer.MiddleUI,
                    选择页_建设项Root);
                地块项.SetData(element);
                地块项.onSelect += OnSelectBlock;
            }
        }

        void OnSelectBlock(OutsideBlockContent obj)
        {
            var btns = new[]
            {
                CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("好的"),
                    () =>
                    {
                        // Confirming builds the chosen content for the lease duration, then closes
                        // and destroys the whole panel.
                        BuildContent(obj);
                        ClosePanel();
                        DestoryPanel();
                    }),
                CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("再看看")),
            };
            var tittle = aucition.parient.blockName.GetText();
            var blockName = obj.contentName.GetText();
            var time = aucition.duration.ToString();
            var desc = FrameworkNs.Framework.I18nMgr.GetFormartText("建设空地描述",
                "确定要建设{0}吗,您有{1}天的租赁权", blockName, time);
            CommonMessageBox.NewBox(
                tittle, desc, "", btns);
        }

        void BuildContent(OutsideBlockContent outsideBlockContent)
        {
            aucition.parient.SetContent(outsideBlockContent,aucition.duration, true);
        }
    }
}
