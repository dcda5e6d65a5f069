/*
 * An xNode graph asset that acts as one mission, implementing the IMission lifecycle and
 * IArchiveMission save and load. Init scans the nodes: it gives each MissionGraphNode fresh state
 * data, finds the open, start, end and close trigger nodes and the action nodes, and builds the
 * checkpoint and condition-group lookups. Open, Active, Deactive and Close then invoke those
 * trigger nodes, manage the mission window's UI block and the condition groups, and raise the
 * matching Action events, which Close clears. Writing the archive copies graph and node state into
 * a Mission_PO; reading restores it in three passes over the nodes.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.Common;
using MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using Sirenix.OdinInspector;
using UnityEngine;


namespace Zennerix.MissionSystem
{
    [Serializable]
    [CreateAssetMenu(menuName = "DataTable/System/MissionGrph",fileName = "MissionGrph")]
    public class MissionGrph : XNode.NodeGraph,IArchiveMission,IMission
    {
        public bool IsObsolete;
        [HideInInspector]
        public string MissionName;
        [HideInInspector]
        public string MissionComment;
        public I18nText MissionNameI18n;
        [Multiline(5)]
        public I18nText MissionCommentI18n;
        [UniqueId]
        public long MissionId;
        public bool isSemesterMission;
        public bool DontSave;



        public Optional<RuntimePlatform>[] LitmitPlatforms;

        /// <summary>
        /// The NonSerialized collections and node references below are rebuilt by InltMission at
        /// runtime rather than stored in the asset.
        /// </summary>
        [NonSerialized]
        public List<MissionActionNode> actions;
        [NonSerialized]
        public MissionUIBlock UIelement;
        /// <summary>
        /// Set by InvokCheckPoint, and written to and read back from the archive.
        /// </summary>
        [NonSerialized]
        public string CurrentCheckPointName;
        [NonSerialized] public Dictionary<string,ConditionGroupNode> ConditionGroupDic = new Dictionary<string, ConditionGroupNode>();
        [NonSerialized] public Dictionary<string, MissionCheckPointNode> CheckPointDic = new Dictionary<string, MissionCheckPointNode>();

        [NonSerialized]
        public OnMissionOpenNode OnOpen;
        [NonSerialized]
        public OnMissionStartNode OnActive;
        [NonSerialized]
        public OnMissionEndNode OnDeActive;
        [NonSerialized]
        public OnMissionCloseNode OnClose;

        [NonSerialized]
        public Action OnMissionOpen;
        [NonSerialized]
        public Action OnMissionStart;
        [NonSerialized]
        public Action OnMissionEnd;
        [NonSerialized]
        public Action OnMissionClose;

        /// <summary>
        /// True from StartMission until EndMission or CloseMission; it keeps StartMission and
        /// EndMission from running twice.
        /// </summary>
        [NonSerialized]
        public bool IsActive;
        [NonSerialized]
        public bool IsClose;

        [NonSerialized]
        public List<IHighlightFrameNode> HightframeList;

        public TimeLimitNode currentActiveTimeLimitNode;
        
        


        #region SaveAndLoad

        void IArchiveMission.WriteToArchive(ProjectSchoolNs.MissionNs.Mission_PO missionPO)
        {
            // A new GraphStateData replaces any earlier one on every save.
            MissionGraphStateData data = missionPO.GraphStateData = new MissionGraphStateData();

            data.InstanceId = InstanceId;

            data.State = state;

            data.CurrentCheckPointName = CurrentCheckPointName;

            data.NodeStates.Clear();
            for (int i = 0; i < nodes.Count; i++)
            {
                // Each node writes into its NodeStateData before that object is added; a node that
                // throws is logged and left out, so the other nodes still save.
                if (nodes[i] is MissionGraphNode node)
                {
                    try
                    {
                        node.WriteToStateData();
                        data.NodeStates.Add(node.NodeStateData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            // Dynamic properties, including bound objects from AddBindingObject, are saved
            // alongside the node states.
            this.porperty.WriteToSVD(data.DynamicProperty);
        }

        void IArchiveMission.ReadFromArchive(ProjectSchoolNs.MissionNs.Mission_PO missionPO)
        {
            var data = missionPO.GraphStateData;
            // Without GraphStateData the graph stays as Init left it.
            if (data == null)
            {
                return;
            }

            state = data.State;

            this.porperty.ReadBySVD(data.DynamicProperty);

            // A pooled dictionary from node id to saved state, returned when the scope ends; if
            // two entries share an Id, the later one wins. Each entry gets its graph
            // back-reference here.
            using (var scope = CollectionPool.GetCollectionScope<Dictionary<long,MissionGraphNodeStateData>>())
            {
                foreach (var item in data.NodeStates)
                {
                    scope.Collection[item.Id] = item;
                    item.MissionGraph = this;
                }

                for (int i = 0; i < nodes.Count; i++)
                {
                    // Nodes with no saved entry keep the fresh state data from InltMission.
                    if (nodes[i] is MissionGraphNode node &&
                        scope.Collection.TryGetValue(node.NodeId, out var stateData))
                    {
                        node.NodeStateData = stateData;
                    }
                }

                // Three separate passes: every node gets its data, then every node reads, then
                // every node runs AfterReadFromStateData. The last pass can therefore rely on all
                // nodes having read their own state. An exception is logged per node and does not
                // stop the pass.
                for (int i = 0; i < nodes.Count; i++)
                {
                    if (nodes[i] is MissionGraphNode node)
                    {
                        try
                        {
                            node.ReadFromStateData();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }

                for (int i = 0; i < nodes.Count; i++)
                {
                    if (nodes[i] is MissionGraphNode node)
                    {
                        try
                        {
                            node.AfterReadFromStateData();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }

                CurrentCheckPointName = data.CurrentCheckPointName;
                
                // An Opened mission re-applies each condition group's stored Enable with false as
                // the second argument. An Actived mission only recreates its UI block, without
                // invoking OnActive or OnMissionStart. Other states restore nothing more here.
                switch (state)
                {
                    case MissionState.Opened:
                        IsActive = false;
                        foreach (var item in ConditionGroupDic)
                        {
                            item.Value.SetEnable(item.Value.Enable,false);
                        }
                        break;
                    case MissionState.Actived:
                        IsActive = true;
                        UIelement = CreateUIBlock();
                        break;
                }
            }
        }

        #endregion
        
        #region I18TFunction
        [PostI18nText]
        public string GetMissionName()
        {
            return MissionNameI18n.GetText();
        }
        [PostI18nText]
        public string GetMissionComment()
        {
            return MissionCommentI18n.GetText();
        }

        /// <summary>
        /// The serialized backing field; the porperty getter rebuilds it from MissionNameI18n.Value
        /// if it is null.
        /// </summary>
        [HideInInspector] public DynamicPorperty _porperty = new DynamicPorperty();
        
        public DynamicPorperty porperty
        {
            get
            {
                if (_porperty == null)
                {
                    _porperty = new DynamicPorperty(this.MissionNameI18n.Value);
                }
                return _porperty;
            }
            set
            {
                _porperty = value;
            }
        }

        /// <summary>
        /// Stores obj under key in the dynamic properties, so it is part of what WriteToArchive
        /// saves; RemoveBindingObject drops it by key.
        /// </summary>
        public void AddBindingObject(string key,object obj)
        {
            porperty.SetPorperty(key, obj);
        }

        public void RemoveBindingObject(string key)
        {
            porperty.RemovePorperty(key);
        }

        #endregion
        #region Function
        /// <summary>
        /// Replaces all four collections, so calling it again drops earlier registrations. Each
        /// MissionGraphNode gets new state data tied to this graph before its InitNode runs.
        /// </summary>
        public void InltMission()
        {
            actions = new List<MissionActionNode>();
            HightframeList = new List<IHighlightFrameNode>();
            CheckPointDic = new Dictionary<string, MissionCheckPointNode>();
            ConditionGroupDic = new Dictionary<string, ConditionGroupNode>();
            foreach (XNode.Node node in nodes)
            {

                if (node == null)
                {
                    continue;
                }
                
                if (node is MissionGraphNode missionGraphNode)
                {
                    missionGraphNode.NodeStateData = new MissionGraphNodeStateData(missionGraphNode.NodeId){MissionGraph = this};
                    missionGraphNode.InitNode();   
                }
                
                var temp = node.GetType();
                // Only direct subclasses of MissionActionNode count; a class two levels down is
                // not added.
                if (temp.BaseType == typeof(MissionActionNode))
                {
                    actions.Add((MissionActionNode)node);
                }

                // These checks use exact types; if a graph holds several nodes of one type, the
                // last one found is kept.
                if (temp == typeof(OnMissionOpenNode))
                {
                    OnOpen = (OnMissionOpenNode) node;    
                }

                if (temp == typeof(OnMissionCloseNode))
                {
                    OnClose = (OnMissionCloseNode) node;
                }
                if (temp == typeof(OnMissionStartNode))
                {
                    OnActive = (OnMissionStartNode) node;
                }
                if (temp == typeof(OnMissionEndNode))
                {
                    OnDeActive = (OnMissionEndNode) node;
                }
                if (temp == typeof(MissionCheckPointNode))
                {
                    var checkPointNode = (MissionCheckPointNode) node;
                    // Assigning the name to itself runs the setter, which registers the node in
                    // CheckPointDic and creates a GUID name if it has none.
                    checkPointNode.CheckPointName = checkPointNode.CheckPointName;
                }
                
                if (temp == typeof(ConditionGroupNode))
                {
                    var conditionGroupNode = (ConditionGroupNode) node;
                    // The same self-assignment runs the ConditionGroupName setter for condition
                    // groups.
                    conditionGroupNode.ConditionGroupName = conditionGroupNode.ConditionGroupName;
                }
            }
        }

        
        /// <summary>
        /// Needs Init to have found OnOpen. Condition groups are applied with false as the second
        /// argument while the game is processing an archive.
        /// </summary>
        protected void OpenMission()
        {
            OnOpen.Invok();
            foreach (var item in  ConditionGroupDic)
            {
                item.Value.SetEnable(item.Value.Enable, !Singleton<GameLoadingManager>.Instance.IsProcessArchive);                
            }
            OnMissionOpen?.Invoke();
        }
        protected virtual void StartMission()
        {
            // A second call while active returns early, so it makes no second UI block and raises
            // no second event.
            if (IsActive)
            {
                return;
            }
            // The block exists before OnActive runs and before OnMissionStart subscribers are
            // called.
            UIelement = CreateUIBlock();
            IsActive = true;
            OnActive.Invok();
            OnMissionStart?.Invoke();
        }
        /// <summary>
        /// The UI block StartMission creates; a semester stage uses its stage block.
        /// </summary>
        protected virtual MissionUIBlock CreateUIBlock()
        {
            return MissionWindow.Instance.CreateMissionBlock(this);
        }
        /// <summary>
        /// Calling this while inactive does nothing. A semester mission's block leaves the mission
        /// window at once, with no end tween.
        /// </summary>
        protected void EndMission(MissionDeactiveType missionDeactiveType = MissionDeactiveType.Succeed)
        {
            if (!IsActive)
            {
                return;
            }
            // OnDeActive runs while IsActive is still true; OnMissionEnd fires after the block is
            // gone.
            OnDeActive.Invok();
            IsActive = false;

                if (!isSemesterMission)
                {
                    UIelement.Destory(missionDeactiveType);    
                }
                else
                {
                    MissionWindow.Instance.DestroyMissionBlock(UIelement);
                }
            OnMissionEnd?.Invoke();
        }
        protected void CloseMission()
        {
            // Closing an active mission hides its condition groups from the mission window and
            // removes a non-semester block; an opened mission skips this step.
            if (IsActive)
            {
                foreach (var item in this.ConditionGroupDic)
                {
                    item.Value.ShowInMissionWindow = false;
                }

                IsActive = false;
                if (!isSemesterMission)
                {
                    UIelement.Destory(MissionDeactiveType.Succeed);
                }
            }
            // Every enabled condition group is switched off, again with false as the second
            // argument while an archive is processing.
            foreach (var item in this.ConditionGroupDic)
            {
                if (item.Value.Enable)
                {
                    item.Value.SetEnable(false, !Singleton<GameLoadingManager>.Instance.IsProcessArchive);                
                }
            }
            
            OnClose.Invok();
            IsClose = true;


            foreach (var item in HightframeList)
            {
                item.Clean();
            }
            
            // Subscribers get this last event; then all four events are cleared, so none fire
            // again.
            OnMissionClose?.Invoke();
            OnMissionOpen = null;
            OnMissionStart = null;
            OnMissionEnd = null;
            OnMissionClose = null;
        }

        
        /// <summary>
        /// Moves a renamed group: its old key is removed, breaking because the dictionary changed,
        /// then it is added under the new name. TryAdd leaves a different group already holding
        /// that name in place.
        /// </summary>
        public void ConditionGroupNameChanged(ConditionGroupNode conditionGroupNode)
        {
            foreach (var (key, value) in ConditionGroupDic)
            {
                if (value == conditionGroupNode)
                {
                    ConditionGroupDic.Remove(key);
                    break;
                }
            }
            ConditionGroupDic.TryAdd(conditionGroupNode.ConditionGroupName, conditionGroupNode);
        }


        public void InvokCheckPoint(string CheckPointName)
        {
            // An unknown name logs a warning and leaves CurrentCheckPointName unchanged.
            if (!CheckPointDic.TryGetValue(CheckPointName, out var value))
            {
                Debug.LogWarning($"任务{name}不存在检查点Key{CheckPointName}");
                return;
            }
            CurrentCheckPointName = CheckPointName;
            value.Invok();
        }

        public override string ToString()
        {
            // For example "Intro, 1001, 3" for name, mission id and instance id.
            return $"{name}, {MissionId}, {InstanceId}";
        }

        #endregion
        #region Interface

        public long Id => MissionId;
        public long InstanceId { get; set; }
        string IMission.Name => GetMissionName();
        string IMission.Description => GetMissionComment();
        /// <summary>
        /// Wraps the private state field that archive writing and reading use.
        /// </summary>
        public MissionState State { get { return state; } set { state = value; } }
        public void Init()
        {
            InltMission();
        }

        void IMission.Open()
        {
            OpenMission();
        }

        void IMission.Active()
        {
            StartMission();
        }

        void IMission.Deactive(MissionDeactiveType missionDeactiveType)
        {
            EndMission(missionDeactiveType);
        }

        void IMission.Close()
        {
            CloseMission();
        }

        private MissionState state;
        
        void IMission.Release()
        {
            // A null entry ends the loop, so nodes after it are not released; InltMission instead
            // skips nulls.
            foreach (var item in nodes)
            {
                if (item == null)
                {
                    break;
                }
                if (item is MissionGraphNode missionGraphNode)
                {
                    missionGraphNode.ReleaseNode();
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// A serializable link field whose only data is a name, which ToString returns.
    /// </summary>
    [Serializable]
    public class MissionActionLink
    {
        [HideInInspector]
        public string name;
        public override string ToString()
        {
            return name;
        }
    }
}
