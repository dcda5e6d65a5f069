/*
 * Renders one row of a score breakdown: either a group header with a collapse toggle, or an entry
 * owned by an organization, a furniture instance or a building, together with its count. RefreshUI
 * rebinds the toggle every time, so a reused widget keeps no listener from earlier data. Collapse
 * broadcasts the toggle state through GenericData.onGroupCollapse and plays the tween forward or
 * back.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class PurpleStarElementUI : DataUIWidgetBase<PurpleStarElement>
    {
        public Image icon;
        public TextMeshProUGUI dataName;
        public TextMeshProUGUI count;
        public Toggle CollapseBtn;
        public TweenPlayer tween;
        public RectTransform GO;

        protected override void RefreshUI(PurpleStarElement data)
        {
            // Null data leaves the widget showing whatever it had before.
            if (data == null)
            {
                return;
            }

            // Listeners are cleared before anything else, so a row that switches from group to
            // entry keeps no collapse handler.
            CollapseBtn.onValueChanged.RemoveAllListeners();
            CollapseBtn.gameObject.SetActive(data.isGroup);
            if (data.isGroup)
            {
                // Group headers sit flush at the left edge, while entries are indented by 20
                // below.
                GO.offsetMin = new Vector2(0, GO.offsetMin.y);
                // The saved collapse state is set without notify, so restoring it doesn't run
                // Collapse and broadcast a change.
                CollapseBtn.SetIsOnWithoutNotify(data.isCollapse);
                CollapseBtn.onValueChanged.AddListener(Collapse);
                // Header text keys go through I18nMgr; an unlisted group type keeps the previous
                // icon and name.
                switch (data.groupType)
                {
                    case PurpleStarElement.GroupType.building:
                        icon.sprite = SpriteTable.GetSprite("UITiled_0");
                        dataName.text = Framework.I18nMgr.GetText("建筑评分");
                        break;
                    case PurpleStarElement.GroupType.outside:
                        icon.sprite = SpriteTable.GetSprite("UITiled_3");
                        dataName.text = Framework.I18nMgr.GetText("户外评分");
                        break;
                    case PurpleStarElement.GroupType.facility:
                        icon.sprite = SpriteTable.GetSprite("UITiled_1");
                        dataName.text = Framework.I18nMgr.GetText("设施评分");
                        break;
                    default:
                        break;
                }
            }
            else
            {
                GO.offsetMin = new Vector2(20, GO.offsetMin.y);
                // The owner checks are separate ifs; an owner of none of these types keeps the
                // previous icon and name.
                if (data.owner is Organization organization)
                {
                    icon.sprite = organization.GetIcon(false);
                    dataName.text = organization.GetName();
                }

                if (data.owner is FurnitureInstance instance)
                {
                    icon.sprite = instance.furniture.icon;
                    dataName.text = instance.furniture.GetFurnitureName();
                }

                if (data.owner is Building building)
                {
                    icon.sprite = SpriteTable.GetSprite("UITiled_0");
                    dataName.text = building.GetName();
                }
            }
            count.text = data.count.ToString();
        }

        private void Collapse(bool open)
        {
            // Listeners are notified before the tween starts. Opening restarts the tween from 0
            // going forward, and closing plays it backward from its current position.
            GenericData.onGroupCollapse?.Invoke(open);
            if (open)
            {
                tween.normalizedTime = 0;
                tween.SetForwardDirectionAndEnabled();
            }
            else
            {
                tween.SetBackDirectionAndEnabled();
            }
        }
    }
}
