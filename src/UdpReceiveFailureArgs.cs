/*
 * Failure result for a UDP receive: the caller's State and the exception.
 */
using System;

namespace VALMEBEX
{
    public class UdpReceiveFailureArgs : Dynamic
    {
        // === PROPERTIES ===

        public object State { get; set; }

        public Exception Exception { get; set; }
    }
}
