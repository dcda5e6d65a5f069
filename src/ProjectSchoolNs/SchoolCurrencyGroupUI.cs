/*
 * Shows a bundle of currency amounts, one SchoolCurrencyItemUI per CurrencyType, plus an optional
 * placeholder when every amount is zero. SetData builds the items array from six serialized slots
 * on first use and creates any missing slot from a prefab. It forwards each amount with hideZero
 * set, so zero entries hide themselves. The group's showSign flag is passed to every item, and its
 * redIfInsufficient flag is copied to every item, on each call.
 */
using ProjectSchoolNs.SchoolNs;
using System;
using UnityEngine;
using UnityEngine.UI;
using Zennerix;
using ProjectSchoolNs.UINs;
using FrameworkNs;
using TMPro;
using ProjectSchoolNs.AssetNs;
namespace ProjectSchoolNs
{
    public class SchoolCurrencyGroupUI:MonoBehaviour
    {
        public SchoolCurrencyItemUI money ;
        public SchoolCurrencyItemUI perceptivity;
        public SchoolCurrencyItemUI intelligence;
        public SchoolCurrencyItemUI memory;
        public SchoolCurrencyItemUI corporeity;
        public SchoolCurrencyItemUI ptaPoint;

        [SerializeField] private TMP_Text titleTxt;

        public GameObject emptyBlock;

        [NonSerialized]
        public SchoolCurrencyItemUI[] items;
        public bool redIfInsufficient;
        public bool showSign;

        public SchoolCurrencyItemUI Get(CurrencyType type)
        {
            return items[(int)type];
        }
        public void SetTitle(string title)
        {
            if (titleTxt)
            {
                titleTxt.text = title;
            }
        }

        public void SetData(CurrencyPacket currency) 
        {
            // The slot order money, perceptivity, intelligence, memory, corporeity, ptaPoint
            // matches the CurrencyType cast below, indexes 0 to 5.
            if (items == null) {items=new SchoolCurrencyItemUI[] { this.money, perceptivity, intelligence, memory, corporeity, ptaPoint }; }
            bool empty = true;
            for (int i = 0; i < items.Length; i++)
            { 
                // An unassigned or destroyed slot is replaced by a new instance parented to this
                // group, and the new component stays in the array for later calls.
                if (!items[i])
                {
                    items[i] = ObjectTable.GetUIDataInstanceComponment<SchoolCurrencyItemUI>("ContributionElement_small", UILayer.MiddleUI, this.transform);
                }
                CurrencyType type = (CurrencyType)i;
                var value = currency.Get(type);
                items[i].SetData(type, value,showSign,true);
                items[i].redIfInsufficient = redIfInsufficient;
                // empty stays true only if every amount is zero: six zeros show emptyBlock, and
                // any one nonzero amount hides it.
                if (value != 0) { empty = false; }
            }
            if (emptyBlock)
            {
                emptyBlock.SetActive(empty);
            }
        }
        /// <summary>
        /// Follows the same flow for float amounts; each item rounds its value for display.
        /// </summary>
        public void SetData(CurrencyPacketFloat currency)
        {
            if (items == null) { items = new SchoolCurrencyItemUI[] { this.money, perceptivity, intelligence, memory, corporeity, ptaPoint }; }
            bool empty = true;
            for (int i = 0; i < items.Length; i++)
            {
                if (!items[i])
                {
                    items[i] = ObjectTable.GetUIDataInstanceComponment<SchoolCurrencyItemUI>("ContributionElement_small", UILayer.MiddleUI, this.transform);
                }
                CurrencyType type = (CurrencyType)i;
                var value = currency.Get(type);
                items[i].SetData(type, value, showSign, true);
                items[i].redIfInsufficient = redIfInsufficient;
                if (value != 0) { empty = false; }
            }
            if (emptyBlock)
            {
                emptyBlock.SetActive(empty);
            }
        }
    }
}
