/*
 * Base for organization nodes in an xNode graph: it holds identity, naming, level data and a
 * parent/child tree, and notifies OrganizationModule when the name or the connections change. The
 * shown name is the custom name if one is set; otherwise it is the instance name, built from the
 * creation text with "[count]" replaced by an instance number, which is the lowest number not yet
 * taken among organizations sharing this TemplateId. InitOrganization must run before use: it
 * makes sure level data exists, reads the parent from the input port and then runs the subclass
 * hook. WriteToPO and ReadFromPO handle the base fields first, then the subclass hook, then the
 * widget hook. SetParent keeps the parent field and the parent's childs list in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix;
using Zennerix.OrganizationSystem;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 组织基类
    /// </summary>
    public abstract class OrganizationBase : Node, IEventSender
    {
        /// <summary>
        /// 组织名本地化文本
        /// </summary>
        public I18nText organizationNameI18n;
        
        /// <summary>
        /// 组织创建名本地化文本
        /// </summary>
        public I18nText organizationCreateNameI18n;
        
        /// <summary>
        /// 是否已被废弃
        /// </summary>
        public bool IsObsolete;
        
        /// <summary>
        /// 组织名称
        /// </summary>
        [PostI18nText] public string InstanceName { get; protected set; }

        /// <summary>
        /// 自定义名称
        /// </summary>
        public string CustomName { get; private set; }

        /// <summary>
        /// 实例编号
        /// </summary>
        public ulong InstanceNumber { get; set; }
        
        /// <summary>
        /// 内容来源
        /// </summary>
        [NonSerialized] public I_GameContentSources sources;
        
        /// <summary>
        /// 组织ID
        /// </summary>
        [UniqueId] public long Id;

        /// <summary>
        /// 模板ID
        /// </summary>
        [NonSerialized]
        public long TemplateId;
        
        /// <summary>
        /// 等级配置
        /// </summary>
        [SerializeField] OrganizationLevelConfig sharedLevelConfig;
        
        /// <summary>
        /// 等级配置数组
        /// </summary>
        [NonSerialized] OrganizationLevel[] levelConfigs;
        /// <summary>
        /// Unity's object truthiness treats a missing or destroyed shared config as false, so the
        /// per-instance levelConfigs array is used instead.
        /// </summary>
        public OrganizationLevel[] levels => !sharedLevelConfig
            ? levelConfigs
            : sharedLevelConfig.levels;

        /// <summary>
        /// 共享等级配置
        /// </summary>
        public OrganizationLevelConfig SharedLevelConfig
        {
            get => sharedLevelConfig;
            set => sharedLevelConfig = value;
        }
            

        /// <summary>
        /// 组织属性
        /// </summary>
        [NonSerialized] public OrganizationPorperty organizationPorperty;

        /// <summary>
        /// 是否使用模板
        /// </summary>
        public bool ModTemplate = true;

        /// <summary>
        /// 父组织输入端口
        /// </summary>
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        public OrganizationBase parent;
        
        /// <summary>
        /// 子组织列表
        /// </summary>
        [NonSerialized] public List<OrganizationBase> childs = new List<OrganizationBase>();
        
        /// <summary>
        /// 子索引
        /// </summary>
        public int childIndex;
        
        /// <summary>
        /// 是否启用
        /// </summary>
        [NonSerialized] public bool isEnable;
        
        /// <summary>
        /// 组织规模
        /// </summary>
        public OrganizationSize organizationSize;

        /// <summary>
        /// 获取组织模板名称
        /// </summary>
        [PostI18nText]
        public string GetOrganizationTemplateName()
        {
            // Returns the plain template text. The instance number and custom name are not applied
            // here; use GetName for those.
            return organizationNameI18n.GetText();
        }

        /// <summary>
        /// 设置新的实例编号
        /// </summary>
        public virtual void SetNewInstanceNumber()
        {
            // Passing this as the ignored organization means the current number is not counted as
            // taken, so an organization can keep or reclaim its own number.
            var number = GetNewInstanceNumber(this);
            SetInstanceNumber(number);
        }

        /// <summary>
        /// 设置自定义名称
        /// </summary>
        public void SetCustomName(string customName, bool notifyChanged = true)
        {
            // A null or empty input clears the custom name. When there is no custom name to clear,
            // it returns without a notification, so notifications go out only on a real change.
            if (string.IsNullOrEmpty(customName))
            {
                if (string.IsNullOrEmpty(CustomName))
                    return;
                CustomName = null;
                if (notifyChanged)
                    Module<OrganizationModule>.Instance.NotifyOrganizationNameChanged(this);
                return;
            }
            
            // 如果同样的字符串，消除自定义名称
            if (customName == InstanceName)
            {
                if (string.IsNullOrEmpty(CustomName))
                    return;
                CustomName = null;
                if (notifyChanged)
                    Module<OrganizationModule>.Instance.NotifyOrganizationNameChanged(this);
                return;
            }

            if (customName == CustomName)
                return;
            
            CustomName = customName;
            if (notifyChanged)
                Module<OrganizationModule>.Instance.NotifyOrganizationNameChanged(this);
        }

        /// <summary>
        /// 获取新的实例编号
        /// </summary>
        /// <param name="ignoreOrg">忽略的组织</param>
        /// <returns>新的实例编号</returns>
        public ulong GetNewInstanceNumber(OrganizationBase ignoreOrg)
        {
            // Siblings are found by TemplateId. With no list, or an empty one, numbering starts at
            // 1.
            if (!Module<OrganizationModule>.Instance.TryGetOrgainzations(TemplateId,
                    out var organizations) || organizations.Count <= 0)
            {
                return 1;
            }

            ulong maxNumber = 0;

            using var hashScope = CollectionPool.GetHashSetScope(out HashSet<ulong> cacheHash);
            foreach (var orgainzation in organizations)
            {
                // Skipping ignoreOrg frees its current number for reuse.
                if (orgainzation == ignoreOrg)
                    continue;

                cacheHash.Add(orgainzation.InstanceNumber);

                if (orgainzation.InstanceNumber > maxNumber)
                {
                    maxNumber = orgainzation.InstanceNumber;
                }
            }

            // Raising a zero max to 1 means the search below always covers at least 1 and 2.
            if (maxNumber == 0)
            {
                maxNumber = 1;
            }
            // The number max+1 can never be in the set, so the search finds a free slot. Example:
            // taken numbers {1,2,4} give a max of 4, a search over 1..5, and a result of 3. If the
            // max were ulong.MaxValue, the addition would wrap to 0, the loop would not run, and 1
            // would be returned.
            maxNumber += 1;

            for (ulong i = 1; i <= maxNumber; i++)
            {
                if (!cacheHash.Contains(i))
                {
                    return i;
                }
            }
                
            return 1;
        }

        /// <summary>
        /// 设置实例编号
        /// </summary>
        /// <param name="number">实例编号</param>
        public void SetInstanceNumber(ulong number)
        {
            // The name is refreshed right away so InstanceName never lags behind the number.
            InstanceNumber = number;
            RefreshInstanceName();
        }

        /// <summary>
        /// 刷新实例名称
        /// </summary>
        public virtual void RefreshInstanceName()
        {
            var source = organizationCreateNameI18n.GetText();
            // Example: a creation text of "Team [count]" with InstanceNumber 3 becomes "Team 3". A
            // text without the token is used unchanged.
            InstanceName = source.Replace("[count]", InstanceNumber.ToString());
        }

        /// <summary>
        /// 获取名称
        /// </summary>
        [PostI18nText]
        public string GetName()
        {
            // Empty counts the same as null, which matches SetCustomName storing null when it
            // clears.
            if (string.IsNullOrEmpty(CustomName)) 
                return InstanceName;
            return CustomName;
        }

        /// <summary>
        /// 生成ID
        /// </summary>
        public void GenId()
        {
            // This overwrites any existing Id rather than keeping it.
            Id = Utilities.NewUniqueLongId();
        }

        /// <summary>
        /// 组织连接改变事件
        /// </summary>
        public event Action OnOrganizationConnectionChanged;

        /// <summary>
        /// 子组织移除事件
        /// </summary>
        [NonSerialized]
        public Action<OrganizationBase> OnChildRemove;
        /// <summary>
        /// 子组织添加事件
        /// </summary>
        [NonSerialized]
        public Action<OrganizationBase> OnChildAdd;

        /// <summary>
        /// 初始化组织
        /// </summary>
        /// <param name="newOrganization">是否为新组织</param>
        public void InitOrganization(bool newOrganization)
        {
            // This fallback runs only when neither the shared config nor levelConfigs supplies
            // levels. It builds five default levels from the school loop config.
            if (levels == null)
            {
                Debug.LogError("组织没有配置等级:" + name);
                levelConfigs = new OrganizationLevel[5];
                // 组织规模需要的升级点数值,已经按照层级序号排好
                var requiments = ResourcesLoader.schoolLoopConfig.OrganizationScoreTable[organizationSize];
                // 效能是按照星级计算的,第一级也有效能
                var buffs = ResourcesLoader.schoolLoopConfig.OrganizationEfficiencyByStarRank;
                for (int i = 0; i < 5; i++)
                {
                    // The star table is read at i+1, so star ranks 1 to 5 feed levels 0 to 4. The
                    // buff is stored as the multiplier minus one; for example, a multiplier of 1.2
                    // becomes 0.2.
                    levelConfigs[i] = new OrganizationLevel
                    {
                        efficiencyBuff = buffs[i + 1] - 1,
                    };
                    // The score table is already ordered by level, so index i is the points needed
                    // for level i.
                    levelConfigs[i].requirement[OrganizationPorpertyType.LevelPoints升级点] = requiments[i];
                }
            }
            
            // xNode returns the value from the connected port, or else the given fallback. Only
            // the field is set here; this node is not added to the parent's childs list.
            parent = GetInputValue<OrganizationBase>(nameof(parent), parent);
            // The subclass hook runs after levels and parent are ready, and the module's create
            // callback fires only after that hook has finished.
            OnInitOrganization(newOrganization);
            Module<OrganizationModule>.Instance.OnOrganizationCreate?.Invoke(this);
        }
        
        /// <summary>
        /// 释放组织
        /// </summary>
        public void ReleaseOrganization(bool notifyChanged = true)
        {
            // An exception from the subclass release is logged and swallowed, so isDestroy is
            // still set.
            try
            {
                OnReleaseOrganization();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            isDestroy = true;
        }

        /// <summary>
        /// 初始化组织的具体实现
        /// </summary>
        /// <param name="newOrganization">是否为新组织</param>
        protected virtual void OnInitOrganization(bool newOrganization) { }
        
        /// <summary>
        /// 释放组织的具体实现
        /// </summary>
        protected virtual void OnReleaseOrganization() { }
        
        /// <inheritdoc/>
        public abstract void OnUpdate();

        /// <summary>
        /// 移除子组织
        /// </summary>
        /// <param name="child">子组织</param>
        private void RemoveChild(OrganizationBase child)
        {
            childs.Remove(child);
            OnChildRemove?.Invoke(child);
        }

        /// <summary>
        /// 添加子组织
        /// </summary>
        /// <param name="child">子组织</param>
        /// <param name="index">插入索引</param>
        /// <returns>实际插入的索引</returns>
        private int AddChild(OrganizationBase child, int index = -1)
        {
            // Subscribers are told about the child before it is in childs.
            OnChildAdd?.Invoke(child);
            if (index < 0)
            {
                childs.Add(child);
            }
            else
            {
                // An index past the end is clamped to childs.Count, which appends. When the index
                // is negative, the value returned stays negative instead of giving the append
                // position.
                index = Mathf.Clamp(index, 0, childs.Count);
                childs.Insert(index, child);
            }

            return index;
        }

        /// <summary>
        /// 设置父组织
        /// </summary>
        /// <param name="Parent">父组织</param>
        /// <param name="index">插入索引</param>
        /// <returns>实际插入的索引</returns>
        public int SetParent(OrganizationBase Parent, int index = -1)
        {
            // The old parent is detached first, so the child is never in two childs lists at once.
            if (parent != null)
                parent.RemoveChild(this);
            var insertIndex = -1;
            if (Parent != null)
                insertIndex = Parent.AddChild(this, index);
            // With a null Parent the node is detached and -1 is returned. The events below fire
            // even if Parent equals the previous parent.
            parent = Parent;
            OnOrganizationConnectionChanged?.Invoke();
            Module<OrganizationModule>.Instance.NotifyOrganizationConnectionChanged(this);
            return insertIndex;
        }

        /// <summary>
        /// 获取父组织
        /// </summary>
        /// <returns>父组织</returns>
        public OrganizationBase GetParent()
        {
            return parent;
        }

        /// <summary>
        /// 写入到PO对象
        /// </summary>
        /// <param name="organizationPO">组织PO对象</param>
        public void WriteToPO(OrganizationItem_PO organizationPO)
        {
            // The custom name is written here because it is a base field; subclass and widget data
            // follow through the hooks.
            organizationPO.CustomName = CustomName;
            OnWriteToPO(organizationPO);
            OnWriteWidget(organizationPO);
        }

        /// <summary>
        /// 从PO对象读取
        /// </summary>
        /// <param name="organizationPO">组织PO对象</param>
        public void ReadFromPO(OrganizationItem_PO organizationPO)
        {
            // Loading uses the default notifyChanged, so a restored custom name raises a
            // name-change notification.
            SetCustomName(organizationPO.CustomName);
            OnReadFromPO(organizationPO);
            OnReadWidget(organizationPO);
            // Red points are refreshed only after every hook has restored its data.
            RefreshRedPoints();
        }

        /// <summary>
        /// 写入到PO对象的具体实现
        /// </summary>
        /// <param name="organizationPO">组织PO对象</param>
        protected virtual void OnWriteToPO(OrganizationItem_PO organizationPO) { }
        
        /// <summary>
        /// 写入小部件到PO对象的具体实现
        /// </summary>
        /// <param name="organizationPO">组织PO对象</param>
        protected virtual void OnWriteWidget(OrganizationItem_PO organizationPO) { }
        
        /// <summary>
        /// 从PO对象读取小部件的具体实现
        /// </summary>
        /// <param name="organizationPO">组织PO对象</param>
        protected virtual void OnReadWidget(OrganizationItem_PO organizationPO) { }
        
        /// <summary>
        /// 从PO对象读取的具体实现
        /// </summary>
        /// <param name="organizationPO">组织PO对象</param>
        protected virtual void OnReadFromPO(OrganizationItem_PO organizationPO) { }
        
        /// <summary>
        /// 是否已销毁
        /// </summary>
        [NonSerialized]
        public bool isDestroy;

        /// <summary>
        /// 刷新红点
        /// </summary>
        public virtual void RefreshRedPoints()
        {
            
        }

        /// <summary>
        /// 清除红点
        /// </summary>
        protected virtual void ClearRedPoints()
        {
            
        }
    }
}
