/*
 * ScriptableObject config asset holding the bone prefab that supplies the new rig, the path to the
 * rig root inside it, the prefix stripped from its bone names, and the head height used as the
 * scaling target.
 */
using FrameworkNs.ConfigNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(fileName = nameof(CharacterModelImportConfig), menuName = "DataTable/Character/" + nameof(CharacterModelImportConfig))]
    public class CharacterModelImportConfig : ScriptableObject, IConfig
    {
        public GameObject BonePrefab;
        public float HeadHeight;
        public string PresetRigPrefix;
        public string BoneRootPath = "QuickRigCharacter_Reference1/QuickRigCharacter_Hips";

        /// <summary>
        /// Keeps the last transform whose name ends with Head, measured in the prefab root's space.
        /// </summary>
        public void CalculateHeadHeight()
        {
            foreach (Transform item in BonePrefab.GetComponentsInChildren<Transform>())
            {
                if (item.name.EndsWith("Head"))
                {
                    HeadHeight = BonePrefab.transform.InverseTransformPoint(item.position).y;
                }
            }
        }

    }
}
