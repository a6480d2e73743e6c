/*
 * Sends HTTP requests with HttpWebRequest, both blocking and through begin/end callbacks. Text is
 * encoded as UTF-8 into BinaryContent and then takes the binary path. An error response that
 * carries an HttpWebResponse, such as a 500, is processed like a success, so its status, headers
 * and body come back in the response args. Async sends pass one state object through the
 * request-stream stage (only when there is a body) and then the response stage. Each stage
 * restarts the state's timer; whichever of the timer or the completion stops it first is the one
 * that reports. Responses are decompressed, their headers copied, and the body decoded as text
 * unless the response is marked octet-stream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace VALMEBEX
{
	/// <summary>
	/// Per-request state passed as AsyncState to each begin call and as the timer's state. One
	/// timer serves both stages of a request.
	/// </summary>
	internal class HttpWebRequestTransferState
	{
		public HttpWebRequest Request { get; set; }
		public HttpRequestArgs RequestArgs { get; set; }
		public SingleAction<HttpResponseArgs> Callback { get; set; }
		public TimeoutTimer Timer { get; set; }

		public HttpWebRequestTransferState(HttpWebRequest request, HttpRequestArgs requestArgs, SingleAction<HttpResponseArgs> callback)
		{
			this.Request = request;
			this.RequestArgs = requestArgs;
			this.Callback = callback;
			this.Timer = new TimeoutTimer();
		}
	}

	public class HttpWebRequestTransfer : HttpTransfer
	{
		#region Private Fields

		/// <summary>
		/// Differs from the base class key, because base SendAsync has already stored its own
		/// callback on the same request args before calling SendTextAsync.
		/// </summary>
		private string CallbackKey = "fm.httpWebRequestTransfer.callback";

		#endregion

		#region Public Fields

		public static string GetPlatformCode()
		{
			return "dn";
		}

		#endregion

		#region Synchronous Functions

		public override HttpResponseArgs SendBinary(HttpRequestArgs requestArgs)
		{
			HttpWebRequest request = CreateRequest(requestArgs);
			request.Timeout = requestArgs.Timeout;

			// CreateRequest sets ContentLength from the same content, so with no content the
			// request stream is never opened.
			if (requestArgs.BinaryContent != null)
			{
				using (Stream requestStream = request.GetRequestStream())
				{
					WriteContent(requestStream, requestArgs.BinaryContent);
				}
			}

			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					return this.ProcessBinaryResponse(response, requestArgs);
				}
			}
			catch (WebException ex)
			{
				// Error statuses such as 404 or 500 carry an HttpWebResponse and are returned as
				// normal results with their StatusCode. Failures with no response, or whose
				// response cannot be processed, rethrow the original exception, which base Send
				// then turns into response args.
				try
				{
					if ((ex.Response != null) && (ex.Response is HttpWebResponse))
					{
						HttpWebResponse response = (HttpWebResponse)ex.Response;
						return this.ProcessBinaryResponse(response, requestArgs);
					}
				}
				catch (Exception)
				{
					//unable to get response from WebException
				}

				throw;
			}
		}

		public override HttpResponseArgs SendText(HttpRequestArgs requestArgs)
		{
			if (requestArgs.TextContent != null)
			{
				// Writes into the caller's request args, so after the call they hold the encoded
				// bytes. Null TextContent leaves BinaryContent unchanged.
				requestArgs.BinaryContent = Encoding.UTF8.GetBytes(requestArgs.TextContent);
			}
			return this.SendBinary(requestArgs);
		}

		#endregion

		#region Async Functions

		public override void SendBinaryAsync(HttpRequestArgs requestArgs, SingleAction<HttpResponseArgs> callback)
		{
			HttpWebRequest request = CreateRequest(requestArgs);
			HttpWebRequestTransferState state = new HttpWebRequestTransferState(request, requestArgs, callback);
			
			// With no body, such as a GET, the request-stream stage is skipped and the timer
			// starts at the response stage.
			if (requestArgs.BinaryContent == null)
			{
				this.BeginGetResponse(state);
			}
			else
			{
				this.BeginGetRequestStream(state);
			}
		}
		public override void SendTextAsync(HttpRequestArgs requestArgs, SingleAction<HttpResponseArgs> callback)
		{
			if (requestArgs.TextContent != null)
			{
				requestArgs.BinaryContent = Encoding.UTF8.GetBytes(requestArgs.TextContent);
			}
			requestArgs.SetDynamicValue(CallbackKey, callback);
			// The substituted callback only fetches the stored callback and forwards the response
			// to it.
			this.SendBinaryAsync(requestArgs, this.SendTextAsyncCallback);
		}
		private void SendTextAsyncCallback(HttpResponseArgs responseArgs)
		{
			SingleAction<HttpResponseArgs> callback = (SingleAction<HttpResponseArgs>)responseArgs.RequestArgs.GetDynamicValue(CallbackKey);
			callback(responseArgs);
		}

		private void BeginGetRequestStream(HttpWebRequestTransferState state)
		{
			HttpWebRequest request = state.Request;
			HttpRequestArgs requestArgs = state.RequestArgs;

			// Started before the begin call because the completion may run before
			// BeginGetRequestStream returns, and that completion calls Stop on this timer.
			state.Timer.Start(requestArgs.Timeout, BeginGetRequestStreamTimeout, state);
			try
			{
				request.BeginGetRequestStream(this.EndGetRequestStream, state);
			}
			catch
			{
				// A begin call that throws is reported by the caller, so the timer must not report it
				// too; Stop returning false means the timeout already has.
				if (state.Timer.Stop()) throw;
			}
		}
		private void BeginGetRequestStreamTimeout(object s) {
			HttpWebRequestTransferState state = (HttpWebRequestTransferState)s;

			// Aborted so the request frees its connection; its late completion is then dropped.
			state.Request.Abort();
			state.Callback(new HttpResponseArgs(state.RequestArgs)
			{
				Exception = new Exception("HTTP request timed out.")
			});
		}
		private void EndGetRequestStream(IAsyncResult result)
		{
			HttpWebRequestTransferState state = (HttpWebRequestTransferState)result.AsyncState;
			HttpWebRequest request = state.Request;
			HttpRequestArgs requestArgs = state.RequestArgs;
			SingleAction<HttpResponseArgs> callback = state.Callback;

			// Stop returning false means the timeout already reported, so this late completion is
			// only ended and closed, without a second callback.
			if (state.Timer.Stop())
			{
				try
				{
					// After the body is written, BeginGetResponse restarts the same timer for the
					// response stage; a throw from writing or from that begin call is reported
					// through the callback below.
					using (Stream requestStream = request.EndGetRequestStream(result))
					{
						WriteContent(requestStream, requestArgs.BinaryContent);
					}

					this.BeginGetResponse(state);
				}
				catch (Exception ex)
				{
					callback(new HttpResponseArgs(requestArgs)
					{
						Exception = ex
					});
				}
			}
			else
			{
				try { request.EndGetRequestStream(result).Close(); } catch { }
			}
		}

		private void BeginGetResponse(HttpWebRequestTransferState state)
		{
			HttpWebRequest request = state.Request;
			HttpRequestArgs requestArgs = state.RequestArgs;

			state.Timer.Start(requestArgs.Timeout, BeginGetResponseTimeout, state);
			try
			{
				request.BeginGetResponse(this.EndGetResponse, state);
			}
			catch
			{
				// A begin call that throws is reported by the caller, so the timer must not report it
				// too; Stop returning false means the timeout already has.
				if (state.Timer.Stop()) throw;
			}
		}
		private void BeginGetResponseTimeout(object s)
		{
			HttpWebRequestTransferState state = (HttpWebRequestTransferState)s;

			// Aborted so the request frees its connection; its late completion is then dropped.
			state.Request.Abort();
			state.Callback(new HttpResponseArgs(state.RequestArgs)
			{
				Exception = new Exception("HTTP request timed out waiting for response.")
			});
		}
		private void EndGetResponse(IAsyncResult result)
		{
			HttpWebRequestTransferState state = (HttpWebRequestTransferState)result.AsyncState;
			HttpWebRequest request = state.Request;
			HttpRequestArgs requestArgs = state.RequestArgs;
			SingleAction<HttpResponseArgs> callback = state.Callback;

			// The same Stop-first race as in EndGetRequestStream decides which side reports.
			if (state.Timer.Stop())
			{
				HttpResponseArgs responseArgs = null;

				try
				{
					using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result))
					{
						responseArgs = this.ProcessBinaryResponse(response, requestArgs);
					}
				}
				catch (WebException we)
				{
					responseArgs = null;

					try
					{
						// An HTTP error status is turned into normal response args; the
						// WebException itself is reported only when no response could be
						// processed.
						if ((we.Response != null) && (we.Response is HttpWebResponse))
						{
							HttpWebResponse response = (HttpWebResponse)we.Response;
							responseArgs = this.ProcessBinaryResponse(response, requestArgs);
						}
					}
					catch { }

					if (responseArgs == null) {
						responseArgs = new HttpResponseArgs(requestArgs)
						{
							Exception = we
						};
					}
				}
				catch (Exception ex)
				{
					responseArgs = new HttpResponseArgs(requestArgs)
					{
						Exception = ex
					};
				}

				// Called outside the try blocks, so an exception thrown by the callback itself is
				// not turned into a second callback.
				callback(responseArgs);
			}
			else
			{
				// The timeout already reported; the late response is only closed to free its connection.
				try { request.EndGetResponse(result).Close(); }
				catch (WebException we) { if (we.Response != null) we.Response.Close(); }
				catch { }
			}
		}

		#endregion

		/// <summary>
		/// For example, a 200 response with Content-Type "text/html" and a body of 3 bytes gives
		/// StatusCode 200, all the headers, the 3 bytes and their UTF-8 text.
		/// </summary>
		private HttpResponseArgs ProcessBinaryResponse(HttpWebResponse response, HttpRequestArgs requestArgs)
		{
			// Status and headers are read first, since ReadContent closes the response.
			HttpResponseArgs responseArgs = new HttpResponseArgs(requestArgs)
			{
				StatusCode = (int)response.StatusCode
			};
			
			foreach (string name in response.Headers.AllKeys)
			{
				responseArgs.Headers[name] = response.Headers[name];
			}
			responseArgs.BinaryContent = this.ReadContent(response, requestArgs);

			// Only an exact "application/octet-stream" skips decoding; a missing Content-Type or
			// one with parameters appended is still decoded as text.
			if ((responseArgs.BinaryContent != null) && (responseArgs.Headers["Content-Type"] != "application/octet-stream"))
			{
				try
				{
					responseArgs.TextContent = Encoding.UTF8.GetString(responseArgs.BinaryContent, 0, responseArgs.BinaryContent.Length);
				}
				catch (Exception)
				{
					//the response content was not text
				}
			}

			return responseArgs;
		}

		/// <summary>
		/// Aborts the request passed as state once timedOut is true; any other state or call is
		/// ignored.
		/// </summary>
		private static void SendContentAsynchronousTimeout(object state, bool timedOut)
		{
			if (timedOut)
			{
				HttpWebRequest request = state as HttpWebRequest;
				if (request != null)
				{
					request.Abort();
				}
			}
		}

		public override void Shutdown()
		{
		}

		#region Private Functions

		private void WriteContent(Stream requestStream, byte[] content)
		{
			try
			{
				// The whole array is written in one call; the finally block closes the stream even
				// if the write fails, and a close error never hides the write's own exception.
				requestStream.Write(content, 0, content.Length);
			}
			finally
			{
				try { requestStream.Close(); } catch { }
			}
		}

		private byte[] ReadContent(HttpWebResponse response, HttpRequestArgs args)
		{
			byte[] content = null;
			Stream responseStream = null;

			try
			{
				//read the content
				responseStream = response.GetResponseStream();

				//if the content is gzipped, decompress it
				string encoding = response.ContentEncoding.ToLower();
				// Matching is by substring on the lowercased header, and gzip is tested first, so
				// a header naming both is decoded as gzip.
				if (encoding.Contains("gzip"))
				{
					responseStream = new GZipStream(responseStream, CompressionMode.Decompress);
				}
				else if (encoding.Contains("deflate"))
				{
					responseStream = new DeflateStream(responseStream, CompressionMode.Decompress);
				}
				
				//read the content efficiently
				byte[] buffer = new byte[16384];
				using (MemoryStream ms = new MemoryStream())
				{					
					try
					{
						int bufferSize;
						while ((bufferSize = responseStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							ms.Write(buffer, 0, bufferSize);
						}
						content = ms.ToArray();
					}
					finally
					{
						try { ms.Close(); } catch { }
					}
				}

				//allow the caller to read the raw response data
				if (args.OnResponseReceived != null)
				{
					// The handler gets the decompressed bytes and the still-open response, which
					// the finally block closes once the handler returns.
					args.OnResponseReceived(new HttpResponseReceivedArgs
					{
						Content = content,
						RequestArgs = args,
						Sender = args.Sender,
						Response = response
					});
				}

				return content;
			}
			finally
			{
				// Closing the decompression wrapper also closes the response stream under it;
				// errors here are swallowed so the content or the original exception is what
				// leaves the method.
				try
				{
					if (responseStream != null)
					{
						responseStream.Close();
						responseStream.Dispose();
					}

					response.Close();
				}
				catch { }
			}
		}

		private static HttpWebRequest CreateRequest(HttpRequestArgs args)
		{
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(args.Url);

			//http method for the request
			switch (args.Method) {
				case(HttpMethod.Get): request.Method = "GET"; break;
				case(HttpMethod.Head): request.Method = "HEAD"; break;
				case(HttpMethod.Post): request.Method = "POST"; break;
				case(HttpMethod.Put): request.Method = "PUT"; break;
				case(HttpMethod.Patch): request.Method = "PATCH"; break;
				case(HttpMethod.Delete): request.Method = "DELETE"; break;
			}

			//basic request properties
			if ((args.BinaryContent != null) && ((args.Headers["Content-Type"] != null))) request.ContentType = args.Headers["Content-Type"];
			if (args.Headers["Referer"] != null) request.Referer = args.Headers["Referer"];

			//request headers
			foreach (string name in args.Headers.AllKeys)
			{
				//the referrer and content type have to be set using managed http request properties
				if ((name == "Referer") || (name == "Content-Type")) continue;

				request.Headers[name] = args.Headers[name];
			}

			//http request speed optimizations			
			request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
			// ServicePoint settings are shared per host, so they also apply to other requests to
			// the same endpoint. The body is sent without waiting for a 100-continue reply, and
			// small packets are sent without delay.
			request.ServicePoint.Expect100Continue = false;
			request.ServicePoint.UseNagleAlgorithm = false;
			
			//do not add a request stream if there is no request content
			if (args.BinaryContent != null) request.ContentLength = args.BinaryContent.LongLength;

			// Runs last, so the handler sees and can override every setting made above.
			if (args.OnRequestCreated != null)
			{
				args.OnRequestCreated(new HttpRequestCreatedArgs
				{
					RequestArgs = args,
					Sender = args.Sender,
					Request = request
				});
			}

			return request;
		}

		#endregion
	}
}
