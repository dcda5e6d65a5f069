/*
 * Checks a seat capacity against the largest class in each of grades 1 to 3. It shows a
 * requirement row per grade that has classes, plus one overall sufficient or insufficient result.
 */
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SeatCountingTips : MonoBehaviour
{
    public Image resultIcon;
    public TextMeshProUGUI resultText;
    public ClassSeatRequirementBlock[] items;

    public void SetData(int capacity)
    {
        bool insufficient = false;
        // Grades 1..3 index items[1..3], so items needs at least four entries, and items[0] is
        // never touched.
        for (int i = 1; i <= 3; i++)
        {
            ClassSeatRequirementBlock item = items[i];
            if (Module<OrganizationModule>.Instance.ClassSubModule.TryGetGradeClasses(i, out var classes) && classes.Count > 0)
            {
                item.gameObject.SetActive(true);
                // The largest class sets the need: classes of 30 and 36 need 36.
                int max = classes.Max(t => t.GetMaxStudentCount());
                item.requiremntText.text = $"需{max}";
                bool sufficient = capacity >= max;
                item.sufficientState.gameObject.SetActive(sufficient);
                item.insufficientState.gameObject.SetActive(!sufficient);
                insufficient |= !sufficient;
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        resultIcon.gameObject.SetActive(insufficient);
        // Any single grade that falls short marks the whole result as insufficient.
        resultText.text = insufficient ? "授课位置不足" : "授课位置足够";
    }
}
