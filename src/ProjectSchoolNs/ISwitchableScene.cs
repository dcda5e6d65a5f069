
/*
 * Receives scene load and unload notifications that carry the previous and new scene names.
 */
namespace ProjectSchoolNs
{
    public interface ISwitchableScene
    {
        void OnLoadScene(SwitchSceneArgs switchSceneArgs);
        void OnUnloadScene(SwitchSceneArgs switchSceneArgs);
    }
}
