namespace Core.Utils
{
	/// <summary>
	/// Base of the objects a Pool hands out again: CleanUp runs when the object goes back.
	/// </summary>
	public class PooledObject
	{
		private object tag;

		public object Tag { get { return tag; } }

		public void SetTag(object tag)
		{
			this.tag = tag;
		}

		public virtual void CleanUp()
		{
		}
	}
}
