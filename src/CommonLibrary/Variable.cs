/*
 * Holds the program's folder paths and its shared version settings. Constant.Init fixes the paths
 * from the Root type's name, and Setting reads and writes the version fields in the JSON file at
 * COMMON_SETTING_FILE_FULL_PATH, so Init must run before either Setting method. Both programs use
 * the same file because Init gives them the same folder.
 */
using Newtonsoft.Json.Linq;

namespace CommonLibrary.Info.Variable
{
    public static class Constant
    {
        /// <summary>
        /// Empty strings until Init runs; these are plain static fields, so any code may overwrite
        /// them.
        /// </summary>
        public static string PROGRAM_DIR_FULL_PATH = string.Empty;
        public static string MAIN_PROGRAM_DIR_FULL_PATH = string.Empty;
        public static string UPDATE_DIR_FULL_PATH = string.Empty;
        public static string COMMON_SETTING_FILE_FULL_PATH = string.Empty;

        /// <summary>
        /// Root 타입 이름으로 LocalApplicationData 아래에 프로그램 폴더를 정한다. 메인 프로그램과 업데이터가 같은 폴더를 쓴다.
        /// </summary>
        public static void Init(Type rootType)
        {
            // For the example's Root type this is LocalApplicationData\Root, with Main, Update and
            // CommonSetting.json inside it.
            PROGRAM_DIR_FULL_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), rootType.Name);
            MAIN_PROGRAM_DIR_FULL_PATH = Path.Combine(PROGRAM_DIR_FULL_PATH, "Main");
            UPDATE_DIR_FULL_PATH = Path.Combine(PROGRAM_DIR_FULL_PATH, "Update");
            COMMON_SETTING_FILE_FULL_PATH = Path.Combine(PROGRAM_DIR_FULL_PATH, "CommonSetting.json");
        }
    }

    /// <summary>
    /// 프로그램 폴더의 공통 설정(JSON). 설치된 버전들을 담는다.
    /// </summary>
    public static class Setting
    {
        public static string MainVersion { get; set; } = string.Empty;
        public static string UpdaterVersion { get; set; } = string.Empty;
        public static Dictionary<string, string> OtherVersions { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns false when the file exists but cannot be used. If reading or parsing fails
        /// nothing changes, but if only OtherVersions fails to convert, the two version strings
        /// have already been replaced.
        /// </summary>
        public static bool Read()
        {
            if (!File.Exists(Constant.COMMON_SETTING_FILE_FULL_PATH))
            {
                // A missing file resets all three values to empty and creates the file, so the
                // result is Write's result.
                MainVersion = string.Empty;
                UpdaterVersion = string.Empty;
                OtherVersions = new Dictionary<string, string>();
                return Write();
            }
            try
            {
                JObject json = JObject.Parse(File.ReadAllText(Constant.COMMON_SETTING_FILE_FULL_PATH));
                // Missing keys give empty values rather than a failure; e.g. a file holding only
                // {"MainVersion":"1.0"} leaves UpdaterVersion and OtherVersions empty.
                MainVersion = json["MainVersion"]?.ToString() ?? string.Empty;
                UpdaterVersion = json["UpdaterVersion"]?.ToString() ?? string.Empty;
                OtherVersions = json["OtherVersions"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Write()
        {
            try
            {
                JObject json = new JObject
                {
                    ["MainVersion"] = MainVersion,
                    ["UpdaterVersion"] = UpdaterVersion,
                    ["OtherVersions"] = JObject.FromObject(OtherVersions ?? new Dictionary<string, string>())
                };
                // Overwrites the whole file. A missing folder makes WriteAllText throw, which
                // gives false, so CreateDirectories must run first.
                File.WriteAllText(Constant.COMMON_SETTING_FILE_FULL_PATH, json.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
