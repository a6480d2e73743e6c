/*
 * Arguments for an asynchronous UDP send: the bytes, the destination address and port, a State
 * object from the caller, and success, failure and complete callbacks.
 */
using System;

namespace VALMEBEX
{
    public class UdpSendArgs : Dynamic
    {
        // === PROPERTIES ===

        public byte[] Buffer { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }

        // NEW
        public object State { get; set; }

        // EVENT
        public SingleAction<UdpSendSuccessArgs> OnSuccess { get; set; }
        public SingleAction<UdpSendFailureArgs> OnFailure { get; set; }
        public SingleAction<UdpSendCompleteArgs> OnComplete { get; set; }

        /// <summary>
        /// The constructor throws a plain Exception for a null buffer or address, but the public
        /// setters don't check, and the port is not range-checked.
        /// </summary>
        public UdpSendArgs(byte[] buffer, string ipAddress, int port, object state)
            : base()
        {
            if (buffer == null)
            {
                throw new Exception("buffer cannot be null.");
            }
            if (ipAddress == null)
            {
                throw new Exception("ipAddress cannot be null.");
            }
            Buffer = buffer;
            IPAddress = ipAddress;
            Port = port;
            State = state;
        }
    }
}
