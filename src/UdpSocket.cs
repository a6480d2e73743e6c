/*
 * Wraps one IPv4 or IPv6 UDP socket for binding, sending datagrams and receiving them. Bind
 * reports a port already in use through an out flag and rethrows any other socket error. Async
 * sends and receives carry their args object as the async state, and the completion calls that
 * object's Success handler then Complete, or Failure then Complete. Every receive fills one shared
 * buffer and copies out only the bytes that arrived, so receives are meant to run one at a time.
 * Close shuts the socket at most once.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace VALMEBEX
{
	//http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.beginreceivefrom.aspx
	//http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.beginsendto.aspx
	public class UdpSocket
	{	
		/// <summary>
		/// Guards the check-and-set in Close so that concurrent calls close the socket only once.
		/// </summary>
		private object _IsClosedLock = new object();
		private bool _IsClosed = false;
		public bool IsClosed
		{
			get {
				return _IsClosed;
			}
		}

		///<summary>Maximum number of datagrams or packets that receive operations will queue up in memory while waiting to be processed.</summary>
		public int MaxQueuedPackets { get; set; }

		private Socket Socket;
		private byte[] ReceiveBuffer;
		
		public int LocalPort
		{
			get {
				// After a bind to port 0 this reports the port the system picked.
				return ((IPEndPoint)this.Socket.LocalEndPoint).Port;
			}
		}

		public string LocalIPAddress
		{
			get {
				return ((IPEndPoint)this.Socket.LocalEndPoint).Address.ToString();
			}
		}

		public UdpSocket(bool ipv6)
		{
			this.Socket = new Socket(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			// 65535 bytes, the largest size a UDP length field allows, so any datagram fits.
			// Overlapping receives would write into this same buffer.
			this.ReceiveBuffer = new byte[UInt16.MaxValue];
			this.MaxQueuedPackets = -1;
		}

		public void Bind(string ipAddress, int port, out bool addressInUse)
		{
			try {
				// Only SocketException is handled; a malformed address string throws from
				// IPAddress.Parse out of Bind.
				this.Socket.Bind(new IPEndPoint(IPAddress.Parse(ipAddress), port));
				addressInUse = false;
			}
			catch (SocketException se) {
				// SocketErrorCode is the platform-neutral code; ErrorCode holds the system's own number.
				if (se.SocketErrorCode != SocketError.AddressAlreadyInUse) throw se;
				addressInUse = true;
			}
		}

		public int Send(byte[] buffer, string ipAddress, int port)
		{
			return this.Socket.SendTo(buffer, new IPEndPoint(IPAddress.Parse(ipAddress), port));
		}

		public void SendAsync(UdpSendArgs sendArgs)
		{
			this.Socket.BeginSendTo(sendArgs.Buffer, 0, sendArgs.Buffer.Length, SocketFlags.None, new IPEndPoint(IPAddress.Parse(sendArgs.IPAddress), sendArgs.Port), this.SendAsyncCallback, sendArgs);
		}
		private void SendAsyncCallback(IAsyncResult result)
		{
			UdpSendArgs sendArgs = (UdpSendArgs)result.AsyncState;
			bool sent = false;
			
			try {
				this.Socket.EndSendTo(result);
				// Set before the handlers run, so the filter below lets a handler's exception pass
				// instead of reporting it as a failed send.
				sent = true;
				this.RaiseSendSuccess(sendArgs);
				this.RaiseSendComplete(sendArgs);
			}
			// An exception from the caller's own handlers is not a failed send, so it is not caught.
			catch (Exception ex) when (!sent) {
				// The socket error is kept as inner exception under a message with a fixed prefix.
				this.RaiseSendFailure(sendArgs, new Exception(String.Format("Could not send. {0}", ex.Message), ex));
				this.RaiseSendComplete(sendArgs);
			}
		}

		public bool ReceiveAsync(UdpReceiveArgs receiveArgs, out UdpReceiveSuccessArgs receiveSuccessArgs, out UdpReceiveFailureArgs receiveFailureArgs, out UdpReceiveCompleteArgs receiveCompleteArgs)
		{
			// The placeholder must match the socket's address family, or BeginReceiveFrom rejects
			// it.
			EndPoint remoteEndPoint = this.Socket.AddressFamily == AddressFamily.InterNetwork ? new IPEndPoint(IPAddress.Any, 0) : new IPEndPoint(IPAddress.IPv6Any, 0);

			this.Socket.BeginReceiveFrom(this.ReceiveBuffer, 0, this.ReceiveBuffer.Length, SocketFlags.None, ref remoteEndPoint, this.ReceiveAsyncCallback, receiveArgs);

			receiveSuccessArgs = null;
			receiveFailureArgs = null;
			receiveCompleteArgs = null;
			// Never completes inline: the out values are always null and false is always returned,
			// so results arrive only through receiveArgs' handlers.
			return false;
		}
		private void ReceiveAsyncCallback(IAsyncResult result)
		{
			UdpReceiveArgs receiveArgs = (UdpReceiveArgs)result.AsyncState;
			bool received = false;

			try {
				// A new placeholder, which EndReceiveFrom replaces with the sender's address and
				// port.
				EndPoint remoteEndPoint = this.Socket.AddressFamily == AddressFamily.InterNetwork ? new IPEndPoint(IPAddress.Any, 0) : new IPEndPoint(IPAddress.IPv6Any, 0);

				int receivedBufferSize = this.Socket.EndReceiveFrom(result, ref remoteEndPoint);

				byte[] receivedBuffer = new byte[receivedBufferSize];
				// Copies only the received length out of the shared buffer, so a 120-byte datagram
				// gives a 120-byte array and the buffer can be reused.
				Array.Copy(this.ReceiveBuffer, 0, receivedBuffer, 0, receivedBufferSize);

				IPEndPoint remoteIPEndPoint = (IPEndPoint)remoteEndPoint;
				received = true;
				this.RaiseReceiveSuccess(receiveArgs, receivedBuffer, remoteIPEndPoint.Address.ToString(), remoteIPEndPoint.Port);
				this.RaiseReceiveComplete(receiveArgs);
			}
			// An exception from the caller's own handlers is not a failed receive, so it is not caught.
			catch (Exception ex) when (!received) {
				this.RaiseReceiveFailure(receiveArgs, new Exception(String.Format("Could not receive. {0}", ex.Message), ex));
				this.RaiseReceiveComplete(receiveArgs);
			}
		}

		public void Close()
		{
			// A second or concurrent Close returns without touching the socket. Async operations
			// still pending then complete with errors, which reach their Failure handlers.
			lock (this._IsClosedLock) {
				if (this._IsClosed) return;
				this._IsClosed = true;
			}

			this.Socket.Close();
		}

		//Raising events

		private void RaiseSendSuccess(UdpSendArgs sendArgs)
		{
			// A null handler is skipped. Each event gets a new args object carrying the caller's
			// DynamicProperties and State back.
			if (sendArgs.OnSuccess != null) {
				sendArgs.OnSuccess(new UdpSendSuccessArgs() { 
					DynamicProperties = sendArgs.DynamicProperties,
					Buffer = sendArgs.Buffer,
					IPAddress = sendArgs.IPAddress,
					Port = sendArgs.Port,
					State = sendArgs.State
				});
			}
		}
		private void RaiseSendFailure(UdpSendArgs sendArgs, Exception exception)
		{
			if (sendArgs.OnFailure != null) {
				sendArgs.OnFailure(new UdpSendFailureArgs() { 
					DynamicProperties = sendArgs.DynamicProperties,
					Buffer = sendArgs.Buffer,
					IPAddress = sendArgs.IPAddress,
					Port = sendArgs.Port,
					State = sendArgs.State,
					Exception = exception
				});
			}
		}
		private void RaiseSendComplete(UdpSendArgs sendArgs)
		{
			if (sendArgs.OnComplete != null) {
				sendArgs.OnComplete(new UdpSendCompleteArgs() { 
					DynamicProperties = sendArgs.DynamicProperties,
					Buffer = sendArgs.Buffer,
					IPAddress = sendArgs.IPAddress,
					Port = sendArgs.Port,
					State = sendArgs.State
				});
			}
		}

		/// <summary>
		/// Success carries the copied datagram and the sender's address and port; the failure and
		/// complete args carry only DynamicProperties, State and, for failure, the exception.
		/// </summary>
		private void RaiseReceiveSuccess(UdpReceiveArgs receiveArgs, byte[] buffer, string remoteIPAddress, int remotePort)
		{
			if (receiveArgs.OnSuccess != null) {
				receiveArgs.OnSuccess(new UdpReceiveSuccessArgs() {
					DynamicProperties = receiveArgs.DynamicProperties,
					State = receiveArgs.State,
					Buffer = buffer,
					RemoteIPAddress = remoteIPAddress,
					RemotePort = remotePort
				});
			}
		}
		private void RaiseReceiveFailure(UdpReceiveArgs receiveArgs, Exception exception)
		{
			if (receiveArgs.OnFailure != null) {
				receiveArgs.OnFailure(new UdpReceiveFailureArgs() {
					DynamicProperties = receiveArgs.DynamicProperties,
					State = receiveArgs.State,
					Exception = exception
				});
			}
		}
		private void RaiseReceiveComplete(UdpReceiveArgs receiveArgs)
		{
			if (receiveArgs.OnComplete != null) {
				receiveArgs.OnComplete(new UdpReceiveCompleteArgs() {
					DynamicProperties = receiveArgs.DynamicProperties,
					State = receiveArgs.State
				});
			}
		}
	}
}
