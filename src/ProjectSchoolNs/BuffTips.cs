/*
 * Shows a tooltip for one character buff. SetData fills in the name, the description and the
 * remaining time, and builds one effect block for each effect that has something to show. Update
 * then counts the time down every frame and destroys the tooltip once it runs out. SetData must
 * run before Update, because Update reads the stored buff.
 */
using System.Collections.Generic;
using Zennerix;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class BuffTips : MonoBehaviour
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Describe;
        public TextMeshProUGUI TimeRemain;
        CharacterBuffItem buff;
        public RectTransform poolRoot;
        SimpleElementContainer<BuffTagEffectTipsBlock> effectblocks;

        public void SetData(CharacterBuffItem item)
        {
            buff = item;
            Name.text = item.BuffData.GetBuffName();
            Describe.text = item.BuffData.GetTipsDescibe;
            TimeRemain.text = Framework.I18nMgr.GetFormartText("{0}秒", "{0}秒", buff.GetLeftTime());

            // The container is created on first use and reused by later SetData calls; it gets new
            // blocks from CreatEffectBlock.
            effectblocks ??=
                new SimpleElementContainer<BuffTagEffectTipsBlock>(CreatEffectBlock);

            using var initScope = this.effectblocks.InitVisibleElementByScope();
            using var effectDataScope = CollectionPool.GetCollectionScope<List<(string desc, float time)>>();

            foreach (var effectdata in item.Effects)
            {
                if (effectdata == null) continue;
                var icon = effectdata.GetIcon();
                var info = effectdata.GetInfo();

                // An effect with neither an icon nor info text would render an empty block, so it
                // is skipped.
                if (icon == null && string.IsNullOrEmpty(info))
                {
                    continue;
                }

                var block = initScope.TakeOne(true);
                block.gameObject.SetActive(true);
                block.SetData(effectdata);
                block.transform.SetParent(poolRoot);
            }
        }

        public void Update()
        {
            // The "0" format rounds to whole seconds, so 3.6 seconds left shows as 4.
            TimeRemain.text = Framework.I18nMgr.GetFormartText("{0}秒", "{0}秒", buff.GetLeftTime().ToString("0"));
            // Zero or negative time means the buff has ended, so the tooltip removes itself.
            if (buff.GetLeftTime() <= 0)
            {
                if (gameObject)
                {
                    Helpers.DestroySelf(gameObject);
                }
            }
        }

        BuffTagEffectTipsBlock CreatEffectBlock()
        {
            var item = ObjectTable.GetUIDataInstanceComponment<BuffTagEffectTipsBlock>("BuffTipsEffectBlock", UILayer.MiddleUI);
            item.transform.SetParent(poolRoot);
            return item;
        }
    }
}
