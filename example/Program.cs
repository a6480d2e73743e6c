/*
 * Exercises the library from a console program. It installs a console log provider at Info level
 * and writes three network-order fields into a byte stream, then reads them back. It then passes a
 * three-byte datagram between two loopback UDP sockets. Given a URL as the first argument, it also
 * sends the same text request to it once blocking and once through a callback.
 */
using System;
using System.Threading;
using VALMEBEX;

namespace Example
{
	/// <summary>
	/// Logs a line, round-trips a few network-order fields, sends one datagram over loopback and,
	/// given a URL as the first argument, sends a text request to it.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			Log.Provider = new ConsoleLogProvider(LogLevel.Info);
			Log.Info("VALMEBEX example started.");

			var output = new ByteOutputStream();
			// 513 is 0x0201, so the field is the two bytes 02 01; with the length-prefixed pair
			// and 4000000000 (0xEE6B2800) the printed hex is 020102cafeee6b2800.
			NetworkBuffer.Write16(513, output);
			NetworkBuffer.WriteOpaque8(new byte[] { 0xCA, 0xFE }, output);
			// The value does not fit an int, so it is passed as a long; Read32 hands it back as a
			// long, not as a negative int.
			NetworkBuffer.Write32(4000000000L, output);
			Console.WriteLine("Fields written: " + BitAssistant.GetHexString(output.ToArray()));
			// The fields carry no tags, so they must be read in the order they were written.
			var input = new ByteInputStream(output.ToArray());
			Console.WriteLine("Fields read: {0}, {1}, {2}", NetworkBuffer.Read16(input), BitAssistant.GetHexString(NetworkBuffer.ReadOpaque8(input)), NetworkBuffer.Read32(input));

			var receiver = new UdpSocket(false);
			var sender = new UdpSocket(false);
			bool addressInUse;
			// Port 0 lets the operating system pick a free port; receiver.LocalPort then gives the
			// send target. The addressInUse result is not checked here.
			receiver.Bind("127.0.0.1", 0, out addressInUse);
			sender.Bind("127.0.0.1", 0, out addressInUse);
			var received = new ManualResetEvent(false);
			var receiveArgs = new UdpReceiveArgs(null);
			receiveArgs.OnSuccess = a => Console.WriteLine("Datagram received: {0} from {1}:{2}", BitAssistant.GetHexString(a.Buffer), a.RemoteIPAddress, a.RemotePort);
			receiveArgs.OnFailure = a => Console.WriteLine("Datagram not received: " + a.Exception.Message);
			// OnComplete runs after either OnSuccess or OnFailure, so the event is set whether or
			// not the datagram arrived.
			receiveArgs.OnComplete = a => received.Set();
			UdpReceiveSuccessArgs success;
			UdpReceiveFailureArgs failure;
			UdpReceiveCompleteArgs complete;
			// The receive is posted before the send, so a datagram that arrives at once already
			// has a pending receive.
			receiver.ReceiveAsync(receiveArgs, out success, out failure, out complete);
			sender.SendAsync(new UdpSendArgs(new byte[] { 1, 2, 3 }, "127.0.0.1", receiver.LocalPort, null));
			// After five seconds without a datagram only a message is printed; both sockets are
			// closed either way.
			if (!received.WaitOne(5000)) Console.WriteLine("No datagram arrived.");
			sender.Close();
			receiver.Close();

			if (args.Length > 0)
			{
				// Send blocks until the reply arrives, and a failed request comes back in
				// response.Exception instead of being thrown.
				var transfer = HttpTransferFactory.GetHttpTransfer();
				Print("Send", transfer.Send(new HttpRequestArgs { Url = args[0], TextContent = "hello" }));
				var answered = new ManualResetEvent(false);
				// The callback runs on another thread, so Main waits up to 20 seconds for it;
				// after that Main returns whether or not it was called.
				transfer.SendAsync(new HttpRequestArgs { Url = args[0], TextContent = "hello" }, r => { Print("SendAsync", r); answered.Set(); });
				answered.WaitOne(20000);
			}
		}

		private static void Print(string how, HttpResponseArgs response)
		{
			if (response.Exception != null)
				Console.WriteLine("{0}: {1}", how, response.Exception.Message);
			else
				Console.WriteLine("{0}: {1} {2}", how, response.StatusCode, response.TextContent);
		}
	}
}
