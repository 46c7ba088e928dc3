using System.Collections.Generic;

namespace Core.Utils
{
	/// <summary>
	/// The timers of one owner (a unit or a game mode), advanced by the owner's tick.
	/// </summary>
	public class TimerList
	{
		private readonly List<WaitTimer> timers = new List<WaitTimer>();

		public WaitTimer AddTimer(float time, WaitTimer.TimeOutDelegate onTimeOut, object param = null)
		{
			WaitTimer timer = new WaitTimer();
			timer.Init(time, onTimeOut, param);
			timers.Add(timer);
			return timer;
		}

		/// <summary>
		/// Advances every timer by tick. Timers that a callback adds start with the next check;
		/// timers that a callback cancels or clears are skipped.
		/// </summary>
		public void CheckTimeOut(float tick)
		{
			foreach (WaitTimer timer in timers.ToArray())
			{
				if (timers.Contains(timer))
					timer.Tick(tick);
			}
			timers.RemoveAll(t => t.State != WaitTimer.eState.WORK);
		}

		/// <summary>
		/// Drops every timer, each running one first called back with CANCEL (a helper's dance
		/// ends through its timer's callback). Both forms of the callers cancel the same way.
		/// </summary>
		public void CancelAllTimer(bool bCallback = true)
		{
			WaitTimer[] cancelled = timers.ToArray();
			timers.Clear();
			foreach (WaitTimer timer in cancelled)
				timer.CancelWaitTime();
		}
	}
}
