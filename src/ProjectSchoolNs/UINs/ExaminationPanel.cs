/*
 * Draws the exam minigame's HUD from values pushed in through Refresh: a bar of remaining time,
 * the remaining whole seconds and the score. Each widget is optional and is skipped when
 * unassigned.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 考试小游戏的界面：剩余时间进度条、剩余秒数和得分
    /// </summary>
    public class ExaminationPanel : UIPanelBase
    {
        [SerializeField] private Image progressFill;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private TextMeshProUGUI scoreText;

        /// <summary>
        /// progress 为已过的秒数，gameTime 为总时长；进度条显示剩余时间的比例
        /// </summary>
        public void Refresh(float progress, int score, float gameTime)
        {
            float remain = Mathf.Max(0, gameTime - progress);
            if (progressFill)
            {
                progressFill.fillAmount = gameTime > 0 ? remain / gameTime : 0;
            }
            if (timeText)
            {
                // Rounds up, so the counter reads 1 until time fully runs out; for example, 0.2 s
                // left shows 1.
                timeText.text = Mathf.CeilToInt(remain).ToString();
            }
            if (scoreText)
            {
                scoreText.text = score.ToString();
            }
        }
    }
}
