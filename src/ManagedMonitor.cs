/*
 * Forwards to Monitor; the caller must hold obj's lock, or Monitor throws.
 */
namespace VALMEBEX
{
	public class ManagedMonitor
	{
		public static void Wait (object obj)
		{
			System.Threading.Monitor.Wait (obj);
		}

		public static void Pulse (object obj)
		{
			System.Threading.Monitor.Pulse (obj);
		}

		public static void PulseAll (object obj)
		{
			System.Threading.Monitor.PulseAll (obj);
		}
	}
}
