/*
 * Finds a map point Transform by tag, either a random one or the one nearest a given position, and
 * outputs its position or rotation. The node and its runtime behaviour both route through the
 * static GetValueFromOperator, which reads inputs from whichever operator it is given. The
 * behaviour caches random results per port until Reset, so repeated reads within one run stay
 * stable, while nearest lookups are recomputed each time.
 */
using BehaviourNs;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class GetMapPoint : ExecutableNode
    {
        public enum FandTag
        {
            random,
            nearest
        }
        public string PointTag;
        public Vector3 nearestPosition;
        public Vector3 outPos;
        public Quaternion outRotation;
        public FandTag fandTag;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }
        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetMapPointBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetMapPoint node, NodePort nodePort)
        {
            // A connected PointTag input wins; otherwise the field's own value is the fallback.
            string tag = nodeOperator.GetInputValue<string>(nameof(PointTag), node.PointTag);
            Transform transform = null;
            switch (node.fandTag)
            {
                case FandTag.random:
                    transform = Module<MapModule>.Instance.MapRoot.GetRandomPoint(tag);
                    break;
                case FandTag.nearest:
                    Vector3 pos = nodeOperator.GetInputValue($"{nameof(nearestPosition)}", node.nearestPosition);
                    transform = Module<MapModule>.Instance.MapRoot.GetNearestPoint(tag,pos);
                    break;
            }
            // No matching point yields null for every port; outPos gives the position and any
            // other port, outRotation included, the rotation.
            if (transform != null)
            {
                if (nodePort.fieldName == nameof(outPos))
                {
                    return transform.position;
                }
                else
                {
                    return transform.rotation;
                }
            }
            else
            {
                return null;
            }
        }
        public class GetMapPointBehaviour : GenericExecutableNodeBehaviour<GetMapPoint>, IResettableNodeBehaviour
        {
           bool isFindRandomPos;
            object randomPos;
           bool isFindRandomRot;
            object randomRot;

            public void Reset()
            {
                isFindRandomPos = false;
                isFindRandomRot = false;
            }

            protected override object OnGetValue(NodePort nodePort)
            {
                if(Node.fandTag != FandTag.random)
                {
                    return GetValueFromOperator(this, Node, nodePort);
                }
                if(nodePort.fieldName == nameof(outPos))
                {
                    // The flag is set before the lookup, so a null result is cached too and not
                    // retried until Reset.
                    if (isFindRandomPos) return randomPos;
                    isFindRandomPos = true;
                    randomPos = GetValueFromOperator(this, Node, nodePort);
                    return randomPos;
                }
                else
                {
                    if (isFindRandomRot) return randomRot;
                    isFindRandomRot = true;
                    randomRot = GetValueFromOperator(this, Node, nodePort);
                    return randomRot;
                }
            }
        }
    }
}
