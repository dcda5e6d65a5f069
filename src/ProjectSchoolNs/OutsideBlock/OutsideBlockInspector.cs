/*
 * Panel that shows a selected plot's current content: name, description, icon, owner, and either a
 * building mark or the days left with one row and one optional control per active effect.
 * OutsideBlock.SetPanelData calls SetData, which clears generated children before adding new ones,
 * so repeated calls do not stack rows.
 */
using Helpers2;
using Zennerix;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.MissionNs;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.OutsideBlock
{
    public class OutsideBlockInspector : UIPanelBase
    {
        public TextMeshProUGUI blockName;
        public TextMeshProUGUI blockDis;
        public TextMeshProUGUI blockHolder;
        public TextMeshProUGUI blockRemaining;

        public Image iconDisplayer;
        public Image HolderDisplayer;

        //展示都有什么效果
        public Transform effectRoot;

        public GameObject buildingMark;

        public GameObject infoGroup;
        public GameObject buttonGroup;

        public void SetData(OutsideBlock block)
        {
            // Requires the block to have a current content; every field below reads it.
            blockName.text = block.currentContent.contentName.GetText();
            blockDis.text = block.currentContent.describe.GetText();
            iconDisplayer.sprite = block.currentContent.icon;

            // A content without an owning force hides the owner icon and shows a fixed localized
            // text instead.
            if (block.currentContent.holder == null)
            {
                HolderDisplayer.enabled = false;
                blockHolder.text = I18nMgr.GetText("无所属");
            }
            else
            {
                HolderDisplayer.enabled = true;
                this.HolderDisplayer.sprite = block.currentContent.holder.GetforceIcon;
                blockHolder.text = block.currentContent.holder.GetforceName;
            }


            // Old rows and buttons are removed first, so each call rebuilds them.
            effectRoot.DestroyAllChild();
            buttonGroup.transform.DestroyAllChild();

            if (block.state == OutsideBlock.BlockState.building)
            {
                this.buildingMark.gameObject.SetActive(true);
                this.infoGroup.gameObject.SetActive(false);
                this.buttonGroup.gameObject.SetActive(false);
            }
            else
            {
                this.buildingMark.gameObject.SetActive(false);
                this.infoGroup.gameObject.SetActive(true);
                this.buttonGroup.gameObject.SetActive(true);
                
                // Shows NextStepTime as the days until the content changes.
                blockRemaining.text = I18nMgr.GetFormartText("外围设施剩余时间", "{0}天后进行改建", block.NextStepTime.ToString());

                if (block.currentContent.effect != null)
                {
                    // The null check is on the asset's effect array, but the rows come from the
                    // block's own copies, which hold the live state.
                    foreach (OutAreaEffect variable in block.effect)
                    {
                        GenEffect(variable);
                        GenButton(variable);
                    }
                }
            }
            
           
        }

        void GenEffect(OutAreaEffect variable)
        {
            if (variable.ShowInfo)
            {
                OutsideBlockEffectBlock temp = ObjectTable.GetUIDataInstanceComponment<OutsideBlockEffectBlock>();
                temp.SetData(variable);
                temp.transform.SetParent(effectRoot);
            }
        }

        void GenButton(OutAreaEffect variable)
        {
            GameObject temp = variable.OnGetInspectorUI();
            if (temp != null)
            {
                temp.transform.SetParent(buttonGroup.transform);
            }
        }
    }
}
