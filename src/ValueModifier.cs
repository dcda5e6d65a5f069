/*
 * A number built in layers. Result is max(0, (base + additions - difficulty) × efficiency) ×
 * deltaTime, or SoftPlus of the surplus when useSoftPlus is set. A modifier is filled through Init
 * or ResetAndInit and then the Append/Add methods. SetDeltaTime must also be called, or Result
 * logs an error and gives 0. When history is on, each setter records the term's value in a pooled
 * handler and returns it. The caller then calls AddHistory with a label, and outputHistory
 * collects those entries in a fixed order for display.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine;
using CydaLin;
using Debug = UnityEngine.Debug;


public class ValueModifier
{
    private float basevalue = 0;

    // 不要直接调整值
    private float addition = 0;

    // 负值难度词条
    private float difficulty = 0;

    public float Result
    {
        get
        {
            if (deltaTime < 0)
            {
                Debug.LogErrorFormat("ValueModifier的deltaTime未设置或者为负数({0})，计算无效", deltaTime);
                return 0;
            }

            // Example: base 20, addition 5, difficulty 10, efficiency 1.5 gives 22.5; with
            // deltaTime 0.5 the result is 11.25.
            return ResultWithoutDeltaTime * deltaTime;
        }
    }

    public float ResultWithoutDeltaTime
    {
        get
        {
            if (efficiency < 0)
            {
                Debug.LogWarningFormat("ValueModifier的efficiency为负数({0})，计算无效", efficiency);
                return 0;
            }

            // isValid lets callers force a zero result. Reset turns it back on.
            if (!isValid)
                return 0;

            if (useSoftPlus)
                return Kit.SoftPlus(abilitySurplus, 3) * efficiency;

            return Mathf.Max(0, abilitySurplus * efficiency);
        }
    }

    public float Ability
    {
        get { return basevalue + addition; }
    }

    public float Difficulty => difficulty;

    // 减少容量的盈余值
    // 考虑公式的变化性，不提供可修改值
    public float abilitySurplus
    {
        get { return basevalue + addition - difficulty; }
    }

    /// <summary>
    /// Starts at 1, and AppendEfficiencyTerm adds to it, so +0.2 and -0.5 give 0.7. A total below 0
    /// makes the result 0 with a warning.
    /// </summary>
    private float efficiency = 1;
    /// <summary>
    /// -1 means "not set". Init and Reset put it back to this value unless one is passed in.
    /// </summary>
    public float deltaTime = -1;
    
    public bool useSoftPlus; //表示是否使用softPlus
    
    public bool isValid = true; // 默认有效

    public ValueModifier(bool useHistory = false)
    {
        if (useHistory)
        {
            InitHistory();
        }
    }
    
    
    //用来回收
    ~ValueModifier()
    {
        // Gives the handlers back to the pool when the modifier is finalized. This only happens
        // for modifiers created with history.
        if (useHistory)
        {
            ObjectPool.Recycle(baseValueHistory);
            ObjectPool.Recycle(additionHistory);
            ObjectPool.Recycle(difficultyHistory);
            ObjectPool.Recycle(efficiencyHistory);
            ObjectPool.Recycle(zeroHistory);
        }
    }

    #region History

    /// <summary>
    /// Holds only the latest entry. Each AddHistory call replaces it, which suits the single base
    /// value.
    /// </summary>
    private class SingleValueModifierHistoryHandler : IValueModifierHistoryHandler, IPoolObject
	{
		public ValueModifierHistory ValueModifierHistory;
		public ModifyType ModifyType;
		public float Value;

		public void AddHistory(string text, string icon)
		{
			ValueModifierHistory = new ValueModifierHistory(ModifyType, text, Value, icon);
		}

		void IPoolObject.OnTake()
		{
			Value = 0;
		}

		void IPoolObject.OnRecycle()
		{
		}

		public void Reset()
		{
			Value = 0;
		}
	}

	/// <summary>
	/// Keeps every entry in order, because additions, difficulties and efficiencies can each have
	/// many terms.
	/// </summary>
	private class ValueModifierHistoryHandler : IValueModifierHistoryHandler, IPoolObject
	{
		public List<ValueModifierHistory> History = new List<ValueModifierHistory>();
		public ModifyType ModifyType;
		public float Value;

		public void AddHistory(string text, string icon)
		{
			History.Add(new ValueModifierHistory(ModifyType, text, Value, icon));
		}

		public void Reset()
		{
			History.Clear();
			Value = 0;
		}

		void IPoolObject.OnTake()
		{
			Reset();
		}

		void IPoolObject.OnRecycle()
		{
		}
	}

	public void InitHistory()
	{
		useHistory = true;
		// Every history field is filled here. outputHistory relies on that and does not check them
		// for null.
		baseValueHistory = ObjectPool.TakeOne<SingleValueModifierHistoryHandler>();
		baseValueHistory.ModifyType = ModifyType.Base;
		additionHistory = ObjectPool.TakeOne<ValueModifierHistoryHandler>();
		additionHistory.ModifyType = ModifyType.Add;
		difficultyHistory = ObjectPool.TakeOne<ValueModifierHistoryHandler>();
		difficultyHistory.ModifyType = ModifyType.Subtract;
		efficiencyHistory = ObjectPool.TakeOne<ValueModifierHistoryHandler>();
		efficiencyHistory.ModifyType = ModifyType.Percent;
		zeroHistory = ObjectPool.TakeOne<ValueModifierHistoryHandler>();
		zeroHistory.ModifyType = ModifyType.force0;
	}

	private bool useHistory = false;
	private SingleValueModifierHistoryHandler baseValueHistory;
	private ValueModifierHistoryHandler additionHistory;
	private ValueModifierHistoryHandler difficultyHistory;
	private ValueModifierHistoryHandler efficiencyHistory;
	private ValueModifierHistoryHandler zeroHistory;
	#endregion

    #region Set Values

    /// <summary>
    /// Returns null when history is off, so callers chain AddHistory with ?. as shown in
    /// GameMathTools.
    /// </summary>
    public IValueModifierHistoryHandler Init(float basevalue, float deltaTime = -1)
    {
        this.basevalue = basevalue;
        this.deltaTime = deltaTime;

        if (baseValueHistory != null)
        {
            baseValueHistory.Value = this.basevalue;
        }

        return baseValueHistory;
    }

    public IValueModifierHistoryHandler ResetAndInit(float basevalue, float deltaTime = -1)
    {
        Reset();
        return Init(basevalue, deltaTime);
    }

    /// <summary>
    /// Leaves basevalue and useSoftPlus unchanged, so ResetAndInit is needed to set a new base.
    /// </summary>
    public void Reset()
    {
        addition = 0;
        difficulty = 0;
        efficiency = 1;
        deltaTime = -1;
        isValid = true;

        if (useHistory)
        {
            baseValueHistory.Reset();
            additionHistory.Reset();
            difficultyHistory.Reset();
            efficiencyHistory.Reset();
            zeroHistory.Reset();
        }
    }

    public IValueModifierHistoryHandler AppendAdditionTerm(float value)
    {
        this.addition += value;

        if (additionHistory != null)
        {
            additionHistory.Value = value;
        }

        return additionHistory;
    }

    public IValueModifierHistoryHandler AddDifficulty(float value)
    {
        this.difficulty += value;

        if (difficultyHistory != null)
        {
            // Stored negated, so a difficulty of 5 is shown as -5 in the history.
            difficultyHistory.Value = -value;
        }

        return difficultyHistory;
    }

    public IValueModifierHistoryHandler AppendEfficiencyTerm(float value)
    {
        this.efficiency += value;

        if (efficiencyHistory != null)
        {
            efficiencyHistory.Value = value;
        }

        return efficiencyHistory;
    }

    public void Add0Term(string source, string icon = "")
    {
        // Records a source that forces the value to zero. It changes no number here, since the
        // zero comes from isValid or the caller.
        zeroHistory?.AddHistory(source, icon);
    }

    public void SetDeltaTime(float value)
    {
        this.deltaTime = value;
    }

    #endregion

    #region Output History

    public string ShowDebugInfo()
    {
	    //用内置的soft函数生成
	    string outputinfo = "";
	    // Uses two decimals when either base or addition is under 10; otherwise those two are
	    // shown as whole numbers.
	    if (basevalue < 10 || addition < 10)
	    {
		    outputinfo = string.Format("softplus({0:F2} + {1:F2} - {2:F2}) * {3:F2} = {5:F2} (dt = {4:F2})",
			    basevalue, addition, difficulty, efficiency,
			    deltaTime, ResultWithoutDeltaTime);
	    }
	    else
	    {
		    outputinfo = string.Format("softplus({0:F0} + {1:F0} - {2:F2}) * {3:F2} = {5:F2} (dt = {4:F2})",
			    basevalue, addition, difficulty, efficiency,
			    deltaTime, ResultWithoutDeltaTime);
	    }
	    return outputinfo;
    }

    // showAbilitySurplus表示是否显示能力盈余
    public void outputHistory(List<ValueModifierHistory> historyList, bool showFinalValue = true,bool showAbilitySurplus = true)
    {
	    if (!useHistory)
	    {
		    return;
	    }

	    historyList.Add(baseValueHistory.ValueModifierHistory);

	    historyList.AddRange(additionHistory.History);
	    historyList.AddRange(difficultyHistory.History);

	    if (showAbilitySurplus)
	    {
		    historyList.Add(new ValueModifierHistory(ModifyType.abilitySurplus,
			    Framework.I18nMgr.GetText("能力盈余"), abilitySurplus, ""));
	    }

	    foreach (var item in efficiencyHistory.History)
	    {
		    historyList.Add(item);
	    }

	    historyList.AddRange(zeroHistory.History);

	    if (showFinalValue)
	    {
		    historyList.Add(new ValueModifierHistory(ModifyType.finalValue,
			    Framework.I18nMgr.GetText("最终效率"), Result, ""));
	    }
    }

    /// <summary>
    /// A shorter list of base, additions and efficiencies, leaving out difficulty, surplus and the
    /// final value.
    /// </summary>
    public void OutputHistoryInfluence(List<ValueModifierHistory> historyList)
    {
	    if (!useHistory)
		    return;

	    historyList.Add(baseValueHistory.ValueModifierHistory);

	    foreach (var item in additionHistory.History)
	    {
		    historyList.Add(item);
	    }

	    foreach (var item in efficiencyHistory.History)
	    {
		    historyList.Add(item);
	    }
    }

    #endregion
}
