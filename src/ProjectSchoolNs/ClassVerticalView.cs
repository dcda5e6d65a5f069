/*
 * GridView subtype with no members of its own; ClassSortPanel holds one per grade level.
 */
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class ClassVerticalView : GridView
    {
    }

}
