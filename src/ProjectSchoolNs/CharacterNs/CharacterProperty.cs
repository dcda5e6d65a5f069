/*
 * As const fields, these values are baked into calling code at compile time.
 */
namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色属性的上限：基础属性（感知、智力、记忆、体质）的界面满格为 100，课程类属性（文理艺体）同用 100
    /// </summary>
    public static class CharacterProperty
    {
        public const float BasePropertyMax = 100f;
        public const float CourseTypePropertyMax = 100f;
    }
}
