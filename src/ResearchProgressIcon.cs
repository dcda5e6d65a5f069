/*
 * Shows the technology currently being researched as an icon with a progress slider, or an empty
 * look when no research is running. It registers for research state and progress events in Awake
 * and unregisters in OnDestroy, so it keeps listening while disabled, and OnEnable pulls the
 * current state directly so the view is right when shown. State changes rebuild the whole view
 * through UpdateResearchState, while progress events only move the slider. For hover tips it
 * builds a tip object on request in GetTipsData and destroys it when that object is handed back.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class ResearchProgressIcon : MonoBehaviour, I_Tipsable, IEventListener
{
    public bool Tipsable
    {
        get { return true; }
    }

    public Image ResearchIcon;

    public TweenPlayer defaultTween;
    public TweenPlayer ResearchTween;
    public Slider ResearchProgress;

    private void Awake()
    {
        EventHelper.Register<TechnologyLogicEvent, ResearchStateChangedEA>(this, TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
        EventHelper.Register<TechnologyLogicEvent, ResearchProgressChangedEA>(this, TechnologyLogicEvent.OnResearchProgressChanged, OnResearchProgressChanged);
    }
    private void OnDestroy()
    {
        EventHelper.Unregister<TechnologyLogicEvent, ResearchStateChangedEA>(this, TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
        EventHelper.Unregister<TechnologyLogicEvent, ResearchProgressChangedEA>(this, TechnologyLogicEvent.OnResearchProgressChanged, OnResearchProgressChanged);
    }
    private void OnEnable()
    {
        UpdateResearchState();
    }

    private void OnResearchStateChanged(ResearchStateChangedEA args)
    {
        UpdateResearchState();
    }
    private void OnResearchProgressChanged(ResearchProgressChangedEA args)
    {
        // Progress events can name any technology; only those whose id matches the current
        // research move the slider.
        if (args.Id == Module<TechnologyModule>.Instance.CurrentResearchId)
        {
            UpdateResearchProgress(args.Progress);
        }
    }

    private void UpdateResearch(IReadOnlyTechnologyItemInfo technologyItemInfo)
    {
        ResearchIcon.sprite = TechnologyModule.GetIcon(technologyItemInfo.Data);

        // The two tweens run in opposite directions: the research look plays forward and the
        // default look plays back. ShowEmptyResearch reverses both.
        ResearchTween.SetForwardDirectionAndEnabled();

        ResearchProgress.gameObject.SetActive(true);
        defaultTween.SetBackDirectionAndEnabled();
    }
    private void ShowEmptyResearch()
    {
        ResearchTween.SetBackDirectionAndEnabled();
        defaultTween.SetForwardDirectionAndEnabled();

        // The slider is zeroed before it is hidden, so the hidden slider keeps no leftover fill.
        UpdateResearchProgress(0);
        ResearchProgress.gameObject.SetActive(false);
    }
    private void UpdateResearchProgress(float progress)
    {
        ResearchProgress.value = progress;
    }

    private void UpdateResearchState()
    {
        if (Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out var itemInfo))
        {
            UpdateResearch(itemInfo);
            UpdateResearchProgress(itemInfo.Progress);
        }
        else
        {
            ShowEmptyResearch();
        }
    }

    public GameObject GetTipsData()
    {
        if(Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out var itemInfo))
        {
            // With research running, the tip is a technology block instantiated for the current
            // item. Otherwise a plain text tip made of two localized lines is returned.
            var tipsBlock = Zennerix.ObjectTable.GetUIDataInstanceComponment<TechBlockTips>("TechBlockTips", UILayer.MiddleUI);
            tipsBlock.SetData(itemInfo.Data);

            return tipsBlock.gameObject;
        }

        return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("研究") + "\n<color=#A8661C>" + Framework.I18nMgr.GetText("当前未开始研究") + "</color>");
    }

    public void DestoryTipsData(GameObject destoryObject)
    {
        // Destroys whichever object GetTipsData returned, whether a block or a text tip.
        Helpers.DestroySelf(destoryObject);
    }
}
