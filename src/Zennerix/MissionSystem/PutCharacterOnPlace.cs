/*
 * Mission node that moves an input character to a place found by the configured place finder and
 * turns it to that place's rotation. The search starts from the grid cell of the first school
 * gate.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    //放置角色到一个地方
    public class PutCharacterOnPlace : MissionActionNode
    {
        public PlaceFinderTools.FindPlaceConfig putNewCatPlaceFinder;

        public bool inputCharacter;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            CharacterEntity character = null;

            character = this.GetInputValue("inputCharacter", (CharacterEntity)null);

            if (character is not null)
            {
                // Requires at least one school gate, since schoolGates[0] is the search origin;
                // nothing moves when no character is connected or no place is found.
                var place = putNewCatPlaceFinder.Find(TiledMapTransfrom.WorldPosToGridPosToVector3Int(
                    Module<MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position));
                if (place is not null)
                {
                    character.SetPosition(place.GetWorldGroundCenter());
                    character.SetRotation(place.GetWorldRotateY());
                }
            }
        }
    }
}
