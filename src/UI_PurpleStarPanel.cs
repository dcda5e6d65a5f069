/*
 * Shows the school's purple star count on a label and animates it toward each new value, using the
 * counter helper `numberEffect`. Enabling the panel subscribes it to purple star changes and
 * archive loads and draws the count at once. Disabling it removes both subscriptions. Clicking the
 * button clears the UI stack and opens the data panel on a named tab.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using Zennerix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_PurpleStarPanel : MonoBehaviour, I_Tipsable
{
    public TextMeshProUGUI Money;
    public Button MoneyButton;
    public ChangeNumberByTime numberEffect;

    public Transform MoneyFlyPoint;
    
    private void Awake()
    {
        if (MoneyButton != null)
        {
            MoneyButton.onClick.AddListener(() =>
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
                UI_Main.Instance.dataPanel.TabControl.SelectTab("建设");
            });
        }

        // No onReach handler is added here, so reaching a target has no extra effect.
        numberEffect.key = gameObject;
    }

    private void OnEnable()
    {
        // Handlers added here are removed in OnDisable, so handlers do not pile up across enable
        // cycles.
        Module<SchoolModule>.Instance.OnPurpleStarChangeAlways += RefreshGradually;
        GameLoadingManager.Instance.OnArchiveLoaded += OnArchiveLoaded;
        Refresh();
    }

    private void OnDisable()
    {
        Module<SchoolModule>.Instance.OnPurpleStarChangeAlways -= RefreshGradually;
        GameLoadingManager.Instance.OnArchiveLoaded -= OnArchiveLoaded;
    }

    private void OnArchiveLoaded()
    {
        // An exception from Refresh is logged here. It never reaches the code that raises
        // OnArchiveLoaded.
        try
        {
            Refresh();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void Refresh()
    {
        Money.text = Module<SchoolModule>.Instance.purpleStar.ToString();
        // The callback shows the counter's current value as a plain integer, with no short format
        // and no colour change.
        numberEffect.InitInt(Module<SchoolModule>.Instance.purpleStar, (money =>
        {
            Money.text = money.ToString();
        }));
    }

    /// <summary>
    /// Both parameters are ignored. The target is read from the module each time, so it always
    /// matches the stored count.
    /// </summary>
    private void RefreshGradually(int old, int cur)
    {
        numberEffect.SetTarget(Module<SchoolModule>.Instance.purpleStar);
    }

    GameObject I_Tipsable.GetTipsData()
    {
        UIPurpleStarTips asset = ObjectTable.GetUIDataInstanceComponment<UIPurpleStarTips>("");;
        // If the tips object has a tween, it plays forward again before the object is returned.
        if (asset.TryGetComponent<UnityExtensions.Tween.TweenPlayer>(out var tweenPlayer))
        {
            tweenPlayer.SetForwardDirectionAndEnabled();
        }

        asset.RefreshData();
        return asset.gameObject;
    }
}
