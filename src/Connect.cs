/*
 * Argument types for an asynchronous TCP connect: TcpConnectArgs holds success, failure and
 * complete callbacks, and the failure type carries the exception.
 */
using System;

namespace VALMEBEX
{
    // ARGS
    public class TcpConnectArgs : Dynamic
    {
        // === PROPERTIES ===

        // EVENT
        public SingleAction<TcpConnectSuccessArgs> OnSuccess { get; set; }
        public SingleAction<TcpConnectFailureArgs> OnFailure { get; set; }
        public SingleAction<TcpConnectCompleteArgs> OnComplete { get; set; }
    }

    // FAILURE
    public class TcpConnectFailureArgs : Dynamic
    {
        /// <summary>
        /// Only code inside the assembly can set this; callers can only read it.
        /// </summary>
        public Exception Exception { get; internal set; }
    }

    // SUCCESS
    public class TcpConnectSuccessArgs : Dynamic { }

    // COMPLETE
    public class TcpConnectCompleteArgs : Dynamic { }
}
