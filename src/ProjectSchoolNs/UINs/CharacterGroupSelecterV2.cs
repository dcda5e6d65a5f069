/*
 * Runs a two-list picker that moves characters between an available list on the left and a
 * selected list on the right. Selecting items in either table moves them at once to the other
 * side, and the right side never grows past maxSelectCount. SetData stores the caller's two lists
 * by reference, so every move changes those lists directly; it must run before any button or table
 * event, since the lists start null. Every move ends in Refresh, which redraws the counter, the
 * two bulk buttons and both tables. Apply hands the same two lists to OnApply.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CharacterGroupSelecterV2 : UIPanelBase
    {
        /// <summary>
        /// 最多能选多少个
        /// </summary>
        public int maxSelectCount = int.MaxValue;
        public TextMeshProUGUI SelectCounter;

        [SerializeField] private Button applyBtn;

        [SerializeField] private Button cancelBtn;

        [SerializeField] private Button allInBtn;

        [SerializeField] private Button allOutBtn;

        [SerializeField] private CharacterTableBox leftTableBox;

        [SerializeField] private CharacterTableBox rightTableBox;

        /// <summary>
        /// Same list objects the caller passed to SetData, not copies.
        /// </summary>
        private List<CharacterEntity> leftDatas;
        private List<CharacterEntity> rightDatas;


        public event Action<List<CharacterEntity>, List<CharacterEntity>> OnApply;

        public event Action OnCancel;


        /// <summary>
        /// A selection in the left table moves those characters right; a selection in the right
        /// table moves them back left.
        /// </summary>
        private void Awake()
        {
            leftTableBox.OnSelectItems += OnSelectLeftCharacter;
            rightTableBox.OnSelectItems += OnSelectRightCharacter;
            applyBtn.onClick.AddListener(ClickApply);
            cancelBtn.onClick.AddListener(ClickCancel);
            allInBtn.onClick.AddListener(TryToAllIn);
            allOutBtn.onClick.AddListener(TryToAllOut);
        }

        private void ClickApply()
        {
            OnApply?.Invoke(leftDatas, rightDatas);
            // Pops this panel from the UI state stack only after listeners have read the lists.
            UI_Main.Instance.PopState(this);
        }

        private void ClickCancel()
        {
            OnCancel?.Invoke();
            UI_Main.Instance.PopState(this);
        }

        /// <summary>
        /// The left list is first copied into a pooled temporary list because OnSelectLeftCharacter
        /// removes from leftDatas while it loops. The pooled list goes back to the pool when the
        /// using scope ends. Example: with a limit of 3, two already chosen and five available,
        /// only one character moves.
        /// </summary>
        private void TryToAllIn()
        {
            using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope(out List<CharacterEntity> tempCharacters);

            tempCharacters.AddRange(leftDatas);

            OnSelectLeftCharacter(tempCharacters);
        }

        private void TryToAllOut()
        {
            using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope(out List<CharacterEntity> tempCharacters);

            tempCharacters.AddRange(rightDatas);

            OnSelectRightCharacter(tempCharacters);
        }

        public void SetData(List<CharacterEntity> leftGroup, List<CharacterEntity> rightGroup,
            string[] leftFiltersList = null, string[] rightFiltersList = null, ClassifyType type = ClassifyType.None)
        {
            leftDatas = leftGroup;
            rightDatas = rightGroup;

            // The tables are set up only once, so filters, titles and the grouping type apply from
            // the first call only; later calls just swap the lists and refresh.
            if (!leftTableBox.IsInited)
            {
                leftTableBox.Init(leftFiltersList);
                leftTableBox.UpdateTitle(FrameworkNs.Framework.I18nMgr.GetText("可选成员"));
                leftTableBox.ListView.ListViewContext.SelectMode = SelectMode.Select;
                leftTableBox.ViewDataGrouper = new ClassifyTypeGrouper(type);
            }

            if (!rightTableBox.IsInited)
            {
                rightTableBox.Init(rightFiltersList);
                rightTableBox.UpdateTitle(FrameworkNs.Framework.I18nMgr.GetText("已选择"));
                rightTableBox.ViewDataGrouper = new DefaultCharacterEntityDataGrouper();
                rightTableBox.ListView.ListViewContext.SelectMode = SelectMode.Select;
                // The capacity is read through a method, so later changes to maxSelectCount show
                // in the title.
                rightTableBox.TitleContext.GetCapacity = GetCapacity;
            }

            Refresh();
        }

        private int GetCapacity()
        {
            return maxSelectCount;
        }

        public virtual void Refresh()
        {
            string count_iknow = FrameworkNs.Framework.I18nMgr.GetText("已选择");
            // Example with a limit of 5 and 2 chosen: the counter reads the translated label
            // followed by "(2/5)".
            if (maxSelectCount == int.MaxValue)
            {
                //可选任意个数的情况
                this.SelectCounter.text = count_iknow + "(" +
                                          FrameworkNs.Framework.I18nMgr.GetFormartText("{0}人", "{0}人",
                                              rightDatas.Count) + ")";
            }
            else
            {
                this.SelectCounter.text =
                    string.Format("{0}({1}/{2})", count_iknow, rightDatas.Count,
                        maxSelectCount); //选了多少个
            }

            // Bulk add is enabled only when something is available and there is room left.
            allInBtn.interactable = leftDatas.Count > 0 && rightDatas.Count < maxSelectCount;
            allOutBtn.interactable = rightDatas.Count > 0;

            leftTableBox.UpdateData(leftDatas, true);
            rightTableBox.UpdateData(rightDatas, true);
        }

        private void OnSelectRightCharacter(IReadOnlyList<CharacterEntity> selectCharcters)
        {
     
            for (int i = 0; i < selectCharcters.Count; i++)
            {
                var character = selectCharcters[i];
                // Remove returns false for a character not on the right, so it is skipped and
                // nothing is added twice.
                if (rightDatas.Remove(character))
                {
                    leftDatas.Add(character);
                }
            }
         

            Refresh();
        }

        private void OnSelectLeftCharacter(IReadOnlyList<CharacterEntity> selectCharcters)
        {
            for (int i = 0; i < selectCharcters.Count; i++)
            {
                var character = selectCharcters[i];
                // Checked before each move. Example: a limit of 3, two chosen and four selected
                // moves one and stops.
                if (rightDatas.Count >= maxSelectCount) //超过max就不能加了
                {
                    break;
                }

                if (leftDatas.Remove(character))
                {
                    rightDatas.Add(character);
                }
            }

            Refresh();
        }
    }
}
