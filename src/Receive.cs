/*
 * Argument and result types for an asynchronous TCP receive. TcpReceiveArgs holds an optional
 * timeout and success, failure and complete callbacks, and each result type repeats the timeout,
 * which only code inside the assembly can set.
 */
using System;
using System.Net.Sockets;

namespace VALMEBEX
{
    // ARGS
    public class TcpReceiveArgs : Dynamic
    {
        // === CONSTRUCTORS ===

        // CONSTRUCTOR
        public TcpReceiveArgs() : this(0) { }
        /// <summary>
        /// The parameterless constructor passes 0, and WillTimeout is false for zero or any
        /// negative value.
        /// </summary>
        public TcpReceiveArgs(int timeout) { Timeout = timeout; }

        // === PROPERTIES ===

        // NEW
        public int Timeout { get; set; }
        public bool WillTimeout { get { return Timeout > 0; } }

        // EVENT
        public SingleAction<TcpReceiveSuccessArgs> OnSuccess { get; set; }
        public SingleAction<TcpReceiveFailureArgs> OnFailure { get; set; }
        public SingleAction<TcpReceiveCompleteArgs> OnComplete { get; set; }
    }

    // FAILURE
    public class TcpReceiveFailureArgs : Dynamic
    {
        public int Timeout { get; internal set; }
        public Exception Exception { get; internal set; }
        public bool TimedOut { get; internal set; }
    }

    // SUCCESS
    public class TcpReceiveSuccessArgs : Dynamic
    {
        public int Timeout { get; internal set; }
        public byte[] Buffer { get; internal set; }
    }

    // COMPLETE
    public class TcpReceiveCompleteArgs : Dynamic
    {
        public int Timeout { get; internal set; }
    }
}
