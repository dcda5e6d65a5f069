/*
 * Wraps a BlockContainer as a list-view cell for a group of characters. Each time the cell
 * receives a group, it re-initialises the container's table handler and then passes the group on.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class CharacterCardGroupProxy : ListViewCell<IViewDataGroup<CharacterEntity, CharacterEntityGroupContext>>
    {
        public CharacterListViewCellProxy Owner;

        public BlockContainer Target;

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        protected override void OnSetData(IViewDataGroup<CharacterEntity, CharacterEntityGroupContext> data)
        {
            Target.InitTableBoxHandler();
            Target.SetData(data);
        }
    }
}
