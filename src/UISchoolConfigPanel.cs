/*
 * Runs the school setup screen: the player sets the school name, the badge icon and background
 * sprites, five badge colors and the male and female uniforms, with two preview characters
 * standing in a separate scene object. Init builds toggles from the badge sprite lists and from
 * the unlocked uniform groups, and fills dictionaries that link sprite names, toggles and indices.
 * The index and color setters write into SchoolModule's badge data, and RefreshSchoolBadge then
 * pushes those colors into two shared materials. With isInGame off, Init runs once at Start and
 * picks defaults plus a random badge. With it on, Init runs on every enable; OpenInGame pauses
 * time and switches to a static camera behind a background fade, OpenPanel calls RefreshInGame to
 * mirror the current school state, and ConfirmInGame checks the name, re-dresses students and
 * restores the camera and UI.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.ChannelNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using Sirenix.OdinInspector;
using TMPro;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using UnityExtensions.Tween;
using System.Collections.Generic;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;

public class UISchoolConfigPanel : UIPanelBase
{
    /// <summary>
    /// Its text feeds CanPop and TryApplySchoolName; typing alone never changes SchoolModule's
    /// name.
    /// </summary>
    public TMP_InputField shcoolNameInputField;
    public ToggleGroup schoolBadgeIconGroup;
    public GameObject schoolBadgeIconPrefab;
    /// <summary>
    /// GetToggles is called only after Init has spawned every icon toggle, so its toggles list
    /// holds all of them.
    /// </summary>
    public UIToggleGroupCtr schoolBadgeIconGroupCtr;

    public ToggleGroup schoolBadgeBGGroup;
    public GameObject schoolBadgeBGPrefab;
    public UIToggleGroupCtr schoolBadgeBGGroupCtr;

    public ColorSelecter schoolBadgeBGColor0;
    public ColorSelecter schoolBadgeBGColor1;

    public ColorSelecter schoolBadgeIconColor0;
    public ColorSelecter schoolBadgeIconColor1;

    public ColorSelecter schoolFlagColor;
    public GameObject schoolBadgeBgColorTogglePrefab;

    /// <summary>
    /// OpenPanel builds the male preview character from this asset when no preview exists.
    /// </summary>
    public SecificCharacterAsset maleModle;
    public SecificCharacterAsset femaleModle;

    public ToggleGroup maleUniformsGroup;
    public GameObject maleUniformsPrefab;
    public UIToggleGroupCtr maleUniformsGroupCtr;

    public ToggleGroup femaleUniformsGroup;
    public GameObject femaleUniformsPrefab;
    public UIToggleGroupCtr femaleUniformsGroupCtr;

    /// <summary>
    /// SetData shows the currently chosen uniform group; SetFemaleUniforms and the non-game
    /// defaults update it.
    /// </summary>
    public GameItemDataBlock CurFemaleUniform;
    public GameItemDataBlock CurMaleUniform;
    /// <summary>
    /// Loaded in Init and supplies the uniform lists and color palettes. Entry 0 of each palette is
    /// the starting color, so each palette needs at least one entry.
    /// </summary>
    CreateSchoolPresidentConfig createCharacterConfig;

    /// <summary>
    /// Init creates these with UIChangeColorShader, and every image in a group shares one, so a
    /// single SetColor recolors the whole group. OnDestroy destroys them.
    /// </summary>
    private Material schoolBadgeIconMat;
    private Material schoolBadgeBgMat;

    public Image schoolBadgeflag;
    /// <summary>
    /// Read from SchoolModule on each access, so every edit made here goes straight into the
    /// module's badge data.
    /// </summary>
    private SchoolBadgeData schoolBadgeData => SchoolModule.Instance.SchoolBadgeData;

    /// <summary>
    /// Preview entities; they are null while the panel is closed, because ClosePanel clears them.
    /// </summary>
    CharacterEntity maleEntity;
    Character male;
    CharacterEntity femaleEntity;
    Character female;

    /// <summary>
    /// Copied onto the preview entity each time it is created in OpenPanel.
    /// </summary>
    public int female_animationID;
    public int female_animationSpeed;

    public int male_animationID;
    public int male_animationSpeed;

    public TweenPlayer tween;

    public Button confirmButton;
    public GameObject sceneSchool;

    public Camera studenttcamera;
    public GameObject studentFemalemodle;
    public GameObject studentmalemodle;

    [Space]
    public bool isInGame;

    /// <summary>
    /// Fade time given to BackGroundManager; bgLastDuration is the game-time delay before the swap
    /// behind the fade. With the defaults, the fade takes 0.5 and the swap happens after 1.
    /// </summary>
    public float bgFadeDuration = 0.5f;
    public float bgLastDuration = 1f;

    /// <summary>
    /// Zoom saved by OpenPanel before it forces zoom 1; ConfirmInGame restores it.
    /// </summary>
    int oldZoom;

    /// <summary>
    /// Rebuilt in Init from sprite names. Dictionary.Add throws on a duplicate key, so each badge
    /// sprite list needs unique names.
    /// </summary>
    public Dictionary<string, Toggle> IconToggleLink;
    public Dictionary<string, Toggle> BGToggleLink;
    public Dictionary<Toggle, int> IconToggleIndex;
    public Dictionary<Toggle, int> BGToggleIndex;
    public Dictionary<int, string> IconIndexToName;
    public Dictionary<int, string> BGIndexToName;

    /// <summary>
    /// Registered with CameraModule while the panel is open in-game, and unregistered on confirm.
    /// </summary>
    private readonly StaticCameraControl staticCameraControl = new StaticCameraControl();

    /// <summary>
    /// Moves the preview scene under SceneRoot at local (0,-100,0) with unit scale, so the parent's
    /// scale does not carry over.
    /// </summary>
    private void Awake()
    {
        sceneSchool.transform.SetParent(SceneObjectLibrary.Instance.NameObjectDict["SceneRoot"].transform, false);
        sceneSchool.transform.localPosition = -Vector3.up * 100;
        sceneSchool.transform.localScale = Vector3.one;

        if (isInGame)
        {
            confirmButton.onClick.AddListener(ConfirmInGame);
        }
    }

    /// <summary>
    /// Outside the game Init runs once here; in-game it runs from OnEnable instead.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (!isInGame)
        {
            Init();
        }
    }

    /// <summary>
    /// Runs Init on every enable in-game, so the toggle lists are rebuilt to match the current
    /// unlocks.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (isInGame)
        {
            Init();
        }
    }
    #region 开关
    /// <summary>
    /// Returns early if already open. Preview characters are created only when missing, so after
    /// ClosePanel the next open builds fresh ones.
    /// </summary>
    public override void OpenPanel()
    {
        if (isOpen)
        {
            return;
        }

        base.OpenPanel();

        if (male == null || female == null)
        {
            male = Character.CreateCharacterFromConfig(maleModle);
            female = Character.CreateCharacterFromConfig(femaleModle);

            maleEntity = CharacterModule.Instance.AddCharacterInstance(male);
            femaleEntity = CharacterModule.Instance.AddCharacterInstance(female);

            maleEntity.SetVisable(true);
            femaleEntity.SetVisable(true);

            maleEntity.animationID = male_animationID;
            maleEntity.animationSpeed = male_animationSpeed;
            maleEntity.isDio = true;

            femaleEntity.animationID = female_animationID;
            femaleEntity.animationSpeed = female_animationSpeed;
            femaleEntity.isDio = true;
        }

        sceneSchool.SetActive(true);
        // Places both previews at the marker objects in the preview scene; OnModleRotate turns
        // them later.
        femaleEntity.SetPosition(studentFemalemodle.transform.position);
        maleEntity.SetPosition(studentmalemodle.transform.position);

        // Saves the zoom before overwriting it; ConfirmInGame puts it back.
        oldZoom = CameraModule.Instance.MainControl.Zoom;
        CameraModule.Instance.MainControl.Zoom = 1;

        if (isInGame)
        {
            // Needs the dictionaries and toggles built by Init, which OnEnable has already run in
            // this mode.
            RefreshInGame();
        }
    }

    /// <summary>
    /// Removes both previews and clears the character references, so OpenPanel's null check creates
    /// them again next time.
    /// </summary>
    public override void ClosePanel()
    {
        if (maleEntity != null)
        {
            CharacterModule.Instance.RemoveCharacterInstance(maleEntity);
            maleEntity = null;
            male = null;
        }

        if (femaleEntity != null)
        {
            CharacterModule.Instance.RemoveCharacterInstance(femaleEntity);
            femaleEntity = null;
            female = null;
        }

        if (isInGame)
        {
            MapModule.Instance.ShowMap();
        }

        base.ClosePanel();
    }

    /// <summary>
    /// Destroys the two runtime materials with asset destruction allowed. The preview scene is
    /// destroyed here only outside the game.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (schoolBadgeBgMat)
        {
            DestroyImmediate(schoolBadgeBgMat, true);
            schoolBadgeBgMat = null;
        }

        if (schoolBadgeIconMat)
        {
            DestroyImmediate(schoolBadgeIconMat, true);
            schoolBadgeIconMat = null;
        }

        if (!isInGame)
        {
            Destroy(sceneSchool);
        }
    }

    #endregion
    #region 菜单项点击
    /// <summary>
    /// The order of steps matters: toggles exist before each GetToggles, the uniform lists are
    /// merged with unlocked groups before uniform toggles spawn, and defaults are applied only
    /// outside the game.
    /// </summary>
    private void Init()
    {
        #region 初始化
        if (isInGame)
        {
            // In-game Init runs on each enable, so the old badge toggles are cleared before new
            // ones are spawned.
            schoolBadgeBGGroupCtr.transform.DestroyAllChild();
            schoolBadgeIconGroupCtr.transform.DestroyAllChild();
        }

        createCharacterConfig = ResourcesLoader.characterConfig.createCharacterConfig;

        schoolBadgeIconMat = new Material(Shader.Find("UIChangeColorShader"));
        schoolBadgeBgMat = new Material(Shader.Find("UIChangeColorShader"));

        IconToggleLink = new Dictionary<string, Toggle>();
        BGToggleLink = new Dictionary<string, Toggle>();

        IconToggleIndex = new Dictionary<Toggle, int>();
        BGToggleIndex = new Dictionary<Toggle, int>();

        IconIndexToName = new Dictionary<int, string>();
        BGIndexToName = new Dictionary<int, string>();
        #endregion

        // The index follows sprite order. For example, the third sprite gets index 2,
        // IconIndexToName[2] holds its name, and SetSchoolBadge(2) hands that name to SetIcon.
        int index = 0;
        foreach (Sprite item in schoolBadgeData.Icon.spriteList)
        {
            // Created without a parent, then reparented below with worldPositionStays false, so it
            // takes the layout's local space.
            Toggle t = Instantiate(schoolBadgeIconPrefab).GetComponent<Toggle>();
            t.gameObject.SetActive(true);
            t.group = schoolBadgeIconGroup;
            schoolBadgeIconGroup.RegisterToggle(t);

            Image icon = t.transform.Find("icon").GetComponent<Image>();
            icon.sprite = item;
            // The shared material recolors this image; RecalculateMasking makes the mask system
            // pick up the material change.
            icon.material = schoolBadgeIconMat;
            icon.RecalculateMasking();

            t.transform.SetParent(schoolBadgeIconGroup.transform, false);
            t.transform.localScale = Vector3.one;

            IconToggleLink.Add(item.name, t);
            IconToggleIndex.Add(t, index);
            IconIndexToName.Add(index, item.name);
            ++index;
        }
        schoolBadgeIconGroupCtr.GetToggles();

        index = 0;
        foreach (Sprite item in schoolBadgeData.Bg.spriteList)
        {
            Toggle t = Instantiate(schoolBadgeBGPrefab, schoolBadgeBGGroup.transform, false).GetComponent<Toggle>();
            t.gameObject.SetActive(true);
            t.group = schoolBadgeBGGroup;
            schoolBadgeBGGroup.RegisterToggle(t);
            Image icon = t.transform.Find("icon").GetComponent<Image>();
            icon.sprite = item;
            icon.material = schoolBadgeBgMat;
            icon.RecalculateMasking();

            t.transform.SetParent(schoolBadgeBGGroup.transform, false);
            t.transform.localScale = Vector3.one;

            BGToggleLink.Add(item.name, t);
            BGToggleIndex.Add(t, index);
            BGIndexToName.Add(index, item.name);
            ++index;
        }
        schoolBadgeBGGroupCtr.GetToggles();

        #region 解锁周内制服
        // Unlocks the default uniforms, but only the groups flagged for that sex.
        foreach (CharacterPartGroup group in createCharacterConfig.maleUniforms)
        {
            if (group.male)
            {
                ClothModule.Instance.UnlockGroup(group);
            }
        }

        foreach (CharacterPartGroup group in createCharacterConfig.femaleUniforms)
        {
            if (group.female)
            {
                ClothModule.Instance.UnlockGroup(group);
            }
        }
        #endregion

        #region 预订解锁

        // Preorder rewards are listed by id and resolved to groups through GetPartGroup before
        // unlocking.
        if (ChannelGameplayModule.Instance.IsPreorderUser)
        {
            for (int i = 0; i < ChannelGameplayModule.Instance.PreOrderReward.StudentMaleSuitIds.Length; ++i)
            {
                CharacterPartSubModule.GetPartGroup(ChannelGameplayModule.Instance.PreOrderReward.StudentMaleSuitIds[i], out CharacterPartGroup group);
                ClothModule.Instance.UnlockGroup(group);
            }
        }

        if (ChannelGameplayModule.Instance.IsPreorderUser)
        {
            for (int i = 0; i < ChannelGameplayModule.Instance.PreOrderReward.StudentFemaleSuitIds.Length; ++i)
            {
                CharacterPartSubModule.GetPartGroup(ChannelGameplayModule.Instance.PreOrderReward.StudentFemaleSuitIds[i], out CharacterPartGroup group);
                ClothModule.Instance.UnlockGroup(group);
            }
        }
        #endregion

        #region 装备根表里的制服和解锁的制服
        // Appends unlocked groups with no duplicates, so each list keeps inspector entries first
        // and then unlock-set order. SetMaleUniforms and SetFemaleUniforms index these lists
        // directly.
        foreach (var group in ClothModule.Instance.unlockSet)
        {
            if (group.male && !maleUniform.Contains(group))
            {
                maleUniform.Add(group);
            }

            if (group.female && !femaleUniform.Contains(group))
            {
                femaleUniform.Add(group);
            }
        }
        #endregion

        maleUniformsGroup.transform.DestroyAllChild();
        // Toggles spawn only for groups flagged male, so a toggle's position equals its
        // maleUniform index only while every entry carries that flag.
        foreach (CharacterPartGroup group in maleUniform)
        {
            if (group.male)
            {
                Toggle t = Instantiate(maleUniformsPrefab, maleUniformsGroup.transform, false).GetComponent<Toggle>();
                t.gameObject.SetActive(true);
                t.group = maleUniformsGroup;
                maleUniformsGroup.RegisterToggle(t);

                t.transform.Find("icon").GetComponent<Image>().sprite = group.Icon;

                // The DLC badge is shown only when the group has a source, and it takes that
                // source's icon.
                Image icon = t.transform.Find("DLCIcon").GetComponent<Image>();
                icon.gameObject.SetActive(group.sources != null);
                if (group.sources != null)
                {
                    icon.sprite = group.sources.GetIcon;
                }

                t.transform.localScale = Vector3.one;
            }
        }
        maleUniformsGroupCtr.GetToggles();

        femaleUniformsGroup.transform.DestroyAllChild();
        foreach (CharacterPartGroup group in femaleUniform)
        {
            if (group.female)
            {
                Toggle t = Instantiate(femaleUniformsPrefab, femaleUniformsGroup.transform, false).GetComponent<Toggle>();
                t.gameObject.SetActive(true);
                t.group = femaleUniformsGroup;
                femaleUniformsGroup.RegisterToggle(t);

                t.transform.Find("icon").GetComponent<Image>().sprite = group.Icon;
                Image icon = t.transform.Find("DLCIcon").GetComponent<Image>();
                icon.gameObject.SetActive(group.sources != null);
                if (group.sources != null)
                {
                    icon.sprite = group.sources.GetIcon;
                }
                t.transform.localScale = Vector3.one;
            }
        }
        femaleUniformsGroupCtr.GetToggles();

        // Each selector gets a localized label, its palette's first color as the start, the full
        // palette, and the setter that writes the chosen color into the badge data.
        schoolBadgeIconColor0.Init(Framework.I18nMgr.GetText("校徽主体颜色"), createCharacterConfig.schoolBadgeColor0[0], createCharacterConfig.schoolBadgeColor0, SetSchoolBadgeColor0);
        schoolBadgeIconColor1.Init(Framework.I18nMgr.GetText("校徽主体颜色"), createCharacterConfig.schoolBadgeColor1[0], createCharacterConfig.schoolBadgeColor1, SetSchoolBadgeColor1);
        schoolBadgeBGColor0.Init(Framework.I18nMgr.GetText("校徽边框颜色"), createCharacterConfig.schoolBadgeBGColor0[0], createCharacterConfig.schoolBadgeBGColor0, SetSchoolrBadgeBgColor0);

        schoolBadgeBGColor1.Init(Framework.I18nMgr.GetText("校徽边框颜色"), createCharacterConfig.schoolBadgeBGColor1[0], createCharacterConfig.schoolBadgeBGColor1, SetSchoolrBadgeBgColor1);
        schoolFlagColor.Init(Framework.I18nMgr.GetText("校徽背景颜色"), createCharacterConfig.schoolFlagColor[0], createCharacterConfig.schoolFlagColor, SetSchoolrBadgeFlagColor);

        // In-game, RefreshInGame fills current values instead of defaults, so setup stops here.
        if (isInGame)
        {
            return;
        }


        // The null-conditional chain gives null if the current name library, school entry or first
        // format is missing.
        SchoolModule.Instance.SetSchoolName(RandomNameLibraryModule.Instance.GetCurrent()?.school?.formats?.FirstOrDefault()?.defaultName);

        // Indexing toggles[0] requires each badge list and uniform list to have at least one
        // entry.
        schoolBadgeIconGroupCtr.toggles[0].isOn = true;
        schoolBadgeIconGroupCtr.toggles[0].transform.Find("icon").GetComponent<Image>().material = schoolBadgeIconMat;


        schoolBadgeBGGroupCtr.toggles[0].isOn = true;

        // A Unity Toggle raises no change event when set to the value it already has, so the
        // uniform is applied directly when toggle 0 is already on.
        if (!maleUniformsGroupCtr.toggles[0].isOn)
        {
            maleUniformsGroupCtr.toggles[0].isOn = true;
        }
        else
        {
            SetMaleUniforms(0);
        }

        if (!femaleUniformsGroupCtr.toggles[0].isOn)
        {
            femaleUniformsGroupCtr.toggles[0].isOn = true;
        }
        else
        {
            SetFemaleUniforms(0);
        }

        CurMaleUniform.SetData(maleUniform[0]);
        CurFemaleUniform.SetData(femaleUniform[0]);

        schoolBadgeBGGroupCtr.toggles[0].transform.Find("icon").GetComponent<Image>().material = schoolBadgeBgMat;

        shcoolNameInputField.text = RandomNameLibraryModule.Instance.GetCurrent()?.school?.formats?.FirstOrDefault()?.defaultName;

        // Applies the default badge first; RandomBadge then replaces it with a random icon,
        // background and colors.
        RefreshSchoolBadge();
        RandomBadge();
    }

    public void Random()
    {
        RandomBadge();
        RandomSuits();
    }

    /// <summary>
    /// Range with int bounds excludes the upper bound, so the index runs from 0 to Count-1. Toggles
    /// are set first, then OnSelect is invoked explicitly with the chosen index.
    /// </summary>
    private void RandomSuits()
    {
        int maleIndex = UnityEngine.Random.Range(0, maleUniform.Count);
        for (int i = 0; i < maleUniformsGroupCtr.toggles.Count; i++)
        {
            maleUniformsGroupCtr.toggles[i].isOn = i == maleIndex;
        }
        maleUniformsGroupCtr.OnSelect?.Invoke(maleIndex);

        int femaleIndex = UnityEngine.Random.Range(0, femaleUniform.Count);
        for (int i = 0; i < femaleUniformsGroupCtr.toggles.Count; i++)
        {
            femaleUniformsGroupCtr.toggles[i].isOn = i == femaleIndex;
        }
        femaleUniformsGroupCtr.OnSelect?.Invoke(femaleIndex);
    }

    /// <summary>
    /// Picks a random sprite by name, turns on only the toggle with that name, and maps name to
    /// toggle to index for OnSelect. For example, if the pick is the third sprite, OnSelect gets 2.
    /// Each color is drawn from its palette the same way.
    /// </summary>
    private void RandomBadge()
    {
        string iconName = schoolBadgeData.Icon.GetRandomIcon().name;
        foreach (var (name, t) in IconToggleLink)
        {
            t.isOn = name == iconName;
        }
        schoolBadgeIconGroupCtr.OnSelect?.Invoke(IconToggleIndex[IconToggleLink[iconName]]);

        string bgName = schoolBadgeData.Bg.GetRandomIcon().name;
        foreach (var (name, t) in BGToggleLink)
        {
            t.isOn = name == bgName;
        }
        schoolBadgeBGGroupCtr.OnSelect?.Invoke(BGToggleIndex[BGToggleLink[bgName]]);

        int ic0 = UnityEngine.Random.Range(0, createCharacterConfig.schoolBadgeColor0.Count);
        int ic1 = UnityEngine.Random.Range(0, createCharacterConfig.schoolBadgeColor1.Count);
        int bc0 = UnityEngine.Random.Range(0, createCharacterConfig.schoolBadgeBGColor0.Count);
        int bc1 = UnityEngine.Random.Range(0, createCharacterConfig.schoolBadgeBGColor1.Count);
        int bf = UnityEngine.Random.Range(0, createCharacterConfig.schoolFlagColor.Count);
        schoolBadgeIconColor0.SetColor(createCharacterConfig.schoolBadgeColor0[ic0], true);
        schoolBadgeIconColor1.SetColor(createCharacterConfig.schoolBadgeColor1[ic1], true);
        schoolBadgeBGColor0.SetColor(createCharacterConfig.schoolBadgeBGColor0[bc0], true);
        schoolBadgeBGColor1.SetColor(createCharacterConfig.schoolBadgeBGColor1[bc1], true);
        schoolFlagColor.SetColor(createCharacterConfig.schoolFlagColor[bf], true);
    }

    /// <summary>
    /// Adds the drag's x to both previews' Y rotation; a drag of 15 turns both by 15. It does
    /// nothing while the previews are null.
    /// </summary>
    public void OnModleRotate(Vector2 dir)
    {
        maleEntity?.SetRotation(maleEntity.RotationY + dir.x);
        femaleEntity?.SetRotation(femaleEntity.RotationY + dir.x);
    }

    /// <summary>
    /// Plays the badge tween forward and copies Color1 and Color2 into the shader's _Color0 and
    /// _Color1. The second color selector is hidden when the sprite name contains "_1C". Stencil
    /// users are notified so masked children pick up the material change.
    /// </summary>
    private void RefreshSchoolBadge()
    {
        tween.SetForwardDirectionAndEnabled();

        schoolBadgeIconMat.SetColor("_Color0", SchoolModule.Instance.SchoolBadgeData.Icon.Color1);
        schoolBadgeIconMat.SetColor("_Color1", SchoolModule.Instance.SchoolBadgeData.Icon.Color2);
        schoolBadgeBgMat.SetColor("_Color0", SchoolModule.Instance.SchoolBadgeData.Bg.Color1);
        schoolBadgeBgMat.SetColor("_Color1", SchoolModule.Instance.SchoolBadgeData.Bg.Color2);
        schoolBadgeflag.color = SchoolModule.Instance.SchoolBadgeData.FlagColor;

        schoolBadgeIconColor1.gameObject.SetActive(!schoolBadgeData.Icon.IconName.Contains("_1C"));
        schoolBadgeBGColor1.gameObject.SetActive(!schoolBadgeData.Bg.IconName.Contains("_1C"));

        MaskUtilities.NotifyStencilStateChanged(this);
    }

    /// <summary>
    /// Returns on -1, the value RefreshInGame gets from FindIndex when the stored suit is not in
    /// the list, and when no preview exists yet. Otherwise the suit id is stored in SchoolModule
    /// and written back through the Appearance property instead of being edited in place.
    /// </summary>
    public void SetMaleUniforms(int index)
    {
        if (male == null)
        {
            return;
        }
        if (index == -1)
        {
            return;
        }

        var group = maleUniform[index];

        CurMaleUniform.SetData(group);
        SchoolModule.Instance.maleSuitID = group.Id;

        var app = male.Appearance;
        app.Suit = SchoolModule.Instance.maleSuitID;
        male.Appearance = app;
    }

    public void SetFemaleUniforms(int index)
    {
        if (female == null)
        {
            return;
        }
        if (index == -1)
        {
            return;
        }

        var group = femaleUniform[index];

        CurFemaleUniform.SetData(group);
        SchoolModule.Instance.femaleSuitID = group.Id;

        var app = female.Appearance;
        app.Suit = SchoolModule.Instance.femaleSuitID;
        female.Appearance = app;
    }

    /// <summary>
    /// Maps the toggle index back to a sprite name; an index not made by Init throws
    /// KeyNotFoundException.
    /// </summary>
    public void SetSchoolBadge(int index)
    {
        schoolBadgeData.Icon.SetIcon(IconIndexToName[index]);
        SchoolModule.Instance.RefreshSchoolBadge();
        RefreshSchoolBadge();
    }

    public void SetSchoolBadgeBg(int index)
    {
        schoolBadgeData.Bg.SetIcon(BGIndexToName[index]);
        SchoolModule.Instance.RefreshSchoolBadge();
        RefreshSchoolBadge();
    }

    /// <summary>
    /// The selector labeled 0 writes Icon.Color1, which RefreshSchoolBadge sends to _Color0. Each
    /// color setter updates both the module and this panel.
    /// </summary>
    public void SetSchoolBadgeColor0(Color color)
    {
        schoolBadgeData.Icon.Color1 = color;
        SchoolModule.Instance.RefreshSchoolBadge();
        RefreshSchoolBadge();
    }

    public void SetSchoolBadgeColor1(Color color)
    {
        schoolBadgeData.Icon.Color2 = color;
        SchoolModule.Instance.RefreshSchoolBadge();
        RefreshSchoolBadge();
    }

    public void SetSchoolrBadgeBgColor0(Color color)
    {
        schoolBadgeData.Bg.Color1 = color;
        SchoolModule.Instance.RefreshSchoolBadge();
        RefreshSchoolBadge();
    }

    public void SetSchoolrBadgeBgColor1(Color color)
    {
        schoolBadgeData.Bg.Color2 = color;
        SchoolModule.Instance.RefreshSchoolBadge();
        RefreshSchoolBadge();
    }

    public void SetSchoolrBadgeFlagColor(Color color)
    {
        schoolBadgeData.FlagColor = color;
        SchoolModule.Instance.RefreshSchoolBadge();
        RefreshSchoolBadge();
    }

    /// <summary>
    /// Only fills the input field; the name reaches SchoolModule only through TryApplySchoolName.
    /// </summary>
    public void NameRandom()
    {
        shcoolNameInputField.text = RandomNameLibraryModule.Instance.GetCurrent()?.school?.GenerateName(RandomNameType.none);
    }

    #endregion

    /// <summary>
    /// Returns during rest. Otherwise it sets time speed to 0, drops any active builder, hides map
    /// fields and the main UI, and starts the background fade.
    /// </summary>
    public void OpenInGame()
    {
        if (TimeModule.Instance.IsRest)
        {
            return;
        }

        TimeModule.Instance.SetTimeSpeed(0);
        GlobalToolsModule.instance.StopActiveBuilder();
        MapModule.Instance.mapFieldModule.Hide();
        UI_Main.Instance.PopAllStates();
        UI_Main.Instance.SetMainUIVisible(false, true);
        UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);
        UI_Main.Instance.SceneUIRoot.gameObject.SetActive(false);
        MapModule.Instance.MapSelecterSubModule.DeSelect();
        BackGroundManager.Instance.OpenBG(bgFadeDuration);

        // Behind the fade, after bgLastDuration, it switches to the preview camera, fades back in
        // and pushes this panel onto the UI state stack.
        Singleton<TimerManager>.Instance.AddDelayCall(bgLastDuration, TimeMode.GameTime, () =>
        {
            staticCameraControl.SetCamera(studenttcamera);
            CameraModule.Instance.RegisterControl(staticCameraControl);

            BackGroundManager.Instance.CloseBG(bgFadeDuration);

            UI_Main.Instance.PushState(this);
        }, TimerScope.Map);
    }

    /// <summary>
    /// Mirrors the current SchoolModule state. The name and badge toggles are set without notify,
    /// so selection callbacks do not write the same values back.
    /// </summary>
    private void RefreshInGame()
    {
        MapModule.Instance.HideMap();

        shcoolNameInputField.SetTextWithoutNotify(SchoolModule.Instance.SchoolName);

        if (IconToggleLink.TryGetValue(schoolBadgeData.Icon.IconName, out var iconToggle))
        {
            iconToggle.SetIsOnWithoutNotify(true);
        }

        if (BGToggleLink.TryGetValue(schoolBadgeData.Bg.IconName, out var bgToggle))
        {
            bgToggle.SetIsOnWithoutNotify(true);
        }


        schoolBadgeIconColor0.SetColor(schoolBadgeData.Icon.Color1, false);
        schoolBadgeIconColor1.SetColor(schoolBadgeData.Icon.Color2, false);
        schoolBadgeBGColor0.SetColor(schoolBadgeData.Bg.Color1, false);
        schoolBadgeBGColor1.SetColor(schoolBadgeData.Bg.Color2, false);
        schoolFlagColor.SetColor(schoolBadgeData.FlagColor, false);

        schoolBadgeflag.color = schoolBadgeData.FlagColor;

        // If the stored suit is missing, FindIndex gives -1, every toggle turns off, and -1 is
        // passed to OnSelect.
        int maleIndex = maleUniform.FindIndex(x => x.Id == SchoolModule.Instance.maleSuitID);
        for (int i = 0; i < maleUniformsGroupCtr.toggles.Count; i++)
        {
            maleUniformsGroupCtr.toggles[i].isOn = i == maleIndex;
        }
        maleUniformsGroupCtr.OnSelect?.Invoke(maleIndex);


        int femaleIndex = femaleUniform.FindIndex(x => x.Id == SchoolModule.Instance.femaleSuitID);
        for (int i = 0; i < femaleUniformsGroupCtr.toggles.Count; i++)
        {
            femaleUniformsGroupCtr.toggles[i].isOn = i == femaleIndex;
        }
        femaleUniformsGroupCtr.OnSelect?.Invoke(femaleIndex);


        RefreshSchoolBadge();
    }

    /// <summary>
    /// Inspector entries are kept, and Init appends unlocked groups of the matching sex.
    /// </summary>
    [SerializeField]
    public List<CharacterPartGroup> maleUniform = new List<CharacterPartGroup>();
    [SerializeField]
    public List<CharacterPartGroup> femaleUniform = new List<CharacterPartGroup>();

    /// <summary>
    /// Stops if the name is rejected. Otherwise it pops the panel and gives the chosen suit for
    /// each sex to students who can change clothes, are Students, and whose class uniform module
    /// has not recorded a change. Appearance is written only when the suit differs.
    /// </summary>
    private void ConfirmInGame()
    {
        if (!TryApplySchoolName())
        {
            return;
        }

        UI_Main.Instance.PopState(this);

        foreach (CharacterEntity entity in CharacterModule.Instance.StudentSubModule.studentList)
        {
            var character = entity.CharacterInfo;
            if (!character.CanChangeClothes())
            {
                continue;
            }

            if (!(character.Job is Student student))
            {
                continue;
            }

            if (student.OwnerClass && student.OwnerClass.TryGetModule(out UniformWidget uniformWidget) && uniformWidget.hasChanged)
            {
                continue;
            }

            var app = character.Appearance;
            var groupId = character.Sex == Sex.female ? SchoolModule.Instance.femaleSuitID : SchoolModule.Instance.maleSuitID;
            if (app.Suit != groupId)
            {
                app.Suit = groupId;
                character.Appearance = app;
            }
        }

        // The zoom and camera are restored right away; the preview scene and main UI switch back
        // behind the fade after bgLastDuration.
        CameraModule.Instance.MainControl.Zoom = oldZoom;
        CameraModule.Instance.UnregisterControl(staticCameraControl);

        BackGroundManager.Instance.OpenBG(bgFadeDuration);

        Singleton<TimerManager>.Instance.AddDelayCall(bgLastDuration, TimeMode.GameTime, () =>
        {
            sceneSchool.SetActive(false);
            UI_Main.Instance.SetMainUIVisible(true, false);
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);
            UI_Main.Instance.SceneUIRoot.gameObject.SetActive(true);

            BackGroundManager.Instance.CloseBG(bgFadeDuration);

        }, TimerScope.Map);
    }

    /// <summary>
    /// Keeps the UI stack from popping this panel while the name is empty or whitespace.
    /// </summary>
    public override bool CanPop => !string.IsNullOrWhiteSpace(shcoolNameInputField.text);

    /// <summary>
    /// An empty name shows a tip and returns false. TryReplaceDirtyWord masks banned words with '*'
    /// in the local copy; if any are found, the masked name is shown in a tip and nothing is
    /// applied.
    /// </summary>
    public bool TryApplySchoolName()
    {
        string schoolName = shcoolNameInputField.text;
        if (!CanPop)
        {
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("学校名字还没取呢！"));
            return false;
        }

        if (Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref schoolName, '*'))
        {
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("学校名称包含非法词", "学校名称含有非法词: {0}", schoolName));
            return false;
        }

        SchoolModule.Instance.SetSchoolName(schoolName);
        return true;
    }

    /// <summary>
    /// Returns false for every BigBack call.
    /// </summary>
    public override bool BigBack() => false;
}
