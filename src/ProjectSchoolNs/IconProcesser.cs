/*
 * Assigns mat to every SpriteRenderer on this object and its active children when Process is
 * called.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public class IconProcesser : MonoBehaviour
    {
        public Material mat;

        public void Process()
        { 
            SpriteRenderer[] mfs = this.transform.GetComponentsInChildren<SpriteRenderer>();

            foreach (SpriteRenderer r in mfs)
            {
                r.material = mat;
            }
        }
    }
}
