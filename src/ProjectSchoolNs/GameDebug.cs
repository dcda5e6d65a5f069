/*
 * Exposes the GameManagerV2 singleton on a component; assigning the property does nothing.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public class GameDebug : MonoBehaviour
    {
        public GameManagerV2 GameManagerV2
        {
            get => GameManagerV2.Instance;
            set { }
        }
    }
}
