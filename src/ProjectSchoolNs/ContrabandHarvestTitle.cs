/*
 * Screen-space balloon that offers a harvest, set up by one of three SetData overloads: a single
 * item over a student, a security check door's harvest list, or a harvest furniture's stored
 * count. Clicking adds the items to the school bag and flies an icon to the bag button; the
 * student balloon then destroys itself, the furniture one hides, and the door one opens a reward
 * panel that collects on apply. Update keeps the balloon above its target each frame and decides
 * whether the content shows. OnDestroy drops the door subscription and raises onDestroy.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 走私物收获UI
    /// </summary>
    public class ContrabandHarvestTitle : MonoBehaviour
    {
        public event Action onDestroy;
        public SimpleContentUI content;
        /// <summary>
        /// Height above the door's mark at which the balloon sits.
        /// </summary>
        public float currentHeight;
        private SecurityCheckBehaviour securityDoor;
        private CharacterEntity student;
        private HarvestFurnitureBehaviour harvestFurnitureBehaviour;

        public void SetData(CharacterEntity student, GameItem item)
        {
            this.student = student;
            // Each call adds another click listener; the red point is hidden.
            content.RedPointView.target.SetActive(false);
            content.SetData(item.Icon);
            content.Btn.onClick.AddListener(() =>
            {
                Module<SchoolBagModule>.Instance.AddItem(item);
                UI_Main.Instance.FlyToBagButton(gameObject);
                Helpers.DestroySelf(gameObject);
            });
        }

        public void SetData(SecurityCheckBehaviour data)
        {
            this.securityDoor = data;
            // Unity's null check, so a destroyed door also returns here and no click handler is
            // added.
            if (!data)
            {
                return;
            }
            // Removed again in OnDestroy.
            data.OnHarvestChanged += RefreshData;
            RefreshData();
            content.Btn.onClick.AddListener(OnClickHarvestSmall);
        }

        public void SetData(HarvestFurnitureBehaviour harvestFurnitureBehaviour)
        {
            this.harvestFurnitureBehaviour = harvestFurnitureBehaviour;

            if (!Module<GameItemModule>.Instance.TryGetGameItemById(harvestFurnitureBehaviour.itemID, out var gameItem))
            {
                return;
            }

            gameObject.SetActive(true);
            content.SetData(harvestFurnitureBehaviour.count.ToString(), gameItem.Icon);
            // Old listeners go first so repeated calls keep one handler; the click reads count
            // when clicked and zeroes it after adding.
            content.Btn.onClick.RemoveAllListeners();
            content.Btn.onClick.AddListener(() =>
            {
                Module<SchoolBagModule>.Instance.AddItem(gameItem, harvestFurnitureBehaviour.count);
                harvestFurnitureBehaviour.count = 0;
                UI_Main.Instance.FlyToBagButton(gameObject);
                gameObject.SetActive(false);
            });
        }

        private void RefreshData()
        {
            if (!securityDoor)
            {
                return;
            }
            // An empty list hides the content; Update can show it again once harvests exist.
            if (securityDoor.Harvests.Count.Equals(0))
            {
                content.gameObject.SetActive(false);
                return;
            }
            content.SetData(securityDoor.Harvests.Count.ToString(), securityDoor.Harvests[0].template.Icon);
        }

        private void OnClickHarvestSmall()
        {
            if (securityDoor && securityDoor.Harvests != null && securityDoor.Harvests.Count > 0)
            {
                var commonPanel = ObjectTable.GetUIDataInstanceComponment<CommonRewardPanel>("", UILayer.TopUI);
                commonPanel.SetData(securityDoor);
                commonPanel.OnApply += () =>
                {
                    UI_Main.Instance.FlyToBagButton(gameObject);
                    securityDoor.Collect();
                };
            }
        }


        private void Update()
        {
            // The three targets are checked independently, so if more than one is set the door's
            // position wins, then the furniture's.
            if (student != null)
            {
                transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(student.Position +
                                     UnityEngine.Vector3.up * 1.5f);
            }
            if (harvestFurnitureBehaviour)
            {
                transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(harvestFurnitureBehaviour.transform.position +
                     UnityEngine.Vector3.up * harvestFurnitureBehaviour.balloonHeight);
            }
            if (securityDoor != null)
            {
                transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(securityDoor.mark.position + UnityEngine.Vector3.up * currentHeight);
                // Hidden when the door's owner has no occupants, when the door is inside on a
                // floor other than the one shown, when there is nothing to harvest, or when the
                // map is hidden. A null owner makes the first test false.
                if (securityDoor.CurrentFurniture.Owner?.Occupy.Count == 0 ||
                    (Module<MapModule>.Instance.GetBlock(securityDoor.CurrentFurniture.pos).inside &&
                     Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor !=
                     securityDoor.CurrentFurniture.pos.y) ||
                    securityDoor.Harvests.Count == 0 ||
                    !Module<MapModule>.Instance.IsShowMap)
                {
                    content.gameObject.SetActive(false);
                }
                else
                {
                    content.gameObject.SetActive(true);
                }
            }
            else
            {
                // Without a door, the content just follows whether the map is shown.
                content.gameObject.SetActive(Module<MapModule>.Instance.IsShowMap);
            }
        }
        private void OnDestroy()
        {
            if (securityDoor)
            {
                securityDoor.OnHarvestChanged -= RefreshData;
            }
            onDestroy?.Invoke();
        }
    }

}
