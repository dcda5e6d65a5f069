/*
 * Loads a model by type and path and reports through callbacks; the failure callback is optional
 * and defaults to null.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.ModNs.ModelNs
{
    public interface IModelLoaderGroup
    {
        void LoadModel(string modelType, string modelPath, Action<GameObject> onloadCompleted, Action onloadFaild = null);
    }
}
