/*
 * Holds a score split over four categories, Culture, Science, Arts and Sports, in three shapes: a
 * serializable class, a struct twin with the same arithmetic, and a set of animation curves with
 * one per category. The class and struct both offer per-category get and add by CategoryType, a
 * count of positive parts, and component-wise scaling and addition that return new values. Both
 * also offer a Satisfy check against either shape, rounding up, and collection of positive
 * categories. The struct constructors and SecondPropertyStruct.SetTo move values between the two
 * shapes.
 */
namespace ProjectSchoolNs.CharacterNs
{
    using System;
    using System.Collections.Generic;
    using ProjectSchoolNs.CourseNs;
    using UnityEngine;
    using Serialization = UnityEngine.Serialization.FormerlySerializedAsAttribute;

    [Serializable]
    public class SecondProperty
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the old lowercase field name still load into
        /// this field.
        /// </summary>
        [Serialization("culture")]
        [ExcelUtilities.SimpleExcelProperty("文")]
        public float Culture;

        [Serialization("science")]
        [ExcelUtilities.SimpleExcelProperty("理")]
        public float Science;

        [Serialization("arts")]
        [ExcelUtilities.SimpleExcelProperty("艺")]
        public float Arts;

        [Serialization("sports")]
        [ExcelUtilities.SimpleExcelProperty("体")]
        public float Sports;

        /// <summary>
        /// A plain sum, so negative parts lower it; for example 2, 0, 1 and 3 give 6.
        /// </summary>
        public float Total => Culture + Science + Arts + Sports;

        public SecondProperty() { }



        /// <summary>
        /// Copies the four values; origin must not be null.
        /// </summary>
        public SecondProperty(SecondProperty origin)
        {
            this.Culture = origin.Culture;
            this.Science = origin.Science;
            this.Arts = origin.Arts;
            this.Sports = origin.Sports;
        }


        #region Operators

        /// <summary>
        /// Returns -1 for a CategoryType that no case matches, so a result of -1 can come either
        /// from a stored -1 or from an unmatched type.
        /// </summary>
        public float GetValueFromType(CategoryType type)
        {
            var resultValue = -1f;
            switch (type)
            {
                case CategoryType.science:
                    resultValue = this.Science;
                    break;
                case CategoryType.culture:
                    resultValue = this.Culture;
                    break;
                case CategoryType.sports:
                    resultValue = this.Sports;
                    break;
                case CategoryType.arts:
                    resultValue = this.Arts;
                    break;
            }

            return resultValue;
        }

        /// <summary>
        /// Adds to the matching field only; a type that no case matches leaves every field as it
        /// was.
        /// </summary>
        public void AddValueFromType(CategoryType type, float value)
        {
            switch (type)
            {
                case CategoryType.science:
                    this.Science += value;
                    break;
                case CategoryType.culture:
                    this.Culture += value;
                    break;
                case CategoryType.sports:
                    this.Sports += value;
                    break;
                case CategoryType.arts:
                    this.Arts += value;
                    break;
            }
        }

        /// <summary>
        /// Counts strictly positive parts: 2, 0, -1 and 3 give 2, since zero and negative values do
        /// not count.
        /// </summary>
        public int ValidCount
        {
            get
            {
                return (this.Science > 0 ? 1 : 0) +
                       (this.Culture > 0 ? 1 : 0) +
                       (this.Sports > 0 ? 1 : 0) +
                       (this.Arts > 0 ? 1 : 0);
            }
        }

        public void Reset()
        {
            this.Culture = 0;
            this.Science = 0;
            this.Arts = 0;
            this.Sports = 0;
        }

        /// <summary>
        /// Builds a new instance and leaves a unchanged. For example, Culture, Science, Arts and
        /// Sports of 1, 2, 0 and 4 times 0.5 give 0.5, 1, 0 and 2.
        /// </summary>
        public static SecondProperty operator *(SecondProperty a, float b)
        {
            return new SecondProperty()
            {
                Culture = a.Culture * b,
                Science = a.Science * b,
                Arts = a.Arts * b,
                Sports = a.Sports * b,
            };
        }

        /// <summary>
        /// Adds component by component into a new instance; neither operand changes.
        /// </summary>
        public static SecondProperty operator +(SecondProperty a, SecondProperty b)
        {
            return new SecondProperty()
            {
                Culture = a.Culture + b.Culture,
                Science = a.Science + b.Science,
                Arts = a.Arts + b.Arts,
                Sports = a.Sports + b.Sports,
            };
        }

        #endregion

        /// <summary>
        /// True only if every part reaches its requirement: 5, 3, 0, 0 against 4, 3, 1, 0 fails on
        /// Arts even though the Total is higher.
        /// </summary>
        public bool Satisfy(SecondProperty requirement)
        {
            return
                this.Culture >= requirement.Culture &&
                this.Science >= requirement.Science &&
                this.Arts >= requirement.Arts &&
                this.Sports >= requirement.Sports;
        }

