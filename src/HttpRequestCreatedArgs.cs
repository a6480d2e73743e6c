/*
 * Passed to OnRequestCreated with the created WebRequest, its sender and the request arguments
 * that produced it.
 */
using System.Net;

namespace VALMEBEX
{
    public class HttpRequestCreatedArgs
    {
        public object Sender { get; set; }
        public WebRequest Request { get; set; }
        public HttpRequestArgs RequestArgs { get; set; }
    }
}
