/*
 * Contract that adds its focus controllers into a caller-supplied collection instead of returning
 * a new one, so one collection can gather results from several providers.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs.FocusNs
{
    public interface IFocusControllerProvide
    {
        /// <summary>
        /// 将IFocusController注入到集合中
        /// </summary>
        /// <param name="focusControllers"></param>
        void GetFocusController(ICollection<IFocusController> focusControllers);
    }
}
