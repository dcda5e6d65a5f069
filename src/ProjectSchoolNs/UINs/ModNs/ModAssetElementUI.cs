/*
 * Shows one mod asset as a row with its icon, name and localized type, and turns button clicks and
 * a right-click menu into edit, clone and delete events that carry the asset. The owner subscribes
 * to those events and decides what each one does. The folder action is handled here by opening the
 * asset's folder. Buttons and text fields are null-checked in Awake and RefreshUI, so a prefab may
 * omit them.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using ModFrameworkNs.Publish;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ModAssetElementUI : DataUIWidgetBase<IModAsset>, IPointerClickHandler
    {
        [SerializeField] private Image iconImage;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI typeText;
        [SerializeField] private Button editBtn;
        [SerializeField] private Button deleteBtn;
        [SerializeField] private Button openFolderBtn;

        /// <summary>
        /// Raised with the bound asset; cloning is reached only through the right-click menu, since
        /// no button is wired to ClickClone.
        /// </summary>
        public event Action<IModAsset> OnClickEdit;
        public event Action<IModAsset> OnClickClone;
        public event Action<IModAsset> OnClickDelete;

        public void SetDeleteVisibility(bool visible)
        {
            deleteBtn.gameObject.SetActive(visible);
        }

        public void SetEditVisibility(bool visible)
        {
            editBtn.gameObject.SetActive(visible);
        }

        private void Awake()
        {
            if (editBtn)
            {
                editBtn.onClick.AddListener(ClickEdit);
            }

            if (deleteBtn)
            {
                deleteBtn.onClick.AddListener(ClickDelete);
            }

            if (openFolderBtn)
            {
                openFolderBtn.onClick.AddListener(ClickOpenFolder);
            }
        }

        private void ClickOpenFolder()
        {
            // Application.OpenURL on a folder path asks the operating system to open that folder.
            Application.OpenURL(Data.Folder);
        }

        private void ClickDelete()
        {
            OnClickDelete?.Invoke(GenericData);
        }

        private void ClickEdit()
        {
            OnClickEdit?.Invoke(GenericData);
        }

        private void ClickClone()
        {
            OnClickClone?.Invoke(GenericData);
        }

        protected override void RefreshUI(IModAsset data)
        {
            // A null asset leaves the previous icon and texts on screen.
            if (data is null) return;

            if (iconImage)
            {
                iconImage.sprite = data.Icon;
            }

            if (nameText)
            {
                nameText.text = data.Metadata.Description.Name;
            }

            if (typeText)
            {
                typeText.text = TextTable.GetModAssetType(data.Metadata.Description.Type);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // Clone stays disabled unless a creator is registered for the asset's type and
                // reports clone support. Any exception from the lookup is logged and leaves clone
                // disabled, so the menu still opens.
                bool canClone = false;
                try
                {
                    if (ModAssetCreatorFactory.TryGetModAssetCreator(Data.Metadata.Description.Type,
                            out var creator))
                    {
                        if (creator is IModAssetCreatorCloneSupport support && support.Support)
                        {
                            canClone = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // Builds a context menu with an empty title holding open folder, edit, clone
                // (enabled by canClone) and delete, each reusing the same handlers as the buttons.
                CommonUIMenu.NewMenu("", new CommonUIMenu.CommonUIMenuElement[]
                {
                    CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement((Sprite)null, I18nMgr.GetText("打开文件夹"),
                        ClickOpenFolder),
                    CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement((Sprite)null, I18nMgr.GetText("编辑"), ClickEdit),
                    CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement((Sprite)null, I18nMgr.GetText("克隆"), ClickClone,
                        canClone),
                    CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement((Sprite)null, I18nMgr.GetText("删除"), ClickDelete),
                });
            }
        }
    }
}
