/*
 * Sets the interactable flag of UI Selectable components on the scene objects registered under one
 * alias.
 */
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace Zennerix.MissionSystem
{
    public class SetUIInteractive : MissionActionNode
    {
        public string TargetAliasEntities;
        public bool Interactive;

        protected override void OnAction(string port, ref NodeStateType state)
        {
            // The existence check comes first, so an unknown alias changes nothing. The foreach
            // casts each returned entry to GameObject, and objects without a Selectable component
            // are skipped.
            if (SceneObjectLibrary.ChackHaveAliasEntities(TargetAliasEntities))
            {
                var loadedGameObjects = SceneObjectLibrary.GetAliasEntities(TargetAliasEntities);
                foreach (GameObject go in loadedGameObjects)
                {
                    go.TryGetComponent(out Selectable ComponentGameObject);
                    if (ComponentGameObject != null)
                    {
                        ComponentGameObject.interactable = Interactive;
                    }
                }
            }
        }
    }
}
