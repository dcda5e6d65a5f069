/*
 * Parameterless callback signature for scene change notifications.
 */
namespace ProjectSchoolNs
{
    public delegate void SceneChangedDel();
}
