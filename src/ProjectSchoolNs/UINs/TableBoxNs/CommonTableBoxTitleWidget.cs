/*
 * Drives column sorting from a row of title buttons: each serialized pair binds one button to one
 * comparer, and a click raises OnComparer with that comparer and a direction. Init, run from Awake
 * when autoInit is set, hooks every pair to this widget, hides all arrow flags, then selects the
 * pair at initComparer. A click runs the pair's SelectCompare, which flips the direction only on
 * repeat clicks. NotifySetComparer then hides the previously active pair and raises the event, and
 * ReComparer repeats the last event unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public class CommonTableBoxTitleWidget : MonoBehaviour
    {
        [SerializeField] private bool autoInit;
        /// <summary>
        /// -1 leaves no column selected at start, because SetComparer ignores any index outside the
        /// list.
        /// </summary>
        [SerializeField]
        private int initComparer = -1;
        public List<ComparerPair> ComparerPairs;

        /// <summary>
        /// Pair whose direction is currently shown; NotifySetComparer hides it when another pair
        /// becomes active, and ReComparer re-raises its comparer.
        /// </summary>
        private ComparerPair currentComparerPair;
        [Serializable]
        public class ComparerPair
        {
            [SerializeField] private bool reverse;
            [SerializeField] private Button btn;
            [SerializeReference] private IComparer comparer;
            [NonSerialized] private GameObject upFlag;
            [NonSerialized] private GameObject downFlag;
            private CommonTableBoxTitleWidget commonTableBoxTitleWidget;
            /// <summary>
            /// True until the pair is selected, so the first click after hiding keeps the stored
            /// direction instead of flipping it.
            /// </summary>
            private bool isHide = true;

            public bool Reverse => reverse;

            public IComparer Comparer
            {
                get => comparer;
                set => comparer = value;
            }


            /// <summary>
            /// Pairs without a button or comparer do nothing here, and their flags stay null, so
            /// SelectCompare would then throw.
            /// </summary>
            public void Init(CommonTableBoxTitleWidget commonTableBoxTitleWidget)
            {
                this.commonTableBoxTitleWidget = commonTableBoxTitleWidget;
                if (btn == null || comparer == null)
                {
                    return;
                }

                // The button needs direct children named "UP" and "Down"; Transform.Find returns
                // null otherwise and reading gameObject then throws.
                upFlag = btn.transform.Find("UP").gameObject;
                downFlag = btn.transform.Find("Down").gameObject;
                // Clearing first means a second Init does not attach SelectCompare twice, which
                // would flip the direction twice per click.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(SelectCompare);
            }

            public void SelectCompare()
            {
                // Example: with reverse false, the first click on a hidden pair shows UP; clicking
                // again sets reverse and shows Down, and a third click returns to UP.
                if (!isHide)
                {
                    reverse = !reverse;
                }

                isHide = false;
                // UP marks the unreversed order and Down the reversed one, so only one of them is
                // active.
                upFlag.SetActive(!reverse);
                downFlag.SetActive(reverse);
                commonTableBoxTitleWidget?.NotifySetComparer(this);
            }

            public void SetVisible(bool isVisible)
            {
                if (btn)
                {
                    btn.gameObject.SetActive(isVisible);
                }
            }

            public void HideComparer()
            {
                if (upFlag)
                {
                    upFlag.SetActive(false);
                }

                if (downFlag)
                {
                    downFlag.SetActive(false);
                }

                // Marks the pair unselected, so its next selection reuses the last direction.
                isHide = true;
            }
        }

        /// <summary>
        /// Arguments are whether the order is reversed and the comparer to sort with; the sorting
        /// itself is left to listeners.
        /// </summary>
        public event Action<bool, IComparer> OnComparer;

        void Awake()
        {
            if (autoInit)
            {
                Init();
            }

        }

        public void Init()
        {
            // A null or empty list is skipped; each pair's Init must run before HideComparer,
            // because the flags are only looked up in Init.
            if (ComparerPairs is {Count: > 0})
            {
                foreach (ComparerPair comparerPair in ComparerPairs)
                {
                    comparerPair.Init(this);
                    comparerPair.HideComparer();
                }
            }

            // Runs after every flag is hidden, so at most the chosen pair ends up showing a flag.
            SetComparer(initComparer);
        }

        public void SetComparer(int index)
        {
            if (index < 0 || index >= ComparerPairs.Count)
            {
                return;
            }

            ComparerPairs[index]?.SelectCompare();
        }

        public void SetComparer(ComparerPair comparerPair)
        {
            comparerPair?.SelectCompare();
        }

        /// <summary>
        /// Re-raises OnComparer with the current direction unchanged, for example to sort again
        /// after the data changed; does nothing until a pair with a comparer has been selected.
        /// </summary>
        public void ReComparer()
        {
            if (currentComparerPair?.Comparer != null)
            {
                OnComparer?.Invoke(currentComparerPair.Reverse, currentComparerPair.Comparer);
            }
        }

        private void NotifySetComparer(ComparerPair comparerPair)
        {
            // Hiding is skipped for the same pair so its isHide stays false and its next click
            // toggles the direction.
            if (currentComparerPair != comparerPair)
            {
                currentComparerPair?.HideComparer();
            }
            currentComparerPair = comparerPair;
            // A pair without a comparer still becomes current but raises no event.
            if (comparerPair?.Comparer != null)
            {
                OnComparer?.Invoke(currentComparerPair.Reverse, comparerPair.Comparer);
            }
        }
    }
}
