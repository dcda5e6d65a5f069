/*
 * Shows character animation blocks in the shared select panel, previews the highlighted block on a
 * character, and reports the chosen block as its position in the config's animation list. SetData
 * hands the base panel the current block, the whole list, a row filler that shows only the
 * localized name, the pick callback and the same name as search text. OnSelectItem drives the
 * preview separately from the final pick.
 */
using System;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.CharacterNs.DrawNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class CharacterAnimationSelectPanel : CommonSelectPanel
    {
        [SerializeField] private CharacterAppearancePreview preview;

        protected override void Awake()
        {
            base.Awake();
            SetPanelInfo(FrameworkNs.Framework.I18nMgr.GetText("选择动画"));
        }

        public void SetData(int animationId, Action<int> callback)
        {
            var config = ResourcesLoader.characterConfig.characterAnimationConfig;
            // The caller's callback gets the block's index in animationList, not the block itself;
            // IndexOf yields -1 for a block that is not in that list.
            SetData(config.GetAnimation(animationId),
                    config.animationList,
                    (ui, data) => { ui.SetData(data.NameI18n.GetText(), null); },
                    data => { callback(config.animationList.IndexOf(data)); },
                    data => data.NameI18n.GetText());
        }

        protected override void OnSelectItem<TData>(TData data)
        {
            base.OnSelectItem(data);
            if (data is CharacterAnimationConfig.AnimationBlock block)
            {
                var config = ResourcesLoader.characterConfig.characterAnimationConfig;
                // The preview takes the same list index that SetData reports back, so preview and
                // result agree on ordering.
                preview.Drawer.SetAnimation(config.animationList.IndexOf(block), 1);
            }
            else
            {
                // Any selection that is not an animation block falls back to preview index 0.
                preview.Drawer.SetAnimation(0, 1);
            }
        }
    }
}
