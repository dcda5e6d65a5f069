/*
 * Shows the influence modifier result. On enable, it recalculates from InfluenceModule and fills
 * the title, the history list and the surplus text. isOnDataPanel chooses between rank-coloured
 * text in full-width parentheses and the plain number.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs;
using FrameworkNs;
using System.Collections.Generic;
using ProjectSchoolNs.InfluenceNs;

public class ValueModifyerShowerHQ_Influence : UIInfoWidget<ValueModifierOutPut>
{
	/// <summary>
	/// Reused list that is cleared before each refill, so entries never pile up across refreshes.
	/// </summary>
	List<ValueModifierHistory> historyList = new List<ValueModifierHistory>();

	public ValueModifyerTitleWidgetForInfluence Title;
	public ValueModifyerListWidget DetialList;
	public TMPro.TextMeshProUGUI InfluenceText;
	public bool isOnDataPanel;

	private void OnEnable()
	{
		SetData(Module<InfluenceModule>.Instance.CalculateModifyer());
	}

	public override void SetData(ValueModifierOutPut data)
	{
		base.SetData(data);
		Refresh();
	}

	void Refresh()
	{
		base.SetData(data);
		if (Title)
		{
			Title.SetData(data);
		}

		if(DetialList != null)
		{
			historyList.Clear();
			data.modifyer.OutputHistoryInfluence(historyList);
			DetialList.SetData(historyList);
		}

		if (InfluenceText != null)
		{
			// Outside the data panel, a surplus of 12 shows as "（12）" coloured by data.rank. On
			// the data panel it shows "12" and the colour is left unchanged.
			if (!isOnDataPanel)
			{
				if (data.modifyer.abilitySurplus >= 0)
				{
					InfluenceText.text = $"（{data.modifyer.abilitySurplus}）";
				}
				if (data.modifyer.abilitySurplus < 0)
				{
					InfluenceText.text = $"（{data.modifyer.abilitySurplus}）";
				}
				InfluenceText.color = ColorPlatteUtil.GetMainColor(data.rank);
				return;
			}

			if (data.modifyer.abilitySurplus >= 0)
			{
				InfluenceText.text = $"{data.modifyer.abilitySurplus}";
			}
			if (data.modifyer.abilitySurplus < 0)
			{
				InfluenceText.text = $"{data.modifyer.abilitySurplus}";
			}
		}
	}
}
