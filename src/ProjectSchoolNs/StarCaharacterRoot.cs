/*
 * Lists the characters marked in StarCharacterSubModule as clickable cards under Root, rebuilding
 * the list whenever a mark changes. A right click on a card opens a context menu whose single
 * entry unmarks that character. Any other button selects the character on the map and focuses on
 * it.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs
{
    public class StarCaharacterRoot : MonoBehaviour
    {
        public SimpleElementContainer<CharacterCardV2> container;
        public CharacterCardV2                         characterCardPrefab;
        public RectTransform                           Root;

        void Awake()
        {
            // Subscribed here and unsubscribed on destroy; the list is filled once right away.
            Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterMarkChanged +=
                RefreshData;
            RefreshData();
        }

        void OnDestroy()
        {
            Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterMarkChanged -=
                RefreshData;
        }

        void RefreshData()
        {
            // The container is created lazily, because the first RefreshData call comes from
            // Awake.
            if (container == null)
                container = new SimpleElementContainer<CharacterCardV2>(
                    characterCardPrefab, Root);
            // One card is taken from the scope for each marked character, in the order
            // MarkCharacters yields them.
            using (var scope = container.InitVisibleElementByScope())
            {
                foreach (var c in Module<CharacterModule>.Instance.StarCharacterSubModule
                                                    .MarkCharacters)
                {
                    var r = scope.TakeOne();
                    r.SetData(c);
                    // Assigned with = rather than +=, so a reused card keeps only the current
                    // handler. The card is read back from UIBlock so each click acts on that
                    // card's own character.
                    r.OnClickCall = (eventData, UIBlock) =>
                    {
                        var card = (CharacterCardV2)UIBlock;
                        if (eventData.button ==
                            UnityEngine.EventSystems
                                       .PointerEventData.InputButton.Right)
                        {
                            CommonUIMenu.NewMenu(
                                card.rectTransform(),
                                "",
                                new[]
                                {
                                    CommonUIMenu.CommonUIMenuElement
                                                .NewCommonUIMenuElement(
                                                     "congeIcon",
                                                     FrameworkNs.Framework
                                                              .I18nMgr
                                                              .GetText(
                                                                   "取消关注"),
                                                     () =>
                                                     {
                                                         // Removes the mark from this card's character when
                                                         // the menu entry is chosen.
                                                         card.curCharacter
                                                            .UnMarkCharacter();
                                                     })
                                }, "CommonUIMenu");
                        }
                        else
                        {
                            // Selection happens before the focus call.
                            Module<MapModule>.Instance.MapSelecterSubModule
                                        .SelectObject(card.curCharacter);
                            card.curCharacter.Focus();
                        }
                    };
                }
            }
        }
    }
}
