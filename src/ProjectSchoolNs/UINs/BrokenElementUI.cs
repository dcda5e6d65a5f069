/*
 * Shows one broken item in a vertical list and lets the player repair it. BrokenElement holds
 * either a furniture instance or an organization, chosen by its Type, and derives the name, icon,
 * type label and repair cost from whichever one applies. BrokenElementUI reads these values in
 * RefreshUI. It keeps the repair button enabled only while the school's money covers the cost, and
 * it rechecks this on every money change while the widget is enabled. Clicking repair calls the
 * element's OnRepair callback, which the code that built the element supplies, and then shows a
 * tip naming the element. BrokenView is the list that hosts these widgets.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class BrokenElementUI : DataUIWidgetBase<BrokenElement>
    {
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text nameTxt;
        [SerializeField] private TMP_Text typeTxt;
        [SerializeField] private TMP_Text moneyTxt;
        [SerializeField] private Button repairBtn;

        private void Awake()
        {
            // The listener is added once in Awake rather than in OnEnable, so re-enabling the
            // widget never stacks duplicate click handlers.
            repairBtn.onClick.AddListener(OnClickRepair);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The subscription lasts only from OnEnable to OnDisable, so a hidden widget does not
            // react to money changes; the unsubscribe in OnDisable must stay paired with this
            // line.
            FrameworkNs.Module<SchoolModule>.Instance.onMoneyChange += OnMoneyChanged;
        }

        protected override void OnDisable()
        {
            FrameworkNs.Module<SchoolModule>.Instance.onMoneyChange -= OnMoneyChanged;
            base.OnDisable();
        }

        private void OnClickRepair()
        {
            // The actual repair work is whatever OnRepair does; this widget only triggers it and
            // then reports the result by name.
            GenericData.Repair();
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("{0}已修复", "{0}已修复", Data.Name));
        }

        private void OnMoneyChanged(int count, MoneyUseType type)
        {
            // The event arguments are ignored, and the current balance is read again so the check
            // matches the one in RefreshUI.
            var haveMoney = FrameworkNs.Module<SchoolModule>.Instance.money;
            var needMoney = GenericData.NeedMoney;
            repairBtn.interactable = haveMoney >= needMoney;
            return;
        }

        protected override void RefreshUI(BrokenElement data)
        {
            var haveMoney = FrameworkNs.Module<SchoolModule>.Instance.money;
            var needMoney = data.NeedMoney;
            repairBtn.interactable = haveMoney >= needMoney;
            icon.sprite = data.Icon;
            nameTxt.text = data.Name;
            typeTxt.text = data.TypeName;
            // A cost of zero or less, as for a Hole, shows "-" instead of a price; for example,
            // needMoney 0 gives "-", and the button then stays enabled whenever money is at least
            // 0.
            moneyTxt.text = needMoney>0?TextTable.GetMoneyText(needMoney):"-";
        }
    }

    public class BrokenView : VerticalView<BrokenElement, BrokenElementUI>
    {
    }

    public class BrokenElement
    {
        // 基础数据，是否是设施或者家具，
        public BrokenTargetType Type;

        public FurnitureInstance FurnitureInstance;
        public Organization Organization;

        // 修复完成事件
        public Action<BrokenElement> OnRepair;

        /// <summary>
        /// Furniture and Hole both take their name from the furniture instance, and Facility takes
        /// it from the organization; a missing reference or an unknown type yields null instead of
        /// throwing.
        /// </summary>
        public string Name => Type switch
        {
            BrokenTargetType.Furniture => FurnitureInstance != null && FurnitureInstance.furniture != null
                ? FurnitureInstance.furniture.GetFurnitureName()
                : null,
            BrokenTargetType.Facility => Organization != null ? Organization.GetName() : null,
            BrokenTargetType.Hole => FurnitureInstance != null && FurnitureInstance.furniture != null
                ? FurnitureInstance.furniture.GetFurnitureName()
                : null,
            _ => null
        };

        public string TypeName => Type switch
        {
            BrokenTargetType.Furniture => Framework.I18nMgr.GetText("家具"),
            BrokenTargetType.Facility => Framework.I18nMgr.GetText("设施"),
            BrokenTargetType.Hole => Framework.I18nMgr.GetText("墙体损坏"),
            _ => null
        };

        public Sprite Icon => Type switch
        {
            BrokenTargetType.Furniture => FurnitureInstance != null && FurnitureInstance.furniture != null
                ? FurnitureInstance.furniture.icon
                : null,
            BrokenTargetType.Facility => Organization != null ? Organization.GetIcon() : null,
            BrokenTargetType.Hole => FurnitureInstance != null && FurnitureInstance.furniture != null
                ? FurnitureInstance.furniture.icon
                : null,
            _ => null
        };

        /// <summary>
        /// A Hole always costs 0, and a missing furniture instance or organization also gives 0.
        /// </summary>
        public int NeedMoney => Type switch
        {
            BrokenTargetType.Furniture => FurnitureInstance != null ? FurnitureInstance.GetRepairPrice() : 0,
            BrokenTargetType.Facility => Organization != null ? Organization.GetRepairPrice() : 0,
            BrokenTargetType.Hole => 0,
            _ => 0
        };

        public enum BrokenTargetType
        {
            Furniture,
            Facility,
            Hole
        }

        /// <summary>
        /// With no callback set, or after Release, this does nothing.
        /// </summary>
        public void Repair()
        {
            OnRepair?.Invoke(this);
        }

        public void Release()
        {
            // Release drops both targets and the callback, so the element stops holding them and
            // later Repair calls do nothing.
            FurnitureInstance = null;
            Organization = null;
            OnRepair = null;
        }
    }
}
