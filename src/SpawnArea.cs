/*
 * Marks a box-shaped area where characters appear, registered under its area type in the map's
 * SpawnAreas and with the UpdatableManager. When the object is active, a spawn request places the
 * character at once at a random point inside the collider. Otherwise the node is stored. Stored
 * nodes are released with staggered delays when the object is enabled or disabled, or when
 * SetMaxTime is on and maxtime passes while inactive. A stored node leaves the list when its
 * behaviour graph finishes.
 */
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs;
using UnityEngine;
using FrameworkNs.Extension;
using System.Collections.Generic;
using CydaLin;
using System;
using FrameworkNs;
using FMODUnity;
using static CharacterBehaviour.SpawnNode;

public class SpawnArea : MonoBehaviour, I_FollowableTarget, IUpdatable {
    public BoxCollider Collider;
    public List<SpawnNodeBehaviour> storeCharacter;
    public bool isOpen;
    public SpaenAreaType spawnPointTyle;
    public bool SetMaxTime = false;
    public float maxtime;
    /// <summary>
    /// Seconds spent inactive since the last timed release; it is reset after each timeout.
    /// </summary>
    private float currentTime = 0;
    public enum SpaenAreaType {
        common,
        Foot,//步行
        Bicycle,//自行车
        Bus,//校车
        Subway,//地铁
        PrivateCar,//自驾
        airplan,//飞机
        None = -1,//不限类型
    }

    public void setOpen(bool isOpen) {
        this.isOpen = isOpen;
    }

    private void OnEnable() {
        if(storeCharacter.Count > 0) {
            Release();
        }
    }
    private void OnDisable() {
        if(storeCharacter.Count > 0) {
            Release();
        }
    }

    public void OnUpdate(float dt) {
        // The timer uses OnUpdate rather than Unity's Update, which does not run on an inactive
        // object.
        if (SetMaxTime && !gameObject.activeInHierarchy) {
            currentTime += dt;
            if(currentTime > maxtime){
                if (storeCharacter.Count > 0) {
                    Release();
                }
                currentTime = 0;
            }
        }
    }

    private void Awake() {
        // Any list set in the inspector is replaced with an empty one.
        storeCharacter = new List<SpawnNodeBehaviour>();
        // The first area of a given type creates that type's set.
        if (!Module<MapModule>.Instance.MapRoot.SpawnAreas.ContainsKey(spawnPointTyle)) {
            Module<MapModule>.Instance.MapRoot.SpawnAreas[spawnPointTyle] = new HashSet<SpawnArea>();
        }
        Module<MapModule>.Instance.MapRoot.SpawnAreas[spawnPointTyle].Add(this);
        if (Collider == null) {
            Collider = transform.GetComponent<BoxCollider>();
        }
        Singleton<UpdatableManager>.Instance.Register(this);
    }

    public Vector3 GetRandomPoint() {
        if (Collider == null) {
            return Vector3.zero;
        }

        return Collider.bounds.RandomPointInBounds();
    }

    public void SpawnRequest(SpawnNodeBehaviour spawnNode) {
        // Only the object's own active flag is checked, not its parents'.
        if(!gameObject.activeSelf) {
            storeCharacter.Add(spawnNode);
            spawnNode.CharacterBehaviourGraphBehaviour.OnBehaviourFinish += delegate () {
                RemoveCurrentNode(spawnNode);
            };
        } else {
            Spawn(spawnNode);
        }
    }

    private void RemoveCurrentNode(SpawnNodeBehaviour spawnNode) {
        storeCharacter.Remove(spawnNode);
    }

    public void Spawn(SpawnNodeBehaviour spawnNode) {
        // Delayed spawns can fire after this area is destroyed, and Unity's destroyed-object check
        // then skips them.
        if (!this) {
            return;
        }
        spawnNode.CharacterEntity.SetPosition(GetRandomPoint());
        spawnNode.CharacterEntity.SetRotation(0);
        spawnNode.CharacterEntity.SetVisable(true);
        spawnNode.IsSpawn = true;
    }

    private void OnDestroy() {
        if (Module<MapModule>.Instance.MapRoot.SpawnAreas.ContainsKey(spawnPointTyle)) {
            Module<MapModule>.Instance.MapRoot.SpawnAreas[spawnPointTyle].Remove(this);
        }

        Singleton<UpdatableManager>.Instance.Unregister(this);
    }

    public void Release() {
        for(int i = 0; i < storeCharacter.Count; i++) {
            var node = storeCharacter[i];
            // Each node draws its own random step, so delays roughly grow with i without strictly
            // increasing. Example: i = 1 waits 0.1 to 0.3 seconds, and i = 2 waits 0.2 to 0.6
            // seconds, in scaled time. Each closure keeps its own node, so the list can be cleared
            // right away.
            Singleton<TimerManager>.Instance.AddDelayCall(i * UnityEngine.Random.Range(0.1f, 0.3f), TimeMode.Scale, () => {
                Spawn(node);
            }, TimerScope.Level);
        }
        storeCharacter.Clear();
    }

    /// <summary>
    /// The followed position is a new random point in the area on every call.
    /// </summary>
    public Vector3 GetPosition() {
        return GetRandomPoint();
    }
}
