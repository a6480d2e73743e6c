/*
 * Completion result for a UDP receive, carrying only the caller's State.
 */
namespace VALMEBEX
{
    public class UdpReceiveCompleteArgs : Dynamic
    {
        // === PROPERTIES ===

        public object State { get; set; }
    }
}
