/*
 * Combines several conditions with Or, AND or NOT into one isTrue flag and a message built from
 * the condition texts. Start starts each condition, subscribes CheckCondition to its change event
 * and evaluates once; End stops and unsubscribes them.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

public class CommonConditionnGroup
{
	public ConditionCheckType ConditionCheckType;
	public ICommonCondition[] conditions;

	[HideInInspector]
	public bool isTrue;

	[HideInInspector]
	public string message;

	[HideInInspector]
	public Action<bool, string> OnValueChange;

	public virtual void Start()
	{
		foreach (ICommonCondition commonCondition in conditions)
		{
			if (commonCondition != null)
			{
				commonCondition.OnStart();
				commonCondition.OnValueChanged += CheckCondition;
			}
			else
			{
				Debug.LogError("空条件");
			}
		}

		CheckCondition();
	}

	public virtual void End()
	{
		foreach (ICommonCondition commonCondition in conditions)
		{
			if (commonCondition != null)
			{
				commonCondition.OnEnd();
				commonCondition.OnValueChanged -= CheckCondition;
			}
		}
	}

	/// <summary>
	/// Evaluation stops at the deciding condition, so messages come only from conditions visited up
	/// to it. With NOT and conditions false, true, the second one sets isTrue false and stops the
	/// loop. An enum value outside the three arms throws from the switch expression.
	/// </summary>
	public virtual void CheckCondition()
	{
		using var scope = StringUtility.TakeStringBuilderScope();
		var IsTrueOld = isTrue;
		isTrue = ConditionCheckType switch
		{
			ConditionCheckType.Or => false,
			ConditionCheckType.AND => true,
			ConditionCheckType.NOT => true,
		};

		foreach (ICommonCondition commonCondition in conditions)
		{
			if (commonCondition != null)
			{
				var temp = commonCondition.IsTrue;

				if (commonCondition is ICommonConditionMessage conditionMessage && conditionMessage.TryGetMessage(out var conditionMessage1))
				{
					scope.Sb.AppendLine(conditionMessage1);
				}

				var decided = false;
				switch (ConditionCheckType)
				{
					case ConditionCheckType.Or:
					{
						if (temp)
						{
							isTrue = true;
							decided = true;
						}

						break;
					}
					case ConditionCheckType.AND:
					{
						if (!temp)
						{
							isTrue = false;
							decided = true;
						}

						break;
					}
					case ConditionCheckType.NOT:
					{
						if (temp)
						{
							isTrue = false;
							decided = true;
						}

						break;
					}
				}

				if (decided)
				{
					break;
				}
			}
		}

		message = scope.ToStringAndDispose();

		// Listeners hear only when isTrue flips; a changed message alone is not reported.
		if (IsTrueOld != isTrue)
		{
			OnValueChange?.Invoke(isTrue, message);
		}
	}
}
