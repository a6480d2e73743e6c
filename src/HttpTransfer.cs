/*
 * Routes each HTTP request through a subclass's binary or text sender, chosen by whether the
 * request has BinaryContent, and wraps every send with the static start and finish events. The
 * async path saves the caller's callback in the request args under a fixed key and hands the
 * subclass its own completion method instead. That method finishes the request and then calls the
 * saved callback. Finishing rewrites some failures into more readable exceptions before the finish
 * event fires. Static helpers append query pairs to URLs and replace * characters with a random
 * letter.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;

namespace VALMEBEX
{
	public abstract class HttpTransfer
	{
		#region Private Fields

		/// <summary>
		/// Key for the caller's callback in the request's dynamic values, set by SendAsync and read
		/// by SendAsyncCallback. A subclass storing its own callback must use a different key so
		/// the two do not overwrite each other.
		/// </summary>
		private string HttpTransferCallbackKey = "fm.httpTransfer.callback";

		#endregion

		#region Events

		/// <summary>
		/// Static, so handlers added here see the sends of every HttpTransfer instance.
		/// </summary>
		private static SingleAction <HttpSendStartArgs> OnSendStartField;
        public static event SingleAction<HttpSendStartArgs> OnSendStart
        {
			// Lock-free add: combine with the current list and publish only if no other thread
			// changed the field meanwhile, otherwise retry with the newer value.
			add { while (true) { SingleAction<HttpSendStartArgs> initialValue = OnSendStartField; SingleAction<HttpSendStartArgs> d = (SingleAction<HttpSendStartArgs>)System.Delegate.Combine(initialValue, value); if ((object)Interlocked.CompareExchange(ref OnSendStartField, d, initialValue) == initialValue) break; } }
			remove { while (true) { SingleAction<HttpSendStartArgs> initialValue = OnSendStartField; SingleAction<HttpSendStartArgs> d = (SingleAction<HttpSendStartArgs>)System.Delegate.Remove(initialValue, value); if ((object)Interlocked.CompareExchange(ref OnSendStartField, d, initialValue) == initialValue) break; } }
        }
		private static SingleAction<HttpSendFinishArgs> OnSendFinishField;
        public static event SingleAction<HttpSendFinishArgs> OnSendFinish
        {
			add { while (true) { SingleAction<HttpSendFinishArgs> initialValue = OnSendFinishField; SingleAction<HttpSendFinishArgs> d = (SingleAction<HttpSendFinishArgs>)System.Delegate.Combine(initialValue, value); if ((object)Interlocked.CompareExchange(ref OnSendFinishField, d, initialValue) == initialValue) break; } }
			remove { while (true) { SingleAction<HttpSendFinishArgs> initialValue = OnSendFinishField; SingleAction<HttpSendFinishArgs> d = (SingleAction<HttpSendFinishArgs>)System.Delegate.Remove(initialValue, value); if ((object)Interlocked.CompareExchange(ref OnSendFinishField, d, initialValue) == initialValue) break; } }
        }

		#endregion

		#region Functions for an HttpTransfer Subclass to Implement

		public abstract HttpResponseArgs SendBinary(HttpRequestArgs requestArgs);
		public abstract HttpResponseArgs SendText(HttpRequestArgs requestArgs);
		public abstract void SendBinaryAsync(HttpRequestArgs requestArgs, SingleAction<HttpResponseArgs> callback);
		public abstract void SendTextAsync(HttpRequestArgs requestArgs, SingleAction<HttpResponseArgs> callback);
		public abstract void Shutdown();

		#endregion

		#region Functions that an HttpTranser Subclass Calls

		public HttpResponseArgs Send(HttpRequestArgs requestArgs)
		{
			// Runs before the try, so an exception from an OnSendStart handler reaches the caller
			// instead of becoming the response's Exception.
			this.StartRequest(requestArgs);

			HttpResponseArgs responseArgs;
			try
			{
				// A request with BinaryContent goes to SendBinary even if TextContent is also set.
				if (requestArgs.BinaryContent != null)
				{
					responseArgs = this.SendBinary(requestArgs);
				}
				else
				{
					responseArgs = this.SendText(requestArgs);
				}
			}
			catch (Exception ex)
			{
				// A sender's exception becomes a response with Exception set, so Send returns a
				// result and does not throw for transport errors.
				responseArgs = new HttpResponseArgs(requestArgs)
				{
					Exception = ex
				};
			}

			this.FinishRequest(responseArgs);

			return responseArgs;
		}

		public void SendAsync(HttpRequestArgs requestArgs, SingleAction<HttpResponseArgs> callback)
		{
			this.StartRequest(requestArgs);

			// Must be stored before the subclass starts, because the completion can run on another
			// thread before SendAsync returns.
			requestArgs.SetDynamicValue(HttpTransferCallbackKey, callback);

			try
			{
				if (requestArgs.BinaryContent != null)
				{
					this.SendBinaryAsync(requestArgs, this.SendAsyncCallback);
				}
				else
				{
					this.SendTextAsync(requestArgs, this.SendAsyncCallback);
				}
			}
			catch (Exception ex)
			{
				// A synchronous throw from the subclass goes straight to the caller's callback,
				// bypassing SendAsyncCallback.
				callback(new HttpResponseArgs(requestArgs)
				{
					Exception = ex
				});
			}
		}

		private void SendAsyncCallback(HttpResponseArgs responseArgs)
		{		
			SingleAction<HttpResponseArgs> callback = (SingleAction<HttpResponseArgs>)responseArgs.RequestArgs.GetDynamicValue(HttpTransferCallbackKey);
			// Finish runs first so the callback sees the rewritten Exception and OnSendFinish has
			// already fired.
			this.FinishRequest(responseArgs);
			callback(responseArgs);
		}

		#endregion

		#region Functions that Call an HttpTranser Subclass

		private void StartRequest(HttpRequestArgs requestArgs)
		{
			this.RaiseOnSendStart(requestArgs);
		}

		private void FinishRequest(HttpResponseArgs responseArgs)
		{
			//log non-success
			if (responseArgs.Exception != null)
			{
				//bad http status code exception
				WebException wex = responseArgs.Exception as WebException;
				if (wex != null)
				{
					try
					{
						// Only a WebException carrying a server response has a body to read, such
						// as one from a 404 status.
						if (wex.Response != null)
						{
							using (System.IO.Stream responseStream = wex.Response.GetResponseStream())
							{
								using (StreamReader sr = new StreamReader(responseStream))
								{
									string responseText = sr.ReadToEnd();
									// An empty body keeps the original exception; a non-empty one
									// becomes the message of a new WebException that keeps the
									// original as inner exception, along with its status and
									// response.
									if (!String.IsNullOrEmpty(responseText))
									{
										responseArgs.Exception = new WebException(responseText, wex, wex.Status, wex.Response);
									}
								}
							}
						}
					}
					catch (Exception)
					{
						//unable to read response message – no big deal
					}
				}
				//possible cross-domain security error
				else
				{
					SecurityException sex = responseArgs.Exception as SecurityException;
					if (sex != null)
					{
						try
						{
							// Prefixes the message and keeps the SecurityException as inner
							// exception, so its type can still be found.
							responseArgs.Exception = new Exception(String.Format("Security error (possible cross-domain restrictions). {0}", sex.Message), sex);
						}
						catch (Exception)
						{
							//use the exception without the added message
							responseArgs.Exception = sex;
						}
					}
				}
			}

			this.RaiseOnSendFinish(responseArgs);
		}

		private void RaiseOnSendStart(HttpRequestArgs requestArgs)
		{
			// Copied to a local so a handler removed by another thread between the null check and
			// the call cannot make the call hit null.
			SingleAction<HttpSendStartArgs> onSendStart = HttpTransfer.OnSendStartField;
			if (onSendStart != null) {
				onSendStart(new HttpSendStartArgs()
				{
					Sender = requestArgs.Sender,
					RequestBinaryContent = requestArgs.BinaryContent,
					RequestTextContent = requestArgs.TextContent
				});
			}
		}

		private void RaiseOnSendFinish(HttpResponseArgs responseArgs)
		{
			SingleAction<HttpSendFinishArgs> onSendFinish = HttpTransfer.OnSendFinishField;
			if (onSendFinish != null)
			{
				onSendFinish(new HttpSendFinishArgs()
				{							
					Sender = responseArgs.RequestArgs.Sender,
					RequestBinaryContent = responseArgs.RequestArgs.BinaryContent,
					RequestTextContent = responseArgs.RequestArgs.TextContent,
					ResponseBinaryContent = responseArgs.BinaryContent,
					ResponseTextContent = responseArgs.TextContent,
					ResponseHeaders = responseArgs.Headers
				});
			}
		}

		#endregion

		public static string AddQueryToUrl(string url, string key)
		{
			return HttpTransfer.AddQueryToUrl(url, key, null);
		}
		public static string AddQueryToUrl(string url, string key, string value)
		{
			// A null or empty key returns url unchanged; a null value is written as key= with
			// nothing after it.
			if (String.IsNullOrEmpty(key)) return url;
			if (value == null) value = String.Empty;

			key = Uri.EscapeDataString(key);
			value = Uri.EscapeDataString(value);

			// "?" starts the query if the url has none, otherwise "&" appends to it: ("/a", "k",
			// "x y") gives "/a?k=x%20y", and ("/a?k=1", "n", "2") gives "/a?k=1&n=2".
			return url + (url.IndexOf("?", StringComparison.OrdinalIgnoreCase) == -1 ? "?" : "&") + key + "=" + value;
		}

		#region Static Wildcards

		/// <summary>
		/// Static and settable, so a change here affects every later wildcard replacement in the
		/// process.
		/// </summary>
		private static string _WildcardCharacters = "abcdefghijklmnopqrstuvwxyz";
		public static string WildcardCharacters {
			get { return _WildcardCharacters; }
			set { _WildcardCharacters = value; }
		}

		public static string GetRandomWildcardCharacter()
		{
			string chars = WildcardCharacters;
			Randomizer random = new Randomizer();
			int index = random.Next(chars.Length);
			return chars.Substring(index, 1);
		}

		/// <summary>Replaces each wildcard (*) character in the specified url with a random character taken from WildcardCharacters. This is useful for getting fresh content in a user's browser.</summary>
		/// <param name="url">An absolute or relative URL.</param>
		public static string ReplaceWildcards(string url)
		{
			// One character is drawn per call, so every * gets the same letter: "/f*?v=*" could
			// become "/fq?v=q".
			return url.Replace("*", GetRandomWildcardCharacter());
		}

		#endregion
	}
}
