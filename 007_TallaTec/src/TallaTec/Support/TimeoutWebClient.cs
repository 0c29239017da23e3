/*
 * Applies Timeout, in milliseconds, to every request the WebClient creates; request types whose
 * Timeout setter throws NotImplementedException keep their own value.
 */
using System;
using System.Net;

namespace TallaTec.Support
{
    class TimeoutWebClient : WebClient
    {
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            var result = base.GetWebRequest(uri);
            try
            {
                result.Timeout = Timeout;
            }
            catch (NotImplementedException)
            {
            }

            return result;
        }
    }
}
