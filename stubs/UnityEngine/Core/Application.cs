// Stand-in for the Unity engine: UnityEngine.Application (paths under PROJECTSCHOOL_DATA or the temp dir, Quit ending the host loop).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32, PS5 = 44 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew,
        Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>The folder from the environment variable PROJECTSCHOOL_DATA, else a folder under the temp dir; created.</summary>
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("PROJECTSCHOOL_DATA");
                var p = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "ProjectSchool") : env;
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Ends the host's loop: EngineLoop.QuitRequested turns true.</summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
        /// <summary>
        /// The exit code is ignored here, whereas Unity uses it as the exit code of the process.
        /// </summary>
        public static void Quit(int exitCode) => EngineLoop.QuitRequested = true;
        /// <summary>
        /// Only logs the URL, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }
}
