using CommonLibrary.Lib.Common;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        [Fact]
        public void InitMainHandsOverToInitUpdaterWhichInstallsAndStartsTheMainProgram()
        {
            Assert.NotNull(Helper.SERVER);
            string dataDir = Helper.TempDir();
            string programDir = Path.Combine(dataDir, "Root");
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(Helper.MAIN_DIR, "ExampleMain.exe")) { UseShellExecute = false };
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataDir;
            Process main = Process.Start(info);
            try
            {
                for (int i = 0; i < 240 && !IsRunning(Path.Combine(programDir, "Main/ExampleMain.exe UpdateDone")); i++)
                {
                    Thread.Sleep(500);
                }
                Assert.True(main.HasExited);
                Assert.True(IsRunning(Path.Combine(programDir, "Main/ExampleMain.exe UpdateDone")));
                JObject setting = JObject.Parse(File.ReadAllText(Path.Combine(programDir, "CommonSetting.json")));
                Assert.Equal("1.0.0.0", setting["MainVersion"]);
                Assert.Equal("1.0.0.0", setting["UpdaterVersion"]);
                Assert.True(File.Exists(Path.Combine(programDir, "Update/ExampleUpdater.exe")));
                Assert.Equal(EnvironmentLib.GetAssembliesHash(Helper.MAIN_DIR, "ExampleMain").Item1, EnvironmentLib.GetAssembliesHash(Path.Combine(programDir, "Main"), "ExampleMain").Item1);
            }
            finally
            {
                if (!main.HasExited)
                {
                    main.Kill();
                }
                Process.Start("pkill", "-f " + dataDir).WaitForExit();
            }
        }

        private static bool IsRunning(string commandLine)
        {
            Process pgrep = Process.Start(new ProcessStartInfo("pgrep", "-f \"" + commandLine + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            pgrep.WaitForExit();
            return pgrep.ExitCode == 0;
        }
    }
}
