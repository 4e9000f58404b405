/*
 * Downloads a URL into a caller's stream and provides an HttpClient whose proxy use follows a
 * network mode.
 */
using CommonLibrary.Info.Common;

namespace CommonLibrary.Lib.Common
{
    public static class Network
    {
        /// <summary>
        /// url을 stream에 받는다. 성공 응답이 아니면 예외를 던진다.
        /// </summary>
        public static async Task DownloadDataAsync(HttpClient httpClient, string url, Stream stream)
        {
            // The stream is neither rewound nor disposed here, so the caller owns it. A
            // non-success status throws before anything is copied, and ConfigureAwait(false) lets
            // the copy continue off the calling thread.
            using (HttpResponseMessage res = await httpClient.GetAsync(url).ConfigureAwait(false))
            {
                res.EnsureSuccessStatusCode();
                await res.Content.CopyToAsync(stream).ConfigureAwait(false);
            }
        }
    }
}

namespace CommonLibrary.Lib.Common.Extension
{
    public class HttpClientExtension : HttpClient
    {
        public HttpClientExtension(NetworkMode._NetworkType networkType)
            : base(new HttpClientHandler { UseProxy = networkType == NetworkMode._NetworkType.Proxy })
        {
        }
    }
}

namespace CommonLibrary.Lib.Common.Extension2
{
}
