/*
 * Organization widget that sets one money cost on every interactive slot in its facility that
 * matches the configured selectors, and saves that cost in its persistent object. OnStart
 * subscribes to the room's furniture list changes, so placed or removed furniture is rebound
 * through RefreshData. RefreshData unhooks the old slots, collects the matching ones, writes the
 * cost and hooks their payment event. When a character pays, a cost above the threshold for their
 * family circumstances invokes the dissatisfaction effect. The inspector provider builds a slider
 * UI that changes the cost through ChangeMoneyCast, and OnEnd removes all subscriptions.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using Zennerix.MissionSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 交互槽费用修改器
    /// </summary>
    [System.Serializable]
    public class InteractiveSlotMoneyCastModifyer : OrganizationWidget<InteractiveSlotMoneyCastModifyer.InteractiveSlotMoneyCastModifyerPO>
    {
        [System.Serializable]
        public class InteractiveSlotMoneyCastModifyerPO : OrganizationWidgetPO
        {
            public int moneyCost;
        }

        [I18nText]
        public I18nText titleName;
        public InteractiveSlotSelectorV2[] type;
        [FormerlySerializedAs("money")] public int moneyCost;
        List<InteractiveSlot> slots;
        private System.Action onMoneyCastChanged;
        public List<float> dissatisfiedByFamilyCircumstances;// 家况不满意
        public CharacterEventEffect dissatisfiedEffect;
        /// <summary>
        /// Upper bound of the cost slider in UI_InteractiveSlotMoneyCastModifyer.
        /// </summary>
        public int maxMoney = 999;
        protected override void OnLoadPO(InteractiveSlotMoneyCastModifyerPO persistentObject)
        {
            moneyCost = persistentObject.moneyCost;
            // Applies the loaded cost to the slots at once.
            RefreshData();
        }

        protected override void OnSavePO(out InteractiveSlotMoneyCastModifyerPO persistentObject)
        {
            persistentObject = new InteractiveSlotMoneyCastModifyerPO();
            persistentObject.moneyCost = moneyCost;
        }

        public override void GetInspectorWidgetProviders(List<UINs.IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            // The widget UI is created only when the provider's factory runs, and it binds to this
            // instance.
            inspectorWidgetProviders.Add(new UINs.InspectorWidgetProvider<UnityEngine.GameObject>(() =>
            {
                UI_InteractiveSlotMoneyCastModifyer ui =
                    Zennerix.ObjectTable.GetUIDataInstanceComponment
                        <UI_InteractiveSlotMoneyCastModifyer>(
                            "UI_InteractiveSlotMoneyCastModifyer",
                            UINs.UILayer.MiddleUI);
                ui.SetData(this);
                return ui.gameObject;
            }));
        }

        private void OnTakeMoney(CharacterEntity character)
        {
            if (dissatisfiedByFamilyCircumstances == null) return;
            if (character == null) return;
            int type = (int)character.CharacterInfo.FamilyCircumstancesType;
            // The list is indexed by the family circumstances value and needs an entry for each
            // value used. With thresholds [50, 30, 10], type 2 and cost 20, 20 > 10 triggers the
            // effect, while a cost of exactly 10 does not.
            if (moneyCost > dissatisfiedByFamilyCircumstances[type])
            {
                dissatisfiedEffect?.Invoke(character);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Removing first keeps a single subscription if OnStart runs more than once.
            organization.MapFacility.Room.OnFurnitureListChanged -= RefreshData;
            organization.MapFacility.Room.OnFurnitureListChanged += RefreshData;
            RefreshData();
        }

        private void RefreshData()
        {
            // Old slots are unhooked before the list is rebuilt. This way a slot that is kept is
            // not hooked twice, and dropped slots stop reporting payments.
            if (slots != null)
            {
                foreach (var item in slots)
                {
                    item.OnPayMoney -= OnTakeMoney;
                }
            }

            if (slots == null)
            {
                slots = new List<InteractiveSlot>();
            }

            slots.Clear();
            foreach (var item in type)
            {
                // Each selector's matches are appended to the same list.
                organization.MapFacility.FindInteractiveSlot(item, slots);
            }

            foreach (var item in slots)
            {
                item.moneyCost = moneyCost;
                item.OnPayMoney += OnTakeMoney;
            }
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            organization.MapFacility.Room.OnFurnitureListChanged -= RefreshData;
            if (slots != null)
            {
                foreach (var item in slots)
                {
                    item.OnPayMoney -= OnTakeMoney;
                }
            }
        }

        public void ChangeMoneyCast(int value)
        {
            this.moneyCost = value;
            this.RefreshData();
            onMoneyCastChanged?.Invoke();
        }
    }
}
