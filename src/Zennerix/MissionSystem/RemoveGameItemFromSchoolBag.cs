/*
 * Mission action that removes items of one template from the school bag, taking each out of both
 * SchoolBagModule and GameItemModule. It removes up to count matches, or every match when
 * removeAll is set.
 */
using ProjectSchoolNs.GameItemNs;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class RemoveGameItemFromSchoolBag : MissionActionNode
    {
        public GameItem item;
        public int count;
        public bool removeAll;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var cur = 0;
            for (var i = 0; i < Module<ProjectSchoolNs.SchoolBagModule>.Instance.SchoolgameItem.Count; i++)
            {
                var v = Module<ProjectSchoolNs.SchoolBagModule>.Instance.SchoolgameItem[i];
                if (v.template.Id == item.Id)
                {
                    Module<ProjectSchoolNs.SchoolBagModule>.Instance.RemoveItem(v);
                    Module<GameItemModule>.Instance.RemoveGameItem(v);
                    cur++;
                    // The next pass re-reads index i, where the following item sits once
                    // RemoveItem has taken v out of SchoolgameItem; Count is re-read on every
                    // pass.
                    i--;
                    if (!removeAll)
                    {
                        // With count 3 and five matches, the loop stops after the third removal; a
                        // count of 0 or less still removes one item because the check runs after
                        // removing.
                        if (cur >= count)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
