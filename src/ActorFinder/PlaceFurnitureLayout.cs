/*
 * Two layouts that turn a furniture transform into a point local to the current actor's
 * actorPoint, with its yaw taken relative to that point. PlaceFurnitureLayout picks the id-th
 * entry of the circle place's furniture array for the selector type. FurnitureTrainLayout ignores
 * id and uses the current student's club member slot.
 */
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ActorFinder
{
    [OdinSerializeFlag]
    public class PlaceFurnitureLayout: ActorLayout
    {
        public InteractiveSlotSelector type;
        public override Vector4 GetlocalPoint(int id)
        {
            // A missing circle, place, furniture map, entry or actor point yields zero instead of
            // throwing. Out-of-range ids also give zero rather than clamping.
            if(circle == null || circle.place == null || circle.place.furnitures == null)
            {
                return Vector4.zero;
            }
            if (!circle.place.furnitures.TryGetValue(type, out var values))
            {
                return Vector4.zero;
            }
            if (values == null || curentActor == null || curentActor.actorPoint == null)
            {
                return Vector4.zero;
            }
            if (id >= 0 && id < values.Length)
            {
                if (values[id] == null)
                {
                    return Vector4.zero;
                }
                // The position goes through the actor point's world-to-local matrix. The rotation
                // is combined with that matrix's rotation, so the yaw is relative to the actor
                // point.
                var V = curentActor.actorPoint.worldToLocalMatrix.MultiplyPoint(values[id].transform.position);
                var R = curentActor.actorPoint.worldToLocalMatrix.rotation * values[id].transform.rotation;
                return Helpers.MergeV3AndFloat(V, R.eulerAngles.y);
            }
            return Vector4.zero;
        }
    }

    [OdinSerializeFlag]
    public class FurnitureTrainLayout : ActorLayout
    {
        public override Vector4 GetlocalPoint(int id)
        {
            if (!(character?.Job is Student student))
            {
                return default;
            }
            var slot = student.clubMember?.slot;
            // Uses Unity object truthiness, so a destroyed slot also returns default.
            if (!slot)
            {
                return default;
            }
            var V = curentActor.actorPoint.worldToLocalMatrix.MultiplyPoint(slot.transform.position);
            var R = curentActor.actorPoint.worldToLocalMatrix.rotation * slot.transform.rotation;
            return Helpers.MergeV3AndFloat(V, R.eulerAngles.y);

        }
    }
}
