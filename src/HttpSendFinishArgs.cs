/*
 * Records an HTTP send once it has finished: the sender, the request body as bytes or text, and
 * the response body and headers. Only code inside this assembly can set these.
 */
using System.Collections.Specialized;

namespace VALMEBEX {
    public class HttpSendFinishArgs {
        public object Sender { get; internal set; }
        public byte[] RequestBinaryContent { get; internal set; }
        public string RequestTextContent { get; internal set; }
        public byte[] ResponseBinaryContent { get; internal set; }
        public string ResponseTextContent { get; internal set; }
        public NameValueCollection ResponseHeaders { get; internal set; }
    }
}
