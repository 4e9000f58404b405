/*
 * Process-wide helpers shared by the main program and the updater: creating the folders named in
 * Constant, reporting fatal errors through a log and a replaceable message callback, hashing the
 * installed assemblies, unzipping downloads, starting processes and exiting. The message callback
 * does nothing until SetBasicSetting replaces it, so a fatal error reported earlier is only
 * logged. Constant.Init must run before CreateDirectories, because the paths are empty strings
 * until then.
 */
using Ionic.Zip;
using log4net;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using CommonLibrary.Info.Variable;

namespace CommonLibrary.Lib.Common
{
    public static class EnvironmentLib
    {
        private readonly static ILog LOGGER = LogManager.GetLogger(typeof(EnvironmentLib));
        private static Action<string> _showMessage = (string msg) => { };

        /// <summary>
        /// 메시지를 보여줄 방법을 정한다. CommonLibrary는 UI가 없다.
        /// </summary>
        public static void SetBasicSetting(Action<string> showMessage)
        {
            _showMessage = showMessage;
        }

        public static void CreateDirectories()
        {
            // CreateDirectory makes missing parents and ignores folders that exist, so the order
            // of these calls and repeated runs do no harm.
            Directory.CreateDirectory(Constant.PROGRAM_DIR_FULL_PATH);
            Directory.CreateDirectory(Constant.MAIN_PROGRAM_DIR_FULL_PATH);
            Directory.CreateDirectory(Constant.UPDATE_DIR_FULL_PATH);
        }

        /// <summary>
        /// The same "code: msg" text goes to the log and to the callback. With isExit the process
        /// ends with exit status 0 whatever code is, so nothing after the call runs.
        /// </summary>
        public static void HandleFatalError(bool isExit, int code, string msg)
        {
            LOGGER.Fatal(code + ": " + msg);
            _showMessage(code + ": " + msg);
            if (isExit)
            {
                ExitProgram();
            }
        }

        /// <summary>
        /// 메인 프로그램 exe와 그 옆의 dll 파일들을 이름 순으로 하나의 SHA-256으로 만든다. 두 번째 값은 파일별 해시 목록.
        /// </summary>
        public static (string, string) GetAssembliesHash(string dir, string? mainFileName)
        {
            // Only the top folder is searched. The exe is added only when a name is given and that
            // file exists; a null name would otherwise give the path ".exe".
            List<string> files = Directory.GetFiles(dir, "*.dll").ToList();
            string mainFile = Path.Combine(dir, mainFileName + ".exe");
            if (mainFileName != null && File.Exists(mainFile))
            {
                files.Add(mainFile);
            }
            // Ordinal order on file names makes the result independent of the order GetFiles
            // returns. For B.dll, Main.exe and a.dll the order is B.dll, Main.exe, a.dll, because
            // uppercase letters sort before lowercase ones.
            files.Sort((a, b) => string.CompareOrdinal(Path.GetFileName(a), Path.GetFileName(b)));
            StringBuilder log = new StringBuilder();
            using (SHA256 all = SHA256.Create())
            {
                foreach (string file in files)
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    // Each file's bytes are fed in turn into one running hash, so the first result
                    // is the SHA-256 of all files concatenated in sorted order.
                    all.TransformBlock(bytes, 0, bytes.Length, null, 0);
                    using (SHA256 one = SHA256.Create())
                    {
                        log.AppendLine(Path.GetFileName(file) + ": " + ToHex(one.ComputeHash(bytes)));
                    }
                }
                // The final empty block closes the running hash so that Hash can be read.
                all.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                return (ToHex(all.Hash), log.ToString());
            }
        }

        /// <summary>
        /// Gives uppercase hex with no separators; e.g. bytes 0x0A and 0xFF give "0AFF".
        /// </summary>
        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        public static void ExtractAll(string zipFilePath, string extractDir)
        {
            using (ZipFile zip = ZipFile.Read(zipFilePath))
            {
                zip.ExtractAll(extractDir, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public static void ExecuteAsAdmin(string exeFilePath)
        {
            // The runas verb asks Windows for elevation and needs shell execution, so the user may
            // see a consent prompt.
            Process.Start(new ProcessStartInfo(exeFilePath) { Verb = "runas", UseShellExecute = true });
        }

        public static void ExitProgram()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// 로그, 메시지용: 부른 멤버의 클래스와 이름.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CallerMemberName(string memberName)
        {
            // NoInlining keeps this method's own frame on the stack, so frame 1 is the caller.
            // Callers inside lambdas or async methods run in compiler-generated nested classes,
            // and those are replaced by their enclosing class.
            Type? type = new StackFrame(1).GetMethod()?.DeclaringType;
            if (type?.IsDefined(typeof(CompilerGeneratedAttribute)) == true)
            {
                type = type.DeclaringType;
            }
            return type?.Name + "." + memberName;
        }
    }
}
