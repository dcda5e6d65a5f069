/*
 * Mutable value for one lesson slot: its kind and position by day and index, whether it is set,
 * and an optional category or designated course, teacher and facility.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.CourseNs
{
    public struct SimpleLessonSlot
    {
        public ClassLessonSlotMask SlotType;
        public int Day;
        public int Index;
        public int SlotIndex;

        public bool IsSet;
        
        public bool IsCategory;
        
        public CategoryType CategoryType;
        
        public Course DesignatedCourse;
        public CharacterEntity DesignatedTeacher;
        
        public MapFacility DesignatedFacility;
    }
}
