/*
 * Adapts a CharacterCardV2 to a list-view cell for one character. While enabled, card clicks go to
 * the owning cell proxy. Setting data fills the card and marks it selected when the context
 * reports the owner's index as selected.
 */
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class CharacterCardProxy : ListViewCell<CharacterEntity>
    {
        public CharacterListViewCellProxy Owner;
        public CharacterCardV2 Target;

        private void OnEnable()
        {
            Target.OnClickCall = OnClick;
        }

        private void OnDisable()
        {
            Target.OnClickCall = null;
        }

        private void OnClick(UnityEngine.EventSystems.PointerEventData eventdata, ICommonUIElement element)
        {
            Owner.ClickCell(eventdata);
        }

        protected override void OnSetData(CharacterEntity data)
        {
            Target.SetData(data);
            Target.IsSelected = Context.IsSelected(Owner.Index);
        }
    }
}
