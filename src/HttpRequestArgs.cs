/*
 * Describes one HTTP request: method, URL, binary or text body, headers, timeout and a sender
 * object, plus callbacks for when the request object is created and when a response arrives.
 */
using System.Collections.Specialized;
using System.Net.Sockets;

namespace VALMEBEX
{
    public class HttpRequestArgs : Dynamic
    {
        /// <summary>
        /// Defaults are POST, a Timeout of 15000 and an empty header collection; Headers can't be
        /// replaced from outside, only filled.
        /// </summary>
        public HttpRequestArgs()
        {
            Timeout = 15000;
            Method = HttpMethod.Post;
            Headers = new NameValueCollection();
        }

        // === PROPERTIES ===

        // NEW //
        public object Sender { get; set; }
        public HttpMethod Method { get; set; }

        // NEW
        public byte[] BinaryContent { get; set; }

        // NEW
        public string TextContent { get; set; }


        // NEW
        public string Url { get; set; }

        // NEW
        public NameValueCollection Headers { get; private set; }

        // NEW
        public int Timeout { get; set; }

        // EVENT
        public SingleAction<HttpRequestCreatedArgs> OnRequestCreated { get; set; }

        // EVENT
        public SingleAction<HttpResponseReceivedArgs> OnResponseReceived { get; set; }
    }
}
