/*
 * Builds and pools the UI elements that show key prompts for action binds. Take lazily creates one
 * GameObjectPool per KeyDisplayType under a shared persistent root and hands out components from
 * it, and Recycle returns them by the type stamped on them at Take time.
 * AddKeyDisplayElementFromAB filters by display type and device, then dispatches on the concrete
 * action bind class to a helper that takes an element, fills it and appends it to the caller's
 * list.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;
using ProjectSchoolNs.InputNs;
using UnityExtensions;

namespace ProjectSchoolNs.FocusNs
{
    public static class KeyDisplayElementUtil
    {
        /// <summary>
        /// Created when the first pool is created and marked DontDestroyOnLoad, so the pools and
        /// their pooled objects survive scene loads.
        /// </summary>
        private static GameObject root;

        /// <summary>
        /// Keyed by KeyDisplayType, which is built here from a prefab path and a style index. The
        /// lookups rely on that type's equality.
        /// </summary>
        private static Dictionary<KeyDisplayType, GameObjectPool> gameObjectPools = new Dictionary<KeyDisplayType, GameObjectPool>();

        public static T Take<T>(in KeyDisplayType keyDisplayType) where T : KeyDisplayElementBase
        {
            GameObjectPool pool;
            if (gameObjectPools.TryGetValue(keyDisplayType, out pool))
            {
                // Stamping the key on the element is what lets Recycle find this pool later.
                T t = pool.TakeOne().GetComponent<T>();
                t.KeyDisplayType = keyDisplayType;
                return t;
            }

            if (root == null)
            {
                root = new GameObject("KeyDisplayPools");
                GameObject.DontDestroyOnLoad(root);
            }

            var prefab = ObjectTable.GetUIData(keyDisplayType.PrefabPath);
            if (prefab == null)
            {
                // When no prefab exists at that path, nothing is cached, so the next call for the
                // same key tries loading again. The caller gets null.
                return default;
            }

            // Each pool gets its own child under the root, named after the component type, as the
            // parent for its instances.
            var poolRootGameObject = new GameObject($"{typeof(T).Name}");
            poolRootGameObject.transform.SetParent(root.transform, false);
            pool = new GameObjectPool(prefab, poolRootGameObject.transform);
            gameObjectPools[keyDisplayType] = pool;
            T newT = pool.TakeOne().GetComponent<T>();
            newT.KeyDisplayType = keyDisplayType;
            return newT;
        }

        /// <summary>
        /// Null components, and components whose key has no pool, are skipped without error.
        /// </summary>
        private static void Recycle<T>(T component) where T : KeyDisplayElementBase
        {
            if (component == null)
            {
                return;
            }

            GameObjectPool pool;
            if (!gameObjectPools.TryGetValue(component.KeyDisplayType, out pool))
            {
                return;
            }

            pool.Recycle(component.gameObject);
        }

        public static void Recycle(List<KeyDisplayElementBase> keyDisplayElementBases)
        {
            foreach (var keyDisplayElementBase in keyDisplayElementBases)
            {
                Recycle(keyDisplayElementBase);
            }

            // The list is cleared after its elements are returned, so the caller can reuse it for
            // the next build.
            keyDisplayElementBases.Clear();
        }

        public static bool AddKeyDisplayElementFromAB(ActionBind actionBind,
            InputBinding inputBindingMask,
            InputNs.InputDeviceMask inputDeviceMask,
            DisplayType displayType,
            List<KeyDisplayElementBase> keyDisplayElements,
            int displayStyleIndex)
        {
            if (displayType == DisplayType.Hide)
            {
                return false;
            }

            // With a description, the description's device mask must share a bit with the current
            // device mask, or nothing is shown. With no description the device check is skipped,
            // and outside OnlyText only the key is shown, because content becomes null.
            var descInfo = actionBind.ActionDescriptionInfo;

            //先检查显示设备类型
            //如果描述为null,强制只显示键位
            if (descInfo != null && (descInfo.DeviceMask & inputDeviceMask) == 0)
            {
                return false;
            }

            if (displayType == DisplayType.OnlyText)
            {
                if (descInfo == null)
                {
                    return false;
                }

                // OnlyText uses the default prefab and shows only the description text. It needs a
                // description, which is why a null descInfo returned false above.
                KeyDisplayElement textKeyDisplayElement = Take<KeyDisplayElement>(new(FocusManager.Instance.InputActionDisplayConfig.DefaultABPrefab, displayStyleIndex));
                textKeyDisplayElement.SetData(actionBind, descInfo.Desc);
                keyDisplayElements.Add(textKeyDisplayElement);
                return true;
            }

            //从配置文件中获取显示设置
            string content = displayType == DisplayType.OnlyKey ? null : descInfo?.Desc;

            //分开处理,需要区分具体的类
            switch (actionBind)
            {
                // The first matching pattern wins. A bind that matches none of these falls back to
                // one element per input action.
                case BaseButtonAB baseButtonAb:
                {
                    return AddKeyDisplayElementFromButtonAB(baseButtonAb, inputBindingMask, content, keyDisplayElements, displayStyleIndex);
                }

                case AxisAB axisAb:
                {
                    return AddKeyDisplayElementFromAxisAB(axisAb, inputBindingMask, content, keyDisplayElements, displayStyleIndex);
                }

                case FreeNavAB freeNavAb:
                {
                    return AddKeyDisplayElementFromFreeNavAB(freeNavAb, inputBindingMask, content, keyDisplayElements, displayStyleIndex);
                }

                case NavigateAB navigateAb:
                {
                    return AddKeyDisplayElementFromNavigateAB(navigateAb, inputBindingMask, content, keyDisplayElements, displayStyleIndex);
                }

                default:
                {
                    return AddDefaultKeyDisplayElement(actionBind, inputBindingMask, content, keyDisplayElements, displayStyleIndex);
                }
            }
        }

        private static bool AddKeyDisplayElementFromButtonAB(BaseButtonAB actionBind,
            InputBinding inputBindingMask,
            string content,
            List<KeyDisplayElementBase> keyDisplayElements,
            int displayStyleIndex)
        {
            var inputAction = actionBind.BindInputAction;
            if (inputAction == null)
            {
                return false;
            }

            // A negative binding index means the action has no binding that matches the current
            // binding mask, so no prompt is made for this device.
            if (inputAction.GetBindingIndex(inputBindingMask) < 0)
            {
                return false;
            }

            KeyDisplayElementFromButtonAB keyDisplayElement = Take<KeyDisplayElementFromButtonAB>(new(FocusManager.Instance.InputActionDisplayConfig.ButtonABPrefab, displayStyleIndex));
            keyDisplayElement.SetActionBind(actionBind, content);
            keyDisplayElements.Add(keyDisplayElement);
            return false;
        }

        private static bool AddKeyDisplayElementFromAxisAB(AxisAB actionBind,
            InputBinding inputBindingMask,
            string content,
            List<KeyDisplayElementBase> keyDisplayElements,
            int displayStyleIndex)
        {
            if (actionBind.BindInputAction.GetBindingIndex(inputBindingMask) < 0)
            {
                return false;
            }

            // The axis type must have a direction display item in the map. That item is indexed by
            // the bind's CheckDirectionType to pick what is shown.
            if (!FocusManager.Instance.InputActionDisplayConfigMap.TryGetAxisDirectionDisplayItem(actionBind.AxisActionType,
                    out AxisDirectionDisplayItem axisDirectionDisplayItem))
            {
                return false;
            }

            // Takes the KeyDisplayType from a table indexed by the axis type's integer value. A
            // nonzero style index replaces its DisplayType, while 0 keeps the table's style.
            KeyDisplayType keyDisplayType = FocusManager.Instance.InputActionDisplayConfig.AxisDisplayTypes[(int)actionBind.AxisActionType];
            if (displayStyleIndex != default)
            {
                keyDisplayType.DisplayType = displayStyleIndex;
            }

            var keyDisplayElement = KeyDisplayElementUtil.Take<KeyDisplayElement>(in keyDisplayType);

            keyDisplayElement.SetData(actionBind, axisDirectionDisplayItem[actionBind.CheckDirectionType], content);

            keyDisplayElements.Add(keyDisplayElement);
            return false;
        }

        private static bool AddKeyDisplayElementFromFreeNavAB(FreeNavAB actionBind,
            InputBinding inputBindingMask,
            string content,
            List<KeyDisplayElementBase> keyDisplayElements,
            int displayStyleIndex)
        {
            if (actionBind.BindInputAction.GetBindingIndex(inputBindingMask) < 0)
            {
                return false;
            }

            if (!FocusManager.Instance.InputActionDisplayConfigMap.TryGetAxisDirectionDisplayItem(actionBind.NavActionType,
                    out AxisDirectionDisplayItem axisDirectionDisplayItem))
            {
                return false;
            }

            // Uses the fixed FreeNav prefab with the caller's style index, but still reads its
            // direction item from the axis map using NavActionType.
            KeyDisplayElement keyDisplayElement = Take<KeyDisplayElement>(new(FocusManager.Instance.InputActionDisplayConfig.FreeNavABPrefab, displayStyleIndex));
            keyDisplayElement.SetData(actionBind, axisDirectionDisplayItem[actionBind.CheckDirectionType], content);
            keyDisplayElements.Add(keyDisplayElement);
            return false;
        }

        private static bool AddKeyDisplayElementFromNavigateAB(NavigateAB actionBind,
            InputBinding inputBindingMask,
            string content,
            List<KeyDisplayElementBase> keyDisplayElements,
            int displayStyleIndex)
        {
            // Unlike the other helpers, there is no binding-mask check here. Only a navigate
            // display item for the key type is required.
            if (!FocusManager.Instance.InputActionDisplayConfigMap.TryGetNavigateDisplayItem(actionBind.KeyType,
                    out NavigateDisplayItem navigateDisplayItem))
            {
                return false;
            }

            // Same style override as the axis case: 0 keeps the table entry's DisplayType, and any
            // other value replaces it.
            KeyDisplayType keyDisplayType = FocusManager.Instance.InputActionDisplayConfig.NavigateDisplayTypes[(int)actionBind.KeyType];
            if (displayStyleIndex != default)
            {
                keyDisplayType.DisplayType = displayStyleIndex;
            }

            var keyDisplayElement = KeyDisplayElementUtil.Take<KeyDisplayElement>(in keyDisplayType);
            keyDisplayElement.SetData(actionBind, navigateDisplayItem.Sprite, content);

            keyDisplayElements.Add(keyDisplayElement);
            return false;
        }

        private static bool AddDefaultKeyDisplayElement(ActionBind actionBind,
            InputBinding inputBindingMask,
            string content,
            List<KeyDisplayElementBase> keyDisplayElements,
            int displayStyleIndex)
        {
            // The temporary list comes from a collection pool and is disposed with the using
            // scope, including on the early return.
            using (CollectionPool.GetCollectionScope<List<InputAction>>(out var inputActions))
            {
                actionBind.GetInputActions(inputActions);
                if (inputActions.Count <= 0)
                {
                    return false;
                }

                var handleAny = false;
                string prefabPath = FocusManager.Instance.InputActionDisplayConfig.DefaultABPrefab;
                // Adds one element per input action the bind reports, each with the default
                // prefab. For example, a bind with two actions adds two elements and returns true.
                foreach (var inputAction in inputActions)
                {
                    KeyDisplayElement keyDisplayElement = Take<KeyDisplayElement>(new(prefabPath, displayStyleIndex));
                    keyDisplayElement.SetInputAction(actionBind, inputAction, content);
                    keyDisplayElements.Add(keyDisplayElement);
                    handleAny = true;
                }

                return handleAny;
            }
        }
    }
}
