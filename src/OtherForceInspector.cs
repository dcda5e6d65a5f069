/*
 * Shows one OtherForces in a panel. SetData fills the name, description and sprites. Update
 * refreshes the relation slider, percentage, stake tip and level icon on every frame. Awake
 * registers a force assigned in the inspector with the module and wires the locate button to focus
 * that force's investment block.
 */
using System.Linq;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using M = ProjectSchoolNs.OtherForcesNs.OtherForcesModule;
using ProjectSchoolNs.OtherForcesNs;

public class OtherForceInspector : UIPanelBase
{
    public TextMeshProUGUI ForceName;
    public TextMeshProUGUI description;
    public OtherForces force;
    public Image icon;
    public Image BG;
    public Image ownerIcon;
    public Button locateButton;
    public Slider stakeSlider;
    public TextMeshProUGUI stakeText;
    public Image stakeIcon;
    public TipsBlock stakeTips;

    protected virtual void Awake()
    {
        // Only a force set in the inspector is registered here; forces passed later to SetData are
        // not.
        if (force)
            FrameworkNs.Module<M>.Instance.TryAddForce(force);

        if(locateButton)
        {
            locateButton.onClick.AddListener(() =>
            {
                // Focuses only InvestmentProduct forces whose Id has an entry in investmentBlocks;
                // for any other force the click does nothing.
                if(force is ProjectSchoolNs.OtherForcesNs.InvestmentProduct investmentProduct && FrameworkNs.Module<M>.Instance.investmentBlocks.TryGetValue(investmentProduct.Id, out var block)){
                    block.Focus(0.1f);
                }
            });
        }
    }

    public virtual void SetData(OtherForces force)
    {
        this.force = force;
        ForceName.text = force.ForceNameI18n.GetText();
        description.text = force.DescriptionI18n.GetText();

        // Icon and background keep their previous sprites when the force has none, whereas
        // ownerIcon is always assigned and is hidden when its sprite is null.
        if(icon && this.force.GetforceIcon)
            icon.sprite = this.force.GetforceIcon;

        if(BG && this.force.GetforceBG)
            BG.sprite = this.force.GetforceBG;

        if(ownerIcon)
        {
            ownerIcon.sprite = this.force.GetforceBossIcon;
            ownerIcon.gameObject.SetActive(ownerIcon.sprite != null);
        }
    }

    private void Update()
    {
        if(stakeSlider != null){
            // Picks the first stake level whose maxStake exceeds Relation; First throws if no
            // level does, and force must already be set because this runs every frame.
            var level = (FrameworkNs.Module<M>.Instance.config.stakeLevels).First(l => l.maxStake > force.Relation);

            stakeSlider.value = force.Relation;
            stakeText.text = ProjectSchoolNs.UtilitiesNs.TextUtil.Percent(force.Relation)??"";
            stakeTips.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetFormartText("势力好感度tips","好感度\n当前好感度：<color=#DC5A5A>{0}</color>",level.textI18n.GetText());
            stakeIcon.sprite = ProjectSchoolNs.AssetNs.SpriteTable.GetSprite(level.icon);
        }
    }
}
