/*
 * Declares a component that runs in edit mode but has no fields or methods.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.Rendering;
using static FrameworkNs.Framework;

[ExecuteInEditMode]
public class GridPointDrawer : MonoBehaviour
{
    
}
