/*
 * Integration tests that run the HTTP transfer against a real HttpListener on loopback.
 * LocalHttpServer records the last method, body and X-Test header and normally answers "got " plus
 * the body. The path picks special cases: a 500 for /error, a wait on Release for /slow, and
 * compressed replies for /gzip and /deflate. xUnit builds a new HttpTests per test, so each test
 * gets its own server and disposes it afterwards. The tests cover blocking and callback sends, the
 * static start and finish hooks, errors returned in the response, timeouts, factory fallback and
 * the URL helpers.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace VALMEBEX.Tests
{
	/// <summary>
	/// An HttpListener on 127.0.0.1 at a port found at run time; paths choose the answer.
	/// </summary>
	public class LocalHttpServer : IDisposable
	{
		private HttpListener Listener = new HttpListener();
		public string Url { get; private set; }
		/// <summary>
		/// Written by the handler thread and read by tests once a reply has arrived.
		/// </summary>
		public string LastMethod, LastBody, LastHeader;
		public bool ClientGone;
		public ManualResetEventSlim Release = new ManualResetEventSlim();
		public ManualResetEventSlim Answered = new ManualResetEventSlim();

		public LocalHttpServer()
		{
			// FreePort binds port 0 so the system picks a free port, then releases it for the
			// listener.
			Url = "http://127.0.0.1:" + FreePort() + "/";
			Listener.Prefixes.Add(Url);
			Listener.Start();
			Task.Run(Serve);
		}

		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private async Task Serve()
		{
			while (Listener.IsListening)
			{
				HttpListenerContext context;
				// GetContextAsync throws once the listener is closed, which ends the loop.
				try { context = await Listener.GetContextAsync(); }
				catch (Exception) { return; }
				// Each request is answered on its own task, so a held /slow reply does not block
				// later requests.
				_ = Task.Run(() => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			LastMethod = request.HttpMethod;
			LastHeader = request.Headers["X-Test"];
			// The body is read before the path is examined, so LastBody is set for every path.
			using (var reader = new StreamReader(request.InputStream))
				LastBody = reader.ReadToEnd();
			byte[] body = Encoding.UTF8.GetBytes("got " + LastBody);
			switch (request.Url.AbsolutePath)
			{
				case "/error": response.StatusCode = 500; body = Encoding.UTF8.GetBytes("boom"); break;
				// The reply is held until the test sets Release or 10 seconds pass, then the
				// normal "got" body is sent.
				case "/slow": Release.Wait(10000); break;
				case "/gzip":
				case "/deflate":
					// Substring(1) drops the leading slash, so the path name doubles as the
					// Content-Encoding value.
					var encoding = request.Url.AbsolutePath.Substring(1);
					var packed = new MemoryStream();
					// The compressor must be disposed before ToArray so its final block is in
					// packed.
					using (Stream zip = encoding == "gzip" ? (Stream)new GZipStream(packed, CompressionMode.Compress) : new DeflateStream(packed, CompressionMode.Compress))
						zip.Write(body, 0, body.Length);
					body = packed.ToArray();
					response.AddHeader("Content-Encoding", encoding);
					break;
			}
			response.AddHeader("X-Reply", "yes");
			try
			{
				response.OutputStream.Write(body, 0, body.Length);
				response.Close();
			}
			catch (HttpListenerException) { ClientGone = true; }
			Answered.Set();
		}

		public void Dispose()
		{
			// Release is set first so a held /slow handler is not left waiting after the listener
			// closes.
			Release.Set();
			Listener.Close();
		}
	}

	public class HttpTests : IDisposable
	{
		private LocalHttpServer Server = new LocalHttpServer();

		public void Dispose()
		{
			Server.Dispose();
		}

		private HttpRequestArgs Text(string path, string text)
		{
			// Sender = this lets the static hooks pick out this test's requests from those of
			// other tests.
			return new HttpRequestArgs { Url = Server.Url + path, TextContent = text, Sender = this };
		}

		[Fact]
		public void SendReturnsStatusHeadersAndBodyAndRaisesHooks()
		{
			HttpSendStartArgs start = null;
			HttpSendFinishArgs finish = null;
			// The hooks are static and shared by every send, so they filter on Sender and are
			// removed in finally.
			SingleAction<HttpSendStartArgs> onStart = a => { if (a.Sender == this) start = a; };
			SingleAction<HttpSendFinishArgs> onFinish = a => { if (a.Sender == this) finish = a; };
			HttpTransfer.OnSendStart += onStart;
			HttpTransfer.OnSendFinish += onFinish;
			try
			{
				var args = Text("echo", "hello");
				args.Method = HttpMethod.Put;
				args.Headers["X-Test"] = "custom";
				bool created = false, received = false;
				// OnRequestCreated sees the outgoing request with its method; OnResponseReceived
				// sees the raw reply bytes.
				args.OnRequestCreated = a => created = a.Request.Method == "PUT";
				args.OnResponseReceived = a => received = Encoding.UTF8.GetString(a.Content) == "got hello";

				var response = HttpTransferFactory.GetHttpTransfer().Send(args);

				Assert.Null(response.Exception);
				Assert.Equal(200, response.StatusCode);
				Assert.Equal("got hello", response.TextContent);
				Assert.Equal(Encoding.UTF8.GetBytes("got hello"), response.BinaryContent);
				Assert.Equal("yes", response.Headers["X-Reply"]);
				Assert.Equal("PUT", Server.LastMethod);
				Assert.Equal("hello", Server.LastBody);
				Assert.Equal("custom", Server.LastHeader);
				Assert.True(created && received);
				Assert.Equal("hello", start.RequestTextContent);
				Assert.Equal("got hello", finish.ResponseTextContent);
				Assert.Equal("yes", finish.ResponseHeaders["X-Reply"]);
			}
			finally
			{
				HttpTransfer.OnSendStart -= onStart;
				HttpTransfer.OnSendFinish -= onFinish;
			}
		}

		[Fact]
		public void ErrorStatusAndRefusedConnectionAreReturnedNotThrown()
		{
			var transfer = HttpTransferFactory.GetHttpTransfer();
			// A 500 status comes back as an ordinary response with its body; Exception stays null.
			var error = transfer.Send(Text("error", "x"));
			Assert.Null(error.Exception);
			Assert.Equal(500, error.StatusCode);
			Assert.Equal("boom", error.TextContent);

			// No listener holds the port just probed, so the connection is refused; the result
			// carries the exception and StatusCode 0.
			var args = new HttpRequestArgs { Url = "http://127.0.0.1:" + LocalHttpServer.FreePort() + "/", Method = HttpMethod.Get };
			var refused = transfer.Send(args);
			Assert.NotNull(refused.Exception);
			Assert.Equal(0, refused.StatusCode);
		}

		[Theory]
		[InlineData("gzip")]
		[InlineData("deflate")]
		public void CompressedBodiesArriveDecoded(string encoding)
		{
			// The byte 0x41 is "A", so the server sends a compressed "got A"; the transfer is
			// expected to decode it while keeping the Content-Encoding header.
			var response = HttpTransferFactory.GetHttpTransfer().Send(new HttpRequestArgs { Url = Server.Url + encoding, BinaryContent = new byte[] { 0x41 } });
			Assert.Equal(encoding, response.Headers["Content-Encoding"]);
			Assert.Equal("got A", response.TextContent);
		}

		/// <summary>
		/// Waits up to 10 seconds for the callback so tests can read the async result in sequence.
		/// </summary>
		private HttpResponseArgs SendAsync(HttpRequestArgs args)
		{
			HttpResponseArgs result = null;
			using (var done = new ManualResetEventSlim())
			{
				HttpTransferFactory.GetHttpTransfer().SendAsync(args, r => { result = r; done.Set(); });
				Assert.True(done.Wait(10000));
			}
			return result;
		}

		[Fact]
		public void SendAsyncReturnsResultsThroughTheCallback()
		{
			var ok = SendAsync(Text("echo", "async"));
			Assert.Null(ok.Exception);
			Assert.Equal(200, ok.StatusCode);
			Assert.Equal("got async", ok.TextContent);
			Assert.Equal("yes", ok.Headers["X-Reply"]);

			var error = SendAsync(Text("error", "x"));
			Assert.Equal(500, error.StatusCode);
			Assert.Equal("boom", error.TextContent);

			var get = SendAsync(new HttpRequestArgs { Url = Server.Url + "echo", Method = HttpMethod.Get });
			// A GET has no body, so the server answers "got " with nothing after it.
			Assert.Equal("got ", get.TextContent);

			var refused = SendAsync(new HttpRequestArgs { Url = "http://127.0.0.1:" + LocalHttpServer.FreePort() + "/" });
			Assert.NotNull(refused.Exception);
		}

		[Fact]
		public void SendAsyncReportsATimeoutOnceAndDropsTheLateResponse()
		{
			int calls = 0;
			Exception first = null;
			using (var firstCall = new ManualResetEventSlim())
			using (var secondCall = new ManualResetEventSlim())
			{
				var args = Text("slow", "wait");
				// The 2-second timeout expires while the server holds the /slow reply, so the
				// first callback carries the timeout exception.
				args.Timeout = 2000;
				HttpTransferFactory.GetHttpTransfer().SendAsync(args, r =>
				{
					// Interlocked counts calls from whatever thread delivers them, so a second
					// callback would show up in calls.
					if (Interlocked.Increment(ref calls) == 1) { first = r.Exception; firstCall.Set(); }
					else secondCall.Set();
				});
				Assert.True(firstCall.Wait(10000));
				Assert.Equal("HTTP request timed out waiting for response.", first.Message);
				// Once released, the server's write fails because the client has gone, and no
				// second callback may follow within a second.
				Server.Release.Set();
				Assert.True(Server.Answered.Wait(10000));
				Assert.True(Server.ClientGone);
				Assert.False(secondCall.Wait(1000));
				Assert.Equal(1, calls);
			}
		}

		[Fact]
		public void FactoryFallsBackWhenUnsetOrWhenItReturnsNull()
		{
			try
			{
				// A factory that returns null falls back to a new HttpWebRequestTransfer; the
				// static factory is reset in finally.
				HttpTransferFactory.CreateHttpTransfer = () => null;
				Assert.IsType<HttpWebRequestTransfer>(HttpTransferFactory.GetHttpTransfer());
				var own = new HttpWebRequestTransfer();
				HttpTransferFactory.CreateHttpTransfer = () => own;
				Assert.Same(own, HttpTransferFactory.GetHttpTransfer());
			}
			finally
			{
				HttpTransferFactory.CreateHttpTransfer = null;
			}
		}

		[Fact]
		public void UrlHelpersAddQueriesAndReplaceWildcards()
		{
			// Key and value are escaped, so a space becomes %20 and & becomes %26.
			Assert.Equal("http://h/p?a%20b=c%26d", HttpTransfer.AddQueryToUrl("http://h/p", "a b", "c&d"));
			// A URL that already has a query gets &, and a missing value gives "k=".
			Assert.Equal("http://h/p?x=1&k=", HttpTransfer.AddQueryToUrl("http://h/p?x=1", "k"));
			Assert.Equal("http://h/p", HttpTransfer.AddQueryToUrl("http://h/p", "", "v"));

			var url = HttpTransfer.ReplaceWildcards("http://*.h/*");
			// Both asterisks become the same random lowercase letter; the backreference \1 checks
			// they match.
			Assert.Matches("^http://([a-z])\\.h/\\1$", url);
			Assert.Contains(HttpTransfer.GetRandomWildcardCharacter(), HttpTransfer.WildcardCharacters);
		}
	}
}
