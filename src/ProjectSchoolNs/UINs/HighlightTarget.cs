/*
 * Marks a GameObject as a highlight frame target; it adds no members.
 */
using ProjectSchoolNs.HighlightFrameNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class HighlightTarget : MonoBehaviour, IHighlightFrameTarget
    {
    }
}
