namespace VALMEBEX
{
	/// <summary>
	/// A callback that takes one value and returns nothing.
	/// </summary>
	public delegate void SingleAction<T>(T p);
}
