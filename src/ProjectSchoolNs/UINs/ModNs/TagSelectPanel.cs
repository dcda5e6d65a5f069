/*
 * Lets the user pick a set of character tags and returns the chosen ids. `SetData` seeds the
 * selection from the given ids and fills one list per tag type from the tag config. Each item
 * click toggles its id in `uniqueDatas`. On confirm the panel pops itself and passes the ids,
 * ordered by tag type, to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.AssetNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.TagBuffNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class TagSelectPanel : UIPanelBase
    {
        [SerializeField]
        private SimpleElementContainerPreset<SelectTagItem>[] tagContainerPresets;

        /// <summary>
        /// Rebuilt on each `SetData` and later used by `OnClickConfirm` to look up tag types for
        /// sorting.
        /// </summary>
        private AssetContainer<long, string, Tag, TagAndBuffConfig.AssetReference> tagDict;

        [SerializeField]
        private TMP_Text selectCountTxt;

        /// <summary>
        /// Holds the current selection as a set, so repeated ids from the input collapse into one.
        /// </summary>
        private HashSet<long> uniqueDatas = new();
        [SerializeField]
        private Button confirmBtn;

        public Action<List<long>> OnConfirm;


        protected override void Awake()
        {
            base.Awake();
            confirmBtn.onClick.AddListener(OnClickConfirm);
        }

        private void OnClickConfirm()
        {


            PopState();
            // The panel is popped before the callback runs. Ids with no tag in `tagDict` sort as
            // type 0.
            OnConfirm?.Invoke(uniqueDatas.OrderBy(t =>
            {
                return tagDict.TryGetAsset(t, out Tag tag) ? (int)tag.tagType : 0;
            }).ToList());
        }

        public void SetData(IEnumerable<long> datas, Action<List<long>> onConfirm)
        {
            OnConfirm = onConfirm;
            uniqueDatas.Clear();
            // Clearing first means only the ids passed in this call start out selected.
            uniqueDatas.AddRange(datas);
            TagAndBuffConfig buffConfig = Framework.ConfigMgr.GetConfig<TagAndBuffConfig>();

            tagDict = new(buffConfig.TagAssets, Framework.AssetMgr.AssetLoader);
            // Opens one element scope per preset. Because a tag's `tagType` indexes into this
            // array, preset order must follow the tag type values.
            SimpleElementContainer<SelectTagItem>.InitElementScope[] scopes =
                tagContainerPresets.Select(x => x.Container.InitVisibleElementByScope()).ToArray();
            try
            {
                foreach (Tag tag in tagDict.GetAssets())
                {
                    // Tags with id 0 and tags flagged `HideInModPanel` get no item.
                    if (tag.id == 0)
                    {
                        continue;
                    }
                    if (tag.HideInModPanel)
                    {
                        continue;
                    }
                    SelectTagItem element = scopes[(int)tag.tagType].TakeOne();
                    element.OnSelect = OnSelectItem;
                    element.SetData(tag, uniqueDatas.Contains(tag.id));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Scopes are disposed even after an error, closing every container's fill.
                foreach (SimpleElementContainer<SelectTagItem>.InitElementScope scope in scopes)
                {
                    scope.Dispose();
                }
            }

            UpdateSelectCount();
        }

        private void OnSelectItem(SelectTagItem obj)
        {
            Tag tag = obj.TagAsset;
            // Toggles the tag: `Remove` returns false only when the id was absent, and then the id
            // is added.
            if (!uniqueDatas.Remove(tag.id))
            {
                uniqueDatas.Add(tag.id);
            }

            obj.SetSelected(uniqueDatas.Contains(tag.id));
            UpdateSelectCount();
        }


        private void UpdateSelectCount()
        {
            string text = Framework.I18nMgr.GetFormartText("已选择的特性数量", "已选择特性<color=#A8661C><size=28> {0} </size></color>个",
                uniqueDatas.Count);
            selectCountTxt.text = text;
        }
    }
}
