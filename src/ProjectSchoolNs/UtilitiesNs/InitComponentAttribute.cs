/*
 * Attribute that records where a component should be looked up, as a FindType flag value.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    public class InitComponentAttribute : System.Attribute
    {
        /// <summary>
        /// The values are bit flags, so Current | Child | Parent can be combined.
        /// </summary>
        [System.Flags]
        public enum FindType
        {
            Current = 1, Child = 2, Parent = 4
        }

        /// <summary>
        /// Current is used when the parameterless constructor is chosen.
        /// </summary>
        public FindType Type { get; set; } = FindType.Current;

        public InitComponentAttribute(FindType type)
        {
            this.Type = type;
        }

        public InitComponentAttribute()
        {
        }
    }
}
