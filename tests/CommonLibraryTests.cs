/*
 * Checks the common library's setting file round trip, assembly hashing, zip extraction and
 * download error handling. Every test except the first works in fresh temp directories or against
 * the echo server. The first test resets the program directory that Constant.Init derives, and its
 * steps depend on the static values held by Setting, so they must run in the order shown.
 */
using CommonLibrary.Info.Variable;
using CommonLibrary.Lib.Common;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    public class CommonLibraryTests
    {
        [Fact]
        public void SettingIsCreatedThenWrittenAndReadBackAndABrokenFileIsRefused()
        {
            // Constant.Init must run first because the program directory and setting file paths
            // used below come from it. Deleting the directory means the first Read finds no file,
            // so it is expected to create one holding an empty MainVersion and no other versions.
            Constant.Init(typeof(CommonLibraryTests));
            if (Directory.Exists(Constant.PROGRAM_DIR_FULL_PATH))
            {
                Directory.Delete(Constant.PROGRAM_DIR_FULL_PATH, true);
            }
            EnvironmentLib.CreateDirectories();
            Assert.True(Setting.Read());
            Assert.True(File.Exists(Constant.COMMON_SETTING_FILE_FULL_PATH));
            Assert.Equal(string.Empty, Setting.MainVersion);
            Assert.Empty(Setting.OtherVersions);

            Setting.MainVersion = "1.2.3";
            Setting.OtherVersions = new Dictionary<string, string> { ["Data"] = "4.5" };
            Assert.True(Setting.Write());
            // The values in memory are overwritten before reading again, so the asserts below
            // prove the values came back from the file and not from what Write left behind.
            Setting.MainVersion = "0";
            Setting.OtherVersions = new Dictionary<string, string>();
            Assert.True(Setting.Read());
            Assert.Equal("1.2.3", Setting.MainVersion);
            Assert.Equal("4.5", Setting.OtherVersions["Data"]);

            // Invalid JSON must make Read return false rather than throw. Removing the whole
            // directory afterwards must make Write return false as well.
            File.WriteAllText(Constant.COMMON_SETTING_FILE_FULL_PATH, "{ broken");
            Assert.False(Setting.Read());
            Directory.Delete(Constant.PROGRAM_DIR_FULL_PATH, true);
            Assert.False(Setting.Write());
        }

        [Fact]
        public void AssembliesHashIsTheSameWhereverTheFilesAreAndChangesWithAFile()
        {
            string dir = Helper.TempDir();
            File.WriteAllText(Path.Combine(dir, "Main.exe"), "main");
            File.WriteAllText(Path.Combine(dir, "Lib.dll"), "lib");
            File.WriteAllText(Path.Combine(dir, "Other.exe"), "other");
            string copy = Helper.TempDir();
            File.Copy(Path.Combine(dir, "Main.exe"), Path.Combine(copy, "Main.exe"));
            File.Copy(Path.Combine(dir, "Lib.dll"), Path.Combine(copy, "Lib.dll"));

            (string hash, string log) = EnvironmentLib.GetAssembliesHash(dir, "Main");
            // The copy lacks Other.exe and lives in another folder, yet the hash matches. So only
            // files belonging to "Main" count (the log names Main.exe but not Other.exe), and the
            // folder path does not enter the hash.
            Assert.Equal(hash, EnvironmentLib.GetAssembliesHash(copy, "Main").Item1);
            Assert.Contains("Main.exe", log);
            Assert.DoesNotContain("Other.exe", log);
            // Changing only the content of Lib.dll must change the hash, which shows that dll
            // contents are part of it.
            File.WriteAllText(Path.Combine(copy, "Lib.dll"), "changed");
            Assert.NotEqual(hash, EnvironmentLib.GetAssembliesHash(copy, "Main").Item1);
        }

        [Fact]
        public void ExtractAllOverwritesWhatIsThere()
        {
            string dir = Helper.TempDir();
            string zipPath = Path.Combine(dir, "update.zip");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("a.txt", "new");
                zip.AddEntry("sub/b.txt", "b");
                zip.Save(zipPath);
            }
            // a.txt already holds "old" before extracting, so the test shows that existing files
            // are replaced. sub/b.txt shows that subfolders from entry paths are created.
            File.WriteAllText(Path.Combine(dir, "a.txt"), "old");

            EnvironmentLib.ExtractAll(zipPath, dir);
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "sub/b.txt")));
        }

        [Fact]
        public async Task DownloadDataAsyncThrowsOnAFailedAnswer()
        {
            // The echo server answers 404 only for the /missing path, so DownloadDataAsync is
            // expected to throw HttpRequestException for it.
            await Assert.ThrowsAsync<HttpRequestException>(() => Network.DownloadDataAsync(new HttpClient(), Helper.ECHO_URI + "missing", new MemoryStream()));
        }
    }
}
