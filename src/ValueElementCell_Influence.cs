/*
 * Fills one influence row from plain values; each UI reference is optional and skipped when
 * unassigned.
 */
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 影响因素列表的一行：原因、可选图标、数值（着色）和背景；点击按钮由调用方处理
/// </summary>
public class ValueElementCell_Influence : MonoBehaviour
{
    /// <summary>
    /// bg and btn are never touched by SetData; callers set them directly.
    /// </summary>
    public Image bg;
    public Button btn;
    public Image icon;
    public TMP_Text nameText;
    public TMP_Text valueText;

    /// <summary>
    /// iconKey 为空时隐藏图标
    /// </summary>
    public void SetData(string name, string iconKey, string value, Color color)
    {
        if (nameText)
        {
            nameText.text = name;
        }

        if (valueText)
        {
            valueText.text = value;
            valueText.color = color;
        }

        if (icon)
        {
            // Any null sprite, whether from an empty key or from the lookup, hides the icon rather
            // than showing an empty image.
            var sprite = string.IsNullOrEmpty(iconKey) ? null : SpriteTable.GetSprite(iconKey);
            icon.sprite = sprite;
            icon.gameObject.SetActive(sprite != null);
        }
    }
}
