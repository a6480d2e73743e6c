namespace VALMEBEX
{
	/// <summary>
	/// The HTTP methods a request can be sent with.
	/// </summary>
	public enum HttpMethod
	{
		Get,
		Head,
		Post,
		Put,
		Patch,
		Delete
	}
}
