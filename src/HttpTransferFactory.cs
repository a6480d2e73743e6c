/*
 * Returns an HttpTransfer from the settable CreateHttpTransfer delegate, installing the
 * HttpWebRequestTransfer default when none is set and falling back to it whenever the delegate
 * returns null.
 */
namespace VALMEBEX
{
	public class HttpTransferFactory
	{
		public static EmptyFunction<HttpTransfer> CreateHttpTransfer { get; set; }

		public static HttpTransfer GetHttpTransfer()
		{
			if (HttpTransferFactory.CreateHttpTransfer == null)
			{
				HttpTransferFactory.CreateHttpTransfer = HttpTransferFactory.DefaultCreateHttpTransfer;
			}
			
			HttpTransfer httpTransfer = HttpTransferFactory.CreateHttpTransfer();
			if (httpTransfer == null)
			{
				httpTransfer = HttpTransferFactory.DefaultCreateHttpTransfer();
			}
			return httpTransfer;
		}
		internal static HttpTransfer DefaultCreateHttpTransfer()
		{
			return new HttpWebRequestTransfer();
		}
	}
}
