/*
 * Mission that writes its data to a Mission_PO and reads it back from one.
 */
namespace ProjectSchoolNs.MissionNs
{
    public interface IArchiveMission : IMission
    {
        void WriteToArchive(Mission_PO missionPO);
        void ReadFromArchive(Mission_PO missionPO);
    }
}
