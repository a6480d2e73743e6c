/*
 * Shares one Randomizer instance across all callers and runs each call under one lock, so only one
 * thread at a time uses that instance.
 */
namespace VALMEBEX
{
	public static class LockedRandomizer
	{
		private static readonly Randomizer Randomizer = new Randomizer();
		private static readonly System.Object RandomLock = new System.Object();

		public static int Next ()
		{
			lock (RandomLock) {
				return Randomizer.Next ();
			}
		}

		public static long NextLong ()
		{
			lock (RandomLock) {
				// The cast truncates toward zero; for example, a NextDouble of 0.5 gives about
				// 4.61e18.
				return (long)(Randomizer.NextDouble () * long.MaxValue);
			}
		}

		public static int Next (int maxValue)
		{
			lock (RandomLock) {
				return Randomizer.Next (maxValue);
			}
		}

		public static int Next (int minValue, int maxValue)
		{
			lock (RandomLock) {
				return Randomizer.Next (minValue, maxValue);
			}
		}

		public static void NextBytes (byte[] buffer)
		{
			lock (RandomLock) {
				Randomizer.NextBytes (buffer);
			}
		}

		public static double NextDouble ()
		{
			lock (RandomLock) {
				return Randomizer.NextDouble ();
			}
		}

		public static string RandomString (int size)
		{
			lock (RandomLock) {
				return Randomizer.RandomString (size);
			}
		}
	}
}
