/*
 * Contract that creates meshes, registers and unregisters Unity objects, and releases them one by
 * one, by type, or all at once.
 */
using UnityEngine;

namespace ProjectSchoolNs.DynamicAssetNs
{
    public interface IDynamicAssetProvider
    {
        Mesh NewMesh();
        bool Register(Object asset);
        bool Unregister(Object asset);

        void Release(ref Object asset);
        void Release<T>() where T : Object;
        void ReleaseAll();
    }
}
