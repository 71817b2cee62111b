/*
 * The app's one door to its server. Every address is built from a single base: the environment
 * variable EVMEZA_SERVER when set (read on each use), otherwise the live or test host that
 * SettingInfo.isLive picks. API paths from TTHttpURL are joined to that base; the static files
 * (country list, version control, language texts), the parking web pages and the file store
 * (bucket and user photos, path style) live under it too. Calls that carry the user's token first
 * renew a session that is about to expire, and renew and retry once when the server answers
 * "token expired". API calls never return null: a failed exchange gives an HttpResponseObj whose
 * Code is HttpResultCode.Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvmeZa.General
{
    public class TTHttp
    {
        public static TTHttp Instance { get; } = new TTHttp();

        public const string ServerVariable = "EVMEZA_SERVER";
        const string LiveHost = "https://api.parking-live.example";
        const string TestHost = "https://api.parking-test.example";

        public static string SERVER_BASE
        {
            get
            {
                string server = Environment.GetEnvironmentVariable(ServerVariable);
                if (string.IsNullOrWhiteSpace(server))
                {
                    server = SettingInfo.isLive ? LiveHost : TestHost;
                }
                return server.Trim().TrimEnd('/');
            }
        }

        public static string PARKINGWEB_URL => SERVER_BASE + "/web/";
        public static string COUNTRYLIST => SERVER_BASE + "/static/country-list.json";
        public static string COUNTRY_LIST => SERVER_BASE + "/static/countries.json";
        public static string STATE_LIST => SERVER_BASE + "/static/states.json";
        public static string VERSION_CONTROL => SERVER_BASE + "/static/version-control.json";
        public static string LANGUAGE_FOLDER => SERVER_BASE + "/static/language/";

        /// <summary>
        /// The file store answers at the server base, path style: DOMAIN_S3/BUCKET_NAME/key. A user
        /// photo's key is S3_USERPHOTO_FOLDER followed by its file name.
        /// </summary>
        public static string DOMAIN_S3 => SERVER_BASE;
        public static string BUCKET_NAME => "parking-files";
        public static string S3_USERPHOTO_FOLDER => "userphoto/";
        public static string USER_PHOTO_AWS_FOLDER => DOMAIN_S3 + "/" + BUCKET_NAME + "/" + S3_USERPHOTO_FOLDER;

        public static string SUPPORT_EMAIL => "support@parking-portal.example";

        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public Task<HttpResponseObj> GET(string url, bool isNeedSetHeaderUserToken = true)
        {
            return Send(HttpMethod.Get, url, null, isNeedSetHeaderUserToken, isNeedSetHeaderUserToken);
        }

        public Task<HttpResponseObj> POST(string url, bool token = true, string body = null)
        {
            return Send(HttpMethod.Post, url, () => JsonContent(body), token, token);
        }

        /// <summary>
        /// The fields go as a form when isFormEncoded is set, otherwise as a JSON object. The
        /// user's token goes along whenever one is held.
        /// </summary>
        public Task<HttpResponseObj> POST(string url, Dictionary<string, string> param, bool isFormEncoded = true)
        {
            bool hasToken = !string.IsNullOrEmpty(SettingInfo.token);
            return Send(HttpMethod.Post, url, () => FieldContent(param, isFormEncoded), hasToken, hasToken);
        }

        /// <summary>
        /// token sends the user's token; isCheckToken renews it first when it is about to expire.
        /// </summary>
        public Task<HttpResponseObj> PUT(string url, bool token = true, string body = null, bool isCheckToken = true)
        {
            return Send(HttpMethod.Put, url, () => JsonContent(body), token, token && isCheckToken);
        }

        public Task<HttpResponseObj> PUT(string url, Dictionary<string, string> param, bool isFormEncoded = true)
        {
            bool hasToken = !string.IsNullOrEmpty(SettingInfo.token);
            return Send(HttpMethod.Put, url, () => FieldContent(param, isFormEncoded), hasToken, hasToken);
        }

        /// <summary>
        /// A multipart body can be read only once, so this call is not repeated after a renewal.
        /// </summary>
        public async Task<HttpResponseObj> PUT(string url, MultipartFormDataContent content)
        {
            await TTAuthentication.Instance.CheckSession().ConfigureAwait(false);
            return await SendOnce(HttpMethod.Put, url, content, SettingInfo.token).ConfigureAwait(false);
        }

        public Task<HttpResponseObj> Delete(string url, string body, bool isCheckToken = true)
        {
            return Send(HttpMethod.Delete, url, () => JsonContent(body), true, isCheckToken);
        }

        /// <summary>
        /// Returns the file's bytes, or null when the server does not send a file.
        /// </summary>
        public async Task<byte[]> POSTDOWNLOAD(string url, bool token, string body)
        {
            if (token)
            {
                await TTAuthentication.Instance.CheckSession().ConfigureAwait(false);
            }

            try
            {
                using (var response = await SendRaw(HttpMethod.Post, url, JsonContent(body), token ? SettingInfo.token : null).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TTHttp POSTDOWNLOAD failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the body as text whatever the status, since callers look for an error word such
        /// as "AccessDenied" in it; null only when no answer came.
        /// </summary>
        public async Task<string> GETRAW(string url, bool isNeedSetHeaderUserToken = false)
        {
            try
            {
                using (var response = await SendRaw(HttpMethod.Get, url, null, isNeedSetHeaderUserToken ? SettingInfo.token : null).ConfigureAwait(false))
                {
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TTHttp GETRAW failed: " + ex.Message);
                return null;
            }
        }

        public async Task<byte[]> DownloadAWS(string url)
        {
            try
            {
                using (var response = await SendRaw(HttpMethod.Get, url, null, null).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TTHttp DownloadAWS failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The request body is made by a function so the call can be sent again after the token
        /// was renewed.
        /// </summary>
        async Task<HttpResponseObj> Send(HttpMethod method, string url, Func<HttpContent> content, bool withToken, bool checkToken)
        {
            if (withToken && checkToken)
            {
                await TTAuthentication.Instance.CheckSession().ConfigureAwait(false);
            }

            string token = withToken ? SettingInfo.token : null;
            var result = await SendOnce(method, url, content?.Invoke(), token).ConfigureAwait(false);

            if (checkToken && !string.IsNullOrEmpty(token) && result.Code == (int)HttpResultCode.TokenExpired
                && await TTAuthentication.Instance.RenewSession(token).ConfigureAwait(false))
            {
                result = await SendOnce(method, url, content?.Invoke(), SettingInfo.token).ConfigureAwait(false);
            }

            return result;
        }

        internal async Task<HttpResponseObj> SendOnce(HttpMethod method, string url, HttpContent content, string token)
        {
            try
            {
                using (var response = await SendRaw(method, url, content, token).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return Parse(response, text);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TTHttp " + method + " " + url + " failed: " + ex.Message);
                return new HttpResponseObj { Message = ex.Message };
            }
        }

        static Task<HttpResponseMessage> SendRaw(HttpMethod method, string url, HttpContent content, string token)
        {
            var request = new HttpRequestMessage(method, FullUrl(url)) { Content = content };
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return client.SendAsync(request);
        }

        static string FullUrl(string url)
        {
            bool isAbsolute = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            return isAbsolute ? url : SERVER_BASE + url;
        }

        static HttpContent JsonContent(string body)
        {
            return body == null ? null : new StringContent(body, Encoding.UTF8, "application/json");
        }

        static HttpContent FieldContent(Dictionary<string, string> param, bool isFormEncoded)
        {
            param = param ?? new Dictionary<string, string>();
            if (isFormEncoded)
            {
                return new FormUrlEncodedContent(param);
            }
            return new StringContent(JsonConvert.SerializeObject(param), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Dates stay as the text the server sent (DateParseHandling.None), so callers parse them
        /// the way they expect.
        /// </summary>
        static HttpResponseObj Parse(HttpResponseMessage response, string text)
        {
            var result = new HttpResponseObj
            {
                IsSuccess = response.IsSuccessStatusCode,
                Code = response.IsSuccessStatusCode ? (int)HttpResultCode.Exception : (int)response.StatusCode,
                Message = response.ReasonPhrase
            };

            try
            {
                using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    if (JToken.ReadFrom(reader) is JObject envelope && envelope.TryGetValue("code", out JToken code))
                    {
                        result.Code = code.Value<int>();
                        result.Message = (string)envelope["message"];
                        result.JsonData = ToData(envelope["data"]);
                    }
                }
            }
            catch (JsonException)
            {
                // Not an envelope: the status code stands.
            }

            return result;
        }

        static object ToData(JToken data)
        {
            if (data == null || data.Type == JTokenType.Null)
            {
                return null;
            }
            return data is JValue value ? value.Value : data;
        }
    }
}
