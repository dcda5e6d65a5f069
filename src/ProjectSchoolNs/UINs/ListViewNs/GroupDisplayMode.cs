namespace ProjectSchoolNs.UINs.ListViewNs
{
    public enum GroupDisplayMode
    {
        AllVisible,
        /// <summary>
        /// DataVisible sits between AllVisible and AllInvisible, keyed on the group's data.
        /// </summary>
        DataVisible,
        AllInvisible
    }
}
