/*
 * Shows how many seats a SeatProviderWidget supplies against how many are needed, refreshing on
 * every seventh frame in LateUpdate. SetData must supply the provider first. Until that provider's
 * organization has a room with furniture instances, nothing is drawn. The block destroys itself
 * once the organization edit panel is no longer editing.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SeatCountingBlock : MonoBehaviour
{
    public TextMeshProUGUI slotNameText;
    public TextMeshProUGUI countText;
    public TextMeshProUGUI stateText;
    public Image iconSufficientState;
    public Image iconInsufficientState;
    public SampleSlider slider;
    public Image sliderNeededFill;

    SeatProviderWidget provider;

    public void SetData(SeatProviderWidget provider)
    {
        this.provider = provider;
    }

    void LateUpdate()
    {
        Organization org = provider?.organization;
        if (!org || null == org.MapFacility?.Room?.FurnitureInstances)
        {
            return;
        }
        // The refresh runs only on frames where frameCount is a multiple of 7.
        if (Time.frameCount % 7 != 0) return;

        if (!UI_BuildMode_OrganizationModePanel.instance.isEditing)
        {
            // No return follows, so the rest of this pass still runs.
            Helpers.DestroySelf(gameObject);
        }

        int needed = 0;
        int maxNeeed = 0;
        bool sufficient = false;

        int count = provider.CalculateCapacity();

        // In type mode only the name is set here, so needed and maxNeeed stay 0 and sufficient
        // stays false.
        if (provider.findSlotByType)
        {
            slotNameText.text = provider.type.interactiveSlotBlock.GetText();
        }
        else
        {
            var slot = provider.slotNeeded;
            if (null == slot)
            {
                gameObject.SetActive(false);
                return;
            }
            needed = slot.Count;
            maxNeeed = slot.maxCount;
            var jobslot = org.JobSlotDict?.Values.FirstTWithGC<MutiplyJobSlot>();
            // When the organization's MutiplyJobSlot binds this slot type, its member count can
            // raise needed; for example, Count 10 with 12 members gives 12.
            if (slot.type == jobslot?.BindInteractiveSlot)
            {
                needed = Mathf.Max(needed, jobslot.MemberCount);
            }

            sufficient = count >= needed;

            slotNameText.text = slot.type.interactiveSlotBlock.GetText();
        }

        // Shows a range: count 8, needed 10 and max 20 give "8/(10~20)", a needed fill of 0.5 and
        // a slider value of 0.4.
        if (maxNeeed > needed)
        {
            if (slider)
            {
                countText.text = $"{count}/({needed}~{maxNeeed})";
                sliderNeededFill.fillAmount = (float)needed / maxNeeed;
                slider.value = (float)count / maxNeeed;
            }
            else
            {
                countText.text = count.ToString();
            }
        }
        else
        {
            // Without a range the needed fill is full and the slider shows count/needed; for
            // example, 6 of 8 gives 0.75.
            if (slider)
            {
                countText.text = $"{count}/{needed} ";
                sliderNeededFill.fillAmount = 1;
                slider.value = (float)count / needed;
            }
            else
            {
                countText.text = count.ToString();
            }
        }
        if (slider)
        {
            slider.fillColor = sufficient ? ColorPlatteUtil.GlobalTable.KeyColorImage_awesome : ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
            countText.color = sufficient ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }
        else
        {
            countText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
        }

        if (stateText)
        {
            stateText.color = sufficient ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            stateText.text = sufficient ? Framework.I18nMgr.GetText("充足") : Framework.I18nMgr.GetText("不足");
        }

        // Without a slider both state icons are hidden.
        iconInsufficientState.gameObject.SetActive(slider && !sufficient);
        iconSufficientState.gameObject.SetActive(slider && sufficient);
    }
}
