/*
 * Shows a single trade entry in the shop UI, bound to a Tradable. RefreshUI fills the icon, name
 * and count, and tints the background by the tradable's concrete type. It also dims the block when
 * the item cannot be traded, and sends left and right clicks to the tradable's own callbacks.
 * GetTipsData picks a hover tip by the same type tests and falls back to the base widget's tips.
 */
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FrameworkNs;
using TMPro;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public class TradeBlock : DataUIWidgetBase<Tradable>
    {
        [SerializeField] Image icon;
        [SerializeField] Image BG;
        [FormerlySerializedAs("name")]
        [SerializeField] TextMeshProUGUI ItemName;
        [SerializeField] TextMeshProUGUI count;

        public UIEventAgent agent;

        public CanvasGroup InteractiveMask;

        protected override bool Tipsable => true;

        /// <summary>
        /// The type tests run in order and the first match wins; a tradable that matches none of
        /// them gets the base tips.
        /// </summary>
        protected override GameObject GetTipsData()
        {
            //具体物品装备，衣柜上的物品，这次都使用普通的tips，不使用GameItemTips

            if (GenericData is TradableGameItem GameItem)
            {
                // Character parts and part groups return early with the base tips. Every other
                // game item falls through to a GameItemTips instance.
                if (GameItem.item.GameItem is CharacterPart part)
                {

                    return base.GetTipsData();
                }
                else if (GameItem.item.GameItem is CharacterPartGroup item)
                {
                    return base.GetTipsData();
                }

                GameObject tips = ObjectTable.GetUIDataInstance("GameItemTips", UILayer.MiddleUI);
                tips.GetComponent<GameItemTips>().SetData(GameItem.item.GameItem);
                return tips;
            }
            else if (GenericData is TradableStudent student)
            {
                // Students get a source relation inspector, fed from the student's scource.
                var tips = ObjectTable.GetUIDataInstanceComponment<StudentSourceRelationInspector>("StudentSourceRelationInspector", UILayer.MiddleUI);
                tips.SetData(student.scource);
                return tips.gameObject;
            }
            else if (GenericData is TradableTeacher teacher)
            {
                // Teachers and currencies get plain text tips, but only the teacher text wraps the
                // name in a localized format.
                GameObject tips =
                    TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("精英教师：{0}", "精英教师：{0}",
                        teacher.getName));

                return tips;
            }
            else if (GenericData is TradableCurrency currency)
            {
                return TipsUtility.GetTextTips(currency.getName);
            }
            else if (GenericData is TradableFurniture furniture)
            {
                // 创建家具Tips
                GameObject furnitureTips = ObjectTable.GetUIDataInstance("FurnitureDetialTips", UILayer.MiddleUI);
                furnitureTips.GetComponent<FurnitureDetialTips>().SetData(furniture.furniture);
                return furnitureTips.gameObject;
            }

            return base.GetTipsData();
        }

        protected override void DestoryTipsData(GameObject destoryObject)
        {
            base.DestoryTipsData(destoryObject);
        }

        protected override void RefreshUI(Tradable data)
        {
            // With null data, the block keeps its previous visuals and click handler.
            if (data == null) return;

            icon.sprite = data.getIcon;
            ItemName.text = data.getName;
            count.text = data.getCount.ToString();

            if (BG != null)
            {
                // The BG sprite is reset to the rounded rectangle on every refresh. Only teachers
                // with a recognised profession replace it below.
                BG.sprite = SpriteTable.GetSprite("I_RoundRectangle_00");
            }

            if (data is TradableCurrency currency)
            {
                //货币颜色染色 在这

                count.color = ColorPlatteUtil.GetCurrencyTypeColor(currency.type);
            }
            else if (data is TradableGameItem gameItem)
            {
                // Contraband items take the contraband tint, and all other items take the value
                // tint.
                if (gameItem.item.GameItem.isContraband)
                {
                    if (BG != null)
                    {
                        BG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_contraband;
                    }
                }
                else
                {
                    if (BG != null)
                    {
                        BG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_value;
                    }
                }
            }
            else if (data is TradableFurniture)
            {
                if (BG != null)
                {
                    BG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_furniture;
                }
            }
            else if (data is TradableTeacher teacher)
            {
                // The profession may be a built-in TeacherConfig or a TeacherModData, and each one
                // supplies a CategoryType for the background lookup. The colour is set to white so
                // the sprite shows untinted. Any other or missing profession leaves BG as it was
                // set above.
                if (teacher.teacher?.CharacterConfig?.Profession is TeacherConfig config)
                {
                    if (BG != null)
                    {
                        BG.color = Color.white;
                        BG.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict(
                            config.CategoryType);
                    }
                }
                else if (teacher.teacher?.CharacterConfig?.Profession is TeacherModData data2)
                {
                    if (BG != null)
                    {
                        BG.color = Color.white;
                        BG.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict(
                            data2.CategoryType);
                    }
                }
            }

            // Assigning here replaces any earlier handler, so refreshing the same block many times
            // still dispatches one click.
            agent.onPointerClick = OnClickBlock;
            // A non-tradable block stays clickable, but the mask's alpha draws it at 60% opacity.
            if (data.tradable)
                InteractiveMask.alpha = 1;
            else
                InteractiveMask.alpha = 0.6f;
        }

        private void OnClickBlock(PointerEventData obj)
        {
            if (GenericData == null) return;
            // Middle and other buttons do nothing, and a missing callback is skipped by the
            // null-conditional invoke.
            if (obj.button == PointerEventData.InputButton.Left)
            {
                GenericData.onLiftClick?.Invoke();
            }
            else if (obj.button == PointerEventData.InputButton.Right)
            {
                GenericData.onRightClick?.Invoke();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }
}
