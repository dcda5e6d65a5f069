/*
 * Maps names to scene transforms set up in the inspector, building a lookup in Awake for
 * TryGetPoint.
 */
using System;
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class CutsceneAndMissionPoint : MonoBehaviour
    {
        public List<Point> points;

        public Dictionary<string, Point> CutsceneAndMissionPointMap;

        private void Awake()
        {
            CutsceneAndMissionPointMap = new Dictionary<string, Point>();
            foreach (var item in points)
            {
                // Dictionary.Add throws on a duplicate or null name.
                CutsceneAndMissionPointMap.Add(item.name, item);
            }
        }
        [Serializable]
        public struct Point
        {
            public string name;
            public Transform pos;
        }
        public Point TryGetPoint(string name)
        {
            if (CutsceneAndMissionPointMap.ContainsKey(name))
            {
                return CutsceneAndMissionPointMap[name];
            }
            // Unknown names give a default Point whose name and pos are null.
            return default;
        }
    }
}
