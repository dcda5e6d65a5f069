/*
 * Shared facility state that reports the technology currently being researched. Its name is a
 * localized prefix plus the technology name, or null when nothing is in research, and its progress
 * comes from TechnologyModule.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;

namespace ProjectSchoolNs.TechnologyNs
{
    public class ResearchFacilityState : IFacilityState
    {
        /// <summary>
        /// The only instance, because the constructor is private.
        /// </summary>
        public static readonly ResearchFacilityState State = new ResearchFacilityState();

        private ResearchFacilityState()
        {
        }

        public string GetName()
        {
            if (Module<TechnologyModule>.Instance.TryGetCurrentResearchTechnology(out var info))
            {
                return Framework.I18nMgr.GetText("研究中:") + info.Data.GetName();
            }

            return null;
        }

        public float Getprogress()
        {
            return Module<TechnologyModule>.Instance.GetCurrentResearchProgress();
        }
    }
}
