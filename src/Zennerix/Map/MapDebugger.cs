/*
 * Empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Zennerix.Map
{
    
    public class MapDebugger : MonoBehaviour
    {
        
    }
}
