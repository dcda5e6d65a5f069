/*
 * Each frame, replaces the inspector-visible list with the characters that the character module
 * reports near this object's position within range.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class ActorFinderTester : SerializedMonoBehaviour
{
    public Vector3 range;
    public List<CharacterEntity> findTarget = new List<CharacterEntity>();
    private void Update()
    {
        // A new list is made every frame, so only the latest query is shown. Collecting into a
        // HashSet first means each character appears once.
        this.findTarget = new List<CharacterEntity>();
        var tempSet = new HashSet<CharacterEntity>();
        Module<CharacterModule>.Instance.GetNearbyCharacter(transform.position, range,tempSet);
        foreach (var target in tempSet)
        {
            findTarget.Add(target);
        }
    }

}
