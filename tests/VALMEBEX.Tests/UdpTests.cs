/*
 * Loopback tests for UdpSocket over IPv4 and IPv6. They cover binding to ports the system picks,
 * detecting a port already in use, and an asynchronous receive completed by SendAsync or by Send.
 * They also check the order and content of the callbacks and how Close fails a pending receive.
 * Bound gives each test its own sockets, and the tests close them at the end.
 */
using System;
using System.Threading;
using Xunit;

namespace VALMEBEX.Tests
{
	public class UdpTests
	{
		private static UdpSocket Bound(bool ipv6)
		{
			var socket = new UdpSocket(ipv6);
			bool addressInUse;
			// Port 0 lets the system pick a port, so addressInUse must be false.
			socket.Bind(ipv6 ? "::1" : "127.0.0.1", 0, out addressInUse);
			Assert.False(addressInUse);
			return socket;
		}

		[Fact]
		public void BindReportsAPortInUse()
		{
			var first = Bound(false);
			var second = new UdpSocket(false);
			try
			{
				bool addressInUse;
				// Binding to a port that first already holds sets addressInUse to true; the test
				// goes on, so nothing is thrown.
				second.Bind("127.0.0.1", first.LocalPort, out addressInUse);
				Assert.True(addressInUse);
				Assert.Equal("127.0.0.1", first.LocalIPAddress);
			}
			finally
			{
				first.Close();
				second.Close();
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SendAsyncReachesAPendingReceiveWithStateAndDynamicValues(bool ipv6)
		{
			var receiver = Bound(ipv6);
			var sender = Bound(ipv6);
			string address = ipv6 ? "::1" : "127.0.0.1";
			UdpReceiveSuccessArgs received = null;
			UdpSendSuccessArgs sent = null;
			var order = "";
			// Counts down twice: once for the receive completing and once for the send completing.
			using (var done = new CountdownEvent(2))
			{
				var receiveArgs = new UdpReceiveArgs("receive state");
				receiveArgs.SetDynamicValue("tag", 7);
				receiveArgs.OnSuccess = a => { received = a; order += "success,"; };
				receiveArgs.OnFailure = a => order += "failure,";
				receiveArgs.OnComplete = a => { order += "complete"; done.Signal(); };
				UdpReceiveSuccessArgs s; UdpReceiveFailureArgs f; UdpReceiveCompleteArgs c;
				// Nothing has been sent yet, so ReceiveAsync is expected to return false and leave
				// the receive pending; results arrive through the callbacks.
				Assert.False(receiver.ReceiveAsync(receiveArgs, out s, out f, out c));

				var sendArgs = new UdpSendArgs(new byte[] { 1, 2, 3 }, address, receiver.LocalPort, "send state");
				sendArgs.OnSuccess = a => sent = a;
				sendArgs.OnComplete = a => done.Signal();
				sender.SendAsync(sendArgs);
				Assert.True(done.Wait(5000));
			}
			// Success runs before complete, and failure does not run at all.
			Assert.Equal("success,complete", order);
			Assert.Equal(new byte[] { 1, 2, 3 }, received.Buffer);
			Assert.Equal(address, received.RemoteIPAddress);
			// The remote address and port are the sender's; State and the dynamic value travel
			// from the receive args to the success args.
			Assert.Equal(sender.LocalPort, received.RemotePort);
			Assert.Equal("receive state", received.State);
			Assert.Equal(7, received.GetDynamicValue("tag"));
			Assert.Equal("send state", sent.State);
			Assert.Equal(receiver.LocalPort, sent.Port);
			receiver.Close();
			sender.Close();
		}

		[Fact]
		public void SendReturnsTheByteCount()
		{
			var receiver = Bound(false);
			var sender = Bound(false);
			byte[] buffer = null;
			using (var done = new ManualResetEventSlim())
			{
				var receiveArgs = new UdpReceiveArgs(null) { OnSuccess = a => { buffer = a.Buffer; done.Set(); } };
				UdpReceiveSuccessArgs s; UdpReceiveFailureArgs f; UdpReceiveCompleteArgs c;
				receiver.ReceiveAsync(receiveArgs, out s, out f, out c);
				// The blocking Send returns the number of bytes sent, here 4.
				Assert.Equal(4, sender.Send(new byte[] { 9, 8, 7, 6 }, "127.0.0.1", receiver.LocalPort));
				Assert.True(done.Wait(5000));
			}
			Assert.Equal(new byte[] { 9, 8, 7, 6 }, buffer);
			receiver.Close();
			sender.Close();
		}

		[Fact]
		public void CloseFailsAPendingReceiveAndCanBeRepeated()
		{
			var socket = Bound(false);
			var order = "";
			Exception failure = null;
			using (var done = new ManualResetEventSlim())
			{
				var receiveArgs = new UdpReceiveArgs("state");
				receiveArgs.OnSuccess = a => order += "success,";
				receiveArgs.OnFailure = a => { failure = a.Exception; order += "failure,"; };
				receiveArgs.OnComplete = a => { order += "complete"; done.Set(); };
				UdpReceiveSuccessArgs s; UdpReceiveFailureArgs f; UdpReceiveCompleteArgs c;
				socket.ReceiveAsync(receiveArgs, out s, out f, out c);
				// Closing while a receive is pending runs failure and then complete, with a
				// message starting "Could not receive. " and an inner exception.
				socket.Close();
				Assert.True(done.Wait(5000));
			}
			Assert.Equal("failure,complete", order);
			Assert.StartsWith("Could not receive. ", failure.Message);
			Assert.NotNull(failure.InnerException);
			// A second Close does not throw, and IsClosed reports true.
			socket.Close();
			Assert.True(socket.IsClosed);
		}
	}
}
