/*
 * Scene switch payload naming the previous scene and the new scene.
 */
namespace ProjectSchoolNs
{
    public struct SwitchSceneArgs
    {
        public string PreScene;
        public string NewScene;
    }
}
