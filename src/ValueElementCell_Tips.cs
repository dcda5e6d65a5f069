/*
 * Fills one tip row in three ways: the full SetData with an optional icon key, score text and
 * colour; SetTitle with a ready sprite; and a text-only overload that also colours the title and
 * background. Unassigned UI references are skipped.
 */
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 提示框中的一行：标题、可选图标、数值文字（着色）和背景
/// </summary>
public class ValueElementCell_Tips : MonoBehaviour
{
    public TMP_Text titleText;
    public TMP_Text scoreTextUI;
    public Image icon;
    public Image bg;

    public void SetData(string title, string iconKey = null, string scoreText = null, Color color = default)
    {
        if (titleText)
        {
            titleText.text = title;
        }

        if (scoreTextUI)
        {
            // Null or empty score text hides the score label.
            scoreTextUI.gameObject.SetActive(!string.IsNullOrEmpty(scoreText));
            scoreTextUI.text = scoreText;
            // The default colour means keep the label's current colour, so fully transparent black
            // cannot be applied through this parameter.
            if (color != default)
            {
                scoreTextUI.color = color;
            }
        }

        if (icon)
        {
            var sprite = string.IsNullOrEmpty(iconKey) ? null : SpriteTable.GetSprite(iconKey);
            icon.sprite = sprite;
            icon.gameObject.SetActive(sprite != null);
        }
    }

    /// <summary>
    /// 只设标题和图标（图标为 null 时隐藏）
    /// </summary>
    public void SetTitle(string title, Sprite sprite)
    {
        if (titleText)
        {
            titleText.text = title;
        }

        if (icon)
        {
            icon.sprite = sprite;
            icon.gameObject.SetActive(sprite != null);
        }
    }

    /// <summary>
    /// 只有一段文字，按评级着色并设置背景色
    /// </summary>
    public void SetData(string text, Color keyColor, Color bgColor)
    {
        // This goes through the main SetData, which also hides the icon and the score label
        // because both arguments default to null.
        SetData(text);
        if (titleText)
        {
            titleText.color = keyColor;
        }

        if (bg)
        {
            bg.color = bgColor;
        }
    }
}
