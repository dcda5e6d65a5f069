// Stand-in for the Unity engine: small types of engine namespaces that the files import (PlayerLoop, LowLevel, Diagnostics, Windows, WSA, Device).
namespace UnityEngine.PlayerLoop
{
    public struct Update { }
}

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public System.Type type;
        public PlayerLoopSystem[] subSystemList;
    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory { AccessViolation, FatalError, Abort, PureVirtualFunction, MonoAbort }
    public static class Utils
    {
        public static void ForceCrash(ForcedCrashCategory crashCategory) => throw new System.InvalidOperationException("ForceCrash: " + crashCategory);
    }
}

namespace UnityEngine.Windows
{
    public static class CrashReporting
    {
        public static string crashReportFolder => System.IO.Path.Combine(Application.persistentDataPath, "Crashes");
    }
}

namespace UnityEngine.WSA
{
    public sealed class Toast { }
}

namespace UnityEngine.Device
{
    /// <summary>The device's view of Application (the same values as UnityEngine.Application here).</summary>
    public static class Application
    {
        public static RuntimePlatform platform => UnityEngine.Application.platform;
        public static bool isMobilePlatform => UnityEngine.Application.isMobilePlatform;
    }
}
