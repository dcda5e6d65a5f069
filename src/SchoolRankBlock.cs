/*
 * Fills one row of a school ranking list with the school name, a 1-based rank number, a medal icon
 * for the top three and a marker for the current school. The SchoolRank passed to SetData is
 * stored and returned again by GetDataObject.
 */
using Zennerix.CommonUI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.GameItemNs;

public class SchoolRankBlock : CommonUIElement
{
    public TextMeshProUGUI schoolName;
    public TextMeshProUGUI score;
    public Image rankIcon;
    public GameObject currentIcon;
    public TextMeshProUGUI RankText;

    private SchoolRank currentRank;

    public override GameObject GetUIPanel()
    {
        return gameObject;
    }
    /// <summary>
    /// The rank is zero-based, so rank 0 displays "1" and gets the first medal sprite. Ranks 3 and
    /// above hide the icon.
    /// </summary>
    public void SetData(SchoolRank currentRank, int rank)
    {
        this.currentRank = currentRank;
        this.schoolName.text = currentRank.SchoolName;
        this.RankText.text = (rank + 1).ToString();

        // The icon is turned back on first, so a block reused for a top-three rank shows its icon
        // again after an earlier rank hid it.
        rankIcon.gameObject.SetActive(true);
        if (rank == 0)
        {
            rankIcon.sprite = SpriteTable.GetSprite("I_Common_icon_rank1");

        }
        else if (rank == 1)
        {
            rankIcon.sprite = SpriteTable.GetSprite("I_Common_icon_rank2");
        }
        else if (rank == 2)
        {
            rankIcon.sprite = SpriteTable.GetSprite("I_Common_icon_rank3");
        }
        else
        {
            rankIcon.gameObject.SetActive(false);
        }

        if (currentRank.IsCurrentSchool)
        {
            currentIcon.SetActive(true);
        }
        else
        {
            currentIcon.SetActive(false);
        }
    }

    //以下为数据接口
    public override object GetDataObject()
    {
        return currentRank;
    }
}
