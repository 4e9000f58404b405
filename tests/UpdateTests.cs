/*
 * End-to-end update test that runs the example programs under mono with XDG_DATA_HOME pointed at a
 * temp directory, so everything they install lands under its Root folder. The first start, from
 * the build output, must install the main program and updater, write both versions to the setting
 * file, and leave the start process exiting. A dll of the installed copy is then altered, and a
 * second start must restore the release hash. Processes whose command line contains the temp path
 * are killed between runs and at the end.
 */
using CommonLibrary.Lib.Common;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        [Fact]
        public void InitMainHandsOverToInitUpdaterWhichInstallsAndStartsTheMainProgramAndRepairsAChangedOne()
        {
            Assert.NotNull(Helper.SERVER);
            string dataDir = Helper.TempDir();
            string mainDir = Path.Combine(dataDir, "Root/Main");
            // The hash of the build folder is the reference that the installed copy must match
            // after each start.
            string releaseHash = EnvironmentLib.GetAssembliesHash(Helper.MAIN_DIR, "ExampleMain").Item1;
            try
            {
                Start(dataDir, Path.Combine(Helper.MAIN_DIR, "ExampleMain.exe"));
                JObject setting = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "Root/CommonSetting.json")));
                Assert.Equal("1.0.0.0", setting["MainVersion"]);
                Assert.Equal("1.0.0.0", setting["UpdaterVersion"]);
                Assert.True(File.Exists(Path.Combine(dataDir, "Root/Update/ExampleUpdater.exe")));
                Assert.Equal(releaseHash, EnvironmentLib.GetAssembliesHash(mainDir, "ExampleMain").Item1);

                Run("pkill", "-f " + dataDir);
                // Overwriting one dll changes the assembly hash, so the next start has a changed
                // installation to repair.
                File.WriteAllText(Path.Combine(mainDir, "HtmlAgilityPack.dll"), "changed");
                Start(dataDir, Path.Combine(mainDir, "ExampleMain.exe"));
                Assert.Equal(releaseHash, EnvironmentLib.GetAssembliesHash(mainDir, "ExampleMain").Item1);
                // The repair must leave no nested Main folder inside the installed one.
                Assert.False(Directory.Exists(Path.Combine(mainDir, "Main")));
            }
            finally
            {
                Run("pkill", "-f " + dataDir);
            }
        }

        /// <summary>
        /// exe를 시작하고, 설치된 메인 프로그램이 UpdateDone으로 돌 때까지 기다린다.
        /// </summary>
        private static void Start(string dataDir, string exe)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", exe) { UseShellExecute = false };
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataDir;
            Process process = Process.Start(info);
            // pgrep exits with 0 once the installed main program runs with the UpdateDone
            // argument. It is polled up to 240 times, 500 ms apart, which is about two minutes.
            // The launched process must then exit within 10 seconds.
            for (int i = 0; i < 240 && Run("pgrep", "-f \"" + Path.Combine(dataDir, "Root/Main/ExampleMain.exe UpdateDone") + "\"") != 0; i++)
            {
                Thread.Sleep(500);
            }
            Assert.True(process.WaitForExit(10000));
        }

        private static int Run(string command, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
