namespace Core.Utils
{
	/// <summary>
	/// One timer of a TimerList: calls back with END when its time has run out, or with CANCEL when
	/// it is cancelled first.
	/// </summary>
	public class WaitTimer : PooledObject
	{
		public enum eState
		{
			WORK,
			END,
			CANCEL,
		}

		public delegate void TimeOutDelegate(object param, eState st);

		private float time;
		private TimeOutDelegate onTimeOut;
		private object param;
		private eState state;

		public eState State { get { return state; } }

		public void Init(float time, TimeOutDelegate onTimeOut, object param)
		{
			this.time = time;
			this.onTimeOut = onTimeOut;
			this.param = param;
			state = eState.WORK;
		}

		/// <summary>
		/// Starts the wait again with the given time.
		/// </summary>
		public void SetTimer(float time)
		{
			this.time = time;
		}

		/// <summary>
		/// Calls back with CANCEL at once; the list drops the timer at its next check.
		/// </summary>
		public void CancelWaitTime()
		{
			if (state != eState.WORK)
				return;
			state = eState.CANCEL;
			if (onTimeOut != null)
				onTimeOut(param, eState.CANCEL);
		}

		/// <summary>
		/// Counts the tick off; at zero the timer ends and calls back with END.
		/// </summary>
		public void Tick(float tick)
		{
			if (state != eState.WORK)
				return;
			time -= tick;
			if (time > 0f)
				return;
			state = eState.END;
			if (onTimeOut != null)
				onTimeOut(param, eState.END);
		}

		public override void CleanUp()
		{
			time = 0f;
			onTimeOut = null;
			param = null;
			state = eState.WORK;
		}
	}
}
