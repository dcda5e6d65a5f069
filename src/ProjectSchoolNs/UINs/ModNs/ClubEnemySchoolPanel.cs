/*
 * Edits a working copy of a list of enemy schools and hands the result back through a callback on
 * confirm. SetData copies the input array into a list, assigns ranks, builds one row per proxy and
 * applies the first sort column. Adding a school or changing a row's power or spot recomputes
 * ranks from power and re-applies the current sort. The sort moves row GameObjects in the
 * hierarchy and does not touch the list. Confirm closes the panel and returns the list as an array
 * of the same proxy objects the rows edited.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubEnemySchoolPanel : UIPanelBase
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private SimpleElementContainerPreset<ClubEnemySchoolElementUI> elementUIPreset;
        [SerializeField] private Button confirmBtn;
        [SerializeField] private Button newElementBtn;
        [SerializeField] private CommonTableBoxTitleWidget tableBoxTitleWidget;
        /// <summary>
        /// Holds references to the caller's proxies, not clones, so row edits change the caller's
        /// objects even before confirm.
        /// </summary>
        private List<ClubEnemySchoolProxy> clubEnemySchoolProxies;
        private Action<ClubEnemySchoolProxy[]> callback;

        protected override void Awake()
        {
            base.Awake();
            tableBoxTitleWidget.OnComparer += OnComparer;
            // Column 0 compares by rank in reverse, so a descending sort puts rank 1 first. Column
            // 2 sorts by spot index and breaks ties with that same reverse-rank rule.
            tableBoxTitleWidget.ComparerPairs[0].Comparer = new CommonDataComparer<ClubEnemySchoolProxy>((x, y) => Comparer<int>.Default.Compare(y.Rank, x.Rank));
            tableBoxTitleWidget.ComparerPairs[1].Comparer = new CommonDataComparer<ClubEnemySchoolProxy>((x, y) => Comparer<int>.Default.Compare(x.Power, y.Power));
            tableBoxTitleWidget.ComparerPairs[2].Comparer = new CommonDataComparer<ClubEnemySchoolProxy>((x, y) =>
            {
                var c = Comparer<int>.Default.Compare(x.Spot, y.Spot);
                if(c != 0)
                    return c;
                return Comparer<int>.Default.Compare(y.Rank, x.Rank);
            });
               
            
            tableBoxTitleWidget.Init();
            confirmBtn.onClick.AddListener(OnConfirm);
            newElementBtn.onClick.AddListener(OnNewElement);
        }

        private void OnNewElement()
        {
            // A new school gets 100 more than the current highest power, so it always ranks first.
            // For powers 300 and 150 it gets 400. In an empty list it gets 100.
            clubEnemySchoolProxies.Add(new ClubEnemySchoolProxy()
            {
                Id = Utilities.NewUniqueLongId(),
                Power = clubEnemySchoolProxies.Count > 0
                    ? clubEnemySchoolProxies.Max(t => t.Power) + 100
                    : 100,
            });
            ReCalcRank();
            RefreshElements();
            tableBoxTitleWidget.ReComparer();
        }

        private void OnConfirm()
        {
            // Guards against the callback firing again once the panel has already been popped.
            if(!isOpen)
                return;
            
            PopState();
            callback?.Invoke(clubEnemySchoolProxies.ToArray());
        }

        private void OnComparer(bool reverse, System.Collections.IComparer comparer)
        {
            var uiList = elementUIPreset.Container.Elements.Where(t => t.gameObject.activeSelf);
            // The reverse flag selects ascending order, otherwise descending. The Select is lazy,
            // so each row's sibling index is set as the foreach reaches it. This places every
            // active row at its sorted position before its rank text is refreshed.
            foreach (var ui in (reverse ? uiList.OrderBy(t => t.ClubEnemySchoolProxy, comparer as IComparer<ClubEnemySchoolProxy>) : uiList.OrderByDescending(t => t.ClubEnemySchoolProxy, comparer as IComparer<ClubEnemySchoolProxy>)).Select((ui, index) =>
                     {
                         ui.transform.SetSiblingIndex(index);
                         return ui;
                     }))
                ui.UpdateRank();
        }

        public void SetData(ClubEnemySchoolProxy[] clubEnemySchoolProxies, Action<ClubEnemySchoolProxy[]> callback)
        {
            this.clubEnemySchoolProxies = new List<ClubEnemySchoolProxy>(clubEnemySchoolProxies);
            this.callback = callback;
            ReCalcRank();
            RefreshElements();
            tableBoxTitleWidget.SetComparer(0);
        }

        private void RefreshElements()
        {
            // Takes one row UI from the container for each proxy, in list order. Display order is
            // then decided by the comparer.
            using (var scope = elementUIPreset.Container.InitVisibleElementByScope())
            {
                foreach (var clubEnemySchoolProxy in clubEnemySchoolProxies)
                {
                    scope.TakeOne().SetData(clubEnemySchoolProxy, ResetRank);
                }
            }
        }

        /// <summary>
        /// Receives power and spot edits from the rows. After re-ranking and re-sorting, it scrolls
        /// so the edited row stays in view even if it moved.
        /// </summary>
        private void ResetRank(ClubEnemySchoolElementUI elementUI)
        {
            ReCalcRank();
            tableBoxTitleWidget.ReComparer();
            UIUtility.Focus(scrollRect, elementUI);
        }

        /// <summary>
        /// Ranks run from 1 to n by descending power. Powers 300, 100 and 200 get ranks 1, 3 and 2.
        /// Equal powers keep their list order because OrderByDescending is stable.
        /// </summary>
        private void ReCalcRank()
        {
            var rank = 1;
            foreach (var proxy in clubEnemySchoolProxies.OrderByDescending(t => t.Power))
            {
                proxy.Rank = rank++;
            }
        }
    }
}
