/*
 * Arguments for an asynchronous UDP receive: a State object from the caller plus success, failure
 * and complete callbacks, whose result types each carry a State.
 */
namespace VALMEBEX
{
    public class UdpReceiveArgs : Dynamic
    {
        // === CONSTRUCTORS ===

        public UdpReceiveArgs(object state)
            : base()
        {
            State = state;
        }

        // === PROPERTIES ===

        // NEW
        public object State { get; set; }

        // EVENT
        public SingleAction<UdpReceiveSuccessArgs> OnSuccess { get; set; }
        public SingleAction<UdpReceiveFailureArgs> OnFailure { get; set; }
        public SingleAction<UdpReceiveCompleteArgs> OnComplete { get; set; }
    }
}
