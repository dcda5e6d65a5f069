/*
 * Model loading contracts: a three-value load state, and a loader that takes a path and root
 * object, exposes its state, validity flag and loaded model, reports through completion and
 * failure events, and is disposed when done.
 */
using System;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.WorldNs;
using TriLibCore;
using TriLibCore.General;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.ModNs.ModelNs
{
    /// <summary>
    /// Loading is 0, so a fresh default value reads as loading.
    /// </summary>
    public enum ModelLoadState
    {
        Loading,
        Error,
        Finish,
    }

    public interface IModelLoader
    {
        public ModelLoadState State { get; }
        public bool IsValid { get; set; }
        public GameObject Model { get; }

        /// <summary>
        /// Receives the loaded model GameObject.
        /// </summary>
        public event Action<GameObject> OnLoadCompleted;
        public event Action OnLoadFaild;

        void LoadModel(string modelPath, GameObject root);

        /// <summary>
        /// Ends the loader's use.
        /// </summary>
        void Dispose();
    }
}
