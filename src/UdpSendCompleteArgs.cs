/*
 * Completion result for a UDP send, repeating the buffer, destination address, port and caller's
 * State.
 */
using System;

namespace VALMEBEX
{
    public class UdpSendCompleteArgs : Dynamic
    {
        // === PROPERTIES ===

        public byte[] Buffer { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public object State { get; set; }
    }
}
