/*
 * Shows one class in a grade slot: its icon, its name, and its member count over capacity. A
 * delete button removes the class through the owning slot, and a content button selects the class
 * on the map and opens its crew page.
 */
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class ClassElementUI : UIInfoWidget<Class>
	{
		public Image classIcon;
		public TextMeshProUGUI className;
		public TextMeshProUGUI classMemberState;
		public Button deleteButton;
		public Button contentButton; 
		
		public TeachingPipelineClassSlot slot;
		
		public override void SetData(Class data)
		{
			base.SetData(data);
			// On null input, base.SetData still runs, and the old texts and listeners stay in
			// place.
			if (data == null) return;

			this.classIcon.sprite = data.GetIcon();
			this.className.text = data.GetName();
			var m = data.ClassMember.MemberCount;
			var c = data.ClassMember.Capacity;
			this.classMemberState.text = m.ToString() + "/" + c.ToString();
			
			// Listeners are cleared first because the container reuses elements, and old closures
			// over a previous class would also fire.
			this.deleteButton.onClick.RemoveAllListeners();
			this.deleteButton.onClick.AddListener(() =>
			{
				// slot is assigned by the slot right after SetData and is read only at click time.
				this.slot.RemoveClass(data);
			});
			this.contentButton.onClick.RemoveAllListeners();
			this.contentButton.onClick.AddListener(() =>
			{
				PushObjectInspectorFC.DisableOnceAutoPush();
				Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(data);
				ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
			});
		}
	}
}
