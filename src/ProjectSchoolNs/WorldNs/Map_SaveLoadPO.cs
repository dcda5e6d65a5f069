/*
 * Serializable save data for procedural structures: one entry per structure, holding its style id
 * and the grid cells it occupies.
 */
using System;
using System.Collections.Generic;
using Zennerix.Map.Object;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    public class ProcedureStructurePO
    {
        public List<ProcedureStructurePOElement> procedureStructurePOElements = new List<ProcedureStructurePOElement>();
    }

    [Serializable]
    public class ProcedureStructurePOElement
    {
        public long styleId;
        public List<Vector3Int> point = new List<Vector3Int>();
    }
}
