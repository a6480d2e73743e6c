/*
 * Argument and result types for an asynchronous TCP send. TcpSendArgs holds the bytes, an optional
 * timeout and success, failure and complete callbacks, and each result type repeats the buffer and
 * timeout, set only inside the assembly.
 */
using System;
using System.Net.Sockets;

namespace VALMEBEX
{
    // ARGS
    public class TcpSendArgs : Dynamic
    {
        // === CONSTRUCTORS ===

        // CONSTRUCTOR
        public TcpSendArgs(byte[] buffer) : this(buffer, 0) { }
        /// <summary>
        /// Rejects a null buffer here with a plain Exception; the public Buffer setter does no such
        /// check, so null can still be assigned later.
        /// </summary>
        public TcpSendArgs(byte[] buffer, int timeout) 
        {
            if (buffer == null)
            {
                throw new Exception("buffer cannot be null.");
            }
            Buffer = buffer;
            Timeout = timeout;
        }

        // === PROPERTIES ===

        // NEW
        public byte[] Buffer { get; set; }
        public int Timeout { get; set; }
        /// <summary>
        /// Only a positive Timeout counts; 0, the value the one-argument constructor uses, gives
        /// false.
        /// </summary>
        public bool WillTimeout { get { return Timeout > 0; } }

        // EVENT
        public SingleAction<TcpSendSuccessArgs> OnSuccess { get; set; }
        public SingleAction<TcpSendFailureArgs> OnFailure { get; set; }
        public SingleAction<TcpSendCompleteArgs> OnComplete { get; set; }
    }

    // FAILURE
    public class TcpSendFailureArgs : Dynamic
    {
        public byte[] Buffer { get; internal set; }
        public int Timeout { get; internal set; }
        public Exception Exception { get; internal set; }
        public bool TimedOut { get; internal set; }
    }

    // SUCCESS
    public class TcpSendSuccessArgs : Dynamic
    {
        public byte[] Buffer { get; internal set; }
        public int Timeout { get; internal set; }
    }

    // COMPLETE
    public class TcpSendCompleteArgs : Dynamic
    {
        public byte[] Buffer { get; internal set; }
        public int Timeout { get; internal set; }
    }
}
