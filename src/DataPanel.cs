/*
 * Opens and closes a statistics panel together with its embedded page panel; its Text fields hold
 * income, expense and incident labels.
 */
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

public class DataPanel : UIPanelBase
{
    public Zennerix.CommonUI.CommonPagePanelV2 pagePaenl;
    
	public Text 总利润;
	public Text 学费收入;
	public Text 销售收入;
	public Text 奖金收入;
	public Text 贷款进账;
	public Text 其他收入;

	public Text 建造支出;
	public Text 工资支出;
	public Text 维护支出;
	public Text 贷款支出;
	public Text 研究支出;

	public Text 暴力事件;
	public Text 偷盗事件;
	public Text 迟到旷课;
	public Text 乐于助人;
	public Text 行使正义;
	public Text 告白;
    
    public override void OpenPanel()
    {
        // Skipped when the panel is already open, so the page panel is not opened a second time.
        if (!isOpen)
        {
            base.OpenPanel();
            pagePaenl.OpenPanel();
        }
    }

    public override void ClosePanel()
    {
        base.ClosePanel();
        pagePaenl.ClosePanel();
    }

	private void Update()
	{
	}
}
