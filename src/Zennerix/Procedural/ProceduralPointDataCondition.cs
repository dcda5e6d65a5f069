/*
 * Defines single-point rules that decide whether a grid cell is kept. Each subclass answers Check
 * for one cell. One tests whether the map module has a building at the cell. Another compares one
 * coordinate of the cell against a fixed integer.
 */
using UnityEngine;

namespace Zennerix.Procedural
{
    [System.Serializable]
    public abstract class PointDataCondition
    {
        public abstract bool Check(Vector3Int point);
    }

    //Building
    [System.Serializable]
    public class BuildingCheck : PointDataCondition
    {
        public bool haveBuilding;
        
        /// <summary>
        /// Returns true when the presence of a building at the cell matches `haveBuilding`.
        /// MapModule.GetBuilding is queried once per call.
        /// </summary>
        public override bool Check(Vector3Int point)
        {
            if (haveBuilding)
            {
                return FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.GetBuilding(point) != null;
            }
            else
            {
                return FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.GetBuilding(point) == null;
            }
        }
    }
    

    [System.Serializable]
    public class PointPosition : PointDataCondition
    {
        public enum Axis
        {
            x, y, z
        }

        public Comparision comparision;
        public int comparisionValue;
        public Axis axis;

        /// <summary>
        /// Example: with axis y, comparision Greater and comparisionValue 0, the point (3,1,5)
        /// gives 1 &gt; 0, so the check passes.
        /// </summary>
        public override bool Check(Vector3Int point)
        {
            int value = 0;
            switch (axis)
            {
                case Axis.x:
                    value = point.x;
                    break;
                case Axis.y:
                    value = point.y;
                    break;
                case Axis.z:
                    value = point.z;
                    break;
            }

            switch (comparision)
            {
                case Comparision.Equal:
                    return value == comparisionValue;
                case Comparision.NotEqual:
                    return value != comparisionValue;
                case Comparision.Greater:
                    return value > comparisionValue;
                case Comparision.GreaterOrEqual:
                    return value >= comparisionValue;
                case Comparision.Less:
                    return value < comparisionValue;
                case Comparision.LessOrEqual:
                    return value <= comparisionValue;
            }

            // A comparision value that matches no case lets the point pass.
            return true;
        }
    }
}
