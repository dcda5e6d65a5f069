using System;
using System.Collections.Generic;
using BehaviourNs;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using Zennerix.GameItemSystem;
using MissionSystem;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// 角色行为上下文  
    /// </summary>
    public interface ICharacterBehaviourGraphBehaviour : IResettableGraphBehaviour, IBootableGraphBehaviour
    {
        //行为开始
        event Action OnBehaviourStart;
        //行为结束
        event Action OnBehaviourFinish;
        //行为状态切换事件
        event Action<ICharacterBehaviourGraphBehaviour, BehaviourState, BehaviourState> OnBeforeStateChange;
        //行为状态切换事件
        event Action<BehaviourState> OnStateChanged;

        //角色ID
        long Id { get; }

        //实例ID
        long InstanceId { get; }

        //行为图状态
        BehaviourState State { get; }

        //行为优先级  行为优先级可以抢占低优先级行为执行行为流程 若流程已安全阶段无法被抢占
        float Priority { get; set; }

        //角色内存
        DynamicPorperty Memory { get; }

        //角色实体
        CharacterEntity CharacterEntity { get; }

        //执行中的行为图
        CharacterBehaviour.CharacterBehaviourGroupV2 Graph { get; }

        //修改器可使用单帧时间
        float DeltaTime { get; set; }
        
        //修改器可使用单帧时间
        float UnscaleDeltaTime { get; set; }
        
        //行为图的根节点
        ICharacterBehaviorFlowNodeBehaviour RootNodeBehaviour { get; }
        
        //当前执行的节点
        ICharacterBehaviorFlowNodeBehaviour CurrentNodeBehaviour { get; }
        
        //覆盖角色动画
        List<CharacterAnimationStateWeight> OverwrideAnimationState { get; }


        /// <summary>
        /// 切换指定行为 [行为图内切换]
        /// </summary>
        void ForceSetActiveNodeBehaviour(ICharacterBehaviorFlowNodeBehaviour nodeBehaviour);
        
        /// <summary>
        ///     更新优先级
        /// </summary>
        void UpdatePriority();

        /// <summary>
        ///  行为图执行
        /// </summary>
        void Update();

        /// <summary>
        /// 继续行为图
        /// </summary>
        void Resume();

        /// <summary>
        /// 暂停行为图
        /// </summary>
        void Pause();

        /// <summary>
        /// 打断行为图
        /// </summary>
        void Break();

        /// <summary>
        /// 添加一次性道具
        /// 只能对自己生效
        /// </summary>
        /// <param name="item"></param>
        void AddTempItem(GameItemInstance item);
        
        /// <summary>
        /// 退回到根节点
        /// </summary>
        void BackToRoot();
    }
}
