/*
 * Four delegates share one shape, each reporting whether an anti-addiction operation succeeded
 * along with an integer error code.
 */
namespace ProjectSchoolNs.AntiAddictNs
{
    public delegate void AntiAddictCallback(bool isSucceed, int errorCode);

    public delegate void AntiAddictLoginCallback(bool isSucceed, int errorCode);

    public delegate void AntiAddictRegisterCallback(bool isSucceed, int errorCode);

    public delegate void AntiAddictUpdateCallback(bool isSucceed, int errorCode);
}
