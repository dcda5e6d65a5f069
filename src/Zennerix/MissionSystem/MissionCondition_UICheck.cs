/*
 * Becomes true when a MonoBehaviour of a chosen type, or a UIPanelBase with a chosen panel name,
 * is found active and enabled; with revert set, it becomes true when that is not so. It polls
 * every frame through the UpdatableManager, and OnUpdate calls CheckIsCompleted. The callback is
 * removed once the result turns true, when the node or its mission goes away, or on end unless
 * keepAfterEnd is set.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using System;
using XNode;
using UnityEngine.Events;

namespace Zennerix.MissionSystem
{
    public class MissionCondition_UICheck : ConditionNode
    {

        public Type type;
        public string panelName;

        public bool revert;

        public bool keepAfterEnd;

        bool showPanelName
        {
            get
            {
                return type == typeof(UIPanelBase);
            }
        }

        bool isInvalid
        {
            get
            {
                // A null type, or a type that is not a MonoBehaviour subclass, makes the node
                // invalid, and OnStart then registers nothing.
                return !type?.IsSubclassOf(typeof(UnityEngine.MonoBehaviour)) ?? true;
            }
        }

        string typeName
        {
            get
            {
                return type?.Name;
            }
        }

        UnityEngine.MonoBehaviour obj;

        float lastFindTime = 0;

        protected override void OnStart()
        {
            base.OnStart();
            if(isInvalid)
                return;
            // Removing the callback first guards against a restart adding the same callback twice.
            UnRegister();
            Singleton<UpdatableManager>.Instance.AddUpdateCallback(OnUpdate);
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            if(!keepAfterEnd)
                UnRegister();
        }

        protected override string OnGetMissionText()
        {
            return null;
        }

        private void UnRegister()
        {
            Singleton<UpdatableManager>.Instance.RemoveUpdateCallback(OnUpdate);
        }

        void OnUpdate(float a)
        {
            if(!this || !CurrentMission || CurrentMission.IsClose)
            {
                UnRegister();
                return;
            }

            CheckIsCompleted();
        }

        public override bool CheckIsTrue()
        {
            var value = CheckIsOpen();
            value = revert ? !value : value;
            if(value)
            {
                UnRegister();
            }
            return value;
        }

        bool CheckIsOpen()
        {
            // The scene search runs only while no live match is cached and at most once per second
            // of unscaled time. For example, a search at 10.0s blocks the next one until after
            // 11.0s.
            if(!obj && UnityEngine.Time.unscaledTime - lastFindTime > 1f)
            {
                lastFindTime = UnityEngine.Time.unscaledTime;
                // Passing true includes inactive objects, so a hidden panel still gets cached and
                // then fails the isActiveAndEnabled test below.
                foreach(var out_obj in UnityEngine.Object.FindObjectsOfType(type, true))
                {
                    if(type == typeof(UIPanelBase))
                    {
                        // With type UIPanelBase and an empty panelName, nothing is ever cached, so
                        // the check stays false.
                        if(!string.IsNullOrEmpty(panelName))
                        {
                            if(out_obj is UIPanelBase panel)
                            {
                                if(panel.panelName == panelName)
                                {
                                    obj = panel;
                                }
                            }
                        }
                    }
                    else
                    {
                        if((out_obj is UnityEngine.MonoBehaviour mono))
                        {
                            // Each match overwrites obj, so the last object returned wins.
                            obj = mono;
                        }
                    }
                }
            }

            if(!obj)
                return false;
            if(!obj.isActiveAndEnabled)
                return false;

            return true;
        }
    }
}
