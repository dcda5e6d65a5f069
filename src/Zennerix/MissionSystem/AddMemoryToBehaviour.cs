/*
 * Writes a float under a configurable key, "SlotIndex" by default, into the memory of the
 * character's current behaviour; it does nothing when the character, behaviour or memory is null.
 */
using Zennerix.CharacterSystem;
using XNode;

namespace Zennerix.MissionSystem
{
    public class AddMemoryToBehaviour : CharacterEventEffect
    {
        public string key = "SlotIndex";
        public float value;

        public override void Invoke(CharacterEntity character)
        {
            if (character == null)
                return;
            if (character.currentBehaviour==null)
                return;
            if (character.currentBehaviour.Memory == null)
                return;
            character.currentBehaviour.Memory.SetPorperty(key, value);
        }
    }

}
