/*
 * Static helpers that register focus controllers and sub-containers with the FocusManager or a
 * root container, find the nearest containers up the transform parents, collect controllers from
 * provider components, and order transforms by hierarchy. Registration is either immediate or
 * deferred. The Delay variants start a coroutine on the calling MonoBehaviour that waits one
 * frame, so it stops if that object is deactivated or destroyed first. Hierarchy comparison packs
 * sibling indexes into a BigInteger using one static scratch list. TryFocusTarget hands a
 * GameObject to the first enabled, input-controlling element container of its root's current
 * sub-context.
 */
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public static class FocusUtil
    {
        /// <summary>
        /// 注册到焦点管理器 by frame
        /// </summary>
        public static void DelayRegisterController<TFocusController>(this TFocusController focusController, IFocusSubContainer focusSubContainer) where TFocusController : MonoBehaviour, IFocusController
        {
            // A null sub-container is rejected here, before the coroutine starts; the coroutine
            // itself only checks that the manager exists.
            if(focusSubContainer == null) return;
            focusController.StartCoroutine(RegisterController(focusSubContainer, focusController));
        }

        /// <summary>
        /// 注册到焦点管理器
        /// </summary>
        public static void RegisterController<TFocusController>(this TFocusController focusController, IFocusSubContainer focusSubContainer) where TFocusController : IFocusController
        {
            if(focusSubContainer == null) return;
            
            // Does nothing when no FocusManager instance exists, instead of touching Instance.
            if (Singleton<FocusManager>.HasInstance)
            {
                Singleton<FocusManager>.Instance.RegisterSubFocusController(focusSubContainer, focusController);
            }
        }

        /// <summary>
        /// 取消注册到焦点管理器
        /// </summary>
        public static void UnregisterController<TFocusController>(this TFocusController focusController, IFocusSubContainer focusSubContainer) where TFocusController : IFocusController
        {
            if(focusSubContainer == null) return;
            
            if (Singleton<FocusManager>.HasInstance)
            {
                Singleton<FocusManager>.Instance.UnregisterSubFocusController(focusSubContainer, focusController);
            }
        }


        static IEnumerator RegisterController(IFocusSubContainer focusSubContainer, IFocusController focusController)
        {
            // Registration happens on the next frame; if the manager is gone by then, nothing is
            // registered.
            yield return null;
            if (Singleton<FocusManager>.HasInstance)
            {
                Singleton<FocusManager>.Instance.RegisterSubFocusController(focusSubContainer, focusController);
            }
        }


        /// <summary>
        /// 注册到焦点管理器 by frame
        /// </summary>
        public static void DelayPushFocusSubContainer<TFocusSubContainer>(this TFocusSubContainer focusSubContainer, IFocusContainer focusContainer) where TFocusSubContainer : MonoBehaviour, IFocusSubContainer
        {
            if (focusSubContainer == null) return;
            // A null root container makes the call a no-op.
            if (focusContainer != null)
            {
                focusSubContainer.StartCoroutine(PushFocusSubContainer(focusContainer, focusSubContainer));
            }
        }


        /// <summary>
        /// 注册到焦点管理器
        /// </summary>
        public static void PushFocusSubContainer<TFocusSubContainer>(this TFocusSubContainer focusSubContainer, IFocusContainer focusContainer) where TFocusSubContainer : MonoBehaviour, IFocusSubContainer
        {
            if (focusSubContainer == null) return;
            if (focusContainer != null)
            {
                focusContainer.PushFocusSubContainer(focusSubContainer);
            }
        }

        static IEnumerator PushFocusSubContainer(IFocusContainer focusContainer, IFocusSubContainer focusSubContainer)
        {
            yield return null;
            // The container is checked again after the one-frame wait, since it was only known to
            // be non-null when the coroutine started.
            if (focusContainer.IsNotNull())
            {
                focusContainer.PushFocusSubContainer(focusSubContainer);
            }
        }

        /// <summary>
        /// 获取焦点容器
        /// </summary>
        public static IFocusElementContainer GetFocusElementContainer(this Transform transform)
        {
            // Searches itself and its parents, including inactive ones, for the nearest container
            // element. If that element is itself an IFocusElementContainer, it is returned.
            // Otherwise another component on the same GameObject is tried. Higher parents are
            // never searched, so null results when the nearest element's object has no container.
            var focusContainerElement = transform.GetComponentInParent<IFocusContainerElement>(true);
            if (focusContainerElement is IFocusElementContainer focusElementContainer)
            {
                return focusElementContainer;
            }
            if (focusContainerElement is Component component)
            {
                if (component.TryGetComponent<IFocusElementContainer>(out var focusElementContainer1))
                {
                    return focusElementContainer1;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取焦点子容器
        /// </summary>
        public static IFocusSubContainer GetFocusSubContainer(Transform transform)
        {
            return transform.GetComponentInParent<IFocusSubContainer>(true);
        }

        /// <summary>
        /// 获取焦点子容器 in parent
        /// </summary>
        public static IFocusSubContainer GetFocusSubContainerInParent(Transform transform)
        {
            // Starting at the parent skips a sub-container on this transform itself; a root
            // transform gives null.
            var parent = transform.parent;
            if(!parent) return null;
            return parent.GetComponentInParent<IFocusSubContainer>(true);
        }

        /// <summary>
        /// 获取焦点根容器
        /// </summary>
        public static IFocusContainer GetFocusContainer(Transform transform)
        {
            // For an IFocusContainer, FocusContainer is the object itself, so the nearest root
            // container is returned.
            return transform.GetComponentInParent<IFocusRootContainer>(true)?.FocusContainer;
        }

        /// <summary>
        /// 获得组件下的所有焦点控制器
        /// </summary>
        /// <param name="component"></param>
        /// <param name="focusControllers"></param>
        /// <param name="activateWhenFocused"></param>
        public static void GetFocusControllers(Component component, ICollection<IFocusController> focusControllers, bool activateWhenFocused)
        {
            // Both pooled lists are released when the method exits, through their using scopes.
            using var _1 = CollectionPool.GetCollectionScope<List<IFocusControllerProvide>>(out var list);
            using var _2 = CollectionPool.GetCollectionScope<List<IFocusController>>(out var focusControllersLocal);
            
            // Only providers on this same GameObject are asked. Each appends its controllers, and
            // only those whose ActivateWhenFocused equals the flag reach the caller. Whether
            // duplicates survive depends on the caller's collection.
            component.GetComponents(list);
            foreach (var focusControllerProvide in list)
            {
                focusControllerProvide.GetFocusController(focusControllersLocal);
            }

            foreach (var focusController in focusControllersLocal)
            {
                if (focusController.ActivateWhenFocused == activateWhenFocused)
                {
                    focusControllers.Add(focusController);
                }
            }
        }

        public static void GetFocusElements(GameObject gameObject, List<FocusElement> focusElements)
        {
            gameObject.GetComponents(focusElements);
        }

        /// <summary>
        /// 获得组件下的所有焦点控制器
        /// </summary>
        /// <param name="focusSubContainer"></param>
        /// <param name="activateWhenFocused"></param>
        public static void GetFocusControllersInChilden(IFocusSubContainer focusSubContainer, Component component, ICollection<IFocusController> focusControllers, bool activateWhenFocused = false)
        {
            if(component == null) return;
            
            using var _1 = CollectionPool.GetCollectionScope<List<IFocusControllerProvide>>(out var list);
            using var _2 = CollectionPool.GetCollectionScope<List<IFocusController>>(out var focusControllersLocal);
            
            // Includes the component's own GameObject but, with the default argument, skips
            // inactive children.
            component.GetComponentsInChildren(list);
            foreach (var focusControllerProvide in list)
            {
                if (focusControllerProvide is not Component com) continue;
                
                // With a sub-container given, a provider is kept only if its nearest
                // sub-container, searching itself upward, is exactly that one, which excludes
                // providers inside nested sub-containers. A null sub-container keeps them all.
                if(focusSubContainer != null && focusSubContainer != GetFocusSubContainer(com.transform)) continue;
                
                focusControllerProvide.GetFocusController(focusControllersLocal);
            }

            foreach (var focusController in focusControllersLocal)
            {
                if (focusController.ActivateWhenFocused == activateWhenFocused)
                {
                    focusControllers.Add(focusController);
                }
            }
        }

        /// <summary>
        /// Scratch buffer reused by every GetHierarchyCode call; it is cleared at the start of
        /// each.
        /// </summary>
        private static List<int> siblingIndexes = new List<int>();
        /// <summary>
        /// Base 100 gives each hierarchy level two decimal digits, matching the clamp to 0–99.
        /// </summary>
        private static BigInteger stepValue = new BigInteger(100);

        /// <summary>
        /// 根据两个焦点对象的Transform，计算他们的层级，也就是越大越下，越小越上
        /// </summary>
        public static int CompareHierarchyIndex(Transform a, Transform b, Transform commonParent)
        {
            return BigInteger.Compare(GetHierarchyCode(a, commonParent), GetHierarchyCode(b, commonParent));
        }

        private static BigInteger GetHierarchyCode(Transform a, Transform commonParent)
        {
            var code = BigInteger.Zero;
            siblingIndexes.Clear();
            // Indexes are gathered from a upward, so the last entry is the level nearest
            // commonParent and gets the highest weight.
            GetHierarchyIndexes(a, commonParent, 0, siblingIndexes); // Recursively get sibling indexes

            int count = 32;
            // Example: a path of child 2 then child 5 gives the list [5,2] and the code 2·100^32 +
            // 5·100^31. A path of child 1 then child 7 gives 1·100^32 + 7·100^31, which is
            // smaller, so it sorts first.
            for (int i = siblingIndexes.Count - 1; i >= 0; i--)
            {
                //只取小值，每层级99 可以达到 区分精度
                if(count <= 0) return code;
                
                // Sibling indexes above 99 clamp to 99, so such siblings tie at that level.
                int value = Mathf.Clamp(siblingIndexes[i], 0, 99);
                code += (value) * BigInteger.Pow(stepValue, count);
                count--;
            }

            return code;
        }

        private static void GetHierarchyIndexes(Transform a, Transform commonParent, int depth, List<int> siblingIndexes)
        {
            siblingIndexes.Add(a.GetSiblingIndex());
            //到达父节点或者超层级或者已经达到最大层级时结束
            if(a.parent == commonParent || a.parent == null || depth >= 31) return;
            
            GetHierarchyIndexes(a.parent, commonParent, depth + 1, siblingIndexes);
        }

        public static void TryFocusTarget(GameObject currentFocusGameObject)
        {
            // Each guard returns silently. The object must exist, focus mode must be on, the
            // object needs a FocusElement, and it must lie under a sub-container whose root has a
            // current sub-context with controllers.
            if(!currentFocusGameObject) return;

            // 必须处于焦点模式
            if(!Singleton<FocusManager>.Instance.IsFocusMode) return;
            
            // 必须有焦点元素
            if(!currentFocusGameObject.TryGetComponent<FocusElement>(out var focusElement))return;
            
            // Unlike GetFocusSubContainer, this search passes no includeInactive argument.
            var subContainer = currentFocusGameObject.transform.GetComponentInParent<IFocusSubContainer>();

            // 必须有子容器
            if(subContainer.IsNull()) return;
            
            // The root container's current sub-context is used, which may differ from the
            // sub-container just found.
            var focusControllers = subContainer.Root?.FocusContainerContext?.CurrentFocusSubContainerContext?.FocusControllers;
            if(focusControllers == null || focusControllers.Count <= 0) return;
            
            // Only the first FocusElementContainer that has input control and is enabled receives
            // FocusTarget; HashSet enumeration order decides which one when several qualify.
            foreach (var focusController in focusControllers)
            {
                if (focusController is FocusElementContainer focusElementContainer)
                {
                    if(!focusElementContainer.EnableInputControl) continue;
                    if(!focusElementContainer.IsEnabled) continue;
                    ((IFocusElementContainerController)focusElementContainer).FocusTarget(focusElement);
                    break;
                }
            }
        }
    }
}
