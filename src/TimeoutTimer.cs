using System.Threading;

namespace VALMEBEX
{
	/// <summary>
	/// One-shot timer that calls back on a pool thread after a timeout unless it is stopped first.
	/// After each Start exactly one of the two wins: the callback runs, or Stop returns true.
	/// </summary>
	public class TimeoutTimer
	{
		private object _Lock = new object();

		/// <summary>
		/// Set while the timer is armed; cleared by Stop or when the callback wins.
		/// </summary>
		private Timer _Timer;
		private SingleAction<object> _Callback;
		private object _State;

		/// <summary>
		/// Counts the starts, so a callback left over from an earlier start is ignored.
		/// </summary>
		private int _Generation;

		public void Start(int timeout, SingleAction<object> callback, object state)
		{
			lock (_Lock)
			{
				_Callback = callback;
				_State = state;
				_Generation++;
				_Timer = new Timer(TimerCallback, _Generation, timeout, Timeout.Infinite);
			}
		}

		/// <summary>
		/// True when the timer was stopped before its callback ran; false when it had already
		/// fired.
		/// </summary>
		public bool Stop()
		{
			lock (_Lock)
			{
				if (_Timer == null) return false;
				_Timer.Dispose();
				_Timer = null;
				return true;
			}
		}

		private void TimerCallback(object generation)
		{
			SingleAction<object> callback;
			object state;
			lock (_Lock)
			{
				if (_Timer == null || (int)generation != _Generation) return;
				_Timer.Dispose();
				_Timer = null;
				callback = _Callback;
				state = _State;
			}
			callback(state);
		}
	}
}
