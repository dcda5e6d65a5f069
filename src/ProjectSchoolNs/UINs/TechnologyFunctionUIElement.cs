/*
 * Shows one technology function as an icon plus an optional level star, both looked up in
 * TechnologyModule.functionBlocks by the function id. SetData stores the function and fills the
 * visuals, and the hover tip repeats the lookup to show the block's name and description.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.TechnologyNs;

namespace ProjectSchoolNs.UINs
{
    public class TechnologyFunctionUIElement : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image star;
        [SerializeField] private TipsBlock tips;

        private TechnologyFunction function;

        private void Awake()
        {
            // The tips block calls GetTips when a tip is needed, so the text reflects the function
            // from the latest SetData.
            tips.getTipsObject = GetTips;
        }

        private GameObject GetTips()
        {
            if (function == null)
            {
                return null;
            }

            if (!Module<TechnologyModule>.Instance.functionBlocks.TryGetValue(function.id, out var result))
            {
                return null;
            }

            return TipsUtility.GetTextTips($"{result.nameI18n.GetText()}：\r\n{result.desciptionI18n.GetText()}");
        }

        public void SetData(TechnologyFunction function)
        {
            this.function = function;

            // The function is stored before this lookup, so an unknown id leaves the old icon and
            // star in place while the tip returns null.
            if (!Module<TechnologyModule>.Instance.functionBlocks.TryGetValue(function.id, out var result))
            {
                return;
            }

            icon.sprite = result.icon;

            if (function.level > 0)
            {
                if (!star.gameObject.activeSelf)
                {
                    star.gameObject.SetActive(true);
                }

                // Levels are 1-based against a 0-based star table: level 1 uses star 0 and level 3
                // uses star 2, while level 0 or below hides the star.
                star.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetStar(function.level - 1);
            }
            else
            {
                if (star.gameObject.activeSelf)
                {
                    star.gameObject.SetActive(false);
                }
            }
        }
    }
}
