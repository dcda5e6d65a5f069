namespace ProjectSchoolNs.OrganizationalNs
{
	using System;
	using System.Collections.Generic;
	using FrameworkNs;
	using FrameworkNs.UtilitiesNs;
	using Zennerix.CharacterSystem;
	using ProjectSchoolNs.CharacterNs;
	using ProjectSchoolNs.UINs;
	using UnityEngine;

	[Serializable]
	public class UniformWidget : OrganizationWidget<UniformWidget.UniformWidgetPO>
	{
		/// <summary>
		/// 仅UI记录不参与存档
		/// </summary>
		[NonSerialized] public bool hasChanged = false;
		
		/// <summary>
		/// Kept out of the widget's own serialization; it is saved only through UniformWidgetPO.
		/// </summary>
		[NonSerialized] public ClothConfig maleConfig;

		[NonSerialized] public ClothConfig femaleConfig;

		/// <summary>
		/// Whoever is seated in the class, also when its students are seated again after a load, wears its uniform.
		/// </summary>
		protected override void OnInit()
		{
			((Class)organization).ClassMember.OnAddCharacter += Dress;
		}

		/// <summary>
		/// Once the class has its own uniform, a student of it who may change clothes puts on the one of his sex.
		/// </summary>
		public void Dress(CharacterEntity entity)
		{
			var character = entity.CharacterInfo;
			if (!hasChanged || !character.CanChangeClothes())
			{
				return;
			}

			var config = character.Sex == Sex.female ? femaleConfig : maleConfig;
			character.Appearance = config.ApplyToAppearance(character.Appearance);
		}

		public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
		{
			base.GetInspectorWidgetProviders(inspectorWidgetProviders);
			inspectorWidgetProviders.Add(new InspectorWidgetProvider<UniformWidgetUI>("UniformWidgetUI",0)
			{
				CreateCallback = new Callback<UniformWidgetUI>(ui => { ui.SetData(this); })
			});
		}

		protected override void OnLoadPO(UniformWidgetPO persistentObject)
		{
			this.femaleConfig = persistentObject.FemaleConfig;
			this.maleConfig = persistentObject.MaleConfig;
			// hasChanged is said to be UI only, yet it is saved and loaded through the po.
			this.hasChanged = persistentObject.hasChanged;
		}

		protected override void OnSavePO(out UniformWidgetPO persistentObject)
		{
			persistentObject = new UniformWidgetPO()
			{
				Version = 1,
				FemaleConfig = this.femaleConfig,
				MaleConfig = this.maleConfig,
				hasChanged = this.hasChanged,
			};
		}

		[Serializable]
		public class UniformWidgetPO : OrganizationWidgetPO
		{
			public ClothConfig MaleConfig;

			public ClothConfig FemaleConfig;

			public bool hasChanged;
		}
	}
}
