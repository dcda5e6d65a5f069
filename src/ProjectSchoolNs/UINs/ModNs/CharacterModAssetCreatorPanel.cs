/*
 * Builds the editor screen for a character mod asset: name, sex, appearance and basic properties
 * are edited straight into `data.SerializeData`, while a live 3D preview is drawn every frame.
 * `OnInit` wires each widget once, binding reset callbacks that read from the asset and change
 * handlers that write back to it. `OnResetEdit` reloads the pose config, hands the sub-panels
 * accessors onto the current asset and redraws the preview. After a save, an icon is rendered from
 * the appearance unless the icon widget already has a valid path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix.CharacterSystem;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.DrawNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
	/// <summary>
	/// 人物mod编辑界面
	/// </summary>
	public class CharacterModAssetCreatorPanel : ModAssetEditPanelBase<CharacterModAsset.Creator>,
		ICharacterAppearanceEditorPanel
	{
		[SerializeField]
		private Transform characterTrans;

		[SerializeField]
		private CharacterAppearanceDrawer drawer;


		[SerializeField]
		private InputFieldWidget nameWidget;

		[SerializeField]
		private SwitchWidget sexWidget;


		[SerializeField]
		private DropdownWidget poseWidget;

		[SerializeField]
		private DropdownWidget emoteWidget;


		[SerializeField]
		private CharacterDisplayEditSubPanel characterDisplayEditSubPanel;

		[SerializeField]
		private CharacterBasicPropertyEditPanel characterBasicPropertyEditPanel;

		[SerializeField]
		private TabControl tabControl;

		[SerializeField]
		private TabTitle[] tabTitles;

		[SerializeField]
		private CharacterIconGenerator characterIconGenerator;

		/// <summary>
		/// 姿态和表情配置
		/// </summary>
		GraduationPhotoConfig graduationPhotoConfig;


		Texture2D texture2D;

		protected override void OnInit()
		{
			base.OnInit();
			// Binds a plain white texture to the global cloud-map shader property so the preview
			// is shaded without any environment cloud map.
			Shader.SetGlobalTexture(EnvironmentModule.CloudMapPropertyId, Texture2D.whiteTexture);

			// Registering both sub-panels in `editSubPanels` lets the base class take part in
			// their reset and edit flow together with this panel's own widgets.
			editSubPanels.Add(characterDisplayEditSubPanel);
			editSubPanels.Add(characterBasicPropertyEditPanel);

			// Each change builds a new `I18nText` with a null key, so the name is stored as
			// literal text rather than a translation key.
			TakeDataHandle(nameWidget)?
				.ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Name.Value); })
				.HandleWidget(w => { w.OnValueChanged += newName => { data.SerializeData.Name = new I18nText(null, newName); }; })
				.AddCompletedCheck();

			// The option values "Male" and "Female" are what gets stored in `Sex`, and their order
			// makes index 0 mean male.
			TakeDataHandle(sexWidget)?
				.ResetEdit((data, widget) => { widget.SetDataByValue(data.SerializeData.Sex, new List<ElementOptionData<string>>()
				{
					new("Male", Framework.I18nMgr.GetText("男")),
					new("Female", Framework.I18nMgr.GetText("女")),
				}); })
				.HandleWidget(w =>
				{
					w.OnValueChanged += sexIndex =>
					{
						data.SerializeData.Sex = sexWidget.GetCurrentSelectValue<string>();
						// For example, picking "Female" gives `sexIndex` 1, so `SetSex(false)` is
						// called.
						characterDisplayEditSubPanel.SetSex(sexIndex == 0);
					};
				})
				.AddCompletedCheck();

			TakeHandle(poseWidget)?
				.InitWidget(widget =>
				{
					// Lists one option per entry in `poseConfig` and selects index 0. The preview
					// starts on that same first pose's animation so it matches the dropdown.
					widget.SetData(0,
						new List<ElementOptionData<PlayCharacterAnimation>>(graduationPhotoConfig.poseConfig.Select(pose =>
							new ElementOptionData<PlayCharacterAnimation>(pose.aniamtion, pose.poseName.GetText(), pose.icon))));

					drawer.SetAnimation(graduationPhotoConfig.poseConfig[0].aniamtion);
				})
				.HandleWidget(w =>
				{
					w.OnValueChanged += (widget, _) =>
					{
						var value = widget.GetCurrentSelectValue<PlayCharacterAnimation>();
						drawer.SetAnimation(value);
					};
				});

			TakeHandle(emoteWidget)?
				.InitWidget(widget =>
				{
					// Offers every `Emote` enum value, falling back to an empty list if the cast
					// fails. The preview starts on `Emote.Normal`.
					widget.SetData(0,
						new List<ElementOptionData<Emote>>((Enum.GetValues(typeof(Emote)) as Emote[] ?? Array.Empty<Emote>()).Select(t => new ElementOptionData<Emote>(t, TextTable.GetEmoteText(t)))));

					drawer.SetEmote(Emote.Normal);
				})
				.HandleWidget(w =>
				{
					w.OnValueChanged += (widget, _) =>
					{
						var value = widget.GetCurrentSelectValue<Emote>();
						drawer.SetEmote(value);
					};
				});
		}

		protected override void OnResetEdit()
		{
			base.OnResetEdit();
			// Loads the config here, before anything below reads it.
			graduationPhotoConfig = Framework.ConfigMgr.GetConfig<GraduationPhotoConfig>();
			// Keeps the display sub-panel's sex in line with the sex switch's current index (0
			// means male).
			characterDisplayEditSubPanel.SetSex(sexWidget.CurrentSelectIndex == 0, false);

			// The accessor reads and writes `Appearance` on the current asset, so appearance edits
			// in the sub-panel land directly in the data being saved.
			characterDisplayEditSubPanel.SetData(new CharacterDisplayEditContext
			{
				AppearanceProp = new PropertyAccessor<Appearance>(() => data.SerializeData.Appearance,
					newValue => data.SerializeData.Appearance = newValue),
			});
			characterBasicPropertyEditPanel.SetData(data);
			drawer.UpdateAppearance(data.SerializeData.Appearance);
		}

		#region ICharacterAppearanceEditorPanel

		public void RotateCharacterPreview(Vector2 offset)
		{
			// Turns the preview by the horizontal drag only: with `RotationY` 30 and `offset.x` 5
			// the new angle is 35, and the position stays at `characterTrans`.
			drawer.UpdateTrans(characterTrans.position, drawer.RotationY + offset.x);
		}

		public void RefreshAppearance()
		{
			drawer.UpdateAppearance(data.SerializeData.Appearance);
		}
		#endregion

		void Update()
		{
			// Re-applies position and rotation each frame, then advances the drawing with unscaled
			// time so the preview still animates when the time scale is zero.
			drawer.UpdateTrans(characterTrans.position, drawer.RotationY);
			drawer.DrawCharacter(Time.unscaledDeltaTime);
		}

		#region 图标处理 创建图标和加载

		protected override void AfterSaveModAsset()
		{
			base.AfterSaveModAsset();

			// A valid path on the icon widget means an icon was already supplied, so no icon is
			// generated.
			if (assetIconWidget && assetIconWidget.IsValidPath)
			{
				return;
			}
			GenIcon();
		}

		private void GenIcon()
		{
			// Destroys the texture from any earlier call before anything else, so repeated saves
			// don't pile up icon textures.
			if (texture2D)
			{
				DestroyImmediate(texture2D, true);
			}
			if (assetIconWidget && assetIconWidget.IsValidPath)
			{
				return;
			}

			// Renders the icon from the current appearance and stores it on the asset. The texture
			// is kept so the next call can destroy it.
			texture2D = characterIconGenerator.GenIcon(data.SerializeData.Appearance);

			data.SaveIcon(texture2D);

			#endregion

		}
	}
}
