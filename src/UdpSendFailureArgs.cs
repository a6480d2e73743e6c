/*
 * Failure result for a UDP send: the buffer, destination address, port and caller's State, plus
 * the exception.
 */
using System;

namespace VALMEBEX
{
    public class UdpSendFailureArgs : Dynamic
    {
        // === PROPERTIES ===

        public byte[] Buffer { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public object State { get; set; }

        public Exception Exception { get; set; }
    }
}
