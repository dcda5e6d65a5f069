/*
 * Supplies an I_Tipsable along with a BreakOtherComponents flag.
 */
using Zennerix.CommonUI;

namespace ProjectSchoolNs.UINs
{
    public interface ITipsableProvider
    {
        public bool BreakOtherComponents { get; }
        public I_Tipsable GetTipsable();
    }
}
