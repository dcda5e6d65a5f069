/*
 * Furniture behaviour that only carries a clean time and range.
 */
namespace ProjectSchoolNs.WorldNs
{
    public class CleaningToolBehaviour : FurnitureBehaviour
    {
        public float cleanTime;
        public float cleanRange;
    }
}
