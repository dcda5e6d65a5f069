/*
 * Binds one editable row of an enemy-school list to a ClubEnemySchoolProxy, writing every widget
 * edit straight into the proxy. SetData must run before any edit arrives, because the handlers
 * hooked up in Awake write to the proxy it stores. Only power and spot edits invoke the callback
 * passed to SetData, which the owning panel uses to recompute ranks and re-sort rows. Name and
 * icon edits only update the proxy.
 */
using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubEnemySchoolElementUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text rankTxt;

        [SerializeField] private TextureSelectorWidget spriteSelectorWidget;
        [SerializeField] private TMP_InputField schoolName;
        [SerializeField] private IntInputFieldWidget powerWidget;
        [SerializeField] private DropdownWidget spotWidget;
        /// <summary>
        /// Callback from the owning panel, stored by SetData. It is null until then, so the
        /// handlers use a null-conditional call.
        /// </summary>
        private Action<ClubEnemySchoolElementUI> valueChanged;
        [NonSerialized] public ClubEnemySchoolProxy ClubEnemySchoolProxy;

        private void Awake()
        {
            spriteSelectorWidget.OnValueChanged += OnSpriteChanged;
            schoolName.onValueChanged.AddListener(OnSchoolNameChanged);
            powerWidget.OnValueChanged += OnPowerChanged;
            spotWidget.OnValueChanged += OnSpotChanged;
        }

        private void OnSpotChanged(DropdownWidget arg1, int arg2)
        {
            ClubEnemySchoolProxy.Spot = arg2;
            valueChanged?.Invoke(this);
        }

        private void OnPowerChanged(IntInputFieldWidget arg1, int arg2)
        {
            ClubEnemySchoolProxy.Power = arg2;
            valueChanged?.Invoke(this);
        }

        private void OnSchoolNameChanged(string arg0)
        {
            // Stores the typed text as a raw value, so any earlier localized name on the proxy is
            // replaced by this literal string.
            ClubEnemySchoolProxy.Name = I18nText.NewRawValue(arg0);
        }

        private void OnSpriteChanged(TextureSelectorWidget arg1, string arg2)
        {
            ClubEnemySchoolProxy.IconPath = arg2;
        }

        public void SetData(ClubEnemySchoolProxy clubEnemySchoolProxy, Action<ClubEnemySchoolElementUI> resetRank)
        {
            this.ClubEnemySchoolProxy = clubEnemySchoolProxy;
            valueChanged = resetRank;
            // Shows the rank that the panel has already computed. The row never derives the rank
            // itself and only refreshes it through UpdateRank.
            rankTxt.text = clubEnemySchoolProxy.Rank.ToString();
            spriteSelectorWidget.SetData(clubEnemySchoolProxy.IconPath, false);
            schoolName.text = clubEnemySchoolProxy.Name.Value;
            // Power is limited to the range 0 to 999999 by the widget.
            powerWidget.SetData(clubEnemySchoolProxy.Power, 0, 999999);
            // Dropdown options are built from the configured match spots, and each option's value
            // is its position in that list. So Spot holds an index into matchSpots: with three
            // spots the values are 0, 1 and 2.
            spotWidget.SetDataByValue(clubEnemySchoolProxy.Spot, FrameworkNs.Framework.ConfigMgr.GetConfig<ProjectSchoolNs.ClubNs.ClubModuleConfig>().matchSpots.Select((t, index) => new ElementOptionData<int>(index, t.nameI18n.GetText(), t.icon)).ToList());
        }

        /// <summary>
        /// The panel calls this after re-sorting, because a power change in one row can shift the
        /// rank of every other row.
        /// </summary>
        public void UpdateRank()
        {
            rankTxt.text = ClubEnemySchoolProxy.Rank.ToString();
        }
    }
}
