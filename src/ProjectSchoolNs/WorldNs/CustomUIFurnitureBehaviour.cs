/*
 * Furniture behaviour that names a UI prefab to show in its panel. On each SetData, the matching
 * widget clears root's children and instantiates that prefab under root at unit scale, so earlier
 * content never stacks up.
 */
using System;
using UnityEngine;
using Zennerix;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.WorldNs
{
    public class CustomUIFurnitureBehaviour : FurnitureBehaviour
    {
        [UIPrefabAsset(typeof(Transform))] public string ui;

        public override Type GetUIWidget()
        {
            return typeof(CustomUIFurnitureBehaviourUI);
        }
    }

    public class CustomUIFurnitureBehaviourUI : FurnitureBehaviourUI
    {
        public Transform root;

        CustomUIFurnitureBehaviour cur => (CustomUIFurnitureBehaviour)data;

        public override void SetData(FurnitureBehaviour data)
        {
            base.SetData(data);


            Helpers.DestroyAllChild(root);
            var instance = ObjectTable.GetUIDataInstanceComponment<Transform>(cur.ui, UILayer.TopUI, root);
            instance.transform.SetParent(root);
            instance.transform.localScale = Vector3.one;
        }
    }
}