        public bool Satisfy(SecondPropertyStruct requirement)
        {
            return
                this.Culture >= requirement.Culture &&
                this.Science >= requirement.Science &&
                this.Arts >= requirement.Arts &&
                this.Sports >= requirement.Sports;
        }

        /// <summary>
        /// Writes indices 0 to 3 by casting each index to CategoryType, so the array needs at least
        /// four elements. The order follows the enum's underlying values.
        /// </summary>
        public void FillArray(float[] array)
        {
            for (var i = 0; i < 4; i++)
            {
                array[i] = this.GetValueFromType((CategoryType)i);
            }
        }

        /// <summary>
        /// Adds each category whose value is positive, without clearing the set first, so repeated
        /// calls build a union.
        /// </summary>
        public void GetCategoryTypes(HashSet<CategoryType> categoryTypes)
        {
            if (this.Culture > 0)
                categoryTypes.Add(CategoryType.culture);
            if (this.Sports > 0)
                categoryTypes.Add(CategoryType.sports);
            if (this.Science > 0)
                categoryTypes.Add(CategoryType.science);
            if (this.Arts > 0)
                categoryTypes.Add(CategoryType.arts);
        }

        /// <summary>
        /// Rounds each part up to a whole number: 1.2 becomes 2 and -1.5 becomes -1.
        /// </summary>
        public void Ceil()
        {
            this.Culture = Mathf.Ceil(this.Culture);
            this.Science = Mathf.Ceil(this.Science);
            this.Arts = Mathf.Ceil(this.Arts);
            this.Sports = Mathf.Ceil(this.Sports);
        }
    }

    /// <summary>
    /// Value-type copy of SecondProperty with the same four fields. Its operators and one Satisfy
    /// overload take arguments by in, so large calls avoid copies.
    /// </summary>
    [Serializable]
    public struct SecondPropertyStruct
    {
        public float Culture;
        public float Science;
        public float Arts;
        public float Sports;

        public float Total => this.Culture + this.Science + this.Arts + this.Sports;

        public SecondPropertyStruct(SecondProperty origin)
        {
            this.Culture = origin.Culture;
            this.Science = origin.Science;
            this.Arts = origin.Arts;
            this.Sports = origin.Sports;
        }


        /// <summary>
        /// Scales while copying: an origin of 2, 4, 0, 1 with a of 0.5 gives 1, 2, 0, 0.5.
        /// </summary>
        public SecondPropertyStruct(SecondProperty origin, float a)
        {
            this.Culture = origin.Culture * a;
            this.Science = origin.Science * a;
            this.Arts = origin.Arts * a;
            this.Sports = origin.Sports * a;
        }

        public SecondPropertyStruct(in float culture, in float science, in float arts, in float sports)
        {
            this.Culture = culture;
            this.Science = science;
            this.Arts = arts;
            this.Sports = sports;
        }

        #region Operators

        /// <summary>
        /// Indexer by category. For a type that no case matches, the getter returns -1 and the
        /// setter does nothing.
        /// </summary>
        public float this[CategoryType type]
        {
            readonly get
            {
                var resultValue = -1f;
                switch (type)
                {
                    case CategoryType.science:
                        resultValue = this.Science;
                        break;
                    case CategoryType.culture:
                        resultValue = this.Culture;
                        break;
                    case CategoryType.sports:
                        resultValue = this.Sports;
                        break;
                    case CategoryType.arts:
                        resultValue = this.Arts;
                        break;
                }
                return resultValue;
            }
            set
            {
                switch (type)
                {
                    case CategoryType.science:
                        this.Science = value;
                        break;
                    case CategoryType.culture:
                        this.Culture = value;
                        break;
                    case CategoryType.sports:
                        this.Sports = value;
                        break;
                    case CategoryType.arts:
                        this.Arts = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Integer indexer with its own fixed order: 0 is Science, 1 Culture, 2 Sports and 3 Arts.
        /// Other indices read -1, and writes to them are ignored.
        /// </summary>
        public float this[int type]
        {
            readonly get
            {
                var resultValue = -1f;
                switch (type)
                {
                    case 0:
                        resultValue = this.Science;
                        break;
                    case 1:
                        resultValue = this.Culture;
                        break;
                    case 2:
                        resultValue = this.Sports;
                        break;
                    case 3:
                        resultValue = this.Arts;
                        break;
                }
                return resultValue;
            }
            set
            {
                switch (type)
                {
                    case 0:
                        this.Science = value;
                        break;
                    case 1:
                        this.Culture = value;
                        break;
                    case 2:
                        this.Sports = value;
                        break;
                    case 3:
                        this.Arts = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Marked readonly, so it can be called on readonly struct values without a defensive copy.
        /// </summary>
        public readonly float GetValueFromType(CategoryType type)
        {
            var resultValue = -1f;
            switch (type)
            {
                case CategoryType.science:
                    resultValue = this.Science;
                    break;
                case CategoryType.culture:
                    resultValue = this.Culture;
                    break;
                case CategoryType.sports:
                    resultValue = this.Sports;
                    break;
                case CategoryType.arts:
                    resultValue = this.Arts;
                    break;
            }
            return resultValue;
        }

        /// <summary>
        /// Mutates this struct, so calling it on a copy, such as a value read from a property or
        /// from a readonly field, leaves the stored struct unchanged.
        /// </summary>
        public void AddValueFromType(CategoryType type, float value)
        {
            switch (type)
            {
                case CategoryType.science:
                    this.Science += value;
                    break;
                case CategoryType.culture:
                    this.Culture += value;
                    break;
                case CategoryType.sports:
                    this.Sports += value;
                    break;
                case CategoryType.arts:
                    this.Arts += value;
                    break;
            }
        }

        /// <summary>
        /// Readonly for the same reason as GetValueFromType; it counts only strictly positive
        /// parts.
        /// </summary>
        public readonly int ValidCount
        {
            get
            {
                return (this.Science > 0 ? 1 : 0) +
                       (this.Culture > 0 ? 1 : 0) +
                       (this.Sports > 0 ? 1 : 0) +
                       (this.Arts > 0 ? 1 : 0);
            }
        }

        /// <summary>
        /// Operands are taken by in, so they are read without copying. The result is a new struct
        /// built in Culture, Science, Arts, Sports order.
        /// </summary>
        public static SecondPropertyStruct operator *(in SecondPropertyStruct a, float b)
        {
            var c = a.Culture * b;
            var d = a.Science * b;
            var e = a.Arts * b;
            var f = a.Sports * b;
            return new SecondPropertyStruct(c, d, e, f);
        }

        public static SecondPropertyStruct operator +(in SecondPropertyStruct a, in SecondPropertyStruct b)
        {
            var c = a.Culture + b.Culture;
            var d = a.Science + b.Science;
            var e = a.Arts + b.Arts;
            var f = a.Sports + b.Sports;
            return new SecondPropertyStruct(c, d, e, f);
        }


        #endregion

        public bool Satisfy(SecondProperty requirement)
        {
            return
                this.Culture >= requirement.Culture &&
                this.Science >= requirement.Science &&
                this.Arts >= requirement.Arts &&
                this.Sports >= requirement.Sports;
        }

        /// <summary>
        /// Same every-component rule as the class version; taking requirement by in avoids copying
        /// it.
        /// </summary>
        public bool Satisfy(in SecondPropertyStruct requirement)
        {
            return
                this.Culture >= requirement.Culture &&
                this.Science >= requirement.Science &&
                this.Arts >= requirement.Arts &&
                this.Sports >= requirement.Sports;
        }

        /// <summary>
        /// Uses the integer indexer, so index 0 holds Science, 1 Culture, 2 Sports and 3 Arts; the
        /// array needs room for four values.
        /// </summary>
        public void FillArray(float[] array)
        {
            for (var i = 0; i < 4; i++)
            {
                array[i] = this[i];
            }
        }

        public void GetCategoryTypes(HashSet<CategoryType> categoryTypes)
        {
            if (this.Culture > 0)
                categoryTypes.Add(CategoryType.culture);
            if (this.Sports > 0)
                categoryTypes.Add(CategoryType.sports);
            if (this.Science > 0)
                categoryTypes.Add(CategoryType.science);
            if (this.Arts > 0)
                categoryTypes.Add(CategoryType.arts);
        }

        /// <summary>
        /// Rounds up in place, so like AddValueFromType it has no effect when called on a copy.
        /// </summary>
        public void Ceil()
        {
            this.Culture = Mathf.Ceil(this.Culture);
            this.Science = Mathf.Ceil(this.Science);
            this.Arts = Mathf.Ceil(this.Arts);
            this.Sports = Mathf.Ceil(this.Sports);
        }

        /// <summary>
        /// Copies the four values into an existing SecondProperty instead of allocating one;
        /// secondProperty must not be null.
        /// </summary>
        public void SetTo(SecondProperty secondProperty)
        {
            secondProperty.Culture = this.Culture;
            secondProperty.Science = this.Science;
            secondProperty.Arts = this.Arts;
            secondProperty.Sports = this.Sports;
        }
    }


    /// <summary>
    /// One curve per category; only Arts carries a former serialized name.
    /// </summary>
    [Serializable]
    public class SecondPropertyCurve
    {
        public AnimationCurve Culture;
        public AnimationCurve Science;
        [Serialization("arts")]
        public AnimationCurve Arts;
        public AnimationCurve Sports;


        /// <summary>
        /// Returns null for a category that no case matches, so the result must be checked before a
        /// curve is evaluated.
        /// </summary>
        public AnimationCurve GetCurve(CategoryType categoryType)
        {
            switch (categoryType)
            {
                case CategoryType.science:
                    return this.Science;
                case CategoryType.culture:
                    return this.Culture;
                case CategoryType.sports:
                    return this.Sports;
                case CategoryType.arts:
                    return this.Arts;
                default:
                    return null;
            }
        }
    }
}
