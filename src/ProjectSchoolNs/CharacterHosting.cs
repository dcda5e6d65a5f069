/*
 * Serializable record for a character hosted by an interactive node. It holds the slot in use, a
 * wait animation, a start time and flags for infinite time and whether hosting has started.
 */
using CharacterBehaviour;
using static CharacterBehaviour.InteractiveNode;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using UnityEngine;

namespace ProjectSchoolNs
{
    [System.Serializable]
    public class CharacterHosting
    {
        public CharacterEntity character;
        public InteractiveNodeBehaviour node;
       public Vector3Int CustonData;
        public InteractiveSlot curSlot;
        public bool infiniteTime;
        public PlayCharacterAnimation waitAnimation;
        public float startTime;
        public bool started;
        
        /// <summary>
        /// Only the character and node are set here; every other field keeps its default (null,
        /// zero or false) until assigned.
        /// </summary>
        public CharacterHosting(CharacterEntity character, InteractiveNodeBehaviour node)
        {
           
            this.character = character;
            this.node = node;
        }
    }

   
}
