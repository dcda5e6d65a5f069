/*
 * Runs a picker panel that shows a grid of sprites and reports the chosen index through three
 * callbacks: select, apply and cancel. SetElements builds the grid from parallel sprite and name
 * lists. SetData fills those lists for an organization's icon and binds all three callbacks to
 * write the org's custom icon. Selecting an element previews the change at once. Apply commits the
 * selection, while Close replays the starting index so the preview is undone. Both Apply and Close
 * close and destroy the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class IconSelectPanel : UIPanelBase
    {
        [SerializeField] private TMP_Text titleTxt;
        [SerializeField] private TMP_Text previewTxt;

        [SerializeField] private Button applyButton;
        [SerializeField] private SimpleSelectUI simpleContentUIPrefab;

        /// <summary>
        /// Starts at the default index from SetElements and follows each element switched on, or
        /// each SetSelectIndex call.
        /// </summary>
        public int SelectIndex { get; private set; } // 目前选中的Index

        public Action<int> OnCancelCallback;
        public Action<int> OnSelectCallback;
        public Action<int> OnApplyCallback;

        private SimpleElementContainer<SimpleSelectUI> simpleSelectContainer;
        /// <summary>
        /// Remembered so that Close can report the index held before any selection changes.
        /// </summary>
        private int defaultSelectIndex;

        private IList<Sprite> sprites;
        private IList<string> elementNames;

        private void Awake()
        {
            applyButton.onClick.AddListener(Apply);
        }

        private void Apply()
        {
            OnApplyCallback?.Invoke(SelectIndex);
            ClosePanel();
            DestoryPanel();
        }

        /// <summary>
        /// Passing defaultSelectIndex to the cancel callback lets a listener restore the original
        /// choice after previews made by OnSelectCallback.
        /// </summary>
        public void Close()
        {
            OnCancelCallback?.Invoke(defaultSelectIndex);
            ClosePanel();
            DestoryPanel();
        }

        public void SetTitle(string title)
        {
            titleTxt.text = title;
        }

        public void SetPreviewTitle(string previewTitle)
        {
            previewTxt.text =
                FrameworkNs.Framework.I18nMgr.GetFormartText("正在编辑教室图标", "正在编辑：<size=22><color=#462e02>{0}</color></size>",
                    previewTitle);
        }

        public void SetElements(IList<Sprite> sprites, IList<string> elementNames, int defaultSelectIndex)
        {
            this.sprites = sprites;
            this.elementNames = elementNames;
            this.defaultSelectIndex = defaultSelectIndex;
            SelectIndex = defaultSelectIndex;

            if (simpleSelectContainer == null)
            {
                simpleSelectContainer = new SimpleElementContainer<SimpleSelectUI>(OnCreateSimpleSelectUI);
            }
            using var initScope = simpleSelectContainer.InitVisibleElementByScope();
            
            // Extra entries in the longer list are ignored: 5 sprites and 3 names build 3
            // elements.
            int Count = Mathf.Min(sprites.Count, elementNames.Count);
            for (int i = 0; i < Count; i++)
            {
                var sprite = sprites[i];
                var elementName = elementNames[i];

                var simpleSelectUI = initScope.TakeOne(true);
                simpleSelectUI.SetData(elementName, sprite);
                simpleSelectUI.SetIsSelect(defaultSelectIndex == i, false);
            }
        }

        /// <summary>
        /// Clones the prefab under the prefab's own parent and binds its index, so toggle events
        /// report which element changed.
        /// </summary>
        private SimpleSelectUI OnCreateSimpleSelectUI(int elementIndex)
        {
            var simpleSelectUI = Instantiate(simpleContentUIPrefab, simpleContentUIPrefab.transform.parent);
            simpleSelectUI.SetCallback(new FrameworkNs.UserDataCallback<int, bool>(elementIndex, OnSelectElement));
            return simpleSelectUI;
        }

        private void OnSelectElement(int elementIndex, bool isOn)
        {
            // Toggle-off events are ignored; only the element being switched on changes the
            // selection.
            if (!isOn)
                return;
            // The callback runs before SelectIndex is updated, so while it runs SelectIndex still
            // holds the previous index.
            OnSelectCallback?.Invoke(elementIndex);
            SelectIndex = elementIndex;
        }

        public void SetSelectIndex(int selectIndex, bool notify = true)
        {
            // Does nothing until SetElements has built the container; notify is passed to each
            // element's SetIsSelect.
            if (simpleSelectContainer == null)
                return;
            SelectIndex = selectIndex;
            for (int i = 0; i < simpleSelectContainer.Elements.Count; i++)
            {
                simpleSelectContainer.Elements[i].SetIsSelect(selectIndex == i, notify);
            }
        }

        public void SetData(Organization org)
        {
            List<Sprite> sprites = new List<Sprite>();
            // Index 0 is always the organization's non-custom icon, so choosing it means no custom
            // icon.
            sprites.Add(org.GetBigIcon(ignoreCustomIcon: true));
            if (org is Class)
            {
                sprites.AddRange(Module<OrganizationModule>.Instance.ClassSubModule.ClassIconSprites);
                SetTitle(FrameworkNs.Framework.I18nMgr.GetText("更换班级图标"));
            }
            else
            {
                sprites.AddRange(Module<OrganizationModule>.Instance.organizationIconSprites);
                SetTitle(FrameworkNs.Framework.I18nMgr.GetText("更换组织图标"));
            }

            // Finds the current icon by reference among the choices. If the custom icon is not in
            // the list, the selection falls back to 0, the default icon.
            int selectIndex = 0;
            Sprite orgSprite = org.GetBigIcon(ignoreCustomIcon: false);
            for (int i = 0; i < sprites.Count; i++)
            {
                if (sprites[i] == orgSprite)
                {
                    selectIndex = i;
                    break;
                }
            }

            SetPreviewTitle(org.GetName());
            // Every element gets an empty name, so the grid shows icons only.
            SetElements(sprites, sprites.Select(tmp => { return ""; }).ToArray(), selectIndex);

            // All three callbacks write the icon. Example: with choices [default, A, B] and B
            // current, selecting A sets A right away, and Close then passes 2 to restore B.
            OnSelectCallback = OnCancelCallback = OnApplyCallback = newIndex =>
            {
                // Index 0 maps to null, which clears the custom icon name; other indices store the
                // chosen sprite's name.
                var sp = newIndex == 0 ? null : sprites[newIndex];
                org.SetCustomSetIconName(sp == null ? null : sp.name);
            };
        }
    }
}
