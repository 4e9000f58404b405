namespace CommonLibrary.Info
{
    /// <summary>
    /// 프로그램이 InitMain, InitUpdater에 넘기는 Root 타입의 부모. Root 타입은 static Init(string type), UpdateFiles, FileNames를 가진다.
    /// </summary>
    public abstract class RootBase
    {
    }

    /// <summary>
    /// 다운로드 하나: 받을 주소, 저장할 파일, 압축을 풀 폴더.
    /// </summary>
    public class UpdateInfo
    {
        public string Uri { get; }
        public string DownloadPath { get; }
        public string ExtractDir { get; }

        public UpdateInfo(string uri, string downloadPath, string extractDir)
        {
            Uri = uri;
            DownloadPath = downloadPath;
            ExtractDir = extractDir;
        }
    }
}

namespace CommonLibrary.Info.Common
{
    public class NetworkMode
    {
        public enum _NetworkType { Proxy }
    }
}

namespace CommonLibrary.Info.DocJson
{
    public enum EType { kin, blog, cafe }
}

namespace CommonLibrary.Info.NoObf
{
}

namespace CommonLibrary.Info.Constant
{
}
