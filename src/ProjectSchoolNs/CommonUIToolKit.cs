/*
 * Attaches "PromptBox" UI instances to scene objects found by alias in SceneObjectLibrary, and
 * positions such boxes beside their target. When FocusManager is in focus mode, the prompted
 * object is also handed to FocusUtil to focus. Two GameEvent types expose this from event data:
 * one adds prompt boxes by alias and the other forwards an alias, text and icon to
 * HighlightFrameModule.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class CommonUIToolKit
    {
        /// <summary>
        /// 给指定控件添加提示框
        /// </summary>
        /// <param name="AliasEntities"></param>
        public static void AddPromptBox(string AliasEntities)
        {
            if (string.IsNullOrEmpty(AliasEntities))
                return;
            if (SceneObjectLibrary.ChackHaveAliasEntities(AliasEntities))
            {
                var entities = SceneObjectLibrary.GetAliasEntities(AliasEntities);
                GameObject temp = null;
                // Every live object under the alias gets its own box. temp ends as the last live
                // one, and only that object is focused. If none is live, temp stays null and no
                // focus happens.
                foreach (var entity in entities)
                {
                    if (entity != null)
                    {
                        var promptBox = NewPromptBox(entity);
                        // Zero offsets make the box fill its parent's rect exactly. This assumes
                        // the template's anchors stretch.
                        promptBox.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                        promptBox.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                        temp = entity;
                    }
                }
                FocusInFocusMode(temp);
            }
        }

        /// <summary>
        /// Puts a prompt box on the last live object under the alias and returns it; null when
        /// the alias has none.
        /// </summary>
        public static GameObject GetPromptBox(string AliasEntities)
        {
            if (string.IsNullOrEmpty(AliasEntities) || !SceneObjectLibrary.ChackHaveAliasEntities(AliasEntities))
                return null;
            GameObject target = null;
            foreach (var entity in SceneObjectLibrary.GetAliasEntities(AliasEntities))
            {
                if (entity != null)
                    target = entity;
            }
            // The Unity null check also catches an object that was destroyed after the loop saw
            // it.
            if (!target)
                return null;
            return NewPromptBox(target);
        }

        private static GameObject NewPromptBox(GameObject target)
        {
            // Only creates the box and reparents it. Each caller then decides its layout, by
            // stretching it in AddPromptBox or through AddPrompt for GetPromptBox results.
            var promptBox = ObjectTable.GetUIDataInstance("PromptBox", UILayer.MiddleUI);
            promptBox.transform.SetParent(target.transform);
            return promptBox;
        }

        private static void FocusInFocusMode(GameObject target)
        {
            // Does nothing for a missing target or outside focus mode.
            if (target && Singleton<FocusManager>.Instance.IsFocusMode)
            {
                FocusUtil.TryFocusTarget(target);
            }
        }

        /// <summary>
        /// Sets the prompt box beside its target: Right puts its left edge on the target's right
        /// edge, MidLine centres it on the target's middle line. The target is focused as in
        /// AddPromptBox.
        /// </summary>
        public static void AddPrompt(GameObject promptBox, PromptInfoTips.EViewAushHorizonalPos horizonalPos, PromptInfoTips.EViewAushVerticalPos verticalPos)
        {
            if (!promptBox)
                return;
            // The non-Right and non-MidLine cases use 0, which mirrors the layout. Example: Left
            // with Bottom gives anchor (0,0) and pivot (1,0), so the box's right edge sits on the
            // target's left edge, aligned to its bottom.
            var anchor = new Vector2(horizonalPos == PromptInfoTips.EViewAushHorizonalPos.Right ? 1f : 0f,
                verticalPos == PromptInfoTips.EViewAushVerticalPos.MidLine ? 0.5f : 0f);
            var rect = promptBox.GetComponent<RectTransform>();
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = new Vector2(1f - anchor.x, anchor.y);
            rect.anchoredPosition = Vector2.zero;
            // Focuses the box's parent, so the box must already be parented to its target, as
            // NewPromptBox does.
            FocusInFocusMode(promptBox.transform.parent.gameObject);
        }

        /// <summary>
        /// Event data wrapper that runs AddPromptBox with its serialized alias.
        /// </summary>
        public class GameEvent_AddPromptBox : GameEvent
        {
            public string AliasEntities;

            public override void Invoke()
            {
                AddPromptBox(AliasEntities);
            }
        }

        [I18nText]
        public class GameEvent_AddHeightLightFrame : GameEvent
        {
            public string AliasEntities;

            public I18nText text;
            public Sprite icon;

            public override void Invoke()
            {
                Module<HighlightFrameModule>.Instance.AddHightlightFrame(AliasEntities, text, icon);
            }
        }
    }
}
