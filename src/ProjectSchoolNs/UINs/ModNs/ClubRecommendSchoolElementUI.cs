/*
 * Binds one row of a recommended-school table, one per level, to a ClubRecommendSchoolProxy. Name,
 * points needed and both icon paths write straight into the proxy. Rewards are edited through
 * whichever reward widget the row has, as a single selectable value or as a list with one entry
 * per currency type. Both reward widgets are optional, so every use is guarded by a Unity null
 * check.
 */
using ProjectSchoolNs.AssetNs;
using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using TMPro;
using UnityEngine;
using ProjectSchoolNs.SchoolNs;
using System.Linq;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubRecommendSchoolElementUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text levelTxt;
        [SerializeField] private TMP_InputField nameTxt;
        [SerializeField] private IntInputFieldWidget pointWidget;
        [SerializeField] private ValueSelectWidget rewardWidget;
        [SerializeField] private ListWidget rewardsWidget;
        [SerializeField] private TextureSelectorWidget iconWidget;
        [SerializeField] private TextureSelectorWidget smallWidget;
        private int level;
        private ClubRecommendSchoolProxy clubRecommendSchoolProxy;

        private void Awake()
        {
            // Typed text replaces the localized name with a raw literal value.
            nameTxt.onValueChanged.AddListener(arg =>
            {
                this.clubRecommendSchoolProxy.NameI18n = I18nText.NewRawValue(arg);
            });
            
            pointWidget.OnValueChanged += (_, v) =>
            {
                this.clubRecommendSchoolProxy.PointNeeded = v;
            };
            
            iconWidget.OnValueChanged += (_, arg) =>
            {
                clubRecommendSchoolProxy.IconPath = arg;
            };
            smallWidget.OnValueChanged += (_, arg) =>
            {
                clubRecommendSchoolProxy.SmallIconPath = arg;
            };
            
            if(rewardWidget)
            {
                // Null or empty reward arrays count as empty. Otherwise each currency is shown as
                // its type text and amount, with entries separated by carriage returns, for
                // example two lines for two currencies.
                rewardWidget.SetDisplayMethod<Currency[]>(d => d == null || d.Length <= 0, d =>
                {
                    return (string.Join('\r', d.Select(t => TextTable.CurrencyTypeText(t.Type) + " " + t.Amount)), null);
                });
                rewardWidget.OnClickSelect += widget =>
                {
                };
                rewardWidget.OnValueChanged += widget =>
                {
                    this.clubRecommendSchoolProxy.Rewards = widget.GetCurrentSelectValue<Currency[]>();
                };
            }

            if (rewardsWidget)
            {
                // Adding is allowed only while there are fewer entries than currency types, which
                // fits the add menu offering only types not already in the list.
                rewardsWidget.SetCanAdd<Currency>(data => data.Count < System.Enum.GetValues(typeof(CurrencyType)).Length);
                rewardsWidget.OnValueChanged += widget =>
                {
                    this.clubRecommendSchoolProxy.Rewards = widget.GetDatas<Currency>().ToArray();
                };
            }
        }
        public void SetData(int level, ClubRecommendSchoolProxy clubRecommendSchoolProxy)
        {
            this.level = level;
            this.clubRecommendSchoolProxy = clubRecommendSchoolProxy;
            levelTxt.text = level.ToString();
            // Setting the text without notifying keeps the listener from replacing the stored
            // localized name with a raw value just from being displayed.
            nameTxt.SetTextWithoutNotify(clubRecommendSchoolProxy.NameI18n.Value);
            // Points needed are limited to 0 to 1000.
            pointWidget.SetData(clubRecommendSchoolProxy.PointNeeded, 0, 1000);
            if(rewardWidget)
                rewardWidget.SetData(clubRecommendSchoolProxy.Rewards);
            if(rewardsWidget)
                rewardsWidget.SetData<CurrencyElementUI, Currency>(clubRecommendSchoolProxy.Rewards, (data, add) =>
                {
                    // The add menu lists only currency types that are not already present, and a
                    // chosen type is added with amount 0.
                    CommonUIMenu.NewMenu("",
                        (from CurrencyType t in (CurrencyType[])System.Enum.GetValues(typeof(CurrencyType)) where data.All(d => d.Type != t) select new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetCurrenyTypeIcon(t), TextTable.CurrencyTypeText(t), () => add.Invoke(new Currency()
                        {
                            Type = t,
                            Amount = 0,
                        })) ).ToArray());
                }, (ui, data) =>
                {
                    // Each element writes its edited currency back into the list's data slot, and
                    // the list widget builds the proxy's Rewards array from those slots.
                    ui.SetCallback(c => data.Value = c);
                    ui.SetData(data.Value);
                });

            iconWidget.SetData(clubRecommendSchoolProxy.IconPath, false);
            smallWidget.SetData(clubRecommendSchoolProxy.SmallIconPath, false);
        }
    }
}
