/*
 * Rotates two clock hands each frame, in edit mode too, from the time module's normalized time, or
 * from the debug slider while debug is on.
 */
using ProjectSchoolNs.TimeNs;
using UnityEngine;

[ExecuteInEditMode]
public class BigBenClock : MonoBehaviour
{
    public GameObject TimePointer1;
    public GameObject TimePointer2;

    public bool debug;

    [Range(0, 1)]
    public float debugTime;

    void Update()
    {
        float t;
        if (debug)
        {
            t = debugTime * 2f;
        }
        else
        {
            t = FrameworkNs.Module<TimeModule>.Instance.normalizedTime * 2f;
        }
        // With t = 0.5 (normalized 0.25), this hand sits at -180° and the second at -2160°, since
        // it turns twelve times as fast; negative z angles turn clockwise.
        TimePointer1.gameObject.transform.localRotation = Quaternion.Euler(0, 0, t * -360);
        TimePointer2.gameObject.transform.localRotation = Quaternion.Euler(0, 0, t * -360 * 12);
    }
}
