using System;
using System.Net;

namespace EvmeZa.Droid
{
    /// <summary>
    /// The client SystemInfo downloads reports with; requests give up after a minute.
    /// </summary>
    public class CustomWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = 60 * 1000;
            return request;
        }
    }
}
