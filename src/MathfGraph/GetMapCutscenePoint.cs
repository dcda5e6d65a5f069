/*
 * Looks up a named point in the map's outside area and outputs the whole point, its position or
 * its rotation, chosen by the name of the port being read; any other port, or a missing MapModule,
 * gives null.
 */
using FrameworkNs;
using XNode;

namespace MathfGraph
{
    public class GetMapCutscenePoint : Node
    {
        public string PointName;
        public ProjectSchoolNs.CutsceneAndMissionPoint.Point outPoint;
        public UnityEngine.Vector3 outposition;
        public UnityEngine.Quaternion outrotation;        
        protected override object OnGetValue(NodePort port)
        {
            if (Module<ProjectSchoolNs.WorldNs.MapModule>.Instance == null) return null;
            // Each branch repeats the TryGetPoint lookup, so reading several ports performs one
            // lookup per port.
            if (port.fieldName == nameof(outposition))
            {
                return Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.OutSideSubModule.outside.point.TryGetPoint(PointName).pos.position;
            }
            else if (port.fieldName == nameof(outrotation))
            {
                return Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.OutSideSubModule.outside.point.TryGetPoint(PointName).pos.rotation;
            }
            else if (port.fieldName == nameof(outPoint))
            {
                return Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.OutSideSubModule.outside.point.TryGetPoint(PointName);
            }
            return null;
        }
    }

}
