/*
 * Combines a group cell and a single-character cell into one list-view cell for characters and
 * exposes their targets. It relays the card's assign-button clicks, together with the cell's
 * current data, to an optional callback.
 */
using System;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class CharacterListViewCellProxy : ViewDataListViewCell<CharacterCardGroupProxy, CharacterCardProxy,
        CharacterEntity, CharacterEntityGroupContext>
    {
        private Action<Button, IViewData<CharacterEntity>> onClickAssign;

        public Action<Button, IViewData<CharacterEntity>> OnClickAssign
        {
            get => onClickAssign;
            set
            {
                // Setting null while no callback is stored returns before dataUI is touched.
                if (onClickAssign == null && value == null)
                    return;

                onClickAssign = value;

                // Removing first keeps at most one InternalClickAssign subscription on the card,
                // however many times this is set; it is added back only for a non-null callback.
                dataUI.Target.onClickAssign -= InternalClickAssign;
                if (onClickAssign != null)
                {
                    dataUI.Target.onClickAssign += InternalClickAssign;
                }
            }
        }

        public BlockContainer BlockContainer => groupUI.Target;

        public CharacterCardV2 CharacterCard => dataUI.Target;

        private void InternalClickAssign(Button sender)
        {
            onClickAssign?.Invoke(sender, Data);
        }
    }
}
