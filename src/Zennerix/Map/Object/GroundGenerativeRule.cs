/*
 * Maps a ground tile's grid position to a sprite index using one of several layout rules chosen by
 * GroundGenRuleEnum. Each rule is a nested subclass of GroundGenRule. The first call to
 * GetSpriteID fills a static enum-to-instance lookup by reflecting over the public nested types,
 * and later calls reuse it. An enum value with no matching rule yields 0. The rules read x and z;
 * the two random rules also mix y into their seed, and only TileRule uses the sprite size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Zennerix.Map.Object
{
    public static class GroundGenerativeRule
    {
        [Serializable]
        public abstract class GroundGenRule
        {
            // 方便查找
            public abstract GroundGenRuleEnum RuleType { get; }
            public abstract int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize);
        }

        /// <summary>
        /// Stays null until the first GetSpriteID call fills it, and is never rebuilt after that.
        /// </summary>
        static Dictionary<GroundGenRuleEnum, GroundGenRule> ruleDict;

        [Serializable]
        public class DefaultGroundSet : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.Default;
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                return 0;
            }
        }

        [Serializable]
        public class Checkerboard : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.Checkerboard;
            /// <summary>
            /// Returns 1 when exactly one of x and z is odd. For example, (1,0,0) gives 1 and
            /// (1,0,1) gives 0. In C# a negative odd number % 2 is -1, which is still non-zero, so
            /// the pattern continues across negative coordinates.
            /// </summary>
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                if ((pos.x % 2) != 0)
                {
                    return (pos.z % 2) == 0 ? 1 : 0;
                }
                else
                {
                    return (pos.z % 2) == 0 ? 0 : 1;
                }
            }
        }

        [Serializable]
        public class IntervalX : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.IntervalX;
            /// <summary>
            /// Even x gives 1 and odd x gives 0, which produces stripes that alternate along x.
            /// </summary>
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                return (pos.x % 2) != 0 ? 0 : 1;
            }
        }

        [Serializable]
        public class IntervalY : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.IntervalY;
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                // Same striping as IntervalX, but along z. In this rule the name's Y refers to the
                // grid's z axis.
                return (pos.z % 2) != 0 ? 0 : 1;
            }
        }

        [Serializable]
        public class PointRandom : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.PointRandom;
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                // Seeding from the position makes each tile's choice repeatable across redraws.
                // Unity's shared random state is saved and restored around this, so other Random
                // calls are unaffected.
                UnityEngine.Random.State savedState = UnityEngine.Random.state;
                UnityEngine.Random.InitState(1993 * pos.x + 192 * pos.y + 1248 * pos.z);
                // Range(0, 20) returns 0 to 19. Only a draw of 0 gives sprite 1, so about 1 tile
                // in 20 gets it.
                int id = UnityEngine.Random.Range(0, 20) != 0 ? 0 : 1;
                UnityEngine.Random.state = savedState;
                return id;
            }
        }

        [Serializable]
        public class FourTypeRandom : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.FourTypeRandom;
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                //获取贴图
                UnityEngine.Random.State savedState = UnityEngine.Random.state;
                UnityEngine.Random.InitState(1993 * pos.x + 192 * pos.y + 1248 * pos.z);
                // Range(-10, 4) yields one of 14 values from -10 to 3. Clamping at 0 folds the 11
                // values from -10 to 0 into sprite 0, so sprites 1, 2 and 3 each appear with a
                // chance of 1 in 14.
                int id = Mathf.Max(UnityEngine.Random.Range(-10, 4), 0);
                UnityEngine.Random.state = savedState;
                return id;
            }
        }

        [Serializable]
        public class Surround : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.Surround;
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                // Sprite 1 appears only where x is odd and z is even, which is every other tile in
                // every other column. All other tiles get 0.
                if ((pos.x % 2) != 0)
                {
                    return (pos.z % 2) == 0 ? 1 : 0;
                }
                else
                {
                    return 0;
                }
            }
        }

        [Serializable]
        public class Tatami : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.Tatami;

            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                // Repeats a 3×3 pattern of sprites 0 to 4. For example, (0,0) gives 1 and (1,1)
                // gives 4. A negative coordinate leaves % 3 at -1 or -2, matches no branch, and
                // keeps 0.
                int _box = 0;
                if (pos.x % 3 == 0)
                {
                    if (pos.z % 3 == 0) _box = 1;
                    else if (pos.z % 3 == 1) _box = 2;
                    else if (pos.z % 3 == 2) _box = 0;

                }
                else if (pos.x % 3 == 1)
                {
                    if (pos.z % 3 == 0) _box = 3;
                    else if (pos.z % 3 == 1) _box = 4;
                    else if (pos.z % 3 == 2) _box = 1;

                }
                else if (pos.x % 3 == 2)
                {
                    if (pos.z % 3 == 0) _box = 2;
                    else if (pos.z % 3 == 1) _box = 0;
                    else if (pos.z % 3 == 2) _box = 3;
                }
                return _box;
            }
        }
        
        [Serializable] public class Berlin8 : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.Berlin8;

            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                // The 0.07 scale makes neighbouring tiles change slowly. The noise is multiplied
                // by 7 and floored, so a noise value of 0.5 gives sprite 3.
                return Mathf.FloorToInt(Mathf.PerlinNoise(pos.x * 0.07f, pos.z * 0.07f) * 7f);
            }
        }

        [Serializable]
        public class TileRule : GroundGenRule
        {
            public override GroundGenRuleEnum RuleType => GroundGenRuleEnum.Tile;
            public override int GetSpriteId(in Vector3Int pos, in Vector2Int spriteSize)
            {
                // Gives a row-major index into a sheet spriteSize.x wide and spriteSize.y tall.
                // For example, size (4,2) at (5,_,3) gives (3 % 2) × 4 + 5 % 4 = 5. A zero size
                // component makes % throw, and negative coordinates give negative indices.
                return (pos.z % spriteSize.y) * spriteSize.x + pos.x % spriteSize.x;
            }
        }

        public static int GetSpriteID(Ground ground,Vector3Int pos)
        {
            // Reads ground.SpriteSize, which is not serialized, so it must be set at runtime
            // before TileRule can use it.
            return GetSpriteID(ground.rule, pos, ground.SpriteSize);
        }

        public static int GetSpriteID(GroundGenRuleEnum rulerType, Vector3Int pos, Vector2Int spriteSize)
        {
            if (ruleDict == null)
            {
                ruleDict = new Dictionary<GroundGenRuleEnum, GroundGenRule>();
                Type[] types = typeof(GroundGenerativeRule).GetNestedTypes();
                foreach (var type in types)
                {
                    // IsSubclassOf excludes GroundGenRule itself, so the abstract base is never
                    // passed to CreateInstance. Each subclass needs a public parameterless
                    // constructor.
                    if (type.IsSubclassOf(typeof(GroundGenRule)))
                    {
                        if (Activator.CreateInstance(type) is GroundGenRule rule)
                        {
                            // If two rules reported the same RuleType, the indexer assignment
                            // would keep the one found later.
                            ruleDict[rule.RuleType] = rule;
                        }
                    }
                }
            }
            if (ruleDict.TryGetValue(rulerType, out var instance))
            {
                return instance.GetSpriteId(in pos, in spriteSize);
            }
            return 0;
        }
    }
}
