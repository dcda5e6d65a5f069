/*
 * Shows a grade's exam pass count in a UI block, or a placeholder object when there is no usable
 * result.
 */
using ProjectSchoolNs.ExamNs;
using TMPro;
using UnityEngine;

/// <summary>
/// 年级考试表现块
/// </summary>
public class GradeExamPerformanceBlock : Zennerix.CommonUI.CommonUIElement
{ 
  public TextMeshProUGUI passCount;
  private GradeExamResult currentResult;
  public GameObject NoChara;
  /// <summary>
  /// Starts in the empty state and switches only when Result is non-null with TotalCount above
  /// zero, which also keeps the percentage from dividing by zero. Example: 7 of 9 passed gives
  /// 77.8, which the "0" format rounds to "7/9(78%）".
  /// </summary>
  public void SetData(GradeExamResult Result)
  {
    NoChara.SetActive(true);
    passCount.transform.parent.gameObject.SetActive(false);
    if(Result!=null&&Result.TotalCount>0)
    {
      NoChara.SetActive(false);
      passCount.transform.parent.gameObject.SetActive(true);
      var assessColor = TextTable.GetExamAssess(Result.ExamAssess);
      passCount.color = assessColor.Item2;
    
      passCount.text =  Result.PassedCount.ToString() +"/"+ Result.TotalCount.ToString() +"("+((float)Result.PassedCount/Result.TotalCount*100f).ToString("0") +"%）";
    }
   
  }

  public override GameObject GetUIPanel()
  {
    return gameObject;
  }
  
  public override object GetDataObject()
  {
    return currentResult;
  }
}
