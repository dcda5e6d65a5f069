/*
 * Level-up effect that shows the previous and new level icons and relays its completion to the
 * callback given in SetLevel.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.SchoolNs;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ChallengeNs
{
    public class SchoolLevelUpEff : MonoBehaviour
    {
        [SerializeField]
        Image oldLevelImg;
        [SerializeField]
        Image newLevelImg;
        Action callback;

        /// <summary>
        /// level must be at least 1, since level - 1 also indexes the table.
        /// </summary>
        public void SetLevel(int level, Action callback)
        {
            this.callback = callback;
            oldLevelImg.sprite = SpriteTable.GetSprite(Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[level - 1].bigIcon);
            newLevelImg.sprite = SpriteTable.GetSprite(Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[level].bigIcon);
        }

        public void Completed()
        {
            callback?.Invoke();
        }
    }
}
