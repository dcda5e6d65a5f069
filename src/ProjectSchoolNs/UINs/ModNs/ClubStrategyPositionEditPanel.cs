/*
 * Edits a list of job-definition entries, one row per entry, and returns them as an array on
 * confirm. SetData copies the given sequence into a working list. Adding or deleting an entry
 * changes that list and rebuilds every row. Each row is given DeleteElement so it can ask the
 * panel to remove its own entry.
 */
namespace ProjectSchoolNs.UINs.ModNs {
	public class ClubStrategyPositionEditPanel : UIPanelBase {
		[UnityEngine.SerializeField] private FrameworkNs.UINs.SimpleElementContainerPreset<ClubStrategyPositionEditElementUI> elementUIPreset;
		[UnityEngine.SerializeField] private UnityEngine.UI.Button confirmBtn;
		[UnityEngine.SerializeField] private UnityEngine.UI.Button newElementBtn;

		private ProjectSchoolNs.ClubNs.ExtendedPropertyDefinitionUsage[] extendedPropertyDefinitionUsages;
		/// <summary>
		/// The panel's own working list; SetData refills it, and confirm copies it out.
		/// </summary>
		private System.Collections.Generic.List<ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy> datas = new System.Collections.Generic.List<ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy>();
		private System.Action<ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy[]> callback;

		protected override void Awake() {
			base.Awake();
			if (confirmBtn) {
				confirmBtn.onClick.AddListener(OnClickConfirm);
			}
			if (newElementBtn) {
				newElementBtn.onClick.AddListener(OnNewElement);
			}
		}

		private void OnNewElement() {
			// A new entry starts white, keeps defaults for its other fields, and is appended at
			// the end.
			datas.Add(new ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy() {
				Color = UnityEngine.Color.white,
			});
			RefreshElements();
		}

		private void RefreshElements() {
			// Every change rebuilds all rows in list order and passes the shared usages and
			// DeleteElement to each row.
			using (FrameworkNs.UINs.SimpleElementContainer<ClubStrategyPositionEditElementUI>.InitElementScope scope = elementUIPreset.Container.InitVisibleElementByScope()) {
				for (int i = 0; i < datas.Count; i++) {
					ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy data = datas[i];
					ClubStrategyPositionEditElementUI element = scope.TakeOne(true);
					element.SetData(data, extendedPropertyDefinitionUsages, DeleteElement);
				}
			}
		}

		private void DeleteElement(ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy obj) {
			// Remove takes out the first equal entry and returns false if none is found; in that
			// case the rows are left as they are.
			if (datas.Remove(obj)) {
				RefreshElements();
			}
		}

		private void OnClickConfirm() {
			if (!isOpen) {
				return;
			}
			PopState();
			// ToArray gives the callback a snapshot, so later changes to the list do not alter it.
			callback?.Invoke(datas.ToArray());
		}

		public void SetData(System.Collections.Generic.IEnumerable<ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy> datas, ProjectSchoolNs.ClubNs.ExtendedPropertyDefinitionUsage[] extendedPropertyDefinitionUsages, System.Action<ProjectSchoolNs.OrganizationalNs.ClubModData.MemberJobDefinitionProxy[]> callback) {
			this.extendedPropertyDefinitionUsages = extendedPropertyDefinitionUsages;
			this.callback = callback;
			// Clearing before AddRange replaces any earlier contents. A null sequence makes
			// AddRange throw.
			this.datas.Clear();
			this.datas.AddRange(datas);
			this.RefreshElements();
		}
	}
}
