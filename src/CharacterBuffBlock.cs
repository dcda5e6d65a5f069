/*
 * Shows one character buff as a name and a fill bar that drains each frame as its remaining time
 * falls. The block destroys its own GameObject once that time reaches zero. Hovering builds a
 * BuffTips from the same buff.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterBuffBlock: MonoBehaviour, I_Tipsable
{
    public TMPro.TextMeshProUGUI BuffName;

    public Image fill;

    private CharacterBuffItem buff;
    public void SetData(CharacterBuffItem item)
    {
        buff = item;
        BuffName.text = item.BuffData.GetBuffName();
    }

    public void Update()
    {
        // The fill is the ratio of time left to duration; for example, 3 of 10 seconds left gives
        // 0.3.
        fill.fillAmount = buff.GetLeftTime() / buff.BuffData.duration;
        if (buff.GetLeftTime() <= 0f)
        {
            Helpers.DestroySelf(gameObject);
        }
    }

    public bool Tipsable => true;

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData()
    {
        var tips =ObjectTable.GetUIDataInstanceComponment<BuffTips>();
        tips.SetData(buff);
        return tips.gameObject;
    }
}
