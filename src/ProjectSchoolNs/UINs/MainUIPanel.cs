/*
 * References to the main screen's top and right sections, bottom bar, school info and service
 * counter.
 */
namespace ProjectSchoolNs.UINs
{
    public class MainUIPanel : UIPanelBase
    {
        public MainUITopSSM TopSSM;
        public MainUIRightSSM RightSSM;
        public MainButtomPanel MainButtomPanel;
        public SchoolInfoPanel SchoolInfoPanel;
        public ServiceCountingBlock ServiceCounter;
    }
}
