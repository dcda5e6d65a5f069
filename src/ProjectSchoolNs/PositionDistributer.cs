/*
 * Lends positions from a serialized set of Transforms to callers keyed by any object. A user keeps
 * the same Transform until Return, and that Transform's current position is read on every request.
 * The free pool is built lazily from the Transforms that are present and is used as a stack.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class PositionDistributer : MonoBehaviour
    {
        Dictionary<object, Transform> useMap = new Dictionary<object, Transform>();

        [SerializeField]
        Transform[] transforms;

        List<Transform> unused;

        public bool HasUnused
        {
            get
            {
                Init();
                return unused.Count > 0;
            }
        }

        void Init()
        {
            if (unused != null) return;
            unused = new List<Transform>();
            if (transforms == null) return;
            foreach (var item in transforms)
            {
                // Unity's bool conversion treats missing or destroyed Transforms as false, so they
                // are skipped.
                if (item == false) continue;
                unused.Add(item);
            }
        }


        public bool TryRequestPosition(object user,out Vector3 position)
        {
            if(ObjectUtility.IsNull(user))
            {
                position = Vector3.zero;
                return false;
            }

            // A user that already holds a Transform gets the same one again, without taking
            // another from the pool.
            if (useMap.TryGetValue(user, out var trans))
            {
                position = trans.position;
                return true;
            }
            Init();
            if (unused.Count <= 0)
            {
                position = Vector3.zero;
                return false;
            }
            // Takes from the end: with transforms A, B, C the first user gets C and the second
            // gets B; Return pushes onto the end, so a returned Transform is the next one handed
            // out.
            var result = unused[^1];
            unused.RemoveAt(unused.Count - 1);
            useMap[user] = result;
            position = result.position;
            return true;
        }
        public Vector3 RequestPosition(object user)
        {
            if (TryRequestPosition(user, out var position)) return position;
            return Vector3.zero;
        }

        public void Return(object user)
        {
            if (user == null) return;
            if (!useMap.Remove(user, out var trans)) return;
            unused.Add(trans);
        }

    }

}
