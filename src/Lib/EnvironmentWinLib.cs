/*
 * Holds Windows-only helpers: default settings for forms and list views, and a lookup of the Java
 * executable. The lookup tries JAVA_HOME and then the registry, and reports a success flag with
 * either a path or an error message.
 */
using CommonLibrary.Info.Constant;
using CommonLibrary.Lib.Common.Extension;
using HtmlAgilityPack;
using Ionic.Zip;
using log4net;
using Microsoft.Win32;
using System.Diagnostics;
using static CommonLibrary.Info.Variable.Constant;
using static CommonLibrary.Lib.Common.EnvironmentLib;
using static System.Net.Mime.MediaTypeNames;

namespace WinFormsLibrary.Lib
{
    public static class EnvironmentWinLib
    {
        #region Form
        //폼 위치, 사이즈 고정
        public static void InitForm(Form form)
        {
            // GrowAndShrink sizes the form to its controls and blocks manual resizing, and
            // ControlBox false removes the title-bar buttons.
            form.StartPosition = FormStartPosition.CenterParent;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.ControlBox = false;
        }

        /// <summary>
        /// Details view with full-row, single selection, so one click picks one whole row.
        /// </summary>
        public static void InitListView(this ListView listView)
        {
            listView.View = System.Windows.Forms.View.Details;
            listView.FullRowSelect = true;
            listView.MultiSelect = false;
        }
        #endregion

        #region Java
        /// <summary>
        /// Adds bin\java.exe to the installation folder. A failed lookup is returned unchanged with
        /// its error text in Item2, and the file is not checked for existence.
        /// </summary>
        public static Tuple<bool, string> GetJavaExeFullPath()
        {
            Tuple<bool, string> pathRes = GetJavaInstallationPath();
            if (pathRes.Item1)
            {
                return new Tuple<bool, string>(true, Path.Combine(pathRes.Item2, "bin\\java.exe"));
            }
            return pathRes;
        }

        private static Tuple<bool, string> GetJavaInstallationPath()
        {
            // A non-empty JAVA_HOME wins without any check that the folder exists.
            string? javaHome = Environment.GetEnvironmentVariable("JAVA_HOME");
            if (!string.IsNullOrEmpty(javaHome))
            {
                return new Tuple<bool, string>(true, javaHome);
            }

            // Registry fallback: CurrentVersion names a subkey whose JavaHome value holds the
            // folder; for example, CurrentVersion "1.8" leads to the "1.8" subkey.
            string registryKeyPath = "SOFTWARE\\JavaSoft\\Java Runtime Environment\\";
            try
            {
                using (RegistryKey? baseKey = Registry.LocalMachine.OpenSubKey(registryKeyPath))
                {
                    string? currentVersion = baseKey?.GetValue("CurrentVersion")?.ToString();
                    // A missing key gives a null baseKey and ends here rather than in the catch.
                    if (currentVersion == null)
                    {
                        return new Tuple<bool, string>(false, "currentVersion is null.");
                    }
                    using (RegistryKey? versionKey = baseKey?.OpenSubKey(currentVersion))
                    {
                        string? path = versionKey?.GetValue("JavaHome")?.ToString();
                        if (path == null)
                        {
                            return new Tuple<bool, string>(false, "path is null.");
                        }
                        return new Tuple<bool, string>(true, path);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as denied registry access become a failed result carrying the
                // message and stack trace.
                string msg = "Java Sdk 8이 설치되어 있지 않습니다. - " + ex.Message + ", " + ex.StackTrace;
                return new Tuple<bool, string>(false, msg);
            }
        }
        #endregion
    }
}
