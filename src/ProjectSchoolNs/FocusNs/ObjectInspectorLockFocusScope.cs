/*
 * Ending this focus lock also requests a forced object inspector push.
 */
namespace ProjectSchoolNs.FocusNs
{
  public sealed class ObjectInspectorLockFocusScope : LockFocusScope
  {
    public override void Dispose()
    {
      base.Dispose();
      PushObjectInspectorFC.ForcePush();
    }
  }
}
