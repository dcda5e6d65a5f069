/*
 * Shows the furniture candidates supplied by the caller as toggle blocks under a caller-set title,
 * ticking those already in curFurnitures. The selected property returns the furniture of the
 * ticked blocks. With no candidates, the box's first button is hidden and emptyButton closes the
 * box and then runs the caller's callback. Each block shows the furniture's icon, name and owner,
 * and every frame it keeps the toggle's highlight in step with its on state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FrameworkNs;
using UnityEngine.EventSystems;

//家具选择框。比如选进讲课的家具是什么之类的
namespace ProjectSchoolNs.UINs
{
    //家具选择框。比如选进讲课的家具是什么之类的
    public class ChooseFurnitureMessageBox : MonoBehaviour
    {
        private List<ChooseFurnitureBlocks> blocks = new();
        public GameObject empty;
        public Button emptyButton;
        public TextMeshProUGUI titleText;
        [FormerlySerializedAs("classContainer")] public Transform furnitureContainer;
        public Button sortByMajorButton;
        public List<FurnitureInstance> selection;
        private Action OnClickEmpty;

        public List<FurnitureInstance> selected
        {
            get
            {
                List<FurnitureInstance> res = new List<FurnitureInstance>();
                foreach (var VARIABLE in blocks)
                {
                    if (VARIABLE.toggle.isOn)
                    {
                        res.Add(VARIABLE.curFurniture);
                    }
                }

                return res;
            }
        }

        public void SetData(List<FurnitureInstance> selection, List<FurnitureInstance> curFurnitures, CommonMessageBox box, Action OnClickEmpty, string titleMessage)
        {
            titleText.text = titleMessage;
            // Stored in a field, so the click handler runs whichever callback the latest SetData
            // supplied.
            this.OnClickEmpty = OnClickEmpty;
            this.selection = selection;

            bool isEmpty = !selection.Any();
            empty.SetActive(isEmpty);
            if (isEmpty)
            {
                box.ButtonRoot.GetChild(0).gameObject.SetActive(false);
            }

            // Removes the previous blocks' objects; the blocks list is cleared separately just
            // below.
            furnitureContainer.DestroyAllChild();

            HashSet<FurnitureInstance> recommned = new HashSet<FurnitureInstance>();
            blocks.Clear();
            foreach (var furniture in selection)
            {
                var block = Zennerix.ObjectTable.GetUIDataInstanceComponment<ChooseFurnitureBlocks>("",
                    UILayer.MiddleUI, furnitureContainer);
                block.toggle.isOn = curFurnitures.Contains(furniture);
                blocks.Add(block);
                block.SetData(furniture);
                block.recommonGO.SetActive(recommned.Contains(furniture));
            }

            emptyButton.onClick.AddListener(() =>
            {
                box.ClosePanel();
                this.OnClickEmpty?.Invoke();
            });
        }
    }

    internal class ChooseFurnitureBlocks : UIInfoWidget<FurnitureInstance>
    {
        public Image furnitrueIcon;
        public TextMeshProUGUI OrganizationName;
        public TextMeshProUGUI furnitureName;
        public Toggle toggle;
        public FurnitureInstance curFurniture;
        public GameObject recommonGO;

        /// <summary>
        /// A null item returns early and leaves the previous display in place. For the owner label,
        /// an owner that is not a Room shows the building's name, or a translated no-owner text if
        /// it is no Building either. A room that is a building pad shows its parent building's
        /// name; any other room shows its facility's organization name, which the null-conditionals
        /// turn into null when missing.
        /// </summary>
        public override void SetData(FurnitureInstance c)
        {
            if(c == null)
                return;
            
            curFurniture = c;
            furnitrueIcon.sprite = c.furniture.icon;
            furnitureName.text = c.furniture.GetFurnitureName();
            OrganizationName.text= c.Owner is not Room room?( c.Owner is not Building building?FrameworkNs.Framework.I18nMgr.GetText("无所属") :building.GetName())
                : ( room.isBuildingPad? room.ParientBuilding.GetName(): room.facility?.organization?.GetName());
        }

        /// <summary>
        /// Calls the selectable's select or deselect each frame with null event data, so the
        /// highlight follows toggle.isOn, including changes made by code.
        /// </summary>
        void Update()
        {
            if (toggle.isOn)
            {
                toggle.OnSelect(null);
            }
            else
            {
                toggle.OnDeselect(null);
            }
        }
    }
}
