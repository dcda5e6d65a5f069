/*
 * Lays out a shop panel's trade blocks by category. RefreshData sorts the tradables and takes a
 * block for each one from one of two element scopes, chosen by its uiType. It fills the block and
 * parents it under the root for its groupType. RefreshActive then shows each category's group
 * object only while its root holds an active child.
 */
using UnityEngine;
using FrameworkNs.UINs;
using UnityEngine.UI;
using Zennerix.GameItemSystem;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sirenix.Utilities;
using ProjectSchoolNs.ModNs;
using Zennerix;
using FrameworkNs;

namespace ProjectSchoolNs
{
    public class TradableRescourceRoot : MonoBehaviour
    {
        public Transform currencyRoot;
        public Transform studentRoot;
        public Transform teacherRoot;
        public Transform ItemRoot;
        public Transform FurnitureRoot;

        public GameObject currencyGroup;
        public GameObject studentGroup;
        public GameObject teacherGroup;
        public GameObject ItemGroup;
        public GameObject FurnitureGroup;

        public void RefreshData(OtherSchoolShopPanel panel, HashSet<Tradable> data,
            ref SimpleElementContainer<TradeBlock>.InitElementScope vScope,
            ref SimpleElementContainer<TradeBlock>.InitElementScope cellScope)
        {
            // A HashSet has no reliable order, so the items are copied to a list and sorted
            // ascending by Order. Blocks are then filled and parented in that sequence.
            List<Tradable> list = data.ToList();
            list.Sort((a, b) => a.Order.CompareTo(b.Order));
            foreach (var item in list)
            {
                TradeBlock block = null;
                switch (item.uiType)
                {
                    case BlockUIType.cell:
                        block = vScope.TakeOne();
                        break;
                    case BlockUIType.vertical:
                        block = cellScope.TakeOne();
                        break;

                    default:
                        break;
                }



                block.SetData(item);
                switch (item.groupType)
                {
                    case BlockGroupType.currency:
                        // worldPositionStays is false, so the block keeps its local layout values
                        // under the new parent instead of being moved to hold its world position.
                        block.transform.SetParent(currencyRoot, false);
                        break;
                    case BlockGroupType.student:
                        block.transform.SetParent(studentRoot, false);
                        break;
                    case BlockGroupType.teacher:
                        block.transform.SetParent(teacherRoot, false);
                        break;
                    case BlockGroupType.item:
                        block.transform.SetParent(ItemRoot, false);
                        break;
                    case BlockGroupType.furniture:
                        block.transform.SetParent(FurnitureRoot, false);
                        break;
                }


            }

            RefreshActive();

        }

        /// <summary>
        /// Group visibility depends only on the children present now. Calling this again after
        /// blocks are switched on or off brings the group objects back in line.
        /// </summary>
        public void RefreshActive()
        {
            currencyGroup.SetActive(Helpers.HasAnyActiveChild(currencyRoot));
            studentGroup.SetActive(Helpers.HasAnyActiveChild(studentRoot));
            teacherGroup.SetActive(Helpers.HasAnyActiveChild(teacherRoot));
            ItemGroup.SetActive(Helpers.HasAnyActiveChild(ItemRoot));
            FurnitureGroup.SetActive(Helpers.HasAnyActiveChild(FurnitureRoot));
        }
    }
}
