/*
 * Success result for a UDP receive: the caller's State, a buffer, the remote address and port, and
 * DiscardedPacketCount, all publicly settable.
 */
using System;

namespace VALMEBEX
{
    public class UdpReceiveSuccessArgs : Dynamic
    {
        // === PROPERTIES ===

        public object State { get; set; }

        public byte[] Buffer { get; set; }
        public string RemoteIPAddress { get; set; }
        public int RemotePort { get; set; }
        public int DiscardedPacketCount { get; set; }
    }
}
