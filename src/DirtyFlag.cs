/*
 * Boolean change marker. Callers raise it with SetDirty or the cached SetDirtyAction delegate,
 * test it as a plain bool through the implicit conversion, and clear it with Wash once the change
 * has been handled.
 */
using System.Runtime.CompilerServices;
using FrameworkNs;
using Zennerix;
using Zennerix.Map.Object;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.WorldNs;
using Unity.Mathematics;
using ProjectSchoolNs;
using UnityEngine;

public class DirtyFlag
{
    bool dirty = false;

    private System.Action setDirtyAction;

    internal bool IsDirty
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => dirty;
    }

    /// <summary>
    /// The delegate is created on first read and returned on every later read, so no new delegate
    /// is allocated each time.
    /// </summary>
    public System.Action SetDirtyAction => setDirtyAction ?? (setDirtyAction = SetDirty);

    public DirtyFlag()
    {
        dirty = false;
    }
    public DirtyFlag(bool dirty)
    {
        this.dirty = dirty;
    }

    public void SetDirty()
    {
        dirty = true;
    }

    internal void Wash()
    {
        dirty = false;
    }
    
    /// <summary>
    /// This lets `if (flag)` test the state; the flag itself must not be null.
    /// </summary>
    public static implicit operator bool(DirtyFlag dirtyFlag)
    {
        return dirtyFlag.IsDirty;
    }
}
