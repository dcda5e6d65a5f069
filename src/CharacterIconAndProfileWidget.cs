/*
 * Writes a character's profile header in one pass when SetData is called; nothing here listens for
 * later changes. Each UI reference is checked for null first, so a prefab can leave any of them
 * unassigned. The job decides the background tint, which organization the text names, the text
 * colour and the organization icon.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;
using Zennerix.CharacterSystem;
using CydaLin;
using static ProjectSchoolNs.AssetNs.SpriteTable;


    public class CharacterIconAndProfileWidget : UIInfoWidget<Character>
    {
        public Image characterIcon;
        public TextMeshProUGUI name;
        public TextMeshProUGUI age;
        public Image sexBG;
        public TextMeshProUGUI jobAndMainOrganization;
        public TextMeshProUGUI CulbOrganization;
        public Image OrgIcon;
        public Image emoteIcon;
        public TipsBlock gradeTips;
        public Image jobIcon;
        public Image jobBG;

        public override void SetData(Character data)
        {
            base.SetData(data);

            if (characterIcon != null)
            {
                characterIcon.sprite = data.Icon;
            }

            // Name and age are each set only when their text is assigned.
            if (name != null)
            {
                name.text = data.CharacterName;
            }
            if (age != null)
            {
                // The localized suffix text is appended directly after the age number.
                age.text = data.Age + FrameworkNs.Framework.I18nMgr.GetText("岁");
            }
            if (sexBG != null)
            {
                sexBG.sprite = data.Job.portraitBG;
            }
            if (jobAndMainOrganization != null)
            {
                jobAndMainOrganization.text = data.Job.JobName;
            }

            if (jobIcon!= null)
            {
                jobIcon.sprite = data.Job.GetJobIcon(Size.small);
                // The icon object is hidden when no sprite was found, through Unity's
                // object-to-bool conversion.
                jobIcon.gameObject.SetActive(jobIcon.sprite);
            }

            if(jobBG != null)
            {
                // Students are tinted by grade level. Teachers and presidents get the Teacher
                // category colour passed through ReplateA with 0.1f. Every other job type keeps
                // the colour already on jobBG.
                switch (data.Job.JobType)
                {
                    case CharacterJobType.student:
                        jobBG.color = ColorPlatteUtil.GetGradeColor((data.Job as Student).Level);
                        break;
                    case CharacterJobType.teacher:
                    case CharacterJobType.president:
                        jobBG.color = ColorHelper.ReplateA( ColorPlatteUtil.GetColorByCatgory((data.Job as Teacher).CategoryType), 0.1f);
                        break;
                    default:
                        break;
                }
            }

            if (CulbOrganization != null)
            {
                // Students show their club and staff show their main organization, each with a
                // localized fallback text when it is missing; any other job shows a third
                // fallback.
                CulbOrganization.text = (data.Job switch
                {
                    Student student => data.Job.ClubOrganization?.Organization?.GetName() ?? FrameworkNs.Framework.I18nMgr.GetText("暂无社团"),
                    Staff staff => data.Job.MainOrganization?.Organization?.GetName() ?? FrameworkNs.Framework.I18nMgr.GetText("空闲"),
                    _ => FrameworkNs.Framework.I18nMgr.GetText("空闲人员"),
                });

                // The colours run opposite ways: a student with a club gets KeyColor_good, while
                // staff get KeyColor_good only when they have no main organization. The other case
                // in each gets KeyColor_normal at alpha 0.7.
                CulbOrganization.color = (data.Job switch
                {
                    Student student => data.Job.ClubOrganization != null ?ColorPlatteUtil.GlobalTable.KeyColor_good :  ColorPlatteUtil.GlobalTable.KeyColor_normal.ReplateA(0.7f),
                    Staff staff => data.Job.MainOrganization != null ?  ColorPlatteUtil.GlobalTable.KeyColor_normal.ReplateA(0.7f) : ColorPlatteUtil.GlobalTable.KeyColor_good,
                    _ => ColorPlatteUtil.GlobalTable.KeyColor_normal,
                });
            }

            if (OrgIcon != null)
            {
                // Only students get the club icon; every other job type, listed or not, gets the
                // same management icon.
                OrgIcon.sprite = data.Job.JobType switch
                {
                    CharacterJobType.student => SpriteTable.GetSprite(ResourceID.I_icon_clubDevelop_small.ToString()),
                    CharacterJobType.teacher => SpriteTable.GetSprite(ResourceID.I_icon_ManagementStress_01.ToString()),
                    CharacterJobType.otherStaff => SpriteTable.GetSprite(ResourceID.I_icon_ManagementStress_01.ToString()),
                    CharacterJobType.president => SpriteTable.GetSprite(ResourceID.I_icon_ManagementStress_01.ToString()),
                    _ => SpriteTable.GetSprite(ResourceID.I_icon_ManagementStress_01.ToString()),
                };
            }

            if (emoteIcon != null)
            {
                // The emote's parent object is activated on every call, so the icon shows even if
                // the parent started hidden.
                emoteIcon.transform.parent.gameObject.SetActive(true);
                emoteIcon.sprite = SpriteTable.GetSatisfactionIcon(data.Satisfaction);
            }

            if (gradeTips != null)
            {
                gradeTips.OverrideTipsData = data.Job.JobName;
            }
        }
    }
