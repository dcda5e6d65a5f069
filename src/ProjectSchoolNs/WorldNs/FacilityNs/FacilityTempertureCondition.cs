namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    /// <summary>
    /// Temperature condition graded in steps; the behaviour of the current step is given to the
    /// characters inside.
    /// </summary>
    public abstract class FacilityTempertureCondition : FacilityOpenConditions
    {
        public struct Step
        {
            public int behaviour;
        }

        /// <summary>
        /// Default (behaviour 0) while no limit is passed.
        /// </summary>
        public abstract Step currentStep { get; }
    }
}
