/*
 * What TTHttp hands back for one API call. The server answers with an envelope
 * { "code": 0, "message": "...", "data": ... }: Code and Message come from it, JsonData is its data
 * (a JObject or JArray for objects and lists, the plain value for a string, number or bool, null
 * when absent). IsSuccess tells whether the HTTP exchange itself went through (a 2xx status), so a
 * server refusal such as "record exists" (code 5) arrives with IsSuccess true.
 */
namespace EvmeZa
{
    public class HttpResponseObj
    {
        /// <summary>
        /// Starts as HttpResultCode.Exception, which is what a call that never got an envelope back
        /// (no network, bad reply) keeps.
        /// </summary>
        public int Code { get; set; } = (int)HttpResultCode.Exception;
        public bool IsSuccess { get; set; }
        public object JsonData { get; set; }
        public string Message { get; set; }
    }
}
