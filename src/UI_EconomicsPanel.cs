/*
 * Shows the school's money on a label and animates it toward each new value, using the counter
 * helper `numberEffect`. Enabling the panel subscribes it to currency changes and archive loads
 * and draws the current value at once. Each currency change starts the money-count sound and sets
 * the counter's target. When the counter reaches the target, the sound parameter is reset.
 * Disabling the panel removes both subscriptions. Clicking the button clears the UI stack and
 * opens the data panel on a named tab.
 */
using System;
using FrameworkNs;
using FMODUnity;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using Zennerix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_EconomicsPanel : MonoBehaviour, I_Tipsable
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
                UI_Main.Instance.dataPanel.TabControl.SelectTab("财务");
            });
        }

        // The counter keeps the callback registered in Refresh and calls onReach when it arrives
        // at its target. Refresh and RefreshGradually both need it set up here first.
        numberEffect.key = gameObject;
        numberEffect.onReach += OnNumberChanged;
    }

    private void OnNumberChanged()
    {
        // RefreshGradually sets MoneyState to 1 while the count runs. Putting it back to 0 here
        // ends that sound state.
        RuntimeManager.StudioSystem.setParameterByName("MoneyState", 0);
    }


    private void OnEnable()
    {
        // Each subscription made here is removed in OnDisable. Without that pairing, every enable
        // cycle would add one more handler.
        Module<SchoolModule>.Instance.OnCurrencyChange += RefreshGradually;
        GameLoadingManager.Instance.OnArchiveLoaded += OnArchiveLoaded;
        Refresh();
    }

    private void OnDisable()
    {
        Module<SchoolModule>.Instance.OnCurrencyChange -= RefreshGradually;
        GameLoadingManager.Instance.OnArchiveLoaded -= OnArchiveLoaded;
    }

    private void OnArchiveLoaded()
    {
        // Any exception from Refresh is logged here. It never reaches the code that raises
        // OnArchiveLoaded, so later handlers on that event still run.
        try
        {
            Refresh();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void OpenPauseUI()
    {
        UI_Main.Instance.PopAllStates();

        PauseUIPanel panel = ObjectTable.GetUIDataInstanceComponment<PauseUIPanel>("Pause");
        UI_Main.Instance.PushState(panel);
    }

    private void Refresh()
    {
        // In infinity mode the symbol is shown and InitInt is never called. The counter is then
        // not reset to the real balance.
        if (Module<GameModeModule>.Instance.IsInfinityMoney)
        {
            Money.text = $"<size=32>∞</size>";
            return;
        }

        Money.text = Module<SchoolModule>.Instance.moneyText;
        numberEffect.InitInt(Module<SchoolModule>.Instance.money, (money =>
        {
            // Zero and negative amounts both use the bad colour. For example, 0 is shown in the
            // bad colour and 1 in the money colour.
            Money.color = money > 0
                ? ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor
                : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            Money.text = TextTable.GetShortMoneyText(money);
        }));
    }

    private void RefreshGradually()
    {
        // No sound plays while an archive is being processed, but the target is still updated.
        if (!Singleton<GameLoadingManager>.Instance.IsProcessArchive)
        {
            RuntimeManager.StudioSystem.setParameterByName("MoneyState", 1f);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/MoneyCountLOOP");
        }

        numberEffect.SetTarget(Module<SchoolModule>.Instance.money);
    }

    GameObject I_Tipsable.GetTipsData()
    {
        UIFinancialTips asset = ObjectTable.GetUIDataInstanceComponment<UIFinancialTips>("");
        // If the tips object has a tween, it is set to play forward again before the tips are
        // returned.
        if (asset.TryGetComponent<UnityExtensions.Tween.TweenPlayer>(out var tweenPlayer))
        {
            tweenPlayer.SetForwardDirectionAndEnabled();
        }

        asset.RefreshData();
        return asset.gameObject;
    }
}
