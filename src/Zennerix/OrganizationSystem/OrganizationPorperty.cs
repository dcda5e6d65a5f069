/*
 * Holds the values furniture gives an organisation as two floats that can be read and written by
 * type through the indexer, summed with +, checked item by item against a level requirement and
 * enumerated as type and value pairs. The static type list drives Evaluate, MeetLevelRequirement
 * and enumeration. A new type must therefore be added there and also to both indexer switches,
 * Clear and the + operator, or it is skipped or read as 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// 组织属性（升级点、美观）：家具提供，组织把房间内家具的属性加起来与等级要求比较
    /// </summary>
    [Serializable]
    public struct OrganizationPorperty : IEnumerable<OrganizationPorperty.Portion>
    {
        /// <summary>
        /// 一项属性
        /// </summary>
        public struct Portion
        {
            public OrganizationPorpertyType Type;
            public float Value;
        }

        /// <summary>
        /// 按家具品质覆盖属性：品质 0 取 min，1 取 max，之间线性插值
        /// </summary>
        [Serializable]
        public class OrganizationPorpertyOverwride
        {
            public OrganizationPorperty min;
            public OrganizationPorperty max;

            public OrganizationPorperty Evaluate(float quality)
            {
                var t = Mathf.Clamp01(quality);
                var result = new OrganizationPorperty();
                foreach (var type in OrganizationPorpertyTypes)
                {
                    // Example: min 10, max 30 and quality 0.25 give 15; quality 1.5 is clamped to
                    // 1 and gives 30, and a negative quality gives 10.
                    result[type] = Mathf.Lerp(min[type], max[type], t);
                }

                return result;
            }
        }

        /// <summary>
        /// 全部属性类型
        /// </summary>
        public static readonly OrganizationPorpertyType[] OrganizationPorpertyTypes =
        {
            OrganizationPorpertyType.LevelPoints升级点,
            OrganizationPorpertyType.Beautiful美观,
        };

        public float LevelPoints;
        public float Beautiful;

        public float this[OrganizationPorpertyType type]
        {
            get
            {
                // A type outside these cases reads as 0, and the setter below ignores it.
                switch (type)
                {
                    case OrganizationPorpertyType.LevelPoints升级点:
                        return LevelPoints;
                    case OrganizationPorpertyType.Beautiful美观:
                        return Beautiful;
                    default:
                        return 0;
                }
            }
            set
            {
                switch (type)
                {
                    case OrganizationPorpertyType.LevelPoints升级点:
                        LevelPoints = value;
                        break;
                    case OrganizationPorpertyType.Beautiful美观:
                        Beautiful = value;
                        break;
                }
            }
        }

        public void Clear()
        {
            LevelPoints = 0;
            Beautiful = 0;
        }

        /// <summary>
        /// 每一项都不低于要求
        /// </summary>
        public bool MeetLevelRequirement(OrganizationPorperty requirement)
        {
            foreach (var type in OrganizationPorpertyTypes)
            {
                // Only a strictly lower value fails: LevelPoints 5 against a required 5 passes,
                // while Beautiful 2.9 against 3 returns false at once.
                if (this[type] < requirement[type])
                {
                    return false;
                }
            }

            return true;
        }

        public static OrganizationPorperty operator +(OrganizationPorperty a, OrganizationPorperty b)
        {
            // Builds a new value from the two copies, so neither operand changes.
            return new OrganizationPorperty
            {
                LevelPoints = a.LevelPoints + b.LevelPoints,
                Beautiful = a.Beautiful + b.Beautiful,
            };
        }

        public IEnumerator<Portion> GetEnumerator()
        {
            foreach (var type in OrganizationPorpertyTypes)
            {
                // Yields LevelPoints, then Beautiful, in list order. Because this is a struct, the
                // iterator works on a copy taken when GetEnumerator is called, so changes made
                // during enumeration are not seen.
                yield return new Portion { Type = type, Value = this[type] };
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
