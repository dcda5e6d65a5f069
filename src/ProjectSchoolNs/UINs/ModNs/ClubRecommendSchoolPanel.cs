/*
 * Shows a numbered list of recommended-school entries and, when confirm is pressed, hands the same
 * array back to a callback. SetData stores the array and the callback and builds one element per
 * entry, so it must run before confirm can do anything useful.
 */
namespace ProjectSchoolNs.UINs.ModNs {
	public class ClubRecommendSchoolPanel : UIPanelBase {
		[UnityEngine.SerializeField] private FrameworkNs.UINs.SimpleElementContainerPreset<ClubRecommendSchoolElementUI> elementUIPreset;
		[UnityEngine.SerializeField] private UnityEngine.UI.Button confirmBtn;

		private ProjectSchoolNs.OrganizationalNs.ClubModData.ClubRecommendSchoolProxy[] datas;
		private System.Action<ProjectSchoolNs.OrganizationalNs.ClubModData.ClubRecommendSchoolProxy[]> callback;

		protected override void Awake() {
			base.Awake();
			if (confirmBtn) {
				confirmBtn.onClick.AddListener(OnClickConfirm);
			}
		}

		private void OnClickConfirm() {
			// A confirm click that arrives while the panel is not open does nothing, so neither
			// PopState nor the callback runs.
			if (!isOpen) {
				return;
			}
			PopState();
			// The callback receives the array reference given to SetData, not a copy.
			callback?.Invoke(datas);
		}

		public void SetData(ProjectSchoolNs.OrganizationalNs.ClubModData.ClubRecommendSchoolProxy[] datas, System.Action<ProjectSchoolNs.OrganizationalNs.ClubModData.ClubRecommendSchoolProxy[]> callback) {
			this.callback = callback;
			this.datas = datas;
			using (FrameworkNs.UINs.SimpleElementContainer<ClubRecommendSchoolElementUI>.InitElementScope scope = elementUIPreset.Container.InitVisibleElementByScope()) {
				// A null array throws here. Each entry gets one element, numbered from one, so
				// index 0 is shown as 1.
				for (int i = 0; i < datas.Length; i++) {
					ProjectSchoolNs.OrganizationalNs.ClubModData.ClubRecommendSchoolProxy data = datas[i];
					ClubRecommendSchoolElementUI element = scope.TakeOne(true);
					element.SetData(i+1,data);
				}
			}
		}
	}
}
