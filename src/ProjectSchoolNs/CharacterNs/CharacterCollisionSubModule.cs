/*
 * Keeps characters in a bounds octree in grid space, and answers range queries and ray picks
 * against it. Callers add a character with SetCharacterToOcTree and move it with
 * UpdateCharacterOcTree. Removal happens either directly or through OnRemoveCharacterEntity. Add
 * and move both reuse the static Bound, recentring it one unit above the grid cell, and mark the
 * ground dirty through the cleanliness submodule once the map is loaded. Raycasting keeps its
 * running best hit in instance fields, so one call must finish before the next begins.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Octree;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{

    public class CharacterCollisionSubModule : CharacterSubModule
    {
        private List<CharacterEntity> tempList = new List<CharacterEntity>();
        /// <summary>
        /// The box is 1.5 high, and offset adds half of that height, so the box's bottom sits at
        /// character.Position.
        /// </summary>
        Bounds tempBound = new Bounds(Vector3.zero, new Vector3(0.75f, 1.5f, 0.75f));
        Vector3 offset = Vector3.up * 0.75f;
        /// <summary>
        /// This single shared 2-unit cube has its center overwritten before every Add or
        /// ChangeBounds call.
        /// </summary>
        public static Bounds Bound = new Bounds(Vector3.zero, new Vector3(2f, 2f, 2f));
        private float distance;
        private CharacterEntity passCharacter;
        private float passCharacterDistance;
        private Vector3Int cur;
        private BoundsOctree<CharacterEntity> characterOctree;
        protected override void OnLoad()
        {
            base.OnLoad();
            // The comparer is static, so it applies to every CharacterEntity octree node, and it
            // identifies entries by Id.
            BoundsOctreeNode<CharacterEntity>.Comparer = new BoundsOcTreeCharacterComparer();
            characterOctree = new BoundsOctree<CharacterEntity>(256f, new Vector3(64, 32, 64), 1f, 1.05f,
                new DefaultOctreeContext<long, CharacterEntity>(t => t.Id));

        }


        protected override void OnRemoveCharacterEntity(CharacterEntity entity)
        {
            base.OnRemoveCharacterEntity(entity);
            characterOctree.Remove(entity, false);
        }

        public void GetNearbyCharacter(Vector3 worldPos, Vector3 range, HashSet<CharacterEntity> characterEntities, int count = -1)
        {
            // A count of 0 returns before any query, and other values pass straight to the octree.
            if (count == 0)
            {
                return;
            }

            if (characterEntities == null)
            {
                return;
            }

            // The world position becomes a grid position to match the grid-space boxes stored in
            // the tree. Hits are added to the caller's collection without clearing it.
            characterOctree.GetColliding(characterEntities,
                new Bounds(TiledMapTransfrom.WorldPosToGridPos(worldPos), range), count);
        }
        public void GetNearbyCharacter(Vector3 worldPos, Vector3 range, List<CharacterEntity> list, int count = -1)
        {
            if (count == 0)
            {
                return;
            }
            if (list == null)
            {
                return;
            }
            characterOctree.GetColliding(list, new Bounds(TiledMapTransfrom.WorldPosToGridPos(worldPos), range), count);
        }

        public (CharacterEntity character, float distance) RaycastCharacterEntity(Ray ray, float distance)
        {
            // Resetting the scratch fields means that a ray hitting nothing returns (null,
            // float.MaxValue).
            passCharacter = null;
            passCharacterDistance = float.MaxValue;
            tempList.Clear();
            // The broad phase runs in grid space, so the ray's origin and direction are both
            // transformed by worldToGrid.
            Ray rayWorld = new Ray(TiledMapTransfrom.worldToGrid.MultiplyPoint(ray.origin), TiledMapTransfrom.worldToGrid.MultiplyVector(ray.direction));
            characterOctree.GetColliding(tempList, rayWorld, distance);
            foreach (var character in tempList)
            {
                tempBound.center = character.Position + offset;
                // Each candidate gets a narrow test against its body box, and distance is
                // overwritten with the hit distance.
                if (tempBound.IntersectRay(ray, out distance))
                {
                    // Characters above the currently viewed floor are skipped, so they cannot be
                    // picked.
                    if (character.GridPosition.y <= Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor)
                    {
                        if (distance < passCharacterDistance)
                        {
                            passCharacter = character;
                            passCharacterDistance = distance;
                        }
                    }
                }
            }
            return (passCharacter, passCharacterDistance);
        }

        public void SetCharacterToOcTree(Vector3Int gridPos, CharacterEntity characterEntity)
        {
            // For example, gridPos (3,0,5) gives center (3,1,5), so the box spans y 0 to 2.
            Bound.center = gridPos + Vector3Int.up;
            characterOctree.Add(characterEntity, Bound);
            if (Module<MapModule>.Instance.MapIsLoaded == false)
                return;
            Module<MapModule>.Instance.CleanlinessSubModule.SetCharacterMakeGroundDirty(characterEntity);
        }
        public void RemoveCharacterToOcTree(CharacterEntity characterEntity)
        {
            characterOctree.Remove(characterEntity, false);
        }

        public void UpdateCharacterOcTree(Vector3Int gridPos, CharacterEntity characterEntity)
        {
            Bound.center = gridPos + Vector3Int.up;
            characterOctree.ChangeBounds(characterEntity, Bound);
            if (Module<MapModule>.Instance.MapIsLoaded == false)
                return;
            Module<MapModule>.Instance.CleanlinessSubModule.SetCharacterMakeGroundDirty(characterEntity);

        }
        public void UpdateCharacterOcTree(Unity.Mathematics.int3 gridPos, CharacterEntity characterEntity)
        {
            Bound.center = new Vector3(gridPos.x, gridPos.y + 1, gridPos.z);
            characterOctree.ChangeBounds(characterEntity, Bound);
            if (Module<MapModule>.Instance.MapIsLoaded == false)
                return;
            Module<MapModule>.Instance.CleanlinessSubModule.SetCharacterMakeGroundDirty(characterEntity);
        }

        private class BoundsOcTreeCharacterComparer : EqualityComparer<CharacterEntity>
        {
            public override bool Equals(CharacterEntity x, CharacterEntity y)
            {
                return x.Id == y.Id;
            }

            public override int GetHashCode(CharacterEntity obj)
            {
                // Truncating the long Id can make hashes collide, but Equals still compares the
                // full Id.
                return (int)obj.Id;
            }
        }
    }
}
