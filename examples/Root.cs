/*
 * Holds the example program's update information. Init fetches JSON from the server's update
 * endpoint for one type and copies its file entries and file names into static properties, which
 * other code reads afterwards.
 */
using CommonLibrary.Info;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace Example
{
    /// <summary>
    /// 예제 프로그램의 Root 타입: Init이 서버(주소는 App.config)의 업데이트 정보로 UpdateFiles, FileNames를 채운다.
    /// </summary>
    public class Root : RootBase
    {
        public const string TYPE = "example";
        public static Files UpdateFiles { get; set; }
        public static Names FileNames { get; set; }

        public static void Init(string type)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                Information information = JsonConvert.DeserializeObject<Information>(client.DownloadString(ConfigurationManager.AppSettings["ServerUri"] + "update/" + type));
                UpdateFiles = information.UpdateFiles;
                FileNames = information.FileNames;
            }
        }

        public class File
        {
            public string Ver { get; set; }
            public string Hash { get; set; }
            public string Uri { get; set; }
        }

        public class Files
        {
            public File Main { get; set; }
            public File Updater { get; set; }
        }

        public class Names
        {
            /// <summary>
            /// Executable names without extension; UpdateForm appends ".exe" to New_Main.
            /// </summary>
            public string New_Main { get; set; }
            public string New_Updater { get; set; }
        }

        /// <summary>
        /// Only the shape of the downloaded JSON; Init copies its two properties out.
        /// </summary>
        private class Information
        {
            public Files UpdateFiles { get; set; }
            public Names FileNames { get; set; }
        }
    }
}
