/*
 * Generates a chain of 100 VehiclePathNode objects, sampled at even lengths along a cardinal path
 * and parented to this object.
 */
using UnityEngine;
using UnityExtensions.Paths;

namespace ProjectSchoolNs
{
    public class GenVP : MonoBehaviour
    {
        public CardinalPath Path;
        public bool Revarse;
        private void Gen()
        {
            float fullLength = Path.length;

            VehiclePathNode lastNode = null;
            
            int count = 100;
            for (int i = 0; i < count; i++)
            {
                GameObject vpGo = new GameObject();
                Path.Location loc;
                if (Revarse)
                {
                    // Reversed sampling starts at the full length and steps back, so i = 25 gives
                    // 75% of the length. The last sample is at 1% and never reaches 0.
                    loc = Path.GetLocationByLength(fullLength - ((float) i / count) * fullLength);
                }
                else
                {
                    loc = Path.GetLocationByLength(((float) i / count) * fullLength); 
                }
               
                vpGo.transform.SetParent(transform);
                vpGo.transform.position = Path.GetPoint(loc);

                VehiclePathNode vp = vpGo.AddComponent<VehiclePathNode>();
                
                if (lastNode != null)
                {
                    // Each node links to the node created before it, so the links point back
                    // toward the first sample.
                    vp.targetNodes.Add(lastNode);
                }

                lastNode = vp;
            }
        }
    }
}
