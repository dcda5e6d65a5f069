/*
 * Fills a tooltip for a tag with its name, its description and one effect block for each effect
 * that has text or an icon. Effect blocks come from a SimpleElementContainer created on first use
 * with CreatEffectBlock, which loads them from ObjectTable and parents them under poolRoot. If an
 * effect's GetInfo or GetIcon throws, the exception is logged. That effect is skipped only when
 * neither value was obtained, so one failing effect does not stop the rest from showing.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.TagBuffNs;
using TMPro;
using UnityEngine;
using FrameworkNs.UINs;
using ProjectSchoolNs.Core.CharacterSystem;

namespace ProjectSchoolNs
{
    public class TagTips : MonoBehaviour
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Describe;  
        public RectTransform   poolRoot;
        public void SetData(Tag item)
        {
            tagItem = item;
            Name.text = item.GetTagName();
            Describe.text = item.GetTipsInfo;
            if (effectblocks == null)
            {
                effectblocks = new SimpleElementContainer<BuffTagEffectTipsBlock>(CreatEffectBlock);
            }

            using (var scope = effectblocks.InitVisibleElementByScope())
            {
                using (var list = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<(string, float)>>())
                {
                    foreach (var effect in item.Effects)
                    {
                        string str = null;
                        Sprite spr = null;
                        try
                        {

                            str = effect.GetInfo();
                            spr = effect.GetIcon();
                            
                        }
                        catch (System.Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }

                        // An effect is shown if it has either text or an icon; for example, an
                        // effect with an icon but empty text still gets a block.
                        if (string.IsNullOrEmpty(str) && spr == null)
                            continue;
                        var block = scope.TakeOne(true);
                        block.gameObject.SetActive(true);
                        block.SetData(effect);
                        block.transform.SetParent(poolRoot);
                    }
                }
            }
        }

        private BuffTagEffectTipsBlock CreatEffectBlock()
        {
            var block = Zennerix.ObjectTable.GetUIDataInstanceComponment<BuffTagEffectTipsBlock>("BuffTipsEffectBlock");
            block.transform.SetParent(poolRoot);
            return block;
        }

        /// <summary>
        /// Last tag passed to SetData.
        /// </summary>
        private Tag                                       tagItem;
        /// <summary>
        /// Created lazily on the first SetData so the factory can use poolRoot.
        /// </summary>
        private SimpleElementContainer<BuffTagEffectTipsBlock> effectblocks;
    }
}
