/*
 * Four seasons, and a modifier contract whose Do takes a season.
 */
namespace ProjectSchoolNs.WorldNs.SeasonNs
{
    public interface ISeasonModifier
    {
        public void Do(Season season);
    }

    public enum Season
    {
        Spring,
        Summer,
        Autumn,
        Winter
    }
}
