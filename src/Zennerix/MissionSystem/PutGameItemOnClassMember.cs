/*
 * Two mission nodes that create count copies of a game item for an input organization.
 * PutGameItemOnClassMember puts each copy into the bag of a randomly picked class member, in the
 * left hand, with the configured hold style and visibility. PutGameItemOnOrganizationInside drops
 * each copy on a random occupied grid cell of the organization's room, shifted by an offset. In
 * both nodes, SaveItem sets the items' NeedSave and IsMissionItem flags together.
 */
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class PutGameItemOnClassMember : MissionActionNode
    {
        public bool inputOrganization;

        public GameItem item;

        public int count;

        public bool SaveItem = true;

        /// <summary>
        /// Passed to AddBagItem as the item's visibility in the bag.
        /// </summary>
        public bool Visable = true;

        /// <summary>
        /// Passed to AddBagItem as the hold style; -1 is the default.
        /// </summary>
        public int holdStyle = -1;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            Class _class = null;

            _class = this.GetInputValue("inputOrganization", (Class)null);
            // A missing class or one without members creates nothing; members are picked
            // independently, so one student can get several items.
            if (_class != null && _class.ClassMember.MemberCount > 0)
            {
                var members = _class.ClassMember.GetMembers();
                var membersCount = members.Count;
                for (int i = 0; i < this.count; i++)
                {
                    int index = UnityEngine.Random.Range(0, membersCount);
                    var student = members[index];
                    var resultItem = Module<GameItemModule>.Instance.CreateGameItem(item, Vector3.zero,
                       UnityEngine.Random.Range(0, 360), false);
                    student.AddBagItem(resultItem, Visable, CharacterBonePart.LeftHand,holdStyle);

                    resultItem.NeedSave = SaveItem;
                    resultItem.IsMissionItem = SaveItem;
                }
            }
        }
    }

    public class PutGameItemOnOrganizationInside : MissionActionNode
    {
        public bool inputOrganization;

        public GameItem item;

        public int count;

        public Vector3 offset;

        public bool SaveItem;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            Organization organization = null;

            organization = this.GetInputValue("inputOrganization", (Organization)null);
            // Nothing is created when the organization is missing or has no map facility.
            if (organization != null && organization.MapFacility != null)
            {
                var grids = organization.MapFacility.Room.Occupy;
                var gridNum = grids.Count;

                for (int i = 0; i < this.count; i++)
                {
                    int index = UnityEngine.Random.Range(0, gridNum);
                    var worldPos = TiledMapTransfrom.GridPosToworldPos(grids[index]);
                    var resultItem = Module<GameItemModule>.Instance.CreateGameItem(item, worldPos + offset,
                       UnityEngine.Random.Range(0, 360), true);


                    resultItem.NeedSave = SaveItem;
                    resultItem.IsMissionItem = SaveItem;
                }
            }
        }
    }
}
