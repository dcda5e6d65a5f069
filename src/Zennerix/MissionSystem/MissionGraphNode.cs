/*
 * Gives mission graph nodes a persistent non-zero id, a cached link to their MissionGrph, and a
 * per-node state record. It exposes public Init, Release, Write, Read and AfterRead entry points
 * that forward to empty virtual hooks for subclasses. It can also run the action node wired to one
 * of its output ports.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Playables;
using XNode;

namespace Zennerix.MissionSystem
{
    public class MissionGraphNode : XNode.Node, Zennerix.MissionSystem.IMissionGraphNode
    {
        MissionGrph missionGrph;


        [Node.HideInNodeUI]
        public MissionGraphNodeStateData NodeStateData { get; set; }

        [XNode.Node.HideInNodeUI]
        [UniqueId]
        [SerializeField]
        protected long nodeId;
        [Node.HideInNodeUI]
        public long NodeId
        {
            get
            {
                // An id of 0 means unassigned; a fresh unique id is created on first read and kept
                // in the serialized field.
                if(nodeId == 0) nodeId = FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId();
                return nodeId;
            }
            set
            {
                nodeId = value;
            }
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            if(nodeId == 0)
                nodeId = FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId();
        }

        protected MissionGrph CurrentMission
        {
            get
            {
                // The graph is cast once and cached; a graph that is not a MissionGrph makes this
                // cast throw.
                if(missionGrph == null)
                    missionGrph = (MissionGrph)graph;
                return missionGrph;
            }
        }

        public void InitNode()
        {
            OnInitNode();
        }

        public void ReleaseNode()
        {
            OnReleaseNode();
        }

        public void WriteToStateData()
        {
            OnWriteToStateData();
        }

        public void ReadFromStateData()
        {
            // NodeStateData must be set before this call, because the saved id replaces the node's
            // own id before the subclass hook reads state.
            nodeId = NodeStateData.Id;
            OnReadFromStateData();
        }

        public void AfterReadFromStateData()
        {
            OnAfterReadFromStateData();
        }

        public bool TryActionConnectNode(string portName)
        {
            var outputPort = GetOutputPort(portName);
            if(outputPort == null)
                return false;
            if(!outputPort.IsConnected)
                return false;
            // Only the port's first connection is followed, even when more are attached.
            var endPort = outputPort.Connection;
            if(!(endPort.node is I_MissionAction action))
                return false;
            try
            {
                action.Action(endPort.fieldName);
            }
            catch(System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            // Returns true once the action has been invoked, even if it threw. False means there
            // was no port, no connection, or a target that is not an action.
            return true;
        }

        protected virtual void OnInitNode()
        {
        }

        protected virtual void OnReleaseNode()
        {
        }

        protected virtual void OnWriteToStateData()
        {
        }

        protected virtual void OnReadFromStateData()
        {
        }

        protected virtual void OnAfterReadFromStateData()
        {
        }

        protected override object OnGetValue(XNode.NodePort port)
        {
            return base.OnGetValue(port);
        }

    }
}
