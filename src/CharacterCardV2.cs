/*
 * Shows one character as a selectable card with icon, name, red point, hover frame and tooltip.
 * SetData fills the visuals and picks the red point node from the character's job, while the
 * selection and hover flags both feed UpdateSelectFrame, which decides whether and how the frame
 * is drawn. While enabled, the card registers its alias in SceneObjectLibrary. The assignment
 * button either defers to onClickAssign subscribers or opens the student menu, and this card
 * supplies its ButtonEvent tooltip.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

public class CharacterCardV2 : CommonUIElement, I_Tipsable, IHighlightFrameTarget, IDragableUI, IPutableComponent, IPointerEnterHandler, IPointerExitHandler
{
    private bool isSelected;


    private bool isPointerEnter;
    public event Action<CharacterEntity> onShowCharacterTips; //角色悬浮

    public sealed override object GetDataObject()
    {
        return curCharacter;
    }

    public sealed override GameObject GetUIPanel()
    {
        return gameObject;
    }

    public Image icon; //图标

    public TextMeshProUGUI nameText; //名字
    public Image SelectFrame; //选中高亮
    [NonSerialized] public CharacterEntity curCharacter; //当前角色数据
    public ProjectSchoolNs.RedPointNs.RedPointWidget redpoint; //红点


    [SerializeField] private TweenPlayer newCharacterTween; //新加入学校角色补间动画

    /// <summary>
    /// Setting this redraws the frame at once; OnSelect and OnDeSelect write the field directly and
    /// redraw themselves.
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        set
        {
            isSelected = value;
            UpdateSelectFrame();
        }
    }


    public event Action<Button> onClickAssign;

    public Button assignmentBtn;


    public TweenPlayer CardTween;


    /// <summary>
    /// Always clears the selection first, so a reused card never keeps the previous character's
    /// selected frame; a null character gets the placeholder sprite and an empty name.
    /// </summary>
    public virtual void SetData(CharacterEntity character)
    {
        isSelected = false;
        UpdateSelectFrame();

        curCharacter = character;
        if (curCharacter != null)
        {
            if (icon != null)
            {
                icon.sprite = curCharacter.CharacterInfo.Icon;
            }

            if (nameText)
            {
                nameText.text = curCharacter.CharacterInfo.CharacterName;
            }
        }
        else
        {
            if (icon != null)
            {
                icon.sprite = SpriteTable.GetSprite("EmptyCharacterIcon");
            }

            if (nameText)
            {
                nameText.text = "";
            }
        }

        // The node path depends on job and grade: a level 2 student with Id 57 gets
        // StudentPanel.Gride2.57, and a teacher with that Id gets TeacherPanel.57. Levels other
        // than 1 to 3, other jobs and a null character leave NodeFullName as it was.
        if (redpoint != null)
        {
            if (curCharacter?.Job is Student student)
            {
                if (student.Level == 1)
                {
                    redpoint.NodeFullName = $"StudentPanel.Gride1.{curCharacter.Id}";
                }

                if (student.Level == 2)
                {
                    redpoint.NodeFullName = $"StudentPanel.Gride2.{curCharacter.Id}";
                }

                if (student.Level == 3)
                {
                    redpoint.NodeFullName = $"StudentPanel.Gride3.{curCharacter.Id}";
                }
            }

            if (curCharacter?.Job is Teacher)
            {
                redpoint.NodeFullName = $"TeacherPanel.{curCharacter.Id}";
            }
        }
    }

    protected virtual void Awake()
    {
        if (assignmentBtn)
        {
            assignmentBtn.onClick.AddListener(OnClickAssignment);
            // ButtonEvent.GetTipsData calls this delegate before any text, so the assignment
            // button shows this card's tip.
            if (assignmentBtn.TryGetComponent(out ButtonEvent btnEvent))
            {
                btnEvent.GetTipsObject = OnGetTipsObject;
            }
        }

        if (newCharacterTween)
        {
            newCharacterTween.onForwardArrived += () => { newCharacterTween.gameObject.SetActive(false); };
        }
    }

    protected virtual void OnEnable()
    {
        // Removes any registration under the current alias before adding it again.
        SceneObjectLibrary.RemoveAliasEntities(_AliasEntities, gameObject);
        SceneObjectLibrary.AddAliasEntities(_AliasEntities, gameObject);

        if (CardTween)
        {
            CardTween.normalizedTime = 0;
            CardTween.SetForwardDirectionAndEnabled();
        }
    }

    protected virtual void OnDisable()
    {
        // Clears hover state so a card enabled again does not draw its frame for a stale hover.
        isPointerEnter = false;
        SceneObjectLibrary.RemoveAliasEntities(_AliasEntities, gameObject);
    }

    private void OnDestroy()
    {
        if (redpoint != null)
        {
            // The manager instance is null-checked, so when no RedPointManager exists the clearing
            // is skipped.
            Singleton<ProjectSchoolNs.RedPointNs.RedPointManager>.Instance?.ClearAllRedPoint(redpoint.NodeFullName);
        }
    }


    public override void OnSelect()
    {
        base.OnSelect();
        isSelected = true;
        UpdateSelectFrame();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isPointerEnter = true;
        UpdateSelectFrame();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerEnter = false;
        UpdateSelectFrame();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        HighlightUtility.CleanHeightLightFrame(this);
    }

    public override void OnDeSelect()
    {
        base.OnDeSelect();
        isSelected = false;
        UpdateSelectFrame();
    }

    /// <summary>
    /// 更新高亮框
    /// </summary>
    private void UpdateSelectFrame()
    {
        if (!SelectFrame)
        {
            return;
        }

        // The frame shows only when the card is selected or hovered and focus mode is off. The
        // selected colour wins over hover, so a card that is both uses the selected colour; every
        // other case falls through and hides the frame.
        if (isSelected || isPointerEnter)
        {
            if (!Singleton<FocusManager>.Instance.IsFocusMode)
            {
                SelectFrame.gameObject.SetActive(true);
                if (isSelected)
                {
                    SelectFrame.color = ColorPlatteUtil.GlobalTable.ButtonStatusColor_Selected;
                }
                else if (isPointerEnter)
                {
                    SelectFrame.color = ColorPlatteUtil.GlobalTable.ButtonStatusColor_Highlighted;
                }

                return;
            }
        }

        SelectFrame.gameObject.SetActive(false);
    }

    public bool Tipsable => true;


    public string _AliasEntities;

    public string AliasEntities
    {
        get => _AliasEntities;
        set
        {
            // The old alias is unregistered before the new one is formatted. Value is a format
            // string taking the character Id: Card_{0} with Id 12 becomes Card_12. With no
            // character, the stored alias stays unchanged and is simply registered again.
            SceneObjectLibrary.RemoveAliasEntities(_AliasEntities, gameObject);
            if (curCharacter != null)
            {
                _AliasEntities = string.Format(value, curCharacter.Id);
            }

            SceneObjectLibrary.AddAliasEntities(_AliasEntities, gameObject);
        }
    }

    public bool CanDrag => false;


    public virtual GameObject GetTipsData()
    {
        if (curCharacter != null)
        {
            // CharacterTips is one shared instance, filled with this character and shown, and
            // onShowCharacterTips is raised each time a tip is built.
            CharacterTips.Instance.SetData(curCharacter);
            CharacterTips.Instance.gameObject.SetActive(true);
            onShowCharacterTips?.Invoke(curCharacter);

            return CharacterTips.Instance.gameObject;
        }
        else
        {
            return TipsUtility.GetTextTips(DataManager.I18nMgr.GetText("未分配"));
        }
    }

    public virtual void DestoryTipsData(GameObject obj)
    {
        // Hides the object and moves it under the top UI group instead of destroying it, which
        // keeps the shared CharacterTips instance reusable; text tips get the same handling.
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(UI_Main.Instance.TopGroup);
    }


    public void SetNewCharacter()
    {
        if (newCharacterTween)
        {
            newCharacterTween.normalizedTime = 0;
            newCharacterTween.SetForwardDirectionAndEnabled();
            newCharacterTween.gameObject.SetActive(true);
        }
    }


    public IDragableUI CreateDragUI()
    {
        return null;
    }

    void OnClickAssignment()
    {
        // Any onClickAssign subscriber replaces the default behaviour entirely. Without one, only
        // students open the menu, for a list holding just this character.
        if (onClickAssign != null)
        {
            onClickAssign(assignmentBtn);
            return;
        }

        if (curCharacter?.Job is not Student)
        {
            return;
        }

        StudentUIUtil.ShowMenu(assignmentBtn.transform as RectTransform, new List<CharacterEntity> { curCharacter });
    }

    GameObject OnGetTipsObject()
    {
        return TipsUtility.GetTextTips(CanAssign() ? DataManager.I18nMgr.GetText("分配") : DataManager.I18nMgr.GetText("暂无可分配班级"));
    }

    bool CanAssign()
    {
        return true;
    }

    public void SetVisible(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }
}
