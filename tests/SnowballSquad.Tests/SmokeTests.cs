/*
 * Runs the player program as a separate `dotnet` process in smoke-test mode and checks both its
 * printed summary and the JSON report it writes. Keeping the prefs folder inside the test folder
 * makes the run start from an empty profile.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace SnowballSquad.Tests
{
    public sealed class SmokeTests : Game
    {
        [Fact]
        public async Task HeadlessSmokeRunPassesFromCleanFolder()
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Folder };
            info.ArgumentList.Add(Program("Player")); info.ArgumentList.Add("--smoke-test");
            info.Environment["SNOWBALL_PREFS_DIR"] = Path.Combine(Folder, "prefs");
            using var host = Process.Start(info);
            // Standard output is read in the background before waiting, so a full output pipe
            // cannot block the child while the test waits for it to exit.
            var output = host.StandardOutput.ReadToEndAsync();
            // Waits up to 300000 ms (five minutes); `Kill(true)` also ends any child processes of
            // a run that hangs.
            bool exited = host.WaitForExit(300000);
            if (!exited) host.Kill(true);
            Assert.True(exited, "smoke run did not finish");
            Assert.Equal(0, host.ExitCode);
            using var report = JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "Artifacts", "combat-smoke.json")));
            int passed = report.RootElement.GetProperty("passed").GetInt32();
            Assert.Equal(0, report.RootElement.GetProperty("failed").GetInt32());
            Assert.Equal(0, report.RootElement.GetProperty("errors").GetArrayLength());
            // Every recorded check must be a passing one, and there must be exactly 30 of them.
            Assert.Equal(passed, report.RootElement.GetProperty("checks").GetArrayLength());
            Assert.Equal(30, passed);
            Assert.Contains("SNOWBALL_SMOKE_RESULT " + passed + " passed / 0 failed / 0 runtime errors", await output);
            Assert.True(File.Exists(Path.Combine(Folder, "Artifacts", "model-preview.png")));
        }
    }
}
