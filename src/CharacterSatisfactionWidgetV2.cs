/*
 * Shows a student's or staff member's satisfaction as an icon, a slider, a tip text and a target
 * marker, with up or down arrows and one block per active modifier. SetData changes the character
 * and moves the OnSatisfactionChanged subscription to it, so the display redraws whenever
 * satisfaction changes. Refresh reads Satisfaction and SatisfactionSurplus from the character. It
 * fills the modifier list from a lazily created pool of SatisfactionModifyerBlockV2 blocks.
 */
using System.Linq;

using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using Helpers2;
using UnityEngine.EventSystems;
using FrameworkNs;
using ProjectSchoolNs.CourseNs;
using TMPro;

using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using FrameworkNs.UINs;

public class CharacterSatisfactionWidgetV2 : UIInfoWidget<Character>
{
    public string format = "0";


    public Image emoteIcon;


    public TipsBlock satisfactionTex;

  
    public SampleSlider satisfactionSlider;
    public RectTransform modifyerRoot;

    public GameObject setUp;
    public GameObject setDown;

    public GameObject Up01;
    public GameObject Up02;

    public GameObject Down01;
    public GameObject Down02;

    public Image Target;
    SimpleElementContainer<SatisfactionModifyerBlockV2> pool;

    public RectTransform poolRoot;


    void RecycleElement(SatisfactionModifyerBlockV2 element)
    {
        element.transform.SetParent(poolRoot);
        element.gameObject.SetActive(false);
    }

    /// <summary>
    /// Instances the block prefab through ObjectTable and keeps it hidden until Refresh takes it.
    /// SetParent keeps world position by default, which can change the local scale, so the scale is
    /// reset to one.
    /// </summary>
    SatisfactionModifyerBlockV2 CreateElement()
    {
        var element = Zennerix.ObjectTable.GetUIDataInstanceComponment<SatisfactionModifyerBlockV2>("SatisfactionModifyerBlockV2",UILayer.MiddleUI);
        element.transform.SetParent(transform);
        element.gameObject.SetActive(false);
        element.transform.localScale = UnityEngine.Vector3.one;

        return element;
    }

    public Color warning;
    public Color normal;

     

    public override void SetData(Character data)
    {
        var Job = data.Job;
        if(Job is Student || Job is Staff)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
        // Unsubscribes from the old character before base.SetData replaces it. If SetActive(true)
        // above has just enabled the object, OnEnable has already subscribed the old character,
        // and this call removes that handler too. OnEnable then subscribes the new character and
        // refreshes.
        OnDisable();
        base.SetData(data);
        Refresh();
        OnEnable();
    }

    void OnEnable()
    {
        if(data != null)
        {
            data.OnSatisfactionChanged += Refresh;
            Refresh();
        }
    }

    void OnDisable()
    {
        if(data != null)
        {
            data.OnSatisfactionChanged -= Refresh;
        }
    }

    void Refresh()
    {
        // A hidden widget skips the redraw; OnEnable refreshes it when it becomes visible again.
        if (!gameObject.activeInHierarchy) return;
        satisfactionSlider.value = data.Satisfaction;
        emoteIcon.sprite = ProjectSchoolNs.AssetNs.SpriteTable.GetSatisfactionIcon(data.Satisfaction);

        if (satisfactionTex)
        {
            satisfactionTex.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("当前满意度：") +
                TextTable.GetSatisfactionText(data.Satisfaction);
        }


        //in -100 -> 100
        float targetProgress = (data.SatisfactionSurplus + 100f) / 200;

        // Maps surplus from -100..100 to 0..1; for example, a surplus of 20 gives (20 + 100) / 200
        // = 0.6. Values outside that range are clamped.
        satisfactionSlider.TargetValue = Mathf.Clamp01(targetProgress);

        // The marker turns to the warning color only when the unclamped progress is 0 or less,
        // that is, when surplus is -100 or lower.
        if (targetProgress > 0)
        {
            Target.color = normal;
        }
        else
        {
            Target.color = warning;
        }

        // Overwrites the raw value set above with the same -100..100 to 0..1 mapping, so a
        // satisfaction of -50 gives 0.25.
        satisfactionSlider.value = (data.Satisfaction + 100f) / 200;

        if(pool == null)
        {
            pool = new(CreateElement);
        }

        using var initScope = pool.InitVisibleElementByScope();

        // Modifiers are listed from the highest raw value down. A block is shown only for a
        // modifier with positive duration, a known config, and a modified value that is not
        // approximately zero.
        foreach (var modifyer in data.satisfactionModifyer.OrderByDescending(t => t.Value.value))
        {
            if(modifyer.Value.duration > 0 && Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(modifyer.Key, out var modifyerCfg))
            {
                if (!Mathf.Approximately(modifyerCfg.GetmModifyValue(modifyer.Value.value), 0f))
                {
                    var block = initScope.TakeOne();
                    block.gameObject.SetActive(true);
                    block.SetData(modifyerCfg, modifyer.Value.value);
                    block.transform.SetParent(modifyerRoot);
                }
            }
        }

        // The arrow count follows the surplus size. For example, 31 shows setUp with Up01 and
        // Up02, 10 shows only setUp, and 0 hides both directions.
        if(data.SatisfactionSurplus > 0)
        {
            setUp.SetActive(true);
            setDown.SetActive(false);
            if(data.SatisfactionSurplus > 30)
            {
                Up01.SetActive(true);
                Up02.SetActive(true);
            }
            else
            {
                Up01.SetActive(false);
                Up02.SetActive(false);
            }
        }
        else if((data.SatisfactionSurplus < 0))
        {
            setUp.SetActive(false);
            setDown.SetActive(true);
            if(data.SatisfactionSurplus < -30)
            {
                Down01.SetActive(true);
                Down02.SetActive(true);
            }
            else
            {
                Down01.SetActive(false);
                Down02.SetActive(false);
            }
        }
        else
        {
            setUp.SetActive(false);
            setDown.SetActive(false);
        }

    }
}
