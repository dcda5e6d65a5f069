namespace ProjectSchoolNs
{
    /// <summary>
    /// Sprite keys of the icons that menus and message boxes show.
    /// </summary>
    public static class MenuEx
    {
        public const string WARNING = "I_icon_warning";
    }
}
