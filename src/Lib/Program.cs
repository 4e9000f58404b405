/*
 * Drives start-up of the main program and of its updater, reading per-product data by reflection
 * from a root type. InitMain loads settings and logging and refreshes the updater when its version
 * changed. It then either loops on the login form or, when versions or the assembly hash differ,
 * starts the updater as administrator and exits. After a login, LoginSuccessAction checks
 * authorization and consent before opening the main form under the auth timer. InitUpdater
 * downloads changed components, and ResultFunc writes their versions to Setting for InitMain to
 * compare on the next start.
 */
using CommonLibrary.Info;
using CommonLibrary.Info.NoObf;
using CommonLibrary.Info.Variable;
using CommonLibrary.Lib.Common.Extension;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using static CommonLibrary.Info.Variable.Constant;
using static CommonLibrary.Lib.Common.EnvironmentLib;
using static CommonLibrary.Lib.Common.Network;
using static CommonLibrary.Lib.Common.ServerApi;

namespace WinFormsLibrary.Lib
{
    public static class Program
    {
        private const string LOG_CONFIG_FILE_NAME = "log4netlog.config";
        private const string MAIN_PROGRAM_ZIP_FILE_NAME = "MainProgram.zip";
        private const string UPDATER_ZIP_FILE_NAME = "UpdateProgram.zip";
        private readonly static ILog LOGGER = LogManager.GetLogger(typeof(Program));
        /// <summary>
        /// The login form, kept so LoginSuccessAction can hide it after a successful login.
        /// </summary>
        private static MaterialSkin.Controls.MaterialForm _form;
        private static Type _type = typeof(Program);
        private static bool _isEnabledAuthTimer = true;
        /// <summary>
        /// Read by reflection for a static Init(string) method and static UpdateFiles and FileNames
        /// properties.
        /// </summary>
        private static Type _rootType = typeof(RootBase);
        public static void InitMain(string[] args, string type, Type rootType, Type mainFormType, bool isEnabledAuthTimer = true, bool isOutsourcingProgram = false)
        {
            _type = mainFormType;
            _isEnabledAuthTimer = isEnabledAuthTimer;
            _rootType = rootType;
            // The root's Init runs before Constant.Init reads the same type; a root without Init
            // is skipped silently.
            _rootType.GetMethod("Init")?.Invoke(null, new object[] { type });
            Constant.Init(_rootType);
            SetBasicSetting((string msg) => { MessageBox.Show(msg); });
            CreateDirectories();
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LOG_CONFIG_FILE_NAME)));
            if (!Setting.Read())
            {
                HandleFatalError(true, 1198, "Common Setting 읽기에 실패하였습니다.");
            }
            Dictionary<string, string> updateFiles = new Dictionary<string, string>();
            // Each property name of UpdateFiles is a component name, and its value carries Ver,
            // Hash and Uri. Anything missing reads as null, and a missing UpdateFiles gives an
            // empty loop.
            object? obj = _rootType.GetProperty("UpdateFiles")?.GetValue(null);
            PropertyInfo[]? properties = obj?.GetType().GetProperties();
            string mainVersion = string.Empty;
            string newUpdaterVersion = string.Empty;
            string fileUrl = string.Empty;
            string mainHash = string.Empty;
            if (properties == null) properties = Array.Empty<PropertyInfo>();
            foreach (PropertyInfo property in properties)
            {
                object? info = property.GetValue(obj);
                string? ver = info?.GetType().GetProperty("Ver")?.GetValue(info)?.ToString();
                string name = property.Name;
                // Main supplies the expected version and hash, and Updater its version and
                // download URI. Every other component goes into updateFiles, with "0.0.0" when it
                // has no version, the same default ResultFunc records.
                if (name == "Main")
                {
                    mainVersion = ver;
                    mainHash = info?.GetType().GetProperty("Hash")?.GetValue(info)?.ToString();
                }
                else if (name == "Updater")
                {
                    newUpdaterVersion = ver;
                    fileUrl = info?.GetType().GetProperty("Uri")?.GetValue(info)?.ToString();
                }
                else
                {
                    updateFiles.Add(name, ver == null ? "0.0.0" : ver);
                }
            }
            LOGGER.Debug("mainHash: " + mainHash);
            object? fileNameObj = _rootType.GetProperty("FileNames")?.GetValue(null);
            string? newMainFileName = fileNameObj?.GetType().GetProperty("New_Main")?.GetValue(fileNameObj)?.ToString();
            (string, string) hashRes = GetAssembliesHash(AppDomain.CurrentDomain.BaseDirectory, newMainFileName);
            string currHash = hashRes.Item1;
            string currHashLog = hashRes.Item2;
            LOGGER.Debug("currHash: " + currHash);
            LOGGER.Debug("log: " + currHashLog);

            // A differing hash forces the updater path below unless the first argument is
            // UpdateDone.
            bool isSameHash = mainHash == currHash;
            LOGGER.Debug("newUpdaterVersion: " + newUpdaterVersion);
            LOGGER.Debug("Setting.UpdaterVersion: " + Setting.UpdaterVersion);
            // The updater is refreshed first whenever its listed version differs from the stored
            // one, with the download run through the Loading dialog.
            if (newUpdaterVersion != Setting.UpdaterVersion)
            {
                new Loading(new System.Windows.Forms.MethodInvoker(() =>
                {
                    string tempFilePath = Path.Combine(Constant.UPDATE_DIR_FULL_PATH, UPDATER_ZIP_FILE_NAME);
                    string extractDir = Constant.UPDATE_DIR_FULL_PATH;
                    try
                    {
                        using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            HttpClientExtension httpClientExtension = new HttpClientExtension(CommonLibrary.Info.Common.NetworkMode._NetworkType.Proxy);
                            // The async download is awaited synchronously, and the stream is
                            // closed before extraction, so the zip is complete on disk.
                            DownloadDataAsync(httpClientExtension, fileUrl, fs).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure the version is not recorded, so the next start tries the
                        // download again.
                        HandleFatalError(true, 1122, "Failed DownloadDataAsync - " + ex.Message + ", " + ex.StackTrace);
                        return;
                    }
                    ExtractAll(tempFilePath, extractDir);
                    // The version is stored only after extraction; if Write fails, the file keeps
                    // the old value and the update repeats on the next start.
                    Setting.UpdaterVersion = newUpdaterVersion;
                    if (!Setting.Write())
                    {
                        HandleFatalError(true, 983, "Common Setting 쓰기에 실패하였습니다.");
                    }
                }), new Point(80, 50), "업데이트 체크 중...").ShowDialog();
            }

            // Current only if Main and every other component match Setting. For example,
            // updateFiles {Data: 1.2.0} against a stored {Data: 1.1.0}, or no stored Data at all,
            // sets this to false. Stored names absent from updateFiles do not matter.
            bool isSameMainVersion = mainVersion == Setting.MainVersion;
            foreach (KeyValuePair<string, string> kv in updateFiles)
            {
                if (!Setting.OtherVersions.ContainsKey(kv.Key) || kv.Value != Setting.OtherVersions[kv.Key])
                {
                    isSameMainVersion = false;
                    break;
                }
            }
            LOGGER.Debug($"isSameMainVersion: {isSameMainVersion}");
            // && binds tighter than ||, so UpdateDone as the first argument opens the login loop
            // even when the hash or versions differ; otherwise both must match.
            if (args.Length > 0 && args[0] == "UpdateDone" || (isSameMainVersion && isSameHash))
            {
                // The loop has no exit of its own. Each time a login dialog closes a new one is
                // created, so leaving needs something outside this method that ends the process.
                while (true)
                {
                    _form = new LoginForm(
                        isSameMainVersion,
                        type,
                        immediatelyGoNext: isOutsourcingProgram,
                        LoginSuccessAction);
                    _form.ShowDialog();
                }
            }
            else
            {
                string? updaterName = fileNameObj?.GetType().GetProperty("New_Updater")?.GetValue(fileNameObj)?.ToString();
                if (string.IsNullOrEmpty(updaterName))
                {
                    MessageBox.Show("업데이트 프로그램 명이 올바르지 않습니다. invaild New_Updater at ");
                    ExitProgram();
                }
                string updaterFileFullPath = Path.Combine(Constant.UPDATE_DIR_FULL_PATH, updaterName + ".exe");
                LOGGER.Debug("updaterFileFullPath: " + updaterFileFullPath);
                // The updater starts elevated, then this process exits.
                ExecuteAsAdmin(updaterFileFullPath);
                ExitProgram();
            }
        }

        /// <summary>
        /// Auth is checked before the refund policy, and either failure returns with the login form
        /// still shown. Invoke hides the login form on its UI thread.
        /// </summary>
        private static async Task LoginSuccessAction(JObject data)
        {
            if (!await Auth.ProcessAuthAsync())
            {
                return;
            }

            if(!await Auth.ProcessAgreeRefundPolicy(data))
            {
                return;
            }
            _form.Invoke(() =>
            {
                _form.Enabled = false;
                _form.Hide();
            });

            // Activator.CreateInstance needs a public parameterless constructor on the main form
            // type.
            Form? tabForm = (Form?)Activator.CreateInstance(_type);
            if (tabForm == null)
            {
                HandleFatalError(true, 8261, "tabForm is null.");
                return;
            }

            // A failed periodic check closes this form; with _isEnabledAuthTimer false the timer
            // is created but never fires.
            Auth.Start(tabForm, _isEnabledAuthTimer);
            tabForm.StartPosition = FormStartPosition.CenterParent;
            tabForm.FormClosing += (a, e) =>
            {
            };
            tabForm.ShowDialog();
        }

        /// <summary>
        /// Repeats InitMain's start-up order, then builds the download list and hands control to
        /// UpdateForm through Application.Run.
        /// </summary>
        public static void InitUpdater(string type, Type rootType)
        {
            _rootType = rootType;
            _rootType.GetMethod("Init")?.Invoke(null, new object[] { type });
            Constant.Init(_rootType);
            SetBasicSetting((string msg) => { MessageBox.Show(msg); });
            CreateDirectories();
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LOG_CONFIG_FILE_NAME)));
            if (!Setting.Read())
            {
                HandleFatalError(true, 1196, "Common Setting 읽기에 실패하였습니다.");
            }

            List<UpdateInfo> updateInfos = new List<UpdateInfo>();
            object? obj = _rootType.GetProperty("UpdateFiles")?.GetValue(null);
            PropertyInfo[]? properties = obj?.GetType().GetProperties();
            foreach (PropertyInfo property in properties ?? Array.Empty<PropertyInfo>())
            {
                string name = property.Name;
                object? info = property.GetValue(obj);
                string? ver = info?.GetType().GetProperty("Ver")?.GetValue(info)?.ToString();
                string? downloadUri = info?.GetType().GetProperty("Uri")?.GetValue(info)?.ToString();
                string downloadPath = string.Empty;
                string extractDir = string.Empty;

                // Main is always listed, going to MainProgram.zip in the main program folder.
                // Other components are skipped when Setting already has their version; otherwise
                // each gets name.zip and a subfolder of the same name.
                if (name == "Main")
                {
                    downloadPath = Path.Combine(Constant.MAIN_PROGRAM_DIR_FULL_PATH, MAIN_PROGRAM_ZIP_FILE_NAME);
                    extractDir = Constant.MAIN_PROGRAM_DIR_FULL_PATH;
                }
                else
                {
                    if (Setting.OtherVersions.ContainsKey(name) && Setting.OtherVersions[name] == ver)
                    {
                        continue;
                    }
                    downloadPath = Path.Combine(Constant.MAIN_PROGRAM_DIR_FULL_PATH, name + ".zip");
                    extractDir = Path.Combine(Constant.MAIN_PROGRAM_DIR_FULL_PATH, name);
                }
                // Entries without a URI, and Updater itself, never reach the list.
                if (!string.IsNullOrEmpty(downloadUri) && name != "Updater")
                {
                    updateInfos.Add(new UpdateInfo(downloadUri, downloadPath, extractDir));
                }
            }
            Application.Run(new UpdateForm(
                updateInfos.ToArray(),
                ResultFunc,
                _rootType));
        }
        /// <summary>
        /// Main's version goes to MainVersion, and every other component except Updater goes into a
        /// new map that replaces OtherVersions, so entries no longer listed are dropped. After this
        /// write, InitMain's isSameMainVersion becomes true on the next start.
        /// </summary>
        private static void ResultFunc()
        {
            Dictionary<string, string> updateFiles = new Dictionary<string, string>();
            string mainVersion = string.Empty;
            object? obj = _rootType.GetProperty("UpdateFiles")?.GetValue(null);
            foreach (PropertyInfo property in obj?.GetType().GetProperties() ?? Array.Empty<PropertyInfo>())
            {
                object? info = property.GetValue(obj);
                string? ver = info?.GetType().GetProperty("Ver")?.GetValue(info)?.ToString();
                string name = property.Name;
                if (name == "Main")
                {
                    mainVersion = ver;
                }
                else if (name != "Updater")
                {
                    // Missing versions are stored as "0.0.0", matching InitMain's default, so they
                    // compare equal.
                    updateFiles[name] = ver == null ? "0.0.0" : ver;
                }
            }
            Setting.MainVersion = mainVersion;
            Setting.OtherVersions = updateFiles;
            if (!Setting.Write())
            {
                HandleFatalError(true, 984, "Common Setting 쓰기에 실패하였습니다.");
            }
        }
    }
}
