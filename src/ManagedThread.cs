/*
 * Runs a SingleAction callback, with this instance as its argument, either on its own thread or,
 * when shortLived is true, as a thread-pool work item. State is a caller-owned value the callback
 * can read through that argument.
 */
namespace VALMEBEX
{
	public class ManagedThread
	{
		private SingleAction<ManagedThread> Loop;
		private System.Threading.Thread Thread;

		public object State { get; set; }

		public bool IsBackground {
			get {
				// With no dedicated thread this reports true, and the setter below does nothing.
				return (Thread == null) || Thread.IsBackground;
			}
			set {
				if (Thread != null) {
					Thread.IsBackground = value;
				}
			}
		}

		public ManagedThread (SingleAction<ManagedThread> loop) : this(loop, false)
		{
		}

		public ManagedThread (SingleAction<ManagedThread> loop, bool shortLived)
		{
			Loop = loop;
			if (!shortLived) {
				Thread = new System.Threading.Thread (ThreadCallback);
			}
		}

		private void ThreadCallback ()
		{
			Loop (this);
		}

		private void ThreadCallbackWithState (object unused)
		{
			Loop (this);
		}

		public void Start ()
		{
			if (Thread != null) {
				// Thread.Start throws if called a second time on the same instance.
				Thread.Start ();
			} else {
				System.Threading.ThreadPool.QueueUserWorkItem (ThreadCallbackWithState);
			}
		}

		public static void Sleep (int millisecondsTimeout)
		{
			System.Threading.Thread.Sleep (millisecondsTimeout);
		}

		public static string CurrentThreadId ()
		{
			return System.Threading.Thread.CurrentThread.ManagedThreadId.ToString ();
		}
	}
}
