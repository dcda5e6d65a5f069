/*
 * One row of a character's relationship list, bound to a Relationship. SetData subscribes Refresh
 * to the relationship's onChanged and fills the target's portrait, sex icon and background when
 * the target entity is found. It then calls Refresh, which redraws the special-relation label,
 * rank text and icon, name and affinity sliders. Clicking the row selects and focuses the target
 * on the map. Hovering shows the shared CharacterTips instance, which is hidden and parked rather
 * than destroyed when the tip ends.
 */
using static ProjectSchoolNs.RelationshipNs.Relationship;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine.UI;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.RelationshipNs;
using Zennerix.CharacterSystem;
using CydaLin;


public class CharacterRelationBlock : MonoBehaviour, I_Tipsable
{
    public Image targetIcon;
    public TextMeshProUGUI relationSpecialType;

    public TextMeshProUGUI characterName;

    public Slider slider_plus;
    public Slider slider_minus;
    public Slider slider_Ambiguous;

    public Image sexIcon;
    public Image typeIcon;
    public Image BGIcon;
    public TipsBlock typeText;

    public Button button;

    private Relationship relationship;

    private void Awake()
    {
        button.onClick.AddListener(SelectTargetCharacter);
    }


    public void SetData(Relationship relationship)
    {
        this.relationship = relationship;
        // Removing before adding keeps a single subscription when SetData is called again with the
        // same relationship.
        relationship.onChanged -= Refresh;
        relationship.onChanged += Refresh;

        if (Module<CharacterModule>.Instance.TryGetCharacterEntity(relationship.target, out var character))
        {
            targetIcon.sprite = character.CharacterInfo.Icon;
            sexIcon.sprite = SpriteTable.GetSexIcon(character.CharacterInfo.Sex, SpriteTable.Size.small);
            if (BGIcon != null)
            {
                // Students get a grade colour on the background; teachers, other staff and
                // presidents get their job's portrait background sprite instead.
                switch (character.Job.JobType)
                {
                    case CharacterJobType.student:
                        BGIcon.color = ColorPlatteUtil.GetGradeColor((character.Job as Student).Level);
                        break;
                    case CharacterJobType.teacher:
                    case CharacterJobType.otherStaff:
                    case CharacterJobType.president:
                        BGIcon.sprite = character.Job.portraitBG;
                        break;
                    default:
                        break;
                }
            }
        }


        Refresh();
    }

    private void SelectTargetCharacter()
    {
        if (Module<CharacterModule>.Instance.TryGetCharacterEntity(relationship.target, out var character))
        {
            // Characters that are not visible are neither selected nor focused.
            if (character.IsVisible)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(character);
                character.Focus(0.1f);
            }
        }
    }

    private void OnDestroy()
    {
        relationship.onChanged -= Refresh;
    }


    private void Refresh()
    {

        // The special-relation label sits in a parent object that is shown only when
        // specialRelation is not none.
        if (relationship.specialRelation != SpecialRelation.none)
        {
            relationSpecialType.text = relationship.GetSepicialRelationType();
            relationSpecialType.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            relationSpecialType.transform.parent.gameObject.SetActive(false);
        }

        var relationshipLevel = relationship.GetRankConfig();
        typeText.OverrideTipsData = relationshipLevel.textI18n.GetText();
      
        characterName.text = relationship.GetName();

        typeIcon.sprite = relationshipLevel.icon;

        // The sign of relation picks which one of the plus and minus sliders is shown, and the
        // hidden one is reset to zero. The minus slider gets the magnitude through Mathf.Abs, and
        // both values are divided by 100.
        if (relationship.relation >= 0)
        {
            slider_plus.value = relationship.relation / 100;
            slider_plus.gameObject.SetActive(true);
            slider_minus.gameObject.SetActive(false);
            slider_minus.value = 0;
        }
        else
        {
            slider_minus.value = Mathf.Abs(relationship.relation) / 100;
            slider_plus.gameObject.SetActive(false);
            slider_minus.gameObject.SetActive(true);
            slider_plus.value = 0;
        }

        if (relationship.isLoverOrHiddenLove)
        {
            slider_Ambiguous.transform.parent.gameObject.SetActive(true);
            // Shows favor divided by 100, only for lovers or hidden love.
            slider_Ambiguous.value = relationship.favor / 100;
        }
        else
        {
            slider_Ambiguous.transform.parent.gameObject.SetActive(false);
        }
    }

    GameObject I_Tipsable.GetTipsData()
    {
        CharacterTips.Instance.SetData(relationship.targetCharacter);
        CharacterTips.Instance.gameObject.SetActive(true);
        return CharacterTips.Instance.gameObject;
    }

    public virtual void DestoryTipsData(GameObject obj)
    {
        // The tip object is the shared CharacterTips instance, so it is hidden and moved back
        // under UI_Main's TopGroup instead of being destroyed.
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(UI_Main.Instance.TopGroup, false);
    }
}
