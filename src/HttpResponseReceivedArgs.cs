/*
 * Passed to OnResponseReceived with the WebResponse, its content bytes, the sender and the request
 * arguments.
 */
using System.Net;

namespace VALMEBEX
{
    public class HttpResponseReceivedArgs
    {
        public HttpRequestArgs RequestArgs { get; set; }
        public object Sender { get; set; }
        public WebResponse Response { get; set; }
        public byte[] Content { get; set; }
    }
}
