namespace Core.Utils
{
	/// <summary>
	/// One shared instance per type, made on first use.
	/// </summary>
	public class Singleton<T> where T : class, new()
	{
		private static T inst;

		public static T Inst
		{
			get
			{
				if (inst == null)
					inst = new T();
				return inst;
			}
		}

		public static T Instance { get { return Inst; } }

		/// <summary>
		/// Loops that run for the life of the singleton stop once this is set.
		/// </summary>
		public static bool IsTerminated { get; protected set; }
	}
}
