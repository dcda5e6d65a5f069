/*
 * Static extension methods that translate between character base properties, school currency types
 * and course categories using fixed switch tables, plus a currency-to-icon-name lookup. The four
 * pairings agree across tables: Corporeity, sports score and sports; Intelligence, science score
 * and science; Memory, culture score and culture; Perceptivity, arts score and arts. Each table
 * has its own fallback for values outside these pairs, so chaining conversions through an
 * unmatched value need not return to where it started.
 */
namespace ProjectSchoolNs
{
    public static class CurrencyExtensions
    {
        /// <summary>
        /// Any base property other than the four listed maps to Gold.
        /// </summary>
        public static SchoolNs.CurrencyType BasePropertyToCurrency(this Zennerix.CharacterSystem.BasePropertyType bpt)
        {
            return bpt switch
            {
                Zennerix.CharacterSystem.BasePropertyType.Corporeity => SchoolNs.CurrencyType.SportsScore
                , Zennerix.CharacterSystem.BasePropertyType.Intelligence => SchoolNs.CurrencyType.ScienceScore
                , Zennerix.CharacterSystem.BasePropertyType.Memory => SchoolNs.CurrencyType.CultureScore
                , Zennerix.CharacterSystem.BasePropertyType.Perceptivity => SchoolNs.CurrencyType.ArtsScore
                , _ => SchoolNs.CurrencyType.Gold
            };
        }

        /// <summary>
        /// Currencies without a course category, Gold included, map to other, so
        /// BasePropertyToCurrency followed by this gives the same result as BasePropertyToCagegory.
        /// </summary>
        public static CourseNs.CategoryType CurrencyToCategory(this SchoolNs.CurrencyType ct)
        {
            return ct switch
            {
                SchoolNs.CurrencyType.SportsScore => CourseNs.CategoryType.sports
                , SchoolNs.CurrencyType.ScienceScore => CourseNs.CategoryType.science
                , SchoolNs.CurrencyType.CultureScore => CourseNs.CategoryType.culture
                , SchoolNs.CurrencyType.ArtsScore => CourseNs.CategoryType.arts
                , _ => CourseNs.CategoryType.other
            };
        }
        /// <summary>
        /// The other category falls back to Gold, and Gold maps back to other in
        /// CurrencyToCategory, so that round trip is stable.
        /// </summary>
        public static SchoolNs.CurrencyType CategoryToCurrency(this CourseNs.CategoryType ct)
        {
            return ct switch
            {
                CourseNs.CategoryType.sports => SchoolNs.CurrencyType.SportsScore
                , CourseNs.CategoryType.science => SchoolNs.CurrencyType.ScienceScore
                , CourseNs.CategoryType.culture => SchoolNs.CurrencyType.CultureScore
                , CourseNs.CategoryType.arts => SchoolNs.CurrencyType.ArtsScore
                , _ => SchoolNs.CurrencyType.Gold
            };
        }
        /// <summary>
        /// Returns a sprite name for the four score currencies and PTA points; every other
        /// currency, Gold included, yields an empty string.
        /// </summary>
        public static string CurrencyToSceneIcon(this SchoolNs.CurrencyType ct)
        {
            return ct switch
            {
                SchoolNs.CurrencyType.SportsScore => "ContributionSports体育贡献"
                , SchoolNs.CurrencyType.ScienceScore => "ContributionScience理科贡献"
                , SchoolNs.CurrencyType.CultureScore => "ContributionCulture文科贡献"
                , SchoolNs.CurrencyType.ArtsScore => "ContributionArt艺术贡献"
                , SchoolNs.CurrencyType.PTAPoints => "PTAPoints家协点数"
                , _ => ""
            };
        }
        /// <summary>
        /// Unlike the other tables, the fallback here is Intelligence, so other maps to
        /// Intelligence and then back through BasePropertyToCagegory to science.
        /// </summary>
        public static Zennerix.CharacterSystem.BasePropertyType CategoryToBaseProperty(this CourseNs.CategoryType ct)
        {
            return ct switch
            {
                CourseNs.CategoryType.science => Zennerix.CharacterSystem.BasePropertyType.Intelligence
                , CourseNs.CategoryType.culture => Zennerix.CharacterSystem.BasePropertyType.Memory
                , CourseNs.CategoryType.sports => Zennerix.CharacterSystem.BasePropertyType.Corporeity
                , CourseNs.CategoryType.arts => Zennerix.CharacterSystem.BasePropertyType.Perceptivity
                , _ => Zennerix.CharacterSystem.BasePropertyType.Intelligence
            };
        }

        /// <summary>
        /// Inverse of CategoryToBaseProperty for the four paired properties; anything else maps to
        /// other.
        /// </summary>
        public static CourseNs.CategoryType BasePropertyToCagegory(this Zennerix.CharacterSystem.BasePropertyType bpt)
        {
            return bpt switch
            {
                Zennerix.CharacterSystem.BasePropertyType.Perceptivity => CourseNs.CategoryType.arts
                , Zennerix.CharacterSystem.BasePropertyType.Intelligence => CourseNs.CategoryType.science
                , Zennerix.CharacterSystem.BasePropertyType.Memory => CourseNs.CategoryType.culture
                , Zennerix.CharacterSystem.BasePropertyType.Corporeity => CourseNs.CategoryType.sports
                , _ => CourseNs.CategoryType.other
            };
        }
    }
}
