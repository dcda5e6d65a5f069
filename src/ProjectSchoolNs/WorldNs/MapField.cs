/*
 * Map field sources give a layer, the initial grid cells and a float range, and service sources
 * add an integer capacity. Also declares the OnMapCreate callback, which takes a grid position.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.Map;
using Newtonsoft.Json;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace ProjectSchoolNs.WorldNs
{
    public interface I_MapFieldSource
    {
        MapFieldLayer layer { get; }
        IEnumerable<Vector3Int> GetInitialGrids();
        float range { get; }
    }

    public interface I_ServiceSource : I_MapFieldSource
    {
        int capacity { get; }
    }

    public delegate void OnMapCreate(Vector3Int pos);
}
