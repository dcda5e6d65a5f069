/*
 * Holds 30 simple lesson slots laid out as five days of six. GetLessonSlotsByDay returns one day's
 * six slots as a Span over the same array, so writes through it change the array. Days outside 0
 * to 4 get an empty span.
 */
using System;

namespace ProjectSchoolNs.CourseNs {
    public class ClassLessonAutoPlan {
        public SimpleLessonSlot[] SimpleLessonSlots;

        public ClassLessonAutoPlan() {
            SimpleLessonSlots = new SimpleLessonSlot[30];
        }

        public Span<SimpleLessonSlot> GetLessonSlotsByDay(int day) {
            if (day is < 0 or > 4) {
                return default;
            }

            return new Span<SimpleLessonSlot>(SimpleLessonSlots, day * 6, 6);
        }
    }
}
