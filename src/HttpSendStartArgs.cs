/*
 * Carries the sender and the request body as bytes or text, and only code inside this assembly can
 * set them.
 */
namespace VALMEBEX {
    public class HttpSendStartArgs
    {
        public object Sender { get; internal set; }
        public byte[] RequestBinaryContent { get; internal set; }
        public string RequestTextContent { get; internal set; }
    }
}
