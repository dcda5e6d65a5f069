/*
 * Contract that adds its action binds for a given device mask into a caller-supplied collection.
 */
using System.Collections.Generic;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.InputNs
{
    public interface IActionBindHolder
    {
        void GetActionBinds(ICollection<ActionBind> actionBinds, InputDeviceMask inputDeviceMask);
    }
}
