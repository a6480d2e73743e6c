namespace VALMEBEX
{
	/// <summary>
	/// A function that takes nothing and returns a value.
	/// </summary>
	public delegate T EmptyFunction<T>();
}
