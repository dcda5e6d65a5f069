namespace ProjectSchoolNs.UINs.ListViewNs
{
    public enum GroupDisplayMode
    {
        AllVisible,
        /// <summary>
        /// DataVisible sits between AllVisible and AllInvisible, keyed on the group's data.
        /// </summary>
        DataVisible,
        AllInvisible,
        /// <summary>
        /// The group's own row is listed; its data shows only while the group is open.
        /// </summary>
        Display_But_HideData
    }
}
