/*
 * Recruit conditions that each test live game state in Check and supply a title, detail text and
 * icon for display. The states tested are a facility type on the map, a placed furniture type, a
 * set number of one exact furniture, an unlocked course, or an investment product level. Every
 * subclass shown returns the same localized title key. The facility and furniture-type conditions
 * overlay a hidden serialized int on their selector field through explicit layout at offset 0.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Zennerix.CharacterSystem
{
    // .NET loads a class with explicit layout only when its base class has a layout too.
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public abstract class RecruitCondition
    {
        public abstract bool Check();
        public abstract string GetTitleText();
        public abstract string GetDetialText();
        public abstract Sprite GetIcon();
    }

    [Serializable]
    [StructLayout(LayoutKind.Explicit)]
    public class FacilityNeeded : RecruitCondition
    {

        /// <summary>
        /// facility and serializableID share offset 0 and so occupy the same storage; the int is
        /// hidden in the inspector but still serialized.
        /// </summary>
        [FieldOffset(0)]
        public FacilityTypeSelector facility;
        [HideInInspector, SerializeField, FieldOffset(0)]
        private int serializableID;

        public override bool Check()
        {
            return Module<MapModule>.Instance.FacilitySubModule.HasMapFacilityType(facility, true);
        }

        public override string GetTitleText()
        {
            return Framework.I18nMgr.GetText("要求");
        }
        public override string GetDetialText()
        {
            return facility.FacilityTypeBlock.GetText();
        }
        public override Sprite GetIcon()
        {
            // Returns null when no template icon exists for the facility type.
            if (Module<MapModule>.Instance.FacilitySubModule.TryGetFacilityTemplateIconByType(facility, out Sprite sp))
                return sp;
            else
                return null;
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Explicit)]
    public class FurnitureNeeded : RecruitCondition
    {
        [FieldOffset(0)]
        public FurnitureTypeSelector furnitrue;
        [HideInInspector, SerializeField, FieldOffset(0)]
        private int serializableID;
        public override bool Check()
        {
            // True only when the type has an entry and that entry holds at least one item; a
            // missing key or an empty collection both give false.
            if (Module<MapModule>.Instance.MapFurnitureSubModule.TypeDic.ContainsKey(furnitrue.FurnitureTypeID)
                && Module<MapModule>.Instance.MapFurnitureSubModule.TypeDic[furnitrue.FurnitureTypeID].Count > 0)
            {
                return true;
            }

            return false;
        }

        public override string GetTitleText()
        {
            return Framework.I18nMgr.GetText("要求");
        }
        public override string GetDetialText()
        {
            return furnitrue.furnitureTypeBlock.GetText();
        }

        public override Sprite GetIcon()
        {
            // The icon comes from whichever template the lookup returns; a failed lookup gives
            // null.
            if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetLowertFurnitureTemplateByType(furnitrue, out PlaceableBase sp))
            {
                return sp.icon;
            }
            return null;
        }
    }

    [Serializable]
    public class SpecificFurnitureNeeded : RecruitCondition
    {
        public Furniture furniture;
        /// <summary>
        /// Minimum number of placed copies of furniture, default 1.
        /// </summary>
        public int count = 1;

        public override bool Check()
        {
            // Counts placed items of the same type whose furniture is this exact asset. The local
            // count and the loop variable shadow the fields, so this.count and this.furniture
            // refer to the fields. Example: count 2 with three matches gives true; a type with no
            // entry gives false.
            if (Module<MapModule>.Instance.MapFurnitureSubModule.TypeDic.TryGetValue(furniture.FurnitureType.FurnitureTypeID, out var furnitures))
            {
                int count = 0;
                foreach (var furniture in furnitures)
                {
                    if (furniture.furniture == this.furniture)
                    {
                        count++;
                    }
                }

                if (count >= this.count)
                {
                    return true;
                }
            }

            return false;
        }
        public override string GetDetialText()
        {
            // Formats as the furniture name, then x, then the required count; a count of 2 ends in
            // x2.
            return $"{furniture.GetFurnitureName()}x{count.ToString()}";
        }

        public override Sprite GetIcon()
        {
            return furniture.icon;
        }

        public override string GetTitleText()
        {
            return Framework.I18nMgr.GetText("要求");
        }
    }

    [Serializable]
    public class CourseNeeded : RecruitCondition
    {
        [CourseSelector]
        public long course;
        public override bool Check()
        {
            if (Module<LessonModule>.Instance.CheckCourseIsUnlock(course))
            {
                return true;
            }

            return false;
        }

        public override string GetTitleText()
        {
            return Framework.I18nMgr.GetText("要求");
        }
        public override string GetDetialText()
        {
            if (Module<LessonModule>.Instance.TryGetCourse(course, out Course c))
                return c.GetCourseName();
            // A course id that cannot be resolved shows the literal text error.
            return "error";
        }

        public override Sprite GetIcon()
        {
            return Module<LessonModule>.Instance.CourseConfig.CourseMap[course].icon;
        }
    }

    [Serializable]
    public class InvestmentLevelNeeded : RecruitCondition
    {
        [OtherForceSelector, SerializeField]
        long[] products;

        [SerializeField]
        int level;

        public override bool Check()
        {
            // No products configured means no requirement, so the check passes.
            if (products == null)
                return true;

            // Only the first product found in investmentBlocks decides the result, and if none is
            // found the check passes. Example: products A and B, with A missing, B at level 3 and
            // level 2 required, gives true.
            foreach (var item in products)
            {
                if (Module<OtherForcesModule>.Instance.investmentBlocks.TryGetValue(item, out InvestmentProductBlock block))
                {
                    return block.investmentProduct.CurrentLevel >= level;
                }
            }
            return true;
        }

        public override string GetDetialText()
        {
            // Returns null when no products are set, but an empty string when none of them is
            // found.
            if (products == null)
                return null;

            foreach (var item in products)
            {
                if (Module<OtherForcesModule>.Instance.investmentBlocks.TryGetValue(item, out InvestmentProductBlock block))
                {
                    if (block != null && block.investmentProduct?.investmentLevel?.Count > 0)
                    {
                        // level is used directly as an index into the level list, so level 0 names
                        // the first entry.
                        return block.investmentProduct.investmentLevel[level].InvestmentLevelName;
                    }
                }
            }
            return "";
        }

        public override Sprite GetIcon()
        {
            if (products == null)
                return null;

            foreach (var item in products)
            {
                if (Module<OtherForcesModule>.Instance.investmentBlocks.TryGetValue(item, out InvestmentProductBlock block))
                {
                    // The icon also comes from the first product found, indexed by level; null
                    // when none matches.
                    return block.investmentProduct.investmentLevel[level].InvestmentLevelIcon;
                }
            }
            return null;
        }

        public override string GetTitleText()
        {
            return Framework.I18nMgr.GetText("要求");
        }
    }
}
