using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = System.Random;
#if UNITY_EDITOR
using UnityEditor;
#endif

[CreateAssetMenu(fileName = "SceneIconGroup", menuName = "DataTable/GamePlay/OtherForces/SceneIconGroup")]
public class SceneIconGroup : SerializedScriptableObject
{
    public List<SceneIconConfig.SceneIconElement> SceneIconElementList;
}
