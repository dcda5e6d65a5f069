/*
 * Shows how many seats of an organization's needed slot type a piece of furniture provides. The
 * block hides itself when there is no seat widget or the count is zero.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Zennerix;
using Zennerix.Map;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public class FurnitureSeatBlock : MonoBehaviour
    {
        public TextMeshProUGUI countText;

        public void SetData(Furniture furniture, Organization org, FurnitureInstance furnitureInstance = null)
        {
            // Requires an organization with a SeatProviderWidget whose slotNeeded is set;
            // otherwise control falls through to hide the block.
            if (org && org.TryGetModule(out SeatProviderWidget seatWidget) && seatWidget.slotNeeded != null)
            {
                gameObject.SetActive(true);

                var slotTypeID = seatWidget.slotNeeded?.type.InteractiveSlotTypeID;
                int c = 0;
                // A placed instance counts its runtime slots. Without one, the prefab's
                // InteractiveSlot components are counted, including inactive children.
                if (furnitureInstance != null)
                {
                    c = furnitureInstance.interactiveSlot.Count(i => slotTypeID == i.Type.InteractiveSlotTypeID);
                }
                else
                {
                    c = furniture.prefab.GetComponentsInChildren<InteractiveSlot>(true).Count(i => slotTypeID == i.Type.InteractiveSlotTypeID);
                }
                if (furniture.AdditionalInteractionPoints != null && furniture.AdditionalInteractionPoints.Length > 0)
                {
                    // Extra interaction points of the matching slot type add their Count: two
                    // prefab slots plus one addition with Count 3 gives 5.
                    foreach (var addition in furniture.AdditionalInteractionPoints)
                    {
                        if (addition.SlotType.InteractiveSlotTypeID == slotTypeID)
                        {
                            c += addition.Count;
                        }
                    }
                }

                // A count of zero also reaches the hide below.
                if (c > 0)
                {
                    countText.text = Framework.I18nMgr.GetFormartText("key提供座位n个", "提供{0}：{1}个", seatWidget.slotNeeded.type.interactiveSlotBlock.GetText(), c);
                    return;
                }
            }
            gameObject.SetActive(false);
        }


    }
}
