/*
 * Holds inspector settings for scattering the prefabs in GrassData over a ground part: scale,
 * offset, probability, ground index, position jitter, normal cutoff and rotation flags.
 */
using System.Collections.Generic;
using UnityEngine;
using ProjectSchoolNs;

public class MapPrefabScatter : MonoBehaviour
{
    public SceneGroundPart groundPart;

    public Vector3 Scale = Vector3.one;
    public Vector3 Offset = Vector3.one;
    public float Probability = 1;
    public int GroundIndex;
    public List<GameObject> GrassData;

    //瞎写写范围，不想细数
    public float randomPos;
    public float normalCut;
    public bool useHitNormal;
    public bool randomRotate;
    public Vector3 testDir;
    private void Reset()
    {
        

    }

}
