/*
 * Renders one facility-opening condition as a row: icon, state markers, a count or range, a
 * progress bar, a colored count and a message. SetData redraws everything from the condition and
 * remembers whether it was complete, so the completion tween plays only when a condition turns
 * complete. Clicks are forwarded to whichever condition is bound at click time, and a tooltip is
 * offered only while the condition is unmet or flagged.
 */
using ProjectSchoolNs.WorldNs.FacilityNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class FurnitureRequirementBlock : MonoBehaviour, I_Tipsable
{
	public Toggle Checkmark;
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Image progress;

	[SerializeField]
	private GameObject progressGo;

	[SerializeField]
	private TextMeshProUGUI message;

	[SerializeField]
	private TextMeshProUGUI RequirementCount;

	[SerializeField]
	private Button button;

	[SerializeField]
	private Image warningIcon;

	[SerializeField]
	private Image redIcon;

	[SerializeField]
	private TweenPlayer tween;

	[SerializeField]
	private HighlightUIElement highlight;

	private FacilityOpenConditions data;

	/// <summary>
	/// Kept across SetData calls on the same block and starts false.
	/// </summary>
	private bool oldIsComplete;

    public FacilityOpenConditions Data => data;

    public GameObject GetTipsData() {
		// A met condition that is not flagged gets no tooltip.
		if (data.IsTrue && !data.IsNotGood) return null;
		return TipsUtility.GetTextTips(data.TryGetTips(out var tips) ? tips : null);
	}

	private void Awake()
	{
		// Clearing first leaves exactly one listener; the lambda reads data when clicked, so a
		// later SetData changes the target.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() => {
			data?.OnUIClick();
		});
	}

	private void OnDestroy() {
		data = null;
	}
	public void SetData(FacilityOpenConditions data)
	{
		this.data = data;
		var requirements = data.GetProgress();
		if (data.TryGetIcon(out var spr))
		{
			this.icon.sprite = spr;
		}
		else
		{
			this.icon.sprite = null;
		}
		
		// A state outside these three cases leaves the checkmark and icons as they were.
		switch (data.StateType)
		{
			case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditions.ConditionStateType.Normal:
				Checkmark.isOn = true;
				warningIcon.gameObject.SetActive(false);
				redIcon.gameObject.SetActive(false);
				break;
			case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditions.ConditionStateType.Warrning:
				Checkmark.isOn = false;
				warningIcon.gameObject.SetActive(true);
				redIcon.gameObject.SetActive(false);

				break;
			case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditions.ConditionStateType.Error:
				Checkmark.isOn = false;
				warningIcon.gameObject.SetActive(false);
				redIcon.gameObject.SetActive(true);
				break;
		}

		
		bool ConditionIsComplete = !data.IsNotGood && data.IsTrue;

		// With a range, progress 3 and range (2,5) shows "3/" then "(2~5)" on a new line; if the
		// upper bound does not exceed the lower, it falls back to "3/y".
		if (data is IConditionTargetValueRange range)
		{
			var r = range.GetRange();
			if (r.y > r.x)
			{
				RequirementCount.text = requirements.x + "/\n" + "(" + r.x + "~" + r.y + ")";
			}
			else
			{
				RequirementCount.text = requirements.x + "/" + requirements.y;
			}
		}
		else
		{
			RequirementCount.text = requirements.x + "/" + requirements.y;
		}
		progress.fillAmount = Mathf.Clamp01(data.GetProgressValue());
		// An unmet or flagged condition shows the progress object; otherwise it is left as it was.
		if (data.IsNotGood || !data.IsTrue)
		{
			progressGo.gameObject.SetActive(true);
		}
		else if (ConditionIsComplete != oldIsComplete && ConditionIsComplete)
		{
			// Plays only on the change from incomplete to complete, which also covers the first
			// SetData of an already complete condition.
			tween.SetForwardDirectionAndEnabled();
		}

		this.oldIsComplete = ConditionIsComplete;
		

		switch (data.StateType)
		{
			case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditions.ConditionStateType.Normal:
				RequirementCount.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
				break;
			case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditions.ConditionStateType.Warrning:
				RequirementCount.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
				break;
			case ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditions.ConditionStateType.Error:
				RequirementCount.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
				break;
		}

		message.text = CommonConditionUtil.GetMessage(data);
	}

	public void Highlight()
	{
		highlight.HighLight(this);
	}
}
