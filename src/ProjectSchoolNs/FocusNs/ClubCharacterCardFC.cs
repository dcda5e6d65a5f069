/*
 * Turns the Confirm button on a club character card into a request to place that card's character.
 * On click, it finds the ClubCharacterPlanFC under the enclosing ClubCharacterPlanPanel and calls
 * EnterPlaceMode with this controller and the card's data.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ClubNs;

namespace ProjectSchoolNs.FocusNs
{
    public class ClubCharacterCardFC : FocusController<ClubCharacterCard>
    {
        [UnityEngine.SerializeField] protected KeyConfigRef<ButtonKeyConfig> keyConfig = new KeyConfigRef<ButtonKeyConfig>
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("确定"))
        };

        protected IActionBindHandle<ButtonAB> actionBindHandle;

        /// <summary>
        /// Looked up on the first click and then cached, so later clicks skip the hierarchy search.
        /// </summary>
        ClubCharacterPlanFC clubCharacterPlanFC;

        protected override void OnInitController()
        {
            base.OnInitController();
            actionBindHandle = this.ReqActionBind<ButtonAB>(true);
            actionBindHandle.ActionBind.Init(keyConfig);
            actionBindHandle.ActionBind.OnClick += OnClick;
        }

        void OnClick()
        {
            if (clubCharacterPlanFC == null)
            {
                ClubCharacterPlanPanel clubCharacterPlanPanel = GetComponentInParent<ClubCharacterPlanPanel>();
                // Without an enclosing panel the click is ignored, and the lookup runs again on
                // the next click.
                if (!clubCharacterPlanPanel)
                {
                    return;
                }
                clubCharacterPlanFC = clubCharacterPlanPanel.GetComponentInChildren<ClubCharacterPlanFC>();
            }

            // The panel may have no ClubCharacterPlanFC child, so the cached value can still be
            // null here.
            if (clubCharacterPlanFC)
            {
                clubCharacterPlanFC.EnterPlaceMode(this, component.Data);
            }
        }
    }
}
