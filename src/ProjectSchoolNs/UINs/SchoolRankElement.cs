/*
 * One row of the school ranking list shows the school name, rank number, and level title and icon
 * from the school level table. The top three also get a medal. Coloring and badge differ between
 * the player's own school and the others. The row also shows the score type icon and value.
 */
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class SchoolRankElement : DataUIWidgetBase<SchoolRank>
    {
        [SerializeField]
        private TextMeshProUGUI schoolName;
        [SerializeField]
        private TextMeshProUGUI schoolLevel;

        [SerializeField]
        private Image rankIcon;
        [SerializeField]
        private TextMeshProUGUI rankText;
        [SerializeField]
        private GameObject BadgeGroup;
        [SerializeField]
        private Image bgIcon;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Image typeIcon;
        [SerializeField]
        Image countImage, bgImage;
        [SerializeField]
        TextMeshProUGUI typeValue;
        [SerializeField]
        Image schoolLevelIcon;
        [SerializeField]
        Image schoolLevelBG;

        private static readonly int Color0 = Shader.PropertyToID("_Color0");
        private static readonly int Color1 = Shader.PropertyToID("_Color1");

        protected override void RefreshUI(SchoolRank data)
        {
            // A null entry leaves the row unchanged.
            if (data == null) return;
            var rank = data.Rank;
            schoolName.text = data.SchoolName;
            rankText.text = rank.ToString();
            // SchoolLevel indexes lvTable directly, so it must be a valid index into that table.
            schoolLevel.text = Zennerix.ResourcesLoader.schoolLoopConfig.lvTable[data.SchoolLevel].GetTitle();
            if (schoolLevelIcon != null)
                schoolLevelIcon.sprite = SpriteTable.GetSprite(Zennerix.ResourcesLoader.schoolLoopConfig.lvTable[data.SchoolLevel].icon);
            if (schoolLevelBG != null)
                schoolLevelBG.color = ColorPlatteUtil.GetSchoolLevelBgColor(data.SchoolLevel);
            // Ranks 1–3 show a medal sprite whose name ends in rank minus one, e.g. rank 1 uses
            // suffix 00, with white text; lower ranks hide the medal and use the Disable color.
            if (rank <= 3)
            {
                rankIcon.gameObject.SetActive(true);
                rankIcon.sprite = SpriteTable.GetSprite($"I_rank_middle_0{data.Rank - 1}");
                rankText.color = Color.white;
            }
            else
            {
                rankIcon.gameObject.SetActive(false);
                rankText.color = ColorPlatteUtil.GlobalTable.Disable;
            }
            // The own school draws both badge layers from its badge data; other schools hide the
            // background layer, clear both materials and show only their icon sprite.
            if (data.IsCurrentSchool)
            {
                countImage.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                bgImage.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                FrameworkNs.Module<SchoolModule>.Instance.SchoolBadgeData.Bg.ConfigUIImage(bgIcon);
                FrameworkNs.Module<SchoolModule>.Instance.SchoolBadgeData.Icon.ConfigUIImage(icon);
            }
            else
            {
                countImage.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
                bgImage.color = new Color32(248, 234, 219, 255);
                bgIcon.gameObject.SetActive(false); bgIcon.material = null;
                icon.material = null;
                icon.sprite = data.Icon;
            }
            typeIcon.sprite = data.TypeIcon;
            typeValue.text = data.GetTypeValue();
        }
    }
}
