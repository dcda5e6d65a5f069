/*
 * Holds GPU-instanced objects and a list of (min, max) bound pairs produced by an instance graph.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace Zennerix.Procedural
{
    [Serializable]
    public class InstanceData
    {
        public readonly List<GPUInstancingObject> InstanceObjects = new List<GPUInstancingObject>();


        public readonly List<(Vector3 min, Vector3 max)> bounds = new List<(Vector3 min, Vector3 max)>();
    }
}
