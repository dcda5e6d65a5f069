using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ProjectSchool.Tests
{
    public class StartTests
    {
        // The start runs in its own process, as `dotnet run --project host` does: the engine stand-in and the game keep
        // global state that the other tests share.
        [Fact]
        public void TheStartReachesTheMainMenu()
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ProjectSchoolHost.dll")}\" 600")
            {
                RedirectStandardOutput = true,
                Environment = { ["PROJECTSCHOOL_DATA"] = Path.Combine(Path.GetTempPath(), "ps-start-" + Guid.NewGuid().ToString("N")) },
            };
            using var host = Process.Start(start);
            var output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.Contains("Main menu reached", output);
            Assert.Equal(0, host.ExitCode);
        }
    }
}
