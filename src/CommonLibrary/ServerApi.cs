/*
 * Posts JSON requests to paths under ServerUri and returns the parsed reply, keeping one session
 * string for the whole process: LoginAsync stores it on success and the other calls send it. Each
 * call yields a pair whose first item is false only when sending or parsing threw, with the
 * message under "reason". A server refusal still arrives as true with its own JSON, so callers
 * must check fields such as isSuccessful.
 */
using Newtonsoft.Json.Linq;
using System.Configuration;
using System.Text;

namespace CommonLibrary.Lib.Common
{
    /// <summary>
    /// 제작사 서버 호출. 서버 주소는 라이브러리를 쓰는 프로그램의 App.config appSettings "ServerUri".
    /// </summary>
    public static class ServerApi
    {
        /// <summary>
        /// One static HttpClient serves every call.
        /// </summary>
        private readonly static HttpClient CLIENT = new HttpClient();
        /// <summary>
        /// Empty until a successful login, so calls made before that send an empty session.
        /// </summary>
        private static string _session = string.Empty;

        public static async Task<Tuple<bool, JObject>> LoginAsync(string type, string id, string password)
        {
            Tuple<bool, JObject> res = await PostAsync("login", new JObject { ["type"] = type, ["id"] = id, ["password"] = password });
            if (res.Item1 && (bool?)res.Item2["isSuccessful"] == true)
            {
                // A failed login leaves the previous session in place.
                _session = res.Item2["session"]?.ToString() ?? string.Empty;
            }
            return res;
        }

        public static Task<Tuple<bool, JObject>> AuthAsync()
        {
            return PostAsync("auth", new JObject { ["session"] = _session });
        }

        public static Task<Tuple<bool, JObject>> UpdateIsAgreeRefundPolicyAsync()
        {
            return PostAsync("agree", new JObject { ["session"] = _session });
        }

        public static Task<Tuple<bool, JObject>> PaymentAsync()
        {
            return PostAsync("payment", new JObject { ["session"] = _session });
        }

        private static async Task<Tuple<bool, JObject>> PostAsync(string path, JObject body)
        {
            try
            {
                StringContent content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                // The path is appended directly, so ServerUri must end with a slash. The HTTP
                // status is not checked: any body that parses as a JSON object counts as a reply.
                using (HttpResponseMessage res = await CLIENT.PostAsync(ConfigurationManager.AppSettings["ServerUri"] + path, content))
                {
                    return new Tuple<bool, JObject>(true, JObject.Parse(await res.Content.ReadAsStringAsync()));
                }
            }
            catch (Exception ex)
            {
                return new Tuple<bool, JObject>(false, new JObject { ["reason"] = ex.Message });
            }
        }
    }
}
