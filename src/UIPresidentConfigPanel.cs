/*
 * Drives the president creation screen. It takes the president character from the president
 * module, resets its appearance to defaults, and builds toggle lists for hair styles, suits and
 * decorations from the sex-specific appearance config, adding extra suits for preorder users. Init
 * builds everything, then InitUI selects the toggles that match the current appearance and wires
 * the sex toggles, so InitUI must run after the lists exist. Choosing a sex calls Init again,
 * which rebuilds every list from the other config. Each setter reads the appearance, changes one
 * part and writes it back, and most then call RefreshView to regenerate the portrait icon.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.ChannelNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions;


public class UIPresidentConfigPanel : UIPanelBase
{
	/// <summary>
	/// The character being edited. Init replaces it with the president module's president, so a
	/// value set here in the inspector is overwritten.
	/// </summary>
	public CharacterEntity president;

	public TMP_InputField presidentNameInputField;

	public Toggle manToggle;

	public Toggle womanToggle;

	public Image icon;

	public ToggleGroup hairStyleToggleGroup;

	public GameObject hairStyleTogglePrefab;

	public UIToggleGroupCtr hairStyleToggleGroupCtr;

	public ToggleGroup suitToggleGroup;

	public GameObject suitTogglePrefab;

	public UIToggleGroupCtr suitToggleGroupCtr;

	public ToggleGroup attachmentToggleGroup;

	public GameObject attachmentTogglePrefab;

	public UIToggleGroupCtr attachmentToggleGroupCtr;

	[FormerlySerializedAs("stature")]
	public Slider fat;

	public Slider physique;

	/// <summary>
	/// Passed to the president in Init, along with animationSpeed, before its appearance is reset.
	/// </summary>
	public int animationID;

	public int animationSpeed;

	public GridLayoutGroup hairStyleLayout;

	public GridLayoutGroup DecLayout;

	public UnityExtensions.Tween.TweenPlayer tween;

	[FormerlySerializedAs("skinColor")]
	public ColorSelecter skinColorSelecter;

	[FormerlySerializedAs("hairColor")]
	public ColorSelecter hairColorSelecter;

	/// <summary>
	/// Loaded in Init from the resources loader. currentAppearance and InitUI's slider ranges read
	/// from it, so they need Init to have run first.
	/// </summary>
	private CreateSchoolPresidentConfig createCharacterConfig;

	/// <summary>
	/// Becomes true once the name field finishes an edit. After that, Init keeps the typed text and
	/// SetSex no longer fills in a default name.
	/// </summary>
	private bool nameChanged;

	/// <summary>
	/// The panel may only be closed once the president has a name that is not empty or whitespace.
	/// </summary>
	public override bool CanPop => !string.IsNullOrWhiteSpace(president.CharacterInfo.CharacterName);
	/// <summary>
	/// Picks the appearance config by sex. Male and any unlisted value use the male set, while
	/// female and other share the female set.
	/// </summary>
	private CharacterAppearanceGenerationConfig currentAppearance
	{
		get
		{
			switch (president.CharacterInfo.Sex)
			{
				case Sex.male:
					return createCharacterConfig.Appearance_M;
				case Sex.female:
					return createCharacterConfig.Appearance_FM;
				case Sex.other:
					return createCharacterConfig.Appearance_FM;
				default:
					return createCharacterConfig.Appearance_M;
			}
		}
	}

	/// <summary>
	/// Runs the base Start and a full Init with a default name, then sizes the layouts and hooks up
	/// the name field.
	/// </summary>
	public void Awake()
	{
		base.Start();
		Init(true);
		// A larger UI scale gets smaller grid cells: Large 80, Middle 108, Small 130, applied to
		// both layouts. Any other scale value leaves the layouts unchanged.
		switch (Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.RawValue)
		{
			case UIScale.Large:
				if (hairStyleLayout)
				{
					hairStyleLayout.cellSize = new Vector2(80, 80);
				}
				if (DecLayout)
				{
					DecLayout.cellSize = new Vector2(80, 80);
				}
				break;
			case UIScale.Middle:
				if (hairStyleLayout)
				{
					hairStyleLayout.cellSize = new Vector2(108, 108);
				}
				if (DecLayout)
				{
					DecLayout.cellSize = new Vector2(108, 108);
				}
				break;
			case UIScale.Small:
				if (hairStyleLayout)
				{
					hairStyleLayout.cellSize = new Vector2(130, 130);
				}
				if (DecLayout)
				{
					DecLayout.cellSize = new Vector2(130, 130);
				}
				break;
		}
		presidentNameInputField.onEndEdit.AddListener(delegate
		{
			nameChanged = true;
		});
		// Every keystroke is copied into the character name, guarded against a missing president
		// or character info.
		presidentNameInputField.onValueChanged.AddListener(delegate(string str)
		{
			if (president?.CharacterInfo != null)
			{
				president.CharacterInfo.Name.Value = str;
			}
		});
	}

	/// <summary>
	/// Resets the president to default looks and rebuilds all pickers for the current sex. When
	/// initName is true, it also picks a starting sex and a default name.
	/// </summary>
	public void Init(bool initName)
	{
		Module<CameraModule>.Instance.MainControl.Zoom = 1;
		createCharacterConfig = global::Zennerix.ResourcesLoader.characterConfig.createCharacterConfig;
		president = Module<PresidentModule>.Instance.President;
		president.animationID = animationID;
		president.animationSpeed = animationSpeed;
		president.isDio = true;
		// Appearance is copied out, changed and assigned back, the same pattern every setter below
		// uses, so the character receives the whole updated value.
		Appearance appearance = president.CharacterInfo.Appearance;
		appearance.Stature = 0f;
		appearance.Physique = 0.5f;
		appearance.fat = 0.5f;
		appearance.Attachment = new List<long>();
		// Head, hair, suit and both colors all default to the first config entry, so each config
		// list needs at least one entry.
		appearance.Head = currentAppearance.head[0].Item1.Id;
		president.CharacterInfo.Appearance = appearance;
		president.CharacterInfo.Name.Key = "";
		// Keeps the typed name if the player has edited it; otherwise it falls back to the
		// config's default president name.
		president.CharacterInfo.Name.Value = nameChanged ? presidentNameInputField.text : createCharacterConfig.presidentName;
		president.SetPosition(new Vector3(-0.3f, 0.51f, -1.5f));
		// Equips the first decoration before the lists are built. SetAttachment only touches the
		// attachment list and refreshes the icon.
		SetAttachment(0);
		RefreshView();
		List<Color> skinColors = new List<Color>();
		foreach (var skinColorEntry in currentAppearance.SkinColor)
		{
			skinColors.Add(skinColorEntry.Item1);
		}
		// The selector starts on the first skin color and calls SetSkinColor on each change. The
		// direct call that follows applies that color now.
		skinColorSelecter.Init(Framework.I18nMgr.GetText("选择肤色"), skinColors[0], skinColors, SetSkinColor);
		SetSkinColor(skinColors[0]);
		List<Color> hairColors = new List<Color>();
		foreach (var hairColorEntry in currentAppearance.hairColor)
		{
			hairColors.Add(hairColorEntry.Item1);
		}
		hairColorSelecter.Init(Framework.I18nMgr.GetText("选择头发颜色"), hairColors[0], hairColors, SetHairColor);
		SetHairColor(hairColors[0]);


		// Old toggles are unregistered from the group before their objects are destroyed, and the
		// controller's list is cleared, so a rebuild after a sex change leaves no stale entries.
		if (hairStyleToggleGroupCtr.toggles != null)
		{
			foreach (Toggle toggle in hairStyleToggleGroupCtr.toggles)
			{
				hairStyleToggleGroup.UnregisterToggle(toggle);
			}
		}
		CydaLin.Kit.DestoryAllChildImmediate(hairStyleToggleGroup.transform);
		hairStyleToggleGroupCtr.toggles.Clear();
		// Creates one toggle per hair entry, in config order, so a toggle's position equals the
		// hair index that SetHairID takes.
		for (int i = 0; i < currentAppearance.hair.Count; i++)
		{
			Toggle hairStyleToggle = UnityEngine.Object.Instantiate(hairStyleTogglePrefab, hairStyleToggleGroup.transform, false).GetComponent<Toggle>();
			hairStyleToggle.gameObject.SetActive(true);
			hairStyleToggle.group = hairStyleToggleGroup;
			hairStyleToggleGroup.RegisterToggle(hairStyleToggle);
			hairStyleToggle.transform.Find("icon").GetComponent<Image>().sprite = currentAppearance.hair[i].Item1.Icon;
		}
		appearance = president.CharacterInfo.Appearance;
		appearance.HairID = currentAppearance.hair[0].Item1.Id;
		president.CharacterInfo.Appearance = appearance;
		// Refreshes the controller's toggle list from the new children. InitUI indexes into this
		// list, so this call must come before InitUI.
		hairStyleToggleGroupCtr.GetToggles();
		if (suitToggleGroupCtr.toggles != null)
		{
			foreach (Toggle toggle in suitToggleGroupCtr.toggles)
			{
				suitToggleGroup.UnregisterToggle(toggle);
			}
		}
		CydaLin.Kit.DestoryAllChildImmediate(suitToggleGroup.transform);
		suitToggleGroupCtr.toggles.Clear();
		for (int j = 0; j < currentAppearance.suit.Count; j++)
		{
			Toggle suitToggle = UnityEngine.Object.Instantiate(suitTogglePrefab, suitToggleGroup.transform, false).GetComponent<Toggle>();
			// Suit toggle size follows the UI scale: 72, 110 or 210 for Large, Middle and Small.
			switch (Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.RawValue)
			{
				case UIScale.Large:
					suitToggle.rectTransform().sizeDelta = new Vector2(72, 72);
					break;
				case UIScale.Middle:
					suitToggle.rectTransform().sizeDelta = new Vector2(110, 110);
					break;
				case UIScale.Small:
					suitToggle.rectTransform().sizeDelta = new Vector2(210, 210);
					break;
			}
			suitToggle.gameObject.SetActive(true);
			suitToggle.group = suitToggleGroup;
			suitToggleGroup.RegisterToggle(suitToggle);
			suitToggle.transform.Find("icon").GetComponent<Image>().sprite = currentAppearance.suit[j].Item1.Icon;
		}
		// Preorder users get extra suit toggles after the config suits. These come from the male
		// or female reward list, with other using the female one. A missing part group leaves that
		// toggle's icon empty.
		if (Module<ChannelGameplayModule>.Instance.IsPreorderUser)
		{
			long[] array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentSuitIds;
			switch (president.CharacterInfo.Sex)
			{
				case Sex.male:
					array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentSuitIds;
					break;
				case Sex.female:
					array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentFemaleSuitIds;
					break;
				case Sex.other:
					array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentFemaleSuitIds;
					break;
			}
			for (int k = 0; k < array.Length; k++)
			{
				CharacterPartSubModule.GetPartGroup(array[k], out var partGroup);
				Toggle componentInChildren3 = UnityEngine.Object.Instantiate(suitTogglePrefab, suitToggleGroup.transform, false).GetComponent<Toggle>();
				componentInChildren3.gameObject.SetActive(true);
				componentInChildren3.group = suitToggleGroup;
				suitToggleGroup.RegisterToggle(componentInChildren3);
				componentInChildren3.transform.Find("icon").GetComponent<Image>().sprite = (partGroup ? partGroup.Icon : null);
			}
		}
		appearance = president.CharacterInfo.Appearance;
		// The default suit is the first config suit, never a preorder one.
		appearance.Suit = currentAppearance.suit[0].Item1.Id;
		president.CharacterInfo.Appearance = appearance;
		suitToggleGroupCtr.GetToggles();
		if (attachmentToggleGroupCtr.toggles != null)
		{
			foreach (Toggle toggle in attachmentToggleGroupCtr.toggles)
			{
				attachmentToggleGroup.UnregisterToggle(toggle);
			}
		}
		CydaLin.Kit.DestoryAllChildImmediate(attachmentToggleGroup.transform);
		attachmentToggleGroupCtr.toggles.Clear();
		for (int l = 0; l < currentAppearance.decorate1.Count; l++)
		{
			Toggle attachmentToggle = UnityEngine.Object.Instantiate(attachmentTogglePrefab, attachmentToggleGroup.transform, false).GetComponent<Toggle>();
			attachmentToggle.gameObject.SetActive(true);
			attachmentToggle.group = attachmentToggleGroup;
			attachmentToggleGroup.RegisterToggle(attachmentToggle);
			attachmentToggle.transform.Find("icon").GetComponent<Image>().sprite = currentAppearance.decorate1[l].Item1.Icon;
		}
		attachmentToggleGroupCtr.GetToggles();
		// InitUI needs the rebuilt lists. It also reattaches the sex toggle listeners that the
		// code below fires.
		InitUI();
		if (initName)
		{
			// Frame count parity picks the starting sex: frame 120 selects man and frame 121
			// selects woman. If the toggle's value changes, the listener from InitUI runs SetSex,
			// which calls Init(false) again.
			if (Time.frameCount % 2 == 0)
			{
				manToggle.isOn = true;
			}
			else
			{
				womanToggle.isOn = true;
			}
			// If no name library is current, the null-conditional call sets the field to null.
			presidentNameInputField.text = Module<RandomNameLibraryModule>.Instance.GetCurrent()?.GetDefaultPresidentName(president.CharacterInfo.Sex);
		}
	}

	/// <summary>
	/// Selects the toggles that match the stored hair and suit IDs, plus the first decoration. It
	/// then loads the slider ranges from the config and rebinds the sex toggles.
	/// </summary>
	public void InitUI()
	{
		hairStyleToggleGroupCtr.toggles[currentAppearance.hair.FindIndex((t) => t.Item1.Id == president.CharacterInfo.Appearance.HairID)].isOn = true;
		suitToggleGroupCtr.toggles[currentAppearance.suit.FindIndex((t) => t.Item1.Id == president.CharacterInfo.Appearance.Suit)].isOn = true;
		attachmentToggleGroupCtr.toggles[0].isOn = true;
		fat.value = president.CharacterInfo.Appearance.fat;
		fat.minValue = createCharacterConfig.fatRange.x;
		fat.maxValue = createCharacterConfig.fatRange.y;
		physique.value = president.CharacterInfo.Appearance.Physique;
		physique.minValue = createCharacterConfig.physiqueRange.x;
		physique.maxValue = createCharacterConfig.physiqueRange.y;
		// Listeners are cleared first because InitUI runs again on every sex change. Without this,
		// each change would add another listener.
		manToggle.onValueChanged.RemoveAllListeners();
		manToggle.onValueChanged.AddListener(delegate(bool b)
		{
			// Only the toggle being switched on acts, so the one switching off in the same change
			// does not call SetSex.
			if (b)
			{
				SetSex(Sex.male);
			}
		});
		womanToggle.onValueChanged.RemoveAllListeners();
		womanToggle.onValueChanged.AddListener(delegate(bool b)
		{
			if (b)
			{
				SetSex(Sex.female);
			}
		});
		RefreshView();
	}

	/// <summary>
	/// Picks a random hair style, suit, decoration, body slider values and colors. For each list,
	/// only the chosen toggle is set on, and then OnSelect, if set, receives the chosen index.
	/// </summary>
	public void Random()
	{
		// Integer Random.Range excludes the upper bound, so with 6 hair styles the index runs from
		// 0 to 5.
		int hairIndex = UnityEngine.Random.Range(0, currentAppearance.hair.Count);
		for (int i = 0; i < hairStyleToggleGroupCtr.toggles.Count; i++)
		{
			hairStyleToggleGroupCtr.toggles[i].isOn = i == hairIndex;
		}
		hairStyleToggleGroupCtr.OnSelect?.Invoke(hairIndex);
		// The suit range uses the toggle count, which includes any preorder suits. SetSuit maps
		// indexes past the config list into the reward list.
		int suitIndex = UnityEngine.Random.Range(0, suitToggleGroupCtr.toggles.Count);
		for (int j = 0; j < suitToggleGroupCtr.toggles.Count; j++)
		{
			suitToggleGroupCtr.toggles[j].isOn = j == suitIndex;
		}
		suitToggleGroupCtr.OnSelect?.Invoke(suitIndex);
		int attachmentIndex = UnityEngine.Random.Range(0, attachmentToggleGroupCtr.toggles.Count);
		for (int k = 0; k < attachmentToggleGroupCtr.toggles.Count; k++)
		{
			attachmentToggleGroupCtr.toggles[k].isOn = k == attachmentIndex;
		}
		attachmentToggleGroupCtr.OnSelect?.Invoke(attachmentIndex);
		// Float Random.Range includes both bounds, which here are the slider limits set in InitUI.
		fat.value = UnityEngine.Random.Range(fat.minValue, fat.maxValue);
		physique.value = UnityEngine.Random.Range(physique.minValue, physique.maxValue);
		int index = UnityEngine.Random.Range(0, currentAppearance.hairColor.Count);
		Color color = currentAppearance.hairColor[index].Item1;
		hairColorSelecter.SetColor(color, true);
		index = UnityEngine.Random.Range(0, currentAppearance.SkinColor.Count);
		Color skinColor = currentAppearance.SkinColor[index].Item1;
		skinColorSelecter.SetColor(skinColor, true);
	}

	/// <summary>
	/// Replaces the field text with a name from the current name library for the president's sex.
	/// The field's change listener then copies it into the character.
	/// </summary>
	public void NameRandom()
	{
		presidentNameInputField.text = Module<RandomNameLibraryModule>.Instance.GetCurrent().GetCharacter(president.CharacterInfo.Sex);
	}

	/// <summary>
	/// Clearing Icon before GenerateIcon forces a new portrait from the current appearance. The
	/// tween replays and a UI sound plays on every call.
	/// </summary>
	public void RefreshView()
	{

		president.CharacterInfo.Icon = null;
		president.CharacterInfo.GenerateIcon();
		icon.sprite = president.CharacterInfo.Icon;
		tween.SetForwardDirectionAndEnabled();
		Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Main/CheckMarkBright");
	}

	public void SetName(string name)
	{
		president.CharacterInfo.Name.Value = name;
	}

	/// <summary>
	/// Sets the sex and a matching orientation: male gets female, female gets male, other stays
	/// other. It then rebuilds everything from the new sex's config, which resets the appearance.
	/// </summary>
	public void SetSex(Sex sex)
	{
		president.CharacterInfo.Sex = sex;
		president.CharacterInfo.SexualOrientation = (sex == Sex.male) ? Sex.female : ((sex != Sex.female) ? Sex.other : Sex.male);
		Init(false);
		RefreshView();
		if (!nameChanged)
		{
			presidentNameInputField.text = Module<RandomNameLibraryModule>.Instance.GetCurrent()?.GetDefaultPresidentName(president.CharacterInfo.Sex);
		}
	}

	/// <summary>
	/// Indexes past the end of the hair list are ignored.
	/// </summary>
	public void SetHairID(int index)
	{
		if (currentAppearance.hair.Count > index)
		{
			Appearance appearance = president.CharacterInfo.Appearance;
			appearance.HairID = currentAppearance.hair[index].Item1.Id;
			president.CharacterInfo.Appearance = appearance;
			RefreshView();
		}
	}

	public void SetHairColor(Color color)
	{
		Appearance appearance = president.CharacterInfo.Appearance;
		appearance.hairColor = color;
		president.CharacterInfo.Appearance = appearance;
		RefreshView();
	}

	public void SetSkinColor(Color color)
	{
		Appearance appearance = president.CharacterInfo.Appearance;
		appearance.SkinColor = color;
		president.CharacterInfo.Appearance = appearance;
		RefreshView();
	}

	/// <summary>
	/// This and the other slider setters skip a missing president and do not regenerate the icon.
	/// </summary>
	public void SetPhysique(float physique)
	{
		if (!(president == null))
		{
			Appearance appearance = president.CharacterInfo.Appearance;
			appearance.Physique = physique;
			president.CharacterInfo.Appearance = appearance;
		}
	}

	public void SetStature(float stature)
	{
		if (!(president == null))
		{
			Appearance appearance = president.CharacterInfo.Appearance;
			appearance.Stature = stature;
			president.CharacterInfo.Appearance = appearance;
		}
	}

	public void SetFat(float fat)
	{
		if (!(president == null))
		{
			Appearance appearance = president.CharacterInfo.Appearance;
			appearance.fat = fat;
			president.CharacterInfo.Appearance = appearance;
		}
	}

	/// <summary>
	/// An index below the config suit count picks a config suit. For preorder users, a larger index
	/// maps into the reward list: with 5 config suits, index 6 gives reward entry 1.
	/// </summary>
	public void SetSuit(int index)
	{
		if (currentAppearance.suit.Count > index)
		{
			Appearance appearance = president.CharacterInfo.Appearance;
			appearance.Suit = currentAppearance.suit[index].Item1.Id;
			president.CharacterInfo.Appearance = appearance;
			RefreshView();
		}
		else if (Module<ChannelGameplayModule>.Instance.IsPreorderUser)
		{
			long[] array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentSuitIds;
			switch (president.CharacterInfo.Sex)
			{
				case Sex.male:
					array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentSuitIds;
					break;
				case Sex.female:
					array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentFemaleSuitIds;
					break;
				case Sex.other:
					array = Module<ChannelGameplayModule>.Instance.PreOrderReward.PresidentFemaleSuitIds;
					break;
			}
			long suit = array[index - currentAppearance.suit.Count];
			Appearance appearance2 = president.CharacterInfo.Appearance;
			appearance2.Suit = suit;
			president.CharacterInfo.Appearance = appearance2;
			RefreshView();
		}
	}

	/// <summary>
	/// Out-of-range indexes are ignored. Otherwise, every decorate1 ID is removed from the
	/// attachment list before the chosen one is added. Attachments not in decorate1 are kept.
	/// </summary>
	public void SetAttachment(int index)
	{
		if (currentAppearance.decorate1.Count <= index)
		{
			return;
		}
		if (president.CharacterInfo.Appearance.Attachment == null)
		{
			Appearance appearance = president.CharacterInfo.Appearance;
			appearance.Attachment = new List<long>();
			president.CharacterInfo.Appearance = appearance;
		}
		foreach (var item in currentAppearance.decorate1)
		{
			// Edits the list in place through the appearance, without writing the appearance back.
			president.CharacterInfo.Appearance.Attachment.Remove(item.Item1.Id);
		}
		president.CharacterInfo.Appearance.Attachment.CheckAndAdd(currentAppearance.decorate1[index].Item1.Id);
		RefreshView();
	}

	/// <summary>
	/// Adds the drag's horizontal component to the current yaw, so a rotation of 30 with dir.x -5
	/// gives 25.
	/// </summary>
	public void OnModleRotate(Vector2 dir)
	{
		president.SetRotation(president.RotationY + dir.x);
	}
}
