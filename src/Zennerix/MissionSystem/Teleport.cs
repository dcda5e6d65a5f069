/*
 * Moves a character to the target transform's position and turns it to that transform's yaw,
 * ignoring pitch and roll.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class Teleport : CharacterEventEffect
    {
        public Transform target;
        private CharacterEntity ce;

        public override void Invoke(CharacterEntity character)
        {

            character.SetPosition(target.position);
            character.SetRotation(target.rotation.eulerAngles.y);

        }

        
    }
}
