namespace VALMEBEX
{
	/// <summary>
	/// Log levels in ascending order, so a provider's Level lets through itself and every level
	/// above it; None is the lowest and lets every level through.
	/// </summary>
	public enum LogLevel
	{
		None,
		Debug,
		Info,
		Warn,
		Error,
		Fatal
	}
}
