/*
 * Mission contract: definition and instance ids, name and description, a settable state, and
 * lifecycle calls Init, Open, Active, Deactive with a reason, Close and Release.
 */
namespace ProjectSchoolNs.MissionNs
{
    public interface IMission
    {
        long Id { get; }
        long InstanceId { get; set; }
        string Name { get; }

        string Description { get; }

        MissionState State { get; set; }

        void Init();

        void Open();

        void Active();

        void Deactive(MissionDeactiveType missionDeactiveType);

        void Close();

        void Release();
    }
}
