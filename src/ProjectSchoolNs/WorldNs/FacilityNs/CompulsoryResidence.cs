/*
 * Serializable flag for whether the dormitory's compulsory residence is switched on; SetOpen just
 * sets it.
 */
using System;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    /// <summary>
    /// 宿舍设施的强制住宿开关：打开后学生必须住校
    /// </summary>
    [Serializable]
    public class CompulsoryResidence
    {
        public bool isOpen;

        public void SetOpen(bool open)
        {
            isOpen = open;
        }
    }
}
