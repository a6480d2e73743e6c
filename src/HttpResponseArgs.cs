/*
 * Result of an HTTP request: body as bytes or text, status code, headers, any exception and the
 * request arguments it answers. The constructor links the request and starts with an empty header
 * collection that callers can fill but not replace.
 */
using System;
using System.Collections.Specialized;

namespace VALMEBEX
{
    public class HttpResponseArgs
    {
        public HttpResponseArgs(HttpRequestArgs requestArgs)
        {
            RequestArgs = requestArgs;
            Headers = new NameValueCollection();
        }
        public byte[] BinaryContent { get; set; }
        public string TextContent { get; set; }
        public int StatusCode { get; set; }
        public NameValueCollection Headers { get; private set; }
        public Exception Exception { get; set; }
        public HttpRequestArgs RequestArgs { get; set; }
    }
}
