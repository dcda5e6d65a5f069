/*
 * Edits one job-definition entry as a single row: its name, description, colour, animation and
 * effect conditions. SetData binds the entry and loads its values into the widgets. The handlers
 * registered in Awake then write every user edit straight back onto that bound entry. The
 * animation and effect fields open separate picker panels, whose results come back through the
 * widget's SetNewData. The delete button passes the entry to an owner-supplied action, and that
 * owner decides whether to remove it.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.ClubNs;
using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs {

	public class ClubStrategyPositionEditElementUI : MonoBehaviour {

		[SerializeField] private TMPro.TMP_InputField nameInput;
		[SerializeField] private TMPro.TMP_InputField descInput;
		[SerializeField] private ColorWidget colorWidget;
		[SerializeField] private ValueSelectWidget animationWidget;
		[SerializeField] private ValueSelectWidget effectWidget;
		[SerializeField] private Button delBtn;

		private MemberJobDefinitionProxy data;
		private ExtendedPropertyDefinitionUsage[] extendedPropertyDefinitionUsages;
		private System.Action<MemberJobDefinitionProxy> deleteAction;

		private void Awake() {
			// These handlers write directly into the bound entry, so they rely on SetData having
			// set it before any edit arrives.
			nameInput.onValueChanged.AddListener((string arg) => {
				data.NameI18n = I18nText.NewRawValue(arg);
			});
			descInput.onValueChanged.AddListener((string arg) => {
				data.DescI18n = I18nText.NewRawValue(arg);
			});
			colorWidget.OnValueChanged += (UnityEngine.Color v) => {
				data.Color = v;
			};
			delBtn.onClick.AddListener(OnClickDelete);
			if (animationWidget) {
				CharacterAnimationConfig config = Zennerix.ResourcesLoader.characterConfig.characterAnimationConfig;
				// The first delegate returns true for ids of zero or below. The second gives the
				// animation's localized name, or null when the config has no animation with that
				// id.
				animationWidget.SetDisplayMethod<int>((int l) => {
					return l <= 0;
				}, (int id) => {
					return (config.GetAnimation(id)?.NameI18n.GetText(), null);
				});

				// Opens the animation picker with the currently selected id and passes SetNewData
				// as its callback for the chosen id.
				animationWidget.OnClickSelect += (ValueSelectWidget widget) => {
					CharacterAnimationSelectPanel panel = Singleton<UIManager>.Instance.PushPanel<CharacterAnimationSelectPanel>(new UIPanelContext<CharacterAnimationSelectPanel>("ModAnimationSelectPanel", Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot));
					int id = widget.GetCurrentSelectValue<int>();
					panel.SetData(id, widget.SetNewData);
				};
				animationWidget.OnValueChanged += (ValueSelectWidget widget) => {
					data.AnimationId = widget.GetCurrentSelectValue<int>();
				};
			}
			if (effectWidget) {
				// The first delegate returns true when the condition array is null or empty. Any
				// non-empty array is shown with one fixed localized label, not with its contents.
				effectWidget.SetDisplayMethod<InternalPropertyCompareCondition[]>((InternalPropertyCompareCondition[] l) => {
					return !(l!=null && l.Length>0);
				}, (InternalPropertyCompareCondition[] _) => {
					return (Framework.I18nMgr.GetText("配置", "配置"),null);
				});

				effectWidget.OnClickSelect += (ValueSelectWidget widget) => {
					ClubStrategyPositionEffectEditPanel panel = Singleton<UIManager>.Instance.PushPanel<ClubStrategyPositionEffectEditPanel>(new UIPanelContext<ClubStrategyPositionEffectEditPanel>("ModAbilitySelectPanel", Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot));
					var d = widget.GetCurrentSelectValue<InternalPropertyCompareCondition[]>();
					// The effect editor receives the usages stored by SetData, so SetData must
					// come before this click.
					panel.SetData(d, extendedPropertyDefinitionUsages, widget.SetNewData);
				};
				effectWidget.OnValueChanged += (ValueSelectWidget widget) => {
					data.PAC = widget.GetCurrentSelectValue<InternalPropertyCompareCondition[]>();
				};
			}
		}

		private void OnClickDelete() {
			// Hands this row's entry to the owner, which decides whether to remove it.
			this.deleteAction?.Invoke(data);
		}

		public void SetData(MemberJobDefinitionProxy data, ExtendedPropertyDefinitionUsage[] extendedPropertyDefinitionUsages, System.Action<MemberJobDefinitionProxy> deleteAction) {
			this.data = data;
			this.deleteAction = deleteAction;
			this.extendedPropertyDefinitionUsages = extendedPropertyDefinitionUsages;

			// SetTextWithoutNotify stops the loaded values from firing the input listeners above
			// and writing them back into the entry.
			this.nameInput.SetTextWithoutNotify(this.data.NameI18n.Value);
			this.descInput.SetTextWithoutNotify(this.data.DescI18n.Value);
			this.colorWidget.SetData(this.data.Color);
			if (animationWidget) {
				animationWidget.SetData(data.AnimationId);
			}
			if (effectWidget) {
				effectWidget.SetData(data.PAC);
			}
		}
	}
}
