using System.Collections.Generic;

namespace Core.Utils
{
	/// <summary>
	/// Keeps released objects and hands them out again before making new ones.
	/// </summary>
	public class Pool<T> where T : PooledObject, new()
	{
		private readonly Stack<T> free = new Stack<T>();

		/// <summary>
		/// The tag (for units their table index) is set on the object handed out.
		/// </summary>
		public T GetObject(object tag = null)
		{
			T obj = free.Count > 0 ? free.Pop() : new T();
			obj.SetTag(tag);
			return obj;
		}

		public void ReleaseObject(T obj)
		{
			obj.CleanUp();
			free.Push(obj);
		}

		/// <summary>
		/// Drops the kept objects.
		/// </summary>
		public void Clear()
		{
			free.Clear();
		}
	}
}
